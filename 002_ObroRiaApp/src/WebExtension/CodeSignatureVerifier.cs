using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace ObroRia.App.WebExtension
{
    /// <summary>
    /// Checks who is on the other end of a loopback connection to the extension proxy: the
    /// process that owns the client's TCP port must be an executable with a valid Authenticode
    /// signature. The browser name is that executable's file name, e.g. "chrome.exe".
    /// </summary>
    internal static class CodeSignatureVerifier
    {
        /// <summary>
        /// port is the client's local port of a connection to this machine. Throws
        /// InvalidOperationException when no process owns it or its executable can't be read.
        /// </summary>
        public static bool VerifyClientSignature(int port, out X509Certificate certificate, out string browserName)
        {
            certificate = null;
            browserName = null;

            int processId = FindOwningProcess(port);
            string path;
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    path = process.MainModule.FileName;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is Win32Exception || e is InvalidOperationException)
            {
                throw new InvalidOperationException($"No readable process owns port {port}", e);
            }

            browserName = Path.GetFileName(path);

            try
            {
                certificate = X509Certificate.CreateFromSignedFile(path);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // The file carries no signature.
                return false;
            }

            return IsSignatureTrusted(path);
        }

        #region TCP table

        private const int AF_INET = 2;
        private const int TCP_TABLE_OWNER_PID_ALL = 5;
        private const uint ERROR_INSUFFICIENT_BUFFER = 122;

        [StructLayout(LayoutKind.Sequential)]
        private struct MIB_TCPROW_OWNER_PID
        {
            public uint state;
            public uint localAddr;
            public uint localPort;
            public uint remoteAddr;
            public uint remotePort;
            public uint owningPid;
        }

        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref int pdwSize, bool bOrder, int ulAf, int tableClass, uint reserved);

        private static int FindOwningProcess(int port)
        {
            int size = 0;
            uint result = GetExtendedTcpTable(IntPtr.Zero, ref size, false, AF_INET, TCP_TABLE_OWNER_PID_ALL, 0);
            if (result != 0 && result != ERROR_INSUFFICIENT_BUFFER)
            {
                throw new InvalidOperationException($"The TCP table could not be read ({result})");
            }

            IntPtr table = Marshal.AllocHGlobal(size);
            try
            {
                result = GetExtendedTcpTable(table, ref size, false, AF_INET, TCP_TABLE_OWNER_PID_ALL, 0);
                if (result != 0)
                {
                    throw new InvalidOperationException($"The TCP table could not be read ({result})");
                }

                int rows = Marshal.ReadInt32(table);
                IntPtr row = table + sizeof(int);
                int rowSize = Marshal.SizeOf(typeof(MIB_TCPROW_OWNER_PID));
                for (int i = 0; i < rows; i++, row += rowSize)
                {
                    var entry = (MIB_TCPROW_OWNER_PID)Marshal.PtrToStructure(row, typeof(MIB_TCPROW_OWNER_PID));
                    // Ports are stored in network byte order in the low 16 bits.
                    int localPort = (ushort)IPAddress.NetworkToHostOrder((short)entry.localPort);
                    if (localPort == port && new IPAddress(entry.localAddr).Equals(IPAddress.Loopback))
                    {
                        return (int)entry.owningPid;
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(table);
            }

            throw new InvalidOperationException($"No process owns port {port}");
        }

        #endregion

        #region Authenticode

        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_STATEACTION_VERIFY = 1;
        private const uint WTD_STATEACTION_CLOSE = 2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WINTRUST_FILE_INFO
        {
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            public string pcwszFilePath;
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class WINTRUST_DATA
        {
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            public uint dwUIChoice = WTD_UI_NONE;
            public uint fdwRevocationChecks = WTD_REVOKE_NONE;
            public uint dwUnionChoice = WTD_CHOICE_FILE;
            public IntPtr pFile;
            public uint dwStateAction = WTD_STATEACTION_VERIFY;
            public IntPtr hWVTStateData = IntPtr.Zero;
            public IntPtr pwszURLReference = IntPtr.Zero;
            public uint dwProvFlags = 0;
            public uint dwUIContext = 0;
            public IntPtr pSignatureSettings = IntPtr.Zero;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, WINTRUST_DATA pWVTData);

        private static bool IsSignatureTrusted(string path)
        {
            var fileInfo = new WINTRUST_FILE_INFO { pcwszFilePath = path };
            IntPtr filePointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            try
            {
                Marshal.StructureToPtr(fileInfo, filePointer, false);
                var data = new WINTRUST_DATA { pFile = filePointer };
                int result = WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, data);

                // The verification state is released whatever the outcome.
                data.dwStateAction = WTD_STATEACTION_CLOSE;
                WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, data);

                return result == 0;
            }
            finally
            {
                Marshal.DestroyStructure(filePointer, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(filePointer);
            }
        }

        #endregion
    }
}
