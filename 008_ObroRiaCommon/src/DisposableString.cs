using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObroRia.Common
{
    /// <summary>
    /// Secret text (a password or a key) held in a char array that is wiped when the object is
    /// disposed, so the secret does not linger in a managed string.
    /// </summary>
    public sealed class DisposableString : IDisposable
    {
        private char[] _chars;

        public DisposableString() : this(0)
        {
        }

        public DisposableString(int length)
        {
            _chars = new char[length];
        }

        /// <summary>Takes UTF-8 bytes; the array is wiped once decoded.</summary>
        public DisposableString(byte[] utf8)
        {
            _chars = Encoding.UTF8.GetChars(utf8);
            Array.Clear(utf8, 0, utf8.Length);
        }

        public int Length => _chars.Length;

        public bool IsReadOnly { get; private set; }

        public void MakeReadOnly() => IsReadOnly = true;

        /// <summary>Copies the characters in; the string grows or shrinks to their length.</summary>
        public void CopyFromArray(char[] chars)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("The string is read-only.");
            }

            Wipe();
            _chars = new char[chars.Length];
            Array.Copy(chars, _chars, chars.Length);
        }

        /// <summary>A copy of the characters; the caller should clear it after use.</summary>
        public char[] GetChars() => (char[])_chars.Clone();

        public DisposableString Copy()
        {
            var copy = new DisposableString(_chars.Length);
            Array.Copy(_chars, copy._chars, _chars.Length);
            return copy;
        }

        /// <summary>
        /// Writes the text as NUL-terminated UTF-8 into memory from AllocHGlobal and returns the
        /// size written, terminator included; the caller zeroes and frees it.
        /// </summary>
        public int CopyToUnmanagedMemory(out IntPtr pointer)
        {
            var bytes = Encoding.UTF8.GetBytes(_chars);
            var length = bytes.Length + 1;
            pointer = Marshal.AllocHGlobal(length);
            Marshal.Copy(bytes, 0, pointer, bytes.Length);
            Marshal.WriteByte(pointer, bytes.Length, 0);
            Array.Clear(bytes, 0, bytes.Length);
            return length;
        }

        public static void ZeroUnmanagedMemory(IntPtr pointer, int length)
        {
            if (pointer == IntPtr.Zero)
            {
                return;
            }

            for (var i = 0; i < length; i++)
            {
                Marshal.WriteByte(pointer, i, 0);
            }
        }

        /// <summary>Reads a NUL-terminated UTF-16 string; null when the pointer is null.</summary>
        public static DisposableString DisposableStringFromPtrToUTF16String(IntPtr pointer)
        {
            if (pointer == IntPtr.Zero)
            {
                return null;
            }

            var length = 0;
            while (Marshal.ReadInt16(pointer, length * 2) != 0)
            {
                length++;
            }

            var result = new DisposableString(length);
            for (var i = 0; i < length; i++)
            {
                result._chars[i] = (char)Marshal.ReadInt16(pointer, i * 2);
            }

            result.MakeReadOnly();
            return result;
        }

        public static bool operator ==(DisposableString a, DisposableString b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (a is null || b is null || a._chars.Length != b._chars.Length)
            {
                return false;
            }

            var difference = 0;
            for (var i = 0; i < a._chars.Length; i++)
            {
                difference |= a._chars[i] ^ b._chars[i];
            }

            return difference == 0;
        }

        public static bool operator !=(DisposableString a, DisposableString b) => !(a == b);

        public override bool Equals(object obj) => obj is DisposableString other && this == other;

        public override int GetHashCode() => _chars.Length;

        private void Wipe() => Array.Clear(_chars, 0, _chars.Length);

        public void Dispose()
        {
            Wipe();
            _chars = new char[0];
        }
    }
}
