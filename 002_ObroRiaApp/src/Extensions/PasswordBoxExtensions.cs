/*
 * Copies a PasswordBox's secure password into a DisposableString through a native buffer that is
 * zeroed and freed right after the copy.
 */
using System.Runtime.InteropServices;
using System.Windows.Controls;
using ObroRia.Common;

namespace ObroRia.App.Extensions
{
    public static class PasswordBoxExtensions
    {
        public static DisposableString DisposablePassword(this PasswordBox passwordBox)
        {
            var passwordPointer = Marshal.SecureStringToGlobalAllocUnicode(passwordBox.SecurePassword);
            DisposableString disposablePassword = DisposableString.DisposableStringFromPtrToUTF16String(passwordPointer);
            Marshal.ZeroFreeGlobalAllocUnicode(passwordPointer);

            // A null result from the native conversion switches to reading the plain Password
            // string, which is copied in and then made read-only.
            if (disposablePassword == null)
            {
                // Fallback to the standard insecure method, no way around this
                var passwordString = passwordBox.Password;
                disposablePassword = new DisposableString(passwordString.Length);
                disposablePassword.CopyFromArray(passwordString.ToCharArray());
                disposablePassword.MakeReadOnly();
            }

            return disposablePassword;
        }
    }
}
