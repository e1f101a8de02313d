/*
 * Binds MobileDevice's notification, connection, pairing, session and service calls, plus
 * CoreFoundation's string and release calls. Wrappers that take a service name build a CFString,
 * pass it to the native call and release it in a finally block. Connection handles travel as long
 * in the public API and are turned back into IntPtr on each call, while pointer-sized native
 * results are narrowed to int. GetDeviceIdentifier copies the device's CFString identifier into a
 * .NET string, and GetXmlFileData turns a property list file into XML bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ToolsHelper.Plist;

namespace IPhoneConnector
{
    /// <summary>
    /// P/Invokes into Apple's MobileDevice and CoreFoundation libraries. Service names go over as CFStrings,
    /// so the calls taking a name are managed wrappers that build and release the CFString.
    /// </summary>
    public static class AppleMobileDeviceAPI
    {
        private const string MobileDeviceDll = "iTunesMobileDevice.dll";
        private const string CoreFoundationDll = "CoreFoundation.dll";
        /// <summary>
        /// Used both to create and to read CFStrings, so it has to agree with the Encoding.UTF8
        /// bytes built in CreateCFString and decoded in GetDeviceIdentifier.
        /// </summary>
        private const uint kCFStringEncodingUTF8 = 0x08000100;

        /// <summary>
        /// Cdecl matches the native side, which keeps only a function pointer. The caller must keep
        /// the delegate instance referenced for as long as the subscription lasts.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeviceNotificationCallback(IntPtr info, IntPtr cookie);

        #region MobileDevice

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceNotificationSubscribe(DeviceNotificationCallback callback, uint unused0, uint unused1, uint cookie, out IntPtr notification);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceNotificationUnsubscribe(IntPtr notification);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceConnect(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceDisconnect(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceIsPaired(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDevicePair(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceValidatePairing(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStartSession(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStopSession(IntPtr device);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AMDeviceCopyDeviceIdentifier(IntPtr device);

        /// <summary>
        /// The private natives from here on take a CFString name or return a pointer-sized value.
        /// The public wrappers of the same name below build the string and do the int or long
        /// conversion.
        /// </summary>
        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceStartService")]
        private static extern int AMDeviceStartServiceNative(IntPtr device, IntPtr serviceName, ref IntPtr service, IntPtr unknown);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDeviceSecureStartService")]
        private static extern int AMDeviceSecureStartServiceNative(IntPtr device, IntPtr serviceName, IntPtr options, ref IntPtr connection);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDServiceConnectionCreate")]
        private static extern IntPtr AMDServiceConnectionCreateNative(IntPtr service, IntPtr unknown0, IntPtr unknown1);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDServiceConnectionGetSocket")]
        private static extern int AMDServiceConnectionGetSocketNative(IntPtr connection);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDServiceConnectionGetSecureIOContext")]
        private static extern IntPtr AMDServiceConnectionGetSecureIOContextNative(IntPtr connection);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionInvalidate(IntPtr connection);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDServiceConnectionSend")]
        private static extern IntPtr AMDServiceConnectionSendNative(IntPtr connection, byte[] buffer, UIntPtr length);

        [DllImport(MobileDeviceDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AMDServiceConnectionReceive")]
        private static extern IntPtr AMDServiceConnectionReceiveNative(IntPtr connection, byte[] buffer, UIntPtr length);

        public static int AMDeviceStartService(IntPtr device, string serviceName, ref IntPtr service, IntPtr unknown)
        {
            // Created before the try, so if creation itself throws there is nothing to release.
            IntPtr name = CreateCFString(serviceName);
            try
            {
                return AMDeviceStartServiceNative(device, name, ref service, unknown);
            }
            finally
            {
                // Runs on success, on a nonzero result and when the native call throws, so the
                // CFString is never left allocated.
                CFRelease(name);
            }
        }

        public static int AMDeviceSecureStartService(IntPtr device, string serviceName, int options, ref long connection)
        {
            IntPtr name = CreateCFString(serviceName);
            try
            {
                IntPtr conn = IntPtr.Zero;
                // The int options go over as a pointer-sized value, so 0 passes a null pointer.
                int result = AMDeviceSecureStartServiceNative(device, name, new IntPtr(options), ref conn);
                // Copied out even when result is nonzero, so connection holds whatever the native
                // call left in conn, which is zero if nothing was written.
                connection = conn.ToInt64();
                return result;
            }
            finally
            {
                CFRelease(name);
            }
        }

        public static int AMDServiceConnectionCreate(IntPtr service, IntPtr unknown0, IntPtr unknown1)
        {
            return AMDServiceConnectionCreateNative(service, unknown0, unknown1).ToInt32();
        }

        public static int AMDServiceConnectionGetSocket(long connection)
        {
            // Rebuilds the IntPtr from the long handle that AMDeviceSecureStartService handed out.
            return AMDServiceConnectionGetSocketNative(new IntPtr(connection));
        }

        public static int AMDServiceConnectionGetSecureIOContext(long connection)
        {
            // Collapses the context pointer to a flag: 1 when a secure context exists, 0 when
            // there is none.
            return AMDServiceConnectionGetSecureIOContextNative(new IntPtr(connection)) == IntPtr.Zero ? 0 : 1;
        }

        public static int AMDServiceConnectionSend(long connection, byte[] buffer, int length)
        {
            // The length goes as a native size (4096 becomes UIntPtr 4096), and the pointer-sized
            // return is narrowed to int.
            return AMDServiceConnectionSendNative(new IntPtr(connection), buffer, new UIntPtr((uint)length)).ToInt32();
        }

        public static int AMDServiceConnectionReceive(long connection, byte[] buffer, int length)
        {
            return AMDServiceConnectionReceiveNative(new IntPtr(connection), buffer, new UIntPtr((uint)length)).ToInt32();
        }

        /// <summary>
        /// The device's identifier (serial number / UDID), or "" when it cannot be read.
        /// </summary>
        public static string GetDeviceIdentifier(IntPtr device)
        {
            IntPtr identifier = AMDeviceCopyDeviceIdentifier(device);
            // A null result returns before the try, so CFRelease is never handed a null pointer.
            if (identifier == IntPtr.Zero)
            {
                return "";
            }
            try
            {
                // The identifier plus its terminating zero must fit in 256 bytes.
                // CFStringGetCString returns false when it doesn't, and that yields "".
                byte[] buffer = new byte[256];
                if (!CFStringGetCString(identifier, buffer, new IntPtr(buffer.Length), kCFStringEncodingUTF8))
                {
                    return "";
                }
                // Cuts at the terminating zero, so "ABC\0..." gives length 3 and "ABC". With no
                // zero byte the whole buffer is decoded.
                int length = Array.IndexOf(buffer, (byte)0);
                return Encoding.UTF8.GetString(buffer, 0, length < 0 ? buffer.Length : length);
            }
            finally
            {
                // The copied identifier is released on every path after the null check, including
                // a failed extraction.
                CFRelease(identifier);
            }
        }

        #endregion

        #region CoreFoundation

        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFStringCreateWithCString(IntPtr allocator, byte[] cStr, uint encoding);

        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CFStringGetCString(IntPtr theString, byte[] buffer, IntPtr bufferSize, uint encoding);

        [DllImport(CoreFoundationDll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CFRelease")]
        private static extern void CFReleaseNative(IntPtr obj);

        /// <summary>
        /// Overload for handles carried as long, such as the secure connection handle. The IntPtr
        /// overload below serves pointers kept as IntPtr.
        /// </summary>
        public static void CFRelease(long obj)
        {
            CFReleaseNative(new IntPtr(obj));
        }

        public static void CFRelease(IntPtr obj)
        {
            CFReleaseNative(obj);
        }

        private static IntPtr CreateCFString(string value)
        {
            // The appended "\0" makes the bytes a NUL-terminated C string, which the native call
            // reads up to its terminator. A null value becomes "\0" and so an empty CFString. The
            // caller owns the result and must CFRelease it, as both wrappers above do.
            byte[] bytes = Encoding.UTF8.GetBytes(value + "\0");
            return CFStringCreateWithCString(IntPtr.Zero, bytes, kCFStringEncodingUTF8);
        }

        #endregion

        /// <summary>
        /// The property list in the file (XML or binary) as XML plist bytes, or null when it cannot be read.
        /// </summary>
        public static byte[] GetXmlFileData(string path)
        {
            try
            {
                // Reads the file into a plist object, writes that back out as XML text and encodes
                // the text as UTF-8.
                return Encoding.UTF8.GetBytes(PListReadWrite.writeXml(PListReadWrite.readPlist(path)));
            }
            catch (Exception)
            {
                // Any failure in reading, parsing or writing, such as a missing file, ends here as
                // null.
                return null;
            }
        }
    }
}
