/*
 * Code-behind for a horizontal carousel of share items, where selecting an item rewrites the tweet
 * text, scrolls the item to the left edge and plays its video. The video is played through a
 * VlcPlayer and drawn into the Image named "Player" inside the selected item's container.
 * SelectedImageElement holds that Image and is shared between selection, the player's
 * source-change event and a delayed show. The player is created on load or on first use, and on
 * unload it is detached and disposed on a background task. The next button opens the share link,
 * closes the host window after a short delay and unlocks the sharing achievement the next time the
 * client window is activated.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Meta.Vlc.Wpf;
using ObroRia.App.Controls;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.DisplayModels;

namespace ObroRia.App.Pages.Client
{
    public partial class SocialSharePage : Page
    {
        /// <summary>
        /// Colour for highlighted tokens in the tweet text: hashtags, mentions and links.
        /// </summary>
        private readonly Brush TweetTextBrush = new BrushConverter().ConvertFrom("#50bbff") as Brush;

        private SocialShareViewModel ViewModel => DataContext as SocialShareViewModel;

        /// <summary>
        /// Image that currently shows the video; StartAnimationVideo hides it before another one
        /// takes over.
        /// </summary>
        private Image SelectedImageElement { get; set; }
        private VlcPlayer VlcPlayer;
        /// <summary>
        /// True only once the player has been built and has a media player inside it.
        /// </summary>
        private bool IsVLCInitialized => VlcPlayer != null && VlcPlayer.VlcMediaPlayer != null;
            
        public SocialSharePage()
        {
            InitializeComponent();
        }

        private void ItemListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If more items are removed than added, as when the selection is cleared, the removed
            // item is selected again, so an item stays selected. For example, one removed and none
            // added restores the old index.
            if (e.RemovedItems.Count > e.AddedItems.Count)
            {
                ItemListView.SelectedIndex = ViewModel.ShareItems.IndexOf((SocialShareItem)e.RemovedItems[0]);
                return;
            }

            SocialShareItem oldItem = FirstOrDefault(e.RemovedItems) as SocialShareItem;
            SocialShareItem newItem = FirstOrDefault(e.AddedItems) as SocialShareItem;

            FormatTweetText(newItem);

            // The container can be null if it has not been generated yet; then the scroll and
            // video steps are skipped.
            if (ItemListView.SelectedIndex >= 0 &&
             ItemListView.ItemContainerGenerator.ContainerFromIndex(ItemListView.SelectedIndex) is FrameworkElement selectedContainer)
            {
                CentreSelectedItem(selectedContainer);
                StartAnimationVideo(selectedContainer, oldItem, newItem);
            }

        }

        /// <summary>
        /// The scroll stops 5 pixels before the item's left edge. For example, an item at X = 420
        /// in the panel gives an offset of 415, animated over 300 ms from the current offset.
        /// </summary>
        private void CentreSelectedItem(FrameworkElement itemContainer)
        {
            var scrollViewer = FindChild<AnimatingScrollViewer>(ItemListView);
            var panel = FindChild<Panel>(ItemListView, "ItemsPanel");

            // If the template has no AnimatingScrollViewer or no panel named ItemsPanel, nothing
            // scrolls.
            if (scrollViewer == null || panel == null)
            {
                return;
            }

            var relativeOffsetToPanel = itemContainer.TranslatePoint(new Point(), panel);
            var current = scrollViewer.HorizontalOffset;
            var offset = relativeOffsetToPanel.X - 5;

            var doubleAnim = new DoubleAnimation(current, offset, new Duration(TimeSpan.FromMilliseconds(300)))
            {
                EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseInOut }
            };

            scrollViewer.BeginAnimation(AnimatingScrollViewer.HorizontalScrollOffsetProperty, doubleAnim);
        }

        /// <summary>
        /// Returns null for an empty list, so the casts that follow it give null.
        /// </summary>
        private object FirstOrDefault(IList list)
        {
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// The text is shrunk to 0.7 and faded out over 150 ms. Once that finishes, it is rebuilt
        /// word by word and scaled back to 1 at full opacity.
        /// </summary>
        private void FormatTweetText(SocialShareItem item)
        {
            if (item == null || TweetTextBlock == null)
                return;

            var animStoryboard = CreateScaleAnimation(0.7, 0d);

            animStoryboard.Completed += (s, e) =>
            {
                TweetTextBlock.Text = "";

                // A null TweetText gives an empty text. Every word gets a trailing space, and runs
                // of spaces give empty words that add a bare space.
                foreach (var word in item.TweetText?.Split(' ') ?? new string[0])
                {
                    // Words are matched only by prefix, so a mark in the middle of a word is not
                    // coloured.
                    if (word.StartsWith("#") || word.StartsWith("@") || word.StartsWith("obroria.example") || word.StartsWith("pic.twitter.com"))
                    {
                        TweetTextBlock.Inlines.Add(new Run(word + " ") { Foreground = TweetTextBrush });
                    }
                    else
                    {
                        TweetTextBlock.Inlines.Add(word + " ");
                    }
                }
                TweetTextBlock.BeginStoryboard(CreateScaleAnimation(1, 1));
            };
            TweetTextBlock.BeginStoryboard(animStoryboard);
        }

        /// <summary>
        /// The animations have no From value, so they start at the element's current scale and
        /// opacity. The property paths assume the element's RenderTransform is a ScaleTransform.
        /// </summary>
        private Storyboard CreateScaleAnimation(double scale, double opacity)
        {
            Storyboard storyboard = new Storyboard();

            TimeSpan duration = TimeSpan.FromMilliseconds(150);
            storyboard.Duration = duration;

            DoubleAnimation animation = new DoubleAnimation(scale, duration);
            DoubleAnimation animation2 = new DoubleAnimation(scale, duration);
            DoubleAnimation animationOpacity = new DoubleAnimation(opacity, duration);

            Storyboard.SetTargetProperty(animation, new PropertyPath("RenderTransform.(ScaleTransform.ScaleX)"));
            Storyboard.SetTargetProperty(animation2, new PropertyPath("RenderTransform.(ScaleTransform.ScaleY)"));
            Storyboard.SetTargetProperty(animationOpacity, new PropertyPath("Opacity"));

            storyboard.Children.Add(animation);
            storyboard.Children.Add(animation2);
            storyboard.Children.Add(animationOpacity);

            return storyboard;
        }

        private void StartAnimationVideo(FrameworkElement selectedContainer, SocialShareItem oldItem, SocialShareItem newItem)
        {
            if (!IsVLCInitialized)
            {
                VLCInit();
            }

            var oldImage = SelectedImageElement;
            if (oldImage != null)
            {
                oldImage.Visibility = Visibility.Hidden;
            }

            // The video path is resolved against the process's current directory. If the file is
            // missing, the method returns with the previous image already hidden.
            var fileName = Path.Combine(Environment.CurrentDirectory, newItem.VideoPath);
            if (!File.Exists(fileName))
                return;

            var newImage = FindChild<Image>(selectedContainer, "Player");
            if (newImage != null)
            {
                SelectedImageElement = newImage;
                // The Image is pointed at the player's current frame source. Later changes arrive
                // through VlcPlayer_VideoSourceChanged.
                SelectedImageElement.Source = VlcPlayer?.VideoSource;
            }
            try
            {
                VlcPlayer?.LoadMedia(fileName);
                VlcPlayer?.Play();
                // The Image is made visible 100 ms after play starts.
                DispatcherDelay(100, () => 
                {
                    SelectedImageElement.Visibility = Visibility.Visible;
                });
            }
            catch (System.NullReferenceException)
            {
                // no necessary action
            }
        }

        /// <summary>
        /// One-shot timer at Render priority: the action runs on the first tick and the timer
        /// stops.
        /// </summary>
        private void DispatcherDelay(int delayMs, Action action)
        {
            var dt = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Render)
            {
                Interval = TimeSpan.FromMilliseconds(delayMs)
            };

            dt.Tick += (s, e) =>
            {
                action?.Invoke();
                dt.Stop();
            };
            dt.Start();
        }

        /// <summary>
        /// Depth-first search that checks each child before its descendants. It returns the first
        /// element of type T whose Name matches, or whose Name is ignored when name is null. It
        /// returns null if root is null or nothing matches.
        /// </summary>
        private T FindChild<T>(DependencyObject root, string name = null) where T : DependencyObject
        {
            if (root == null)
                return null;

            var childrenCount = VisualTreeHelper.GetChildrenCount(root);

            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);

                if (child is T result && (name == null || child.GetValue(NameProperty) as string == name))
                {
                    return result;
                }

                var relult = FindChild<T>(child, name);
                if (relult != null)
                {
                    return relult;
                }
            }

            return null;
        }

        private void VLCInit()
        {
            if (IsVLCInitialized)
                return;

            try
            {
                // "vlclib" is a relative directory; the options start the player without an
                // interface and with the listed features turned off.
                var path = "vlclib";
                VlcPlayer = new VlcPlayer(this.Dispatcher);
                VlcPlayer.Initialize(path, new string[] { "-I", "--dummy-quiet", "--ignore-config", "--no-video-title", "--no-sub-autodetect-file" });
                // Repeat makes the item's video loop until another item is selected.
                VlcPlayer.EndBehavior = EndBehavior.Repeat;
                VlcPlayer.VideoSourceChanged += VlcPlayer_VideoSourceChanged;
                SelectedImageElement.Source = VlcPlayer?.VideoSource;
            }
            catch { }
        }

        private void VlcPlayer_VideoSourceChanged(object sender, VideoSourceChangedEventArgs e)
        {
            // Dispatcher.Invoke applies the new source on the page's UI thread, whatever thread
            // raises the event.
            this.Dispatcher.Invoke(() =>
            {
                if (SelectedImageElement != null)
                {
                    SelectedImageElement.Source = e.NewVideoSource;
                }
            });
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            VLCInit();

            // Runs on every load, whether or not an item is selected or its container exists.
            ViewModel.LoadCommand.Execute(null);

            // With no selected item, the text, scroll and video steps are skipped.
            SocialShareItem newItem = ItemListView.SelectedItem as SocialShareItem;
            if (newItem == null)
                return;

            FormatTweetText(newItem);

            // The container may not be generated yet at load; in that case the scroll and video
            // steps are skipped.
            var selectedContainer = ItemListView.ItemContainerGenerator.ContainerFromIndex(ItemListView.SelectedIndex) as FrameworkElement;

            if (selectedContainer == null)
                return;

            CentreSelectedItem(selectedContainer);
            StartAnimationVideo(selectedContainer, null, newItem);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            var player = VlcPlayer;
            // Clearing the field first makes IsVLCInitialized false, so a later load builds a
            // fresh player.
            VlcPlayer = null;
            if (player == null)
                return;
            player.VideoSourceChanged -= VlcPlayer_VideoSourceChanged;
            // Dispose runs on the thread pool rather than the UI thread.
            Task.Run(() =>
            {
                player.Dispose();
            });
        }

        private void NextButton_Click(object sender, RoutedEventArgs args)
        {
            var url = ViewModel.CreateShareLink();

            if (String.IsNullOrEmpty(url))
                return;

            try
            {
                // The subscription and the delayed close follow Process.Start. If it throws
                // Win32Exception, nothing is subscribed and the window stays open.
                Process.Start(url);

                if (App.Current.ClientWindow != null)
                    App.Current.ClientWindow.Activated += ClientWindow_ActivatedCurrentMethod;

                // The host window closes 500 ms after the link has been opened.
                DispatcherDelay(500, () =>
                {
                    var hostWindow = Window.GetWindow(this);
                    hostWindow?.Close();
                });
            }
            catch (Win32Exception)
            {
                return;
            }
        }

        /// <summary>
        /// It runs when the client window is next activated and unsubscribes only after the unlock
        /// has finished.
        /// </summary>
        private async void ClientWindow_ActivatedCurrentMethod(object s, EventArgs e)
        {
            await ViewModel.UnlockSharingAchievementAsync();

            if (App.Current.ClientWindow != null)
                App.Current.ClientWindow.Activated -= ClientWindow_ActivatedCurrentMethod;
        }

        private void ItemListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down are swallowed so they never change the selection; other keys pass
            // through.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }
    }
}
