/*
 * Wraps the native pwmgr library and its companion DLLs for managed callers. The static
 * constructor picks the Win64 or Win32 folder by pointer size, loads each DLL from that folder,
 * and then sets it as the DLL directory. It runs before the first static method of the class is
 * called, and LoadDependencies then calls one probe import per library. Most native calls return
 * an ExternalResult, which callers convert and free through the extension methods. The string
 * overloads copy their text into a zero-terminated UTF-8 buffer, pass its pointer on, and then
 * wipe and free it in a finally block whether the native call returns or throws.
 */
using System;
using System.Runtime.InteropServices;
using ObroRia.Common;

namespace ObroRia.Encryption
{
    public static class Pwmgr
    {
        #region Platform Invokes

        /// <summary>
        /// Bare name shared by every pwmgr import; the runtime looks it up at the first call to
        /// each import, which comes after the static constructor has loaded pwmgr.dll from Libs and
        /// set that folder as the DLL directory.
        /// </summary>
        private const string PWMGR_DLL = "pwmgr.dll";

        /// <summary>
        /// These four probe imports are called only from LoadDependencies, one per library; the
        /// runtime binds each one on its first call.
        /// </summary>
        [DllImport("libsodium", EntryPoint = "fake_libsodium")]
        private static extern bool fake_libsodium();

        [DllImport("libeay32", EntryPoint = "fake_libeay")]
        private static extern bool fake_libeay();

        [DllImport("ssleay32", EntryPoint = "fake_ssleay")]
        private static extern bool fake_ssleay();

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "fake_pwgmr")]
        private static extern bool fake_pwgmr();

        /// <summary>
        /// CharSet.Ansi without ExactSpelling makes the runtime bind to the ANSI form of this
        /// Windows function.
        /// </summary>
        [DllImport(@"kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Returns the module handle, or IntPtr.Zero when the load fails.
        /// </summary>
        [DllImport(@"kernel32.dll")]
        private static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern int SetStdHandle(int device, IntPtr handle);

        /// <summary>
        /// Example: in a 64-bit process IntPtr.Size is 8, so all four DLLs come from Libs/Win64/
        /// and that folder becomes the DLL directory; in a 32-bit process Size is 4 and Libs/Win32/
        /// is used. The three dependency libraries are loaded before pwmgr.dll. SetDllDirectory
        /// comes last, so it only affects loads that happen after these four.
        /// </summary>
        static Pwmgr()
        {
            bool isWin64 = IntPtr.Size == 8;

            LoadLibrary(isWin64 ? "Libs/Win64/libsodium.dll" : "Libs/Win32/libsodium.dll");
            LoadLibrary(isWin64 ? "Libs/Win64/libeay32.dll" : "Libs/Win32/libeay32.dll");
            LoadLibrary(isWin64 ? "Libs/Win64/ssleay32.dll" : "Libs/Win32/ssleay32.dll");
            LoadLibrary(isWin64 ? "Libs/Win64/pwmgr.dll" : "Libs/Win32/pwmgr.dll");
            SetDllDirectory(isWin64 ? "Libs/Win64/" : "Libs/Win32/");
        }

        /// <summary>
        /// Calling a method of this class also triggers the static constructor if it has not run
        /// yet, so the explicit LoadLibrary calls happen before any probe is bound.
        /// </summary>
        public static void LoadDependencies()
        {
            var funcs = new Func<bool>[] {fake_libsodium, fake_libeay, fake_ssleay, fake_pwgmr};
            // Each call makes the runtime resolve that import's library. Any exception, such as a
            // missing library or entry point, is caught and dropped so that the remaining probes
            // still run.
            foreach (var func in funcs)
                try
                {
                    func();
                }
                catch (Exception)
                {
                }
        }

        /// <summary>
        /// Releases a result pointer returned by the native calls. The extension methods call it
        /// only after copying the text out, so a pointer must be freed once and never read
        /// afterwards.
        /// </summary>
        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void free_string(void* s);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void initialise_library();

        /// <summary>
        /// Strings marked LPStr are copied by the marshaller into temporary ANSI buffers for the
        /// call. The passphrase goes as a raw pointer, so the marshaller makes no such copy of it.
        /// </summary>
        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
	    public static extern unsafe ExternalResult init([MarshalAs(UnmanagedType.LPStr)] string keys, byte* passphrase, [MarshalAs(UnmanagedType.LPStr)] string secondary_password);

        /// <summary>
        /// Like every IntPtr overload below, this converts the pointer without copying or freeing
        /// it. The caller owns the passphrase memory, must keep it valid for the whole call, and
        /// releases it afterwards.
        /// </summary>
        public static unsafe ExternalResult init(string keys, IntPtr passphrase, string secondary_password)
        {
            return init(keys, (byte*)passphrase.ToPointer(), secondary_password);
        }

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult check_initialised();

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult wipe_keyring();

        /// <summary>
        /// Cdecl matches the convention of the pwmgr imports, so native code can invoke the
        /// delegate through the pointer it receives.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VaultLockCallback();

        /// <summary>
        /// The marshaller gives native code a function pointer for this delegate. The caller must
        /// keep the delegate referenced for as long as native code may invoke it, because once the
        /// garbage collector reclaims the delegate that pointer is no longer valid.
        /// </summary>
        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void update_vault_lock_callback([MarshalAs(UnmanagedType.FunctionPtr)] VaultLockCallback callback);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ExternalResult generate_keys(byte* passphrase, [MarshalAs(UnmanagedType.LPStr)] string secondary_password, int opslimit, int memlimit);

        /// <summary>
        /// opslimit and memlimit pass through unchanged; the passphrase follows the same ownership
        /// rule as init.
        /// </summary>
        public static unsafe ExternalResult generate_keys(IntPtr passphrase, string secondary_password, int opslimit, int memlimit)
        {
            return generate_keys((byte*)passphrase.ToPointer(), secondary_password, opslimit, memlimit);
        }

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ExternalResult change_passphrase([MarshalAs(UnmanagedType.LPStr)] string keys, byte* passphrase, [MarshalAs(UnmanagedType.LPStr)] string secondary_password, byte* new_passphrase, [MarshalAs(UnmanagedType.LPStr)] string new_secondary_password, int opslimit, int memlimit);

        /// <summary>
        /// Both the current and the new passphrase arrive as caller-owned pointers; neither is
        /// copied or freed here.
        /// </summary>
        public static unsafe ExternalResult change_passphrase(string keys, IntPtr passphrase, string secondary_password, IntPtr new_passphrase, string new_secondary_password, int opslimit, int memlimit)
        {
            return change_passphrase(keys, (byte*)passphrase.ToPointer(), secondary_password, (byte*)new_passphrase.ToPointer(), new_secondary_password, opslimit, memlimit);
        }

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ExternalResult encrypt_data(byte* data, [MarshalAs(UnmanagedType.LPStr)] string item_id);

        public static unsafe ExternalResult encrypt_data(IntPtr data, string item_id)
        {
            return encrypt_data((byte*) data.ToPointer(), item_id);
        }

        /// <summary>
        /// MarshalAsCStr copies data into a fresh UTF-8 buffer with a trailing zero byte. Example:
        /// "abc" gives 3 bytes plus the terminator, so length is 4, and the full 4-byte span is
        /// later handed to ZeroUnmanagedMemory.
        /// </summary>
        public static ExternalResult encrypt_data(string data, string item_id)
        {
            var length = data.MarshalAsCStr(out var dataAsPtr);
            try
            {
                return encrypt_data(dataAsPtr, item_id);
            }
            finally
            {
                // The buffer goes to ZeroUnmanagedMemory before FreeHGlobal, because once freed
                // the memory no longer belongs to this code and must not be written.
                DisposableString.ZeroUnmanagedMemory(dataAsPtr, length);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(dataAsPtr);
            }
        }

        /// <summary>
        /// Both arguments are marshalled by the runtime as ANSI strings, unlike the UTF-8 buffers
        /// the string wrappers in this class build.
        /// </summary>
        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult decrypt_data([MarshalAs(UnmanagedType.LPStr)] string data, [MarshalAs(UnmanagedType.LPStr)] string item_id);
        
        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ExternalResult encrypt_secret_message(byte* message);
        
        /// <summary>
        /// Same buffer lifecycle as encrypt_data(string): copy to UTF-8, call native code, then
        /// zero and free the buffer in finally.
        /// </summary>
        public static unsafe ExternalResult encrypt_secret_message(string message)
        {
            var length = message.MarshalAsCStr(out var dataAsPtr);
            try
            {
                return encrypt_secret_message((byte*) dataAsPtr.ToPointer());
            }
            finally
            {
                DisposableString.ZeroUnmanagedMemory(dataAsPtr, length);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(dataAsPtr);
            }
        }

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult decrypt_secret_message([MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] string message);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult change_keyring_timeout(int timeout);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult generate_password(int length, int digits, int capitals, int symbols);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult generate_passphrase(int number_of_words, [MarshalAs(UnmanagedType.LPStr)] string separator);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult generate_secondary_password();

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult verify_secondary_password([MarshalAs(UnmanagedType.LPStr)] string password);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ExternalResult srp_calculate_verifier([MarshalAs(UnmanagedType.LPStr)] string username, byte* passphrase, [MarshalAs(UnmanagedType.LPStr)] string secondary_password, int opslimit, int memlimit);

        public static unsafe ExternalResult srp_calculate_verifier(string username, IntPtr passphrase, string secondary_password, int opslimit, int memlimit)
        {
            return srp_calculate_verifier(username, (byte*)passphrase.ToPointer(), secondary_password, opslimit, memlimit);
        }

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult srp_calculate_A();

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ExternalResult srp_calculate_m1([MarshalAs(UnmanagedType.LPStr)] string username, byte* passphrase, [MarshalAs(UnmanagedType.LPStr)] string secondary_password, [MarshalAs(UnmanagedType.LPStr)] string srp_salt, [MarshalAs(UnmanagedType.LPStr)] string slow_hash_salt, [MarshalAs(UnmanagedType.LPStr)] string B, int opslimit, int memlimit);

        /// <summary>
        /// srp_salt, slow_hash_salt and B go through the marshaller as text exactly as the caller
        /// supplies them; only the passphrase takes the pointer route.
        /// </summary>
        public static unsafe ExternalResult srp_calculate_m1(string username, IntPtr passphrase, string secondary_password, string srp_salt, string slow_hash_salt, string B, int opslimit, int memlimit)
        {
            return srp_calculate_m1(username, (byte*)passphrase.ToPointer(), secondary_password, srp_salt, slow_hash_salt, B, opslimit, memlimit);
        }

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult srp_verifiy_m2([MarshalAs(UnmanagedType.LPStr)] string m2);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult generate_rsa_keys(int size);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult generate_pkcs12_keys(int size);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult convert_pem_pkcs12([MarshalAs(UnmanagedType.LPStr)] string private_key, [MarshalAs(UnmanagedType.LPStr)] string public_cert);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ExternalResult get_password_strength(byte* password);

        /// <summary>
        /// The password is read through a caller-owned pointer; nothing is allocated or freed here.
        /// </summary>
        public static unsafe ExternalResult get_password_strength(IntPtr password)
        {
            return get_password_strength((byte*)password.ToPointer());
        }

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ExternalResult verify_passphrase([MarshalAs(UnmanagedType.LPStr)] string keys, byte* passphrase, [MarshalAs(UnmanagedType.LPStr)] string secondary_password);

        public static unsafe ExternalResult verify_passphrase(string keys, IntPtr passphrase, string secondary_password)
        {
            return verify_passphrase(keys, (byte*)passphrase.ToPointer(), secondary_password);
        }

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult initialise_transport_nonces([MarshalAs(UnmanagedType.LPStr)] string nonces);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ExternalResult encrypt_transport_message([MarshalAs(UnmanagedType.LPStr)] string transport_key, byte* message, [MarshalAs(UnmanagedType.LPStr)] string label);
        
        /// <summary>
        /// Only the message is copied into a UTF-8 buffer here. The transport key and label are
        /// marshalled by the extern overload as ANSI strings.
        /// </summary>
        public static unsafe ExternalResult encrypt_transport_message([MarshalAs(UnmanagedType.LPStr)] string transport_key, string message, [MarshalAs(UnmanagedType.LPStr)] string label)
        {
            var length = message.MarshalAsCStr(out var dataAsPtr);
            try
            {
                return encrypt_transport_message(transport_key, (byte*)dataAsPtr.ToPointer(), label);
            }
            finally
            {
                DisposableString.ZeroUnmanagedMemory(dataAsPtr, length);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(dataAsPtr);
            }
        }

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult decrypt_transport_message([MarshalAs(UnmanagedType.LPStr)] string transport_key, [MarshalAs(UnmanagedType.LPStr)] string message, [MarshalAs(UnmanagedType.LPStr)] string label);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ExternalResult validate_email(byte* email);

        /// <summary>
        /// The email gets the same treatment as the other string wrappers: a UTF-8 copy that is
        /// wiped and freed once the native call ends.
        /// </summary>
        public static unsafe ExternalResult validate_email(string email)
        {
            var length = email.MarshalAsCStr(out var valueAsPtr);
            try
            {
                return validate_email((byte*)valueAsPtr.ToPointer());
            }
            finally
            {
                DisposableString.ZeroUnmanagedMemory(valueAsPtr, length);
                Marshal.FreeHGlobal(valueAsPtr);
            }
        }

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult generate_otp([MarshalAs(UnmanagedType.LPStr)] string url);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult generate_otp_from_secret([MarshalAs(UnmanagedType.LPStr)] string secret);
        
        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern ExternalResult initialise_public_suffix_list([MarshalAs(UnmanagedType.LPStr)] string path);

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ExternalResult get_host_root(byte* host);

        /// <summary>
        /// The host is copied to UTF-8 and its buffer is wiped and freed in finally whether or not
        /// get_host_root throws.
        /// </summary>
        public static unsafe ExternalResult get_host_root(string host)
        {
            var length = host.MarshalAsCStr(out var valueAsPtr);
            try
            {
                return get_host_root((byte*)valueAsPtr.ToPointer());
            }
            finally
            {
                DisposableString.ZeroUnmanagedMemory(valueAsPtr, length);
                Marshal.FreeHGlobal(valueAsPtr);
            }
        }

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ExternalResult get_host_suffix(byte* host);

        /// <summary>
        /// The same lifecycle as get_host_root, applied to the suffix lookup.
        /// </summary>
        public static unsafe ExternalResult get_host_suffix(string host)
        {
            var length = host.MarshalAsCStr(out var valueAsPtr);
            try
            {
                return get_host_suffix((byte*)valueAsPtr.ToPointer());
            }
            finally
            {
                DisposableString.ZeroUnmanagedMemory(valueAsPtr, length);
                Marshal.FreeHGlobal(valueAsPtr);
            }
        }

        [DllImport(PWMGR_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe ExternalResult check_hosts_match(byte* a, byte* b);

        /// <summary>
        /// Each host gets its own buffer and its own length. Example: "a.com" is 5 bytes, so
        /// aLength is 6; "b.org" likewise gives bLength 6.
        /// </summary>
        public static unsafe ExternalResult check_hosts_match(string a, string b)
        {
            var aLength = a.MarshalAsCStr(out var aAsPtr);
            var bLength = b.MarshalAsCStr(out var bAsPtr);
            try
            {
                return check_hosts_match((byte*)aAsPtr.ToPointer(), (byte*)bAsPtr.ToPointer());
            }
            finally
            {
                // Both buffers are wiped before either one is freed, each with the length returned
                // for it.
                DisposableString.ZeroUnmanagedMemory(aAsPtr, aLength);
                DisposableString.ZeroUnmanagedMemory(bAsPtr, bLength);
                Marshal.FreeHGlobal(aAsPtr);
                Marshal.FreeHGlobal(bAsPtr);
            }
        }

        #endregion
    }
}
