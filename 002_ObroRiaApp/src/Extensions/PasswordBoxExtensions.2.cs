using ObroRia.Common;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace ObroRia.App.Extensions
{
	public static class PasswordBoxExtensions
	{
		/// <summary>
		/// Provides the password in a built-in <see cref="PasswordBoxExtensions"/>.
		/// This eases the process of code within different layers operating on the password, without
		/// copying the password, until the Service layer has to deal with constructing the <see cref="System.Security.SecureString"/> that
		/// protects the passwords inside the AppDomain.
		/// </summary>
		/// <returns>A non-settable <see cref="DisposableString"/></returns>
		public static DisposableString DisposablePassword(this PasswordBox passwordBox)
		{
			// The PasswordBox exposes a SecureString, so we'll create a copy of this SecureString within a DisposableString object for usage
			System.IntPtr passwordBSTR = Marshal.SecureStringToGlobalAllocUnicode(passwordBox.SecurePassword);
			// The copy must happen before ZeroFreeGlobalAllocUnicode below, which zeroes and frees
			// the buffer being read.
			DisposableString passwordDS = DisposableString.DisposableStringFromPtrToUTF16String(passwordBSTR);

			// Once we copy the password inside the DisposableString, and it is immutable, we can discard our unmanaged copy.
			Marshal.ZeroFreeGlobalAllocUnicode(passwordBSTR);

			// If the password could not be copied to DisposableString (.NETCore), we'll fallback to the PasswordBox.Password
			// and create a new DisposableString object this way.
			// This is not as secure, since the PasswordBox.Password string will live in the managed AppDomain Heap until garbage
			// collected, but both methods are not guaranteed bulletproof protection anyways.
			if (passwordDS == null)
			{
				// The reason we're not accessing this from the beginning is that it's possible (I think) for a memory dump to capture the string value
				// before the garbage collector has had a chance to remove it from the managed heap.
				string plainPassword = passwordBox.Password;

				// We'll create a copy, similar to above
				passwordDS = new DisposableString(plainPassword.Length);
				// The buffer is sized from the plain string's length, so the char array fills it
				// exactly.
				passwordDS.CopyFromArray(plainPassword.ToCharArray());
				// This fallback is made read-only so it returns the same immutable kind of copy as
				// the path above.
				passwordDS.MakeReadOnly();
			}

			// The caller owns the returned DisposableString and is responsible for disposing it.
			return passwordDS;
		}
	}
}
