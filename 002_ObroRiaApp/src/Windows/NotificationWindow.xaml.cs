/*
 * Shows a short-lived toast notification near the bottom-right of the primary screen. Each
 * constructor puts a page in MainFrame, sizes the window and calls the private Show, which fades
 * the window in and starts a six-second timer. When the timer ticks, the window fades out over 250
 * ms and closes, unless the close button already closed it. The timer pauses while the window
 * holds mouse capture and resumes when capture is lost.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using ObroRia.App.Pages.Notifications;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ObroRia.Models.Achievements;

namespace ObroRia.App.Windows
{
    /// <summary>
    /// Interaction logic for NotificationWindow.xaml
    /// </summary>
    public partial class NotificationWindow : Window
    {
        /// <summary>
        /// Set by Show and cleared by the close button or the fade-out; it keeps Show from running
        /// twice and tells the timer tick whether a fade-out is still needed.
        /// </summary>
        public bool IsShowing { get; private set; }
        private DispatcherTimer _timer = new DispatcherTimer();

        public NotificationWindow()
        {
            InitializeComponent();
        }

        public NotificationWindow(AchievementDefinition achievement) :this()
        {
            Page p = new AchievementNotificationPage(achievement);
            MainFrame.Content = p;

            Width = 360;
            Height = 144;
            ShowActivated = false;
            Show();
        }

        public NotificationWindow(List<AchievementDefinition> achievements) :this()
        {
            Page p = new MultiAchievementNotificationPage(achievements);

            MainFrame.Content = p;

            Width = 360;
            Height = 144;

            Show();

        }

        public NotificationWindow(string name) : this()
        {
            Page p = new OTPCopiedNotificationPage(name);
            MainFrame.Content = p;

            Width = 360;
            Height = 100;

            Show();

        }

        /// <summary>
        /// The working area is in device pixels, so TransformFromDevice converts its corner to WPF
        /// units before Left and Top are set. For example, at 150% scaling a right edge of 2880 px
        /// becomes 1920, so Left is 1920 - 360 - 20 = 1540. If there is no presentation source, the
        /// position stays as it was.
        /// </summary>
        private void Notification_Loaded(object sender, RoutedEventArgs e)
        {
            System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            var source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                var transformToDevice = source.CompositionTarget.TransformFromDevice;
                var corner = transformToDevice.Transform(new Point(workingArea.Right, workingArea.Bottom));
                this.Left = corner.X - this.Width - 20;
                this.Top = corner.Y - this.Height - 20;
            }
        }

        private void StartTimer(int duration = 6)
        {
            // The duration is in whole seconds, so the default gives a six-second interval.
            _timer.Interval = new TimeSpan(0, 0, duration);
            _timer.Tick += _timer_Tick;
            _timer.Start();
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            // Stopping the timer and removing the handler makes each StartTimer call fire only
            // once.
            _timer.Tick -= _timer_Tick;

            // After the close button has closed the window, nothing is left to animate.
            if (!IsShowing) return;

            // Only a target value is given, so the fade runs from the current opacity down to 0.
            DoubleAnimation da = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(250)));
            da.Completed += (s, args) =>
            {
                IsShowing = false;
                Close();
            };
            BeginAnimation(OpacityProperty, da);
        }

        /// <summary>
        /// This method hides Window.Show. The constructors call this version, so every notification
        /// gets the fade-in and the auto-close timer.
        /// </summary>
        private void Show()
        {
            if (IsShowing) return;

            IsShowing = true;
            base.Show();
            DoubleAnimation da = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(250)));
            BeginAnimation(OpacityProperty, da);
            StartTimer();
        }

        private void CloseNotification_Click(object sender, RoutedEventArgs e)
        {
            IsShowing = false;
            Close();
        }

        private void Window_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Losing capture turns the countdown back on after the pause set in
            // Window_GotMouseCapture.
            _timer.IsEnabled = true;
        }

        private void Window_GotMouseCapture(object sender, MouseEventArgs e)
        {
            _timer.IsEnabled = false;
        }

    }

}
