using ObroRia.ViewModels.Client.Login;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using WPFMediaKit.DirectShow.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;
using ZXing;

namespace ObroRia.App.Pages.Client.Login
{
    public partial class QRChompPage : Page
    {
        private readonly BarcodeReader barcodeReader = new BarcodeReader();

        private System.Timers.Timer timer;
        private int timerTicks;

        /// <summary>
        /// At 500 ms per tick, 60 ticks is about 30 seconds. The check is "greater than", so the
        /// box first shows on tick 61 (about 30.5 s), is set again on every later tick, and
        /// scanning continues.
        /// </summary>
        private const int FailureTimeoutTicks = 60;

        private QRChompViewModel ViewModel => DataContext as QRChompViewModel;

        private readonly MediaPlayer ChompMediaPlayer = new MediaPlayer
        {
            Volume = 1f,
        };

        public QRChompPage()
        {
            InitializeComponent();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            this.CameraCapture.Close();
            StopTimer();
        }

        private void CameraCapture_MediaFailed(object sender, MediaFailedEventArgs e)
        {
            // There is a potential deadlock here where we open the app but cancel out of the initial camera access prompot.
            // For unknown reasons, opening the page and accepting the access prompt deadlocks even on a simple InvokeAsync call.
            // The breakpoint here is reached, with invoke taking sync and async results when the prompt is then accepted.
            Dispatcher.Invoke(ShowFailureBox);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Loaded();

            // https://stackoverflow.com/questions/25464048/wpf-how-to-connect-to-a-specific-webcam

            var captureDevices = MultimediaUtil.VideoInputDevices;

            // Show a descriptive page to the user instead of throwing
            if (!captureDevices.Any())
            {
                // Without a source, MediaOpened never fires and the timer never starts, so the
                // timeout cannot show the box. It is shown here directly.
                ShowFailureBox();
                return;
            }

            CameraCapture.VideoCaptureSource = captureDevices.First().Name;

            ChompMediaPlayer.Open(new Uri("Assets/Sounds/remem-chomp.mp3", UriKind.Relative));
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread. Invoke moves the counter and the rendering of
            // CameraCapture onto the UI thread, so timerTicks is only ever touched there.
            Dispatcher.Invoke(() =>
            {
                timerTicks++;

                if (timerTicks > FailureTimeoutTicks)
                {
                    ShowFailureBox();
                }

                ScanQRCode();
            });
        }

        private void ShowFailureBox()
        {
            FailureBox.Visibility = Visibility.Visible;
        }

        private void ScanQRCode()
        {
            // Getting actual capture size here or else we get the margin included in the bitmap
            var root = new RenderTargetBitmap((int)CameraCapture.ActualWidth, (int)CameraCapture.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            root.Render(CameraCapture);

            // 236, 166, 324, 324
            // Cropping for device conditions compensating for inconsistent scaling.
            var crop = new CroppedBitmap(root, new Int32Rect(236, 166, 324, 324));

            var stream = new MemoryStream();

            var encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(crop));
            encoder.Save(stream);

            var processedBitmap = new Bitmap(stream);
            var result = barcodeReader.Decode(processedBitmap);

            if (result != null && result.BarcodeFormat == BarcodeFormat.QR_CODE && !string.IsNullOrEmpty(result.Text))
            {
                if (this.ViewModel.Chomp(result.Text))
                {
                    // Stopping the camera and timer before the animation keeps a later tick from
                    // scanning and calling Chomp again.
                    this.CameraCapture.Stop();
                    StopTimer();
                    AnimateChomp();
                }
            }
        }

        private void CameraCapture_MediaOpened(object sender, RoutedEventArgs e)
        {
            StartTimer();
        }

        private void CameraCapture_MediaClosed(object sender, RoutedEventArgs e)
        {
            StopTimer();
        }

        private void StartTimer()
        {
            timer = new System.Timers.Timer
            {
                Interval = 500,
                AutoReset = true,
            };

            timer.Elapsed += Timer_Elapsed;

            timer.Start();
        }

        private void StopTimer()
        {
            // Null-safe, so repeated calls from MediaClosed, Unloaded and a successful scan are
            // harmless.
            timer?.Stop();

            timer?.Dispose();

            timer = null;
        }

        private void AnimateChomp()
        {
            var animation = (Storyboard)TryFindResource("BearChompAnimation");

            // Navigation waits until the animation ends. The sound plays alongside it.
            animation.Completed += (s, e) => { this.ViewModel.ContinueCommand.Execute(null); };

            animation.Begin();
            ChompMediaPlayer.Play();
        }
    }
}
