/*
 * Shows a browser extension pairing request as a six-slot token display plus the browser's name,
 * and reports the user's verdict back through the request's callback. TokenParts is created once
 * with six single spaces and updated in place, so bound views see item replacements rather than a
 * new collection.
 */
using System.Collections.ObjectModel;
using ObroRia.Models.WebExtension;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Verification
{
    public class VerificationCodeViewModel : ObroRiaViewModel
    {
        private static readonly int TOKEN_LENGTH = 6;

        private ExtensionPairRequest _pairRequest { get; set; }

        public ExtensionPairRequest PairRequest
        {
            get
            {
                return _pairRequest;
            }
            set
            {
                // A new request refreshes BrowserName and copies in its token; value.Token is read
                // unchecked, so assigning null over an existing request, or a request with a null
                // token, throws.
                if (value != PairRequest)
                {
                    _pairRequest = value;
                    RaisePropertyChanged(() => BrowserName);
                    UpdateToken(value.Token);
                }
            }
        }

        public string BrowserName
        {
            get
            {
                // Falls back to a localized generic label when there is no request or it has no
                // browser name.
                if (!string.IsNullOrEmpty(PairRequest?.BrowserName))
                {
                    return PairRequest.BrowserName;
                }
                return Strings.YourBrowser;
            }
        }

        public ObservableCollection<string> TokenParts { get; }

        public VerificationCodeViewModel() : base()
        {
            TokenParts = new ObservableCollection<string>();
            for (int i = 0; i < TOKEN_LENGTH; i++)
            {
                TokenParts.Add(" ");
            }
        }

        private void UpdateToken(string token)
        {
            // Tokens of any other length leave the previous characters shown. Example: "482913"
            // fills the six slots with "4", "8", "2", "9", "1", "3".
            if (token.Length == TOKEN_LENGTH)
            {
                for (int i = 0; i < TOKEN_LENGTH; i++)
                {
                    TokenParts[i] = token.Substring(i, 1);
                }
            }
        }

        /// <summary>
        /// Both verdict methods need PairRequest to be set; a missing callback is simply skipped.
        /// </summary>
        public void TokenInvalid()
        {
            PairRequest.Callback?.Invoke(false);
        }

        public void TokenValid()
        {
            PairRequest.Callback?.Invoke(true);
        }
    }
}
