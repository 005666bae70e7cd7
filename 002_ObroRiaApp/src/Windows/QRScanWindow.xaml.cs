/*
 * Watches the part of the screen under this window for a QR code once a second. On load it runs
 * the view model's load command, listens for ShouldClose, starts the timer and opens the chomp
 * sound. Each tick captures the window's screen rectangle and decodes it with ZXing. Text that the
 * view model accepts plays the chomp storyboard and sound, then hands the text to
 * OTPScannedListener and closes. Rejected text turns the border red, and finding no QR code turns
 * it white. Closing stops the timer and gives the listener an empty string unless the chomp path
 * has already cleared it.
 */
using ZXing;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;
using System.ComponentModel;
using ObroRia.App.Win32Helpers;
using ObroRia.ViewModels.Windows;

namespace ObroRia.App.Windows
{
    /// <summary>
    /// Interaction logic for QRScanWindow.xaml
    /// </summary>
    public partial class QRScanWindow : Window
    {
        /// <summary>
        /// Hex colours parsed into the WindowBorder brush when the window is activated or
        /// deactivated.
        /// </summary>
        protected static readonly string ActiveBorderColour = "#50bbff";
        protected static readonly string InactiveBorderColour = "#d3d3d3";
        /// <summary>
        /// This is null when DataContext is not a QRScanWindowViewModel. The handlers use it
        /// without a check, so DataContext must be set before Loaded.
        /// </summary>
        private QRScanWindowViewModel ViewModel => DataContext as QRScanWindowViewModel;
        private readonly BarcodeReader barcodeReader = new BarcodeReader();
        private readonly DispatcherTimer timer;

        private readonly MediaPlayer ChompMediaPlayer = new MediaPlayer() { Volume = 1 };

        /// <summary>
        /// Gets the unescaped QR text after the chomp animation, or an empty string when the window
        /// closes without a successful scan.
        /// </summary>
        public Action<string> OTPScannedListener;

        public QRScanWindow()
        {
            InitializeComponent();

            timer = new DispatcherTimer(DispatcherPriority.Normal)
            {
                Interval = TimeSpan.FromSeconds(1),
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.LoadCommand.Execute(null);

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Set up a timer to capture the window's entire content and decode QR codes if any were found
            timer.Tick += Timer_Tick;
            timer.Start();

            ChompMediaPlayer.Open(new System.Uri("Assets/Sounds/remem-chomp.mp3", UriKind.Relative));
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.ShouldClose))
            {
                if (ViewModel.ShouldClose)
                {
                    Close();
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            User32.RECT windowRect;
            // GetWindowRect gives the outer window bounds in screen pixels. For example, Left 100
            // and Right 500 give a capture width of 400.
            User32.GetWindowRect(helper.Handle, out windowRect);
            
            System.Drawing.Size size = new System.Drawing.Size(windowRect.Right - windowRect.Left, windowRect.Bottom - windowRect.Top);

            using (var bitmap = new Bitmap(size.Width, size.Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    // This copies the screen pixels at the window's position, so whatever shows on
                    // screen in that rectangle is what gets decoded.
                    graphics.CopyFromScreen(new System.Drawing.Point(windowRect.Left, windowRect.Top), System.Drawing.Point.Empty, size);
                }

                var barcodeResult = barcodeReader.Decode(bitmap);
                // Decode returns null when it finds nothing. Other barcode formats and empty text
                // go the same way as no result.
                if (barcodeResult != null && barcodeResult.BarcodeFormat == BarcodeFormat.QR_CODE && !string.IsNullOrEmpty(barcodeResult.Text))
                {
                    // Percent-escapes are decoded before validation, so "%20" becomes a space.
                    string contents = Uri.UnescapeDataString(barcodeResult.Text);

                    var validContents = ViewModel.validateQRScan(contents);
                    if (validContents)
                    {
                        PlayChompAnimation(contents);
                    }
                    else
                    {
                        ViewModel.BorderColor = "Red";
                    }
                }
                else
                {
                    ViewModel.BorderColor = "White";
                }
            }
        }

        private void PlayChompAnimation(string otpUrl)
        {
            // The Completed handler is added on each call, with the storyboard taken from the
            // window's resources.
            Storyboard story = (Storyboard)TryFindResource("BearChompAnimation");
            story.Completed += (s, e) =>
            {
                OTPScannedListener?.Invoke(otpUrl);
                // Clearing the listener after the call means the Closing handler does not send it
                // a second, empty value.
                OTPScannedListener = null;
                Close();
            };
            story.Begin();
            ChompMediaPlayer.Play();
        }

        protected void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Follows the user's primary mouse button, which button events report as Left even when
            // the left and right buttons are swapped.
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove moves the borderless window while the primary button is held.
                DragMove();
            }
        }

        protected void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected void Window_Activated(object sender, EventArgs e)
        {
            // A new BrushConverter parses the hex string on every activation.
            WindowBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(ActiveBorderColour);
        }

        protected void Window_Deactivated(object sender, EventArgs e)
        {
            WindowBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(InactiveBorderColour);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Stopping the timer here means no screen capture runs after closing begins.
            timer.Stop();
            OTPScannedListener?.Invoke("");
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Runs the view model's unload step and removes the PropertyChanged handler added in
            // Window_Loaded.
            ViewModel.UnloadCommand.Execute(null);
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }
}
