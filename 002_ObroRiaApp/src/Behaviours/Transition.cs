/*
 * Drives slide transitions for a WPF Frame. Setting the Animatable attached property on a Frame
 * hooks its LoadCompleted event, and a completed navigation is animated when its extra data is a
 * NavigationArgs whose animation type is not None. Two elements are looked up by name in the
 * frame: the one named snapshot is made visible, moved by the out animation, and collapsed when
 * that animation completes, while PART_FrameCP is moved by the in animation. CreateInAnimation and
 * CreateOutAnimation turn the type, the direction and the frame's current size into a
 * TranslateTransform property and a 680 ms timeline; combinations they do not handle get an
 * instant animation to 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using ObroRia.App.Util;
using ToolTip = System.Windows.Controls.ToolTip;

namespace ObroRia.App.Behaviours
{
    /// <summary>
    /// Compared against NavigationArgs.AnimationType after a cast; None skips the transition in
    /// Frame_LoadCompleted.
    /// </summary>
    public enum AnimationType
    {
        None,
        SlideLeft,
        SlideUpModal
    }

    /// <summary>
    /// Back mirrors the horizontal slides and selects the downward entry for SlideUpModal; any
    /// other value counts as forward.
    /// </summary>
    public enum NavigationDirection
    {
        Forward,
        Back
    }

    public static class Transition
    {
        public static readonly DependencyProperty AnimationProperty = DependencyProperty.RegisterAttached("Animation", typeof(AnimationType),
    typeof(Transition), new PropertyMetadata(AnimationType.None));

        public static AnimationType GetAnimation(DependencyObject obj)
        {
            return (AnimationType)obj.GetValue(AnimationProperty);
        }

        public static void SetAnimation(DependencyObject obj, AnimationType value)
        {
            obj.SetValue(AnimationProperty, value);
        }

        public static readonly DependencyProperty SuppressAnimationProperty =
            DependencyProperty.RegisterAttached("SuppressAnimation", typeof(bool),
    typeof(Transition), new PropertyMetadata(false));

        public static bool GetSuppressAnimation(DependencyObject obj)
        {
            return (bool)obj.GetValue(SuppressAnimationProperty);
        }

        public static void SetSuppressAnimation(DependencyObject obj, bool value)
        {
            obj.SetValue(SuppressAnimationProperty, value);
        }

        /// <summary>
        /// Only a Frame reacts to this property; on any other element AnimatableChanged does
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty AnimatableProperty =
            DependencyProperty.RegisterAttached("Animatable", typeof(bool),
    typeof(Transition), new PropertyMetadata(false, AnimatableChanged));

        public static bool GetAnimatable(DependencyObject obj)
        {
            return (bool)obj.GetValue(AnimatableProperty);
        }

        public static void SetAnimatable(DependencyObject obj, bool value)
        {
            obj.SetValue(AnimatableProperty, value);
        }

        /// <summary>
        /// WPF calls this only when the value changes, so setting true twice does not subscribe the
        /// handler twice, and false removes the subscription.
        /// </summary>
        public static void AnimatableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is Frame frame)
            {
                if ((bool)e.NewValue)
                {
                    frame.LoadCompleted += Frame_LoadCompleted;
                }
                else
                {
                    frame.LoadCompleted -= Frame_LoadCompleted;
                }
            }
        }

        /// <summary>
        /// Runs after each navigation of an animatable frame; if either named element is missing,
        /// the new content just appears with no transition.
        /// </summary>
        private static void Frame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (sender is Frame frame)
            {
                // Navigations whose extra data is not a NavigationArgs are not animated.
                if (e.ExtraData is NavigationArgs navargs && (AnimationType)navargs.AnimationType != AnimationType.None)
                {
                    FrameworkElement snapshotElm = frame.GetDescendentFromName("snapshot");

                    if (snapshotElm is UIElement snapshot)
                    {
                        if (frame.GetDescendentFromName("PART_FrameCP") is FrameworkElement nav_frame)
                        {
                            // Offsets come from the frame's current rendered size, e.g. a frame
                            // 800 wide makes SlideLeft move by 800 units.
                            var size = new Size(frame.ActualWidth, frame.ActualHeight);
                            var isGoingBack = navargs.Direction == NavigationDirection.Back;

                            var inTransform = CreateInAnimation(size, navargs.AnimationType, isGoingBack);
                            var outTransform = CreateOutAnimation(size, navargs.AnimationType, isGoingBack);

                            // Fresh transforms at 0 replace whatever earlier navigations left, so
                            // an end value held from the last slide, such as -800, does not carry
                            // over.
                            var inElementRenderTransform = new TranslateTransform(0, 0);
                            snapshot.RenderTransform = inElementRenderTransform;

                            var outElementRenderTransform = new TranslateTransform(0, 0);
                            nav_frame.RenderTransform = outElementRenderTransform;

                            // Shown before the animations start; the out timeline moves it away
                            // and its Completed handler hides it again.
                            snapshot.Visibility = Visibility.Visible;

                            // A new timeline is built for each navigation, so this handler is
                            // attached once to an object that is not reused.
                            outTransform.Item2.Completed += (s, eventArgs) =>
                            {
                                snapshot.Visibility = Visibility.Collapsed;
                            };

                            // The snapshot runs the out animation and the frame content presenter
                            // runs the in animation, each on the property its Create method
                            // returned.
                            inElementRenderTransform.BeginAnimation(outTransform.Item1, outTransform.Item2);
                            outElementRenderTransform.BeginAnimation(inTransform.Item1, inTransform.Item2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cubic Bezier easing with a steep start and a flat end, so each slide moves quickly at
        /// first and settles into place.
        /// </summary>
        readonly static KeySpline DefaultKeySpline = new KeySpline(0.22, 0.94, 0.36, 1);

        /// <summary>
        /// Returns the motion of the arriving element as the property to animate and its timeline;
        /// SlideUpModal forward and None fall through to the instant default.
        /// </summary>
        static (DependencyProperty, AnimationTimeline) CreateInAnimation(Size size, AnimationType type, bool goingBack = false)
        {
            switch (type)
            {
                case AnimationType.SlideLeft:
                    if (!goingBack)
                    {
                        // when navigating forward (fromElement on the left side)
                        var inAnim = new DoubleAnimationUsingKeyFrames();
                        // With width 800 the content sits at X = 800 at 0 ms, and the spline
                        // brings it to 0 at 680 ms, so it enters from the right.
                        inAnim.KeyFrames.Add(new DiscreteDoubleKeyFrame(size.Width, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))));
                        inAnim.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(680)), DefaultKeySpline));
                        return (TranslateTransform.XProperty, inAnim);
                    }
                    else if(goingBack)
                    {
                        // when we navigate back (fromElement is already on the right side)
                        var inAnim = new DoubleAnimationUsingKeyFrames();
                        // Starts one frame width to the left, so going back the content enters
                        // from the left.
                        inAnim.KeyFrames.Add(new DiscreteDoubleKeyFrame(-size.Width, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))));
                        inAnim.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(680)), DefaultKeySpline));
                        return (TranslateTransform.XProperty, inAnim);
                    }
                    break;
                case AnimationType.SlideUpModal:
                    if (goingBack)
                    {
                        var inAnim = new DoubleAnimationUsingKeyFrames();
                        // Starts one full height above and drops to 0 over 680 ms.
                        inAnim.KeyFrames.Add(new DiscreteDoubleKeyFrame(-size.Height, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))));
                        inAnim.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(680)), DefaultKeySpline));
                        return (TranslateTransform.YProperty, inAnim);
                    }
                    // SlideUpModal forward ends here, so the arriving content stays in place while
                    // the outgoing element slides up.
                    break;
            }

            // no modifications to occur
            return (TranslateTransform.XProperty, new DoubleAnimation(0, TimeSpan.FromMilliseconds(0)));
        }

        /// <summary>
        /// Returns the motion of the leaving element; each slide starts at 0 and ends one full
        /// width or height off screen, the counterpart of CreateInAnimation.
        /// </summary>
        static (DependencyProperty, AnimationTimeline) CreateOutAnimation(Size size, AnimationType type, bool goingBack = false)
        {
            switch (type)
            {
                case AnimationType.SlideLeft:
                    if (!goingBack)
                    {
                        // when navigating forward (fromElement on the left side)
                        var outAnim = new DoubleAnimationUsingKeyFrames();
                        outAnim.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))));
                        // With width 800 this ends at X = -800 while the in animation starts at
                        // +800, so both elements move left together.
                        outAnim.KeyFrames.Add(new SplineDoubleKeyFrame(-size.Width, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(680)), DefaultKeySpline));
                        return (TranslateTransform.XProperty, outAnim);
                    }
                    else if(goingBack)
                    {
                        // when we navigate back (fromElement is already on the right side)
                        var outAnim = new DoubleAnimationUsingKeyFrames();
                        outAnim.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))));
                        // Mirror of the forward case: leaves to the right while the arriving
                        // content comes in from the left.
                        outAnim.KeyFrames.Add(new SplineDoubleKeyFrame(size.Width, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(680)), DefaultKeySpline));
                        return (TranslateTransform.XProperty, outAnim);
                    }
                    break;
                case AnimationType.SlideUpModal:
                    if(!goingBack)
                    {
                        var outAnim = new DoubleAnimationUsingKeyFrames();
                        outAnim.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))));
                        // Slides up by the full height while the arriving content, given the
                        // instant default, stays put.
                        outAnim.KeyFrames.Add(new SplineDoubleKeyFrame(-size.Height, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(680)), DefaultKeySpline));
                        return (TranslateTransform.YProperty, outAnim);
                    }
                    else if(goingBack)
                    {
                        // Going back from a modal the outgoing element is not moved; this
                        // zero-length timeline completes at once, so the snapshot is hidden while
                        // the content drops in from above.
                        return (TranslateTransform.YProperty, new DoubleAnimation(0, TimeSpan.FromMilliseconds(0)));
                    }
                    break;
            }

            // no modifications to occur
            return (TranslateTransform.XProperty, new DoubleAnimation(0, TimeSpan.FromMilliseconds(0)));
        }
    }
}
