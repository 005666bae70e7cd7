/*
 * Holds the image, optional video and text for one share action as bindable properties. Each
 * setter raises a change notification only when the new value differs from the stored one.
 */
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.DisplayModels
{
    public class SocialShareItem : ObroRiaViewModel
    {
        #region Bindable Properties
        private string _imagePath;
        public string ImagePath
        {
            get => _imagePath;
            set
            {
                if (value != _imagePath)
                {
                    _imagePath = value;
                    RaisePropertyChanged(nameof(ImagePath));
                }
            }
        }
        private string _videoPath;
        public string VideoPath
        {
            get => _videoPath;
            set
            {
                if (value != _videoPath)
                {
                    _videoPath = value;
                    RaisePropertyChanged(nameof(VideoPath));
                }
            }
        }
        private string _tweetText;
        public string TweetText
        {
            get => _tweetText;
            set
            {
                if (value != _tweetText)
                {
                    _tweetText = value;
                    RaisePropertyChanged(nameof(TweetText));
                }
            }
        }
        #endregion
        public SocialShareItem(string imagePath, string tweetText)
        {
            ImagePath = imagePath;
            TweetText = tweetText;
        }
        /// <summary>
        /// Chains to the two-argument constructor first, then sets VideoPath; with the other
        /// constructor VideoPath stays null.
        /// </summary>
        public SocialShareItem(string imagePath, string videoPath, string tweetText): this(imagePath, tweetText)
        {
            VideoPath = videoPath;
        }
    }
}
