/*
 * Converts native ExternalResult pointers into managed results, and builds the zero-terminated
 * UTF-8 buffers that Pwmgr's string overloads pass in. Each conversion reads the native text and
 * copies it out. Unless freeResult is false, it then releases the pointer with Pwmgr.free_string,
 * so that pointer must not be reused.
 */
using System.Runtime.InteropServices;
using ObroRia.Common;

namespace ObroRia.Encryption
{
    public static class PwmgrExtensionMethods
    {
        /// <summary>
        /// The length is found by scanning to the first zero byte. Example: bytes h, i, 0 give len
        /// 2, so two bytes are copied and decoded as UTF-8. Freeing comes after the copy.
        /// </summary>
        public static unsafe RBResultStruct ToRBResultStruct(this ExternalResult value, bool freeResult = true)
        {
            var final = (byte*)value.result;
            var len = 0;
            while (*final++ != 0)
            {
                len++;
            }

            var array = new byte[len];
            Marshal.Copy(new System.IntPtr(value.result), array, 0, len);

            if (freeResult)
            {
                Pwmgr.free_string(value.result);
            }

            return new RBResultStruct { code = value.code, body = System.Text.Encoding.UTF8.GetString(array)};
        }
        
        public static unsafe RBResultStruct ToRBResultStructAnsi(this ExternalResult value, bool freeResult = true)
        {
            var returnValue = Marshal.PtrToStringAnsi(new System.IntPtr(value.result));
            
            if (freeResult)
            {
                Pwmgr.free_string(value.result);
            }

            return new RBResultStruct { code = value.code, body = returnValue };
        }

        public static unsafe RBSecureResultStruct ToRBSecureResultStruct(this ExternalResult value, bool freeResult = true)
        {
            var final = (byte*)value.result;
            var len = 0;
            while (*final++ != 0)
            {
                len++;
            }

            var array = new byte[len];
            Marshal.Copy(new System.IntPtr(value.result), array, 0, len);

            if (freeResult)
            {
                Pwmgr.free_string(value.result);
            }

            var returnValue = new DisposableString(array);
            returnValue.MakeReadOnly();
            return new RBSecureResultStruct { code = value.code, body = returnValue };
        }

        /// <summary>
        /// Returns the buffer size including the terminator; for example, "é" is 2 UTF-8 bytes, so
        /// the result is 3. The caller frees p with FreeHGlobal.
        /// </summary>
        public static int MarshalAsCStr(this string s, out System.IntPtr p)
        {
            var buffer = System.Text.Encoding.UTF8.GetBytes(s);
            var length = buffer.Length + sizeof (byte); // needed for the null terminating byte
            p = Marshal.AllocHGlobal(length);
            Marshal.Copy(buffer, 0, p, buffer.Length);
            Marshal.WriteByte(p, buffer.Length, 0); // null terminate
            System.Array.Clear(buffer, 0, buffer.Length);
            return length;
        }
    }
}
