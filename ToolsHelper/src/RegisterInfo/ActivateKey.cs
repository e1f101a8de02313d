using System;
using System.Runtime.InteropServices;

namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// Checks a licence key through the licence module iActivate.dll; the key format is known only
    /// to that module.
    /// </summary>
    public class ActivateKey
    {
        // 验证注册码
        [DllImport("iActivate.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Activate(string registerKey, char id1, char id2);

        [DllImport("iActivate.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Verify(string registerKey, char id1, char id2);

        /// <summary>
        /// Verifies a stored key for the product ids key1/key2. Throws when the module cannot be
        /// loaded or gives no result.
        /// </summary>
        public KeyState VerifyKey(char key1, char key2, string registerKey)
        {
            IntPtr ptr = Verify(registerKey, key1, key2);
            return (KeyState)Marshal.PtrToStructure(ptr, typeof(KeyState));
        }
    }
}
