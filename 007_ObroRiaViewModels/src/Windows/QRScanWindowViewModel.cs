/*
 * Backs a QR scan window. It checks scanned text by asking the OTP service to generate a code from
 * it and shows an instruction or error message tied to the border colour. It also asks the window
 * to close when the vault locks. The constructor sets the border to White so the window opens with
 * the instructions, and the lock handler is attached only between load and unload.
 */
using GalaSoft.MvvmLight.Views;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;
using System;
using ObroRia.ViewModels.Resources;

namespace ObroRia.ViewModels.Windows
{
    public class QRScanWindowViewModel : ObroRiaViewModel
    {
        private bool _shouldClose = false;

        private string _detail;

        private string _borderColor = null;

        private IOTPService OTPService { get; }

        private IVaultService VaultService { get; }

        /// <summary>
        /// Set to true only by the lock handler, through the private setter.
        /// </summary>
        public bool ShouldClose
        {
            get { return _shouldClose; }
            private set
            {
                if (value != _shouldClose)
                {
                    _shouldClose = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string Detail
        {
            get { return _detail; }
            private set
            {
                if (value != _detail)
                {
                    _detail = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string BorderColor
        {
            get { return _borderColor; }
            // Also notifies ScanMessage, because that text is derived from the border colour.
            set
            {
                if (value != _borderColor)
                {
                    _borderColor = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => ScanMessage);
                }
            }
        }

        public string ScanMessage
        {
            get
            {
                // Exact, case-sensitive match: only "White" gives the instructions, and any other
                // value, null included, shows the invalid-QR text. Example: BorderColor "Red"
                // yields InvalidQR.
                if(_borderColor == "White")
                {
                    return Strings.ScanQRPopupInstructions;
                }
                else
                {
                    return Strings.InvalidQR;
                }
            }
        }

        public QRScanWindowViewModel(
            IOTPService otpService,
            IVaultService vaultService)
        {
            OTPService = otpService;
            VaultService = vaultService;

            BorderColor = "White";
        }

        /// <summary>
        /// A scan counts as valid when the OTP service returns a non-empty code for it; this method
        /// changes neither BorderColor nor Detail.
        /// </summary>
        public bool validateQRScan(string value)
        {
            var result = OTPService.GenerateOTP(value);
            return !string.IsNullOrEmpty(result);
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();

            // Paired with the removal in unload, so an unloaded window stops receiving lock
            // events.
            VaultService.VaultLocked += VaultService_VaultLocked;
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();

            VaultService.VaultLocked -= VaultService_VaultLocked;
        }

        private void VaultService_VaultLocked(object sender, EventArgs e)
        {
            // Once set, nothing here resets it to false.
            this.ShouldClose = true;
        }
    }
}
