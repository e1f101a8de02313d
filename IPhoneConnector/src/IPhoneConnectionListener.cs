/*
 * Keeps one MobileDevice notification subscription and a table of the devices it has set up.
 * StartListen subscribes OnNotification as the native callback. On an arrival, ConnectDevice
 * connects, pairs, validates and tries a session; if it succeeds the device is stored by handle
 * and passed to IPhoneConnected. On a removal the stored device is looked up by handle, and
 * IPhoneDisconnected is raised only when one is found. _lock guards the subscription, and _iphones
 * is locked separately because the callback runs outside _lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ToolsHelper.SysLog;
using IPhoneConnector.Exceptions;

namespace IPhoneConnector
{
    /// <summary>
    /// Listens for device arrival and removal through MobileDevice's notification call,
    /// connects, pairs and starts a session with each device and hands it on to the subscribers.
    /// Events are raised on the notification thread.
    /// </summary>
    public static class IPhoneConnectionListener
    {
        public delegate void FailToConnectHandler(string errorMsgKey);
        public static event FailToConnectHandler FailToConnect;

        public delegate void OpenServiceFaildHandler();
        public static event OpenServiceFaildHandler OpenServiceFaildEvent;

        public delegate void IPhoneConnectedHandler(IPhone iphone);
        public static event IPhoneConnectedHandler IPhoneConnected;

        public delegate void IPhoneDisconnectedHandler(IPhone iphone);
        public static event IPhoneDisconnectedHandler IPhoneDisconnected;

        /// <summary>
        /// Message codes read from the notification info. Any other code is ignored.
        /// </summary>
        private const int ADNCI_MSG_CONNECTED = 1;
        private const int ADNCI_MSG_DISCONNECTED = 2;

        private static object _lock = new object();
        private static IntPtr _notification = IntPtr.Zero;
        /// <summary>
        /// Keeps the delegate handed to native code reachable. If only a local held it, the GC
        /// could collect it while the subscription still calls it.
        /// </summary>
        private static AppleMobileDeviceAPI.DeviceNotificationCallback _callback;
        private static Dictionary<IntPtr, IPhone> _iphones = new Dictionary<IntPtr, IPhone>();

        public static void StartListen()
        {
            lock (_lock)
            {
                // A second StartListen while already subscribed does nothing.
                if (_notification != IntPtr.Zero)
                {
                    return;
                }
                _callback = new AppleMobileDeviceAPI.DeviceNotificationCallback(OnNotification);
                int ret;
                try
                {
                    ret = AppleMobileDeviceAPI.AMDeviceNotificationSubscribe(_callback, 0, 0, 0, out _notification);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
                    // An exception from the native call, such as a missing DLL, is treated like a
                    // nonzero result.
                    ret = -1;
                }
                if (ret != 0)
                {
                    // Reset so the check above lets a later StartListen try again.
                    _notification = IntPtr.Zero;
                    LogMessager.WriteInfo(new IPhoneNotificationException().Message);
                    if (OpenServiceFaildEvent != null)
                    {
                        OpenServiceFaildEvent();
                    }
                }
            }
        }

        public static void StopListen()
        {
            lock (_lock)
            {
                if (_notification != IntPtr.Zero)
                {
                    AppleMobileDeviceAPI.AMDeviceNotificationUnsubscribe(_notification);
                    _notification = IntPtr.Zero;
                }
                // Locks are always taken as _lock then _iphones, and OnNotification takes only
                // _iphones. Devices cleared here never get an IPhoneDisconnected.
                lock (_iphones)
                {
                    _iphones.Clear();
                }
            }
        }

        private static void OnNotification(IntPtr info, IntPtr cookie)
        {
            // The info block starts with the device handle, followed by the message code at offset
            // IntPtr.Size: 8 in a 64-bit process, 4 in a 32-bit one.
            IntPtr handle = Marshal.ReadIntPtr(info, 0);
            int msg = Marshal.ReadInt32(info, IntPtr.Size);
            try
            {
                if (msg == ADNCI_MSG_CONNECTED)
                {
                    // The serial number is read here, before ConnectDevice opens a connection.
                    IPhone iphone = new IPhone(handle);
                    if (ConnectDevice(handle))
                    {
                        lock (_iphones)
                        {
                            // The indexer replaces any entry for the same handle rather than
                            // throwing on a repeat arrival.
                            _iphones[handle] = iphone;
                        }
                        if (IPhoneConnected != null)
                        {
                            // Raised outside the lock, so handlers do not hold up access to the
                            // table.
                            IPhoneConnected(iphone);
                        }
                    }
                }
                else if (msg == ADNCI_MSG_DISCONNECTED)
                {
                    IPhone iphone;
                    lock (_iphones)
                    {
                        if (_iphones.TryGetValue(handle, out iphone))
                        {
                            _iphones.Remove(handle);
                        }
                    }
                    // A handle that never got through ConnectDevice has no entry and raises
                    // nothing.
                    if (iphone != null && IPhoneDisconnected != null)
                    {
                        IPhoneDisconnected(iphone);
                    }
                }
            }
            catch (BaseIPhoneConnectorException ex)
            {
                LogMessager.WriteInfo("Failed to connect device: " + ex.MessageId);
                if (FailToConnect != null)
                {
                    FailToConnect(ex.MessageId);
                }
            }
            catch (Exception ex)
            {
                // Every other exception, including ones thrown by event handlers, is logged and
                // kept from unwinding into the native caller.
                LogMessager.WriteInfo("StackTrace:" + ex.StackTrace + "---Message:" + ex.Message);
            }
        }

        /// <summary>
        /// Connect, pair and start a session once; throws IPhoneNeedInputPasscodeException when the device refuses pairing.
        /// </summary>
        private static bool ConnectDevice(IntPtr handle)
        {
            // Returns before the try, so AMDeviceDisconnect runs only for a connection that
            // opened.
            if (AppleMobileDeviceAPI.AMDeviceConnect(handle) != 0)
            {
                LogMessager.WriteInfo("AMDeviceConnect failed.");
                return false;
            }
            try
            {
                // Pairing is tried only when AMDeviceIsPaired reports something other than 1.
                // Validation below runs in both cases.
                if (AppleMobileDeviceAPI.AMDeviceIsPaired(handle) != 1 && AppleMobileDeviceAPI.AMDevicePair(handle) != 0)
                {
                    throw new IPhoneNeedInputPasscodeException();
                }
                if (AppleMobileDeviceAPI.AMDeviceValidatePairing(handle) != 0)
                {
                    throw new IPhoneNeedInputPasscodeException();
                }
                if (AppleMobileDeviceAPI.AMDeviceStartSession(handle) != 0)
                {
                    LogMessager.WriteInfo("AMDeviceStartSession failed.");
                    return false;
                }
                // The session only proves that one can start. It is stopped at once, leaving the
                // device with no session open.
                AppleMobileDeviceAPI.AMDeviceStopSession(handle);
                return true;
            }
            finally
            {
                // Runs on success, on failure and while a passcode exception is on its way out to
                // OnNotification.
                AppleMobileDeviceAPI.AMDeviceDisconnect(handle);
            }
        }
    }
}
