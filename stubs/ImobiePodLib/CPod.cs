// Stand-in for the maker's device library (ImobiePodLib), which is not to be had: device
// connection over IPhoneConnector's listener, one IPod per connected device folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IPhoneConnector;
using ToolsHelper.SysLog;

namespace ImobiePodLib.CPod
{
    public class DeviceBaseInfo
    {
        public string Serialnumber { get; set; }
    }

    /// <summary>
    /// Turns each device IPhoneConnectionListener connects into an IPod, and reports arrivals and
    /// removals to its subscribers, one device at a time on its own thread.
    /// </summary>
    public class CIPodConnect
    {
        public delegate void DeviceConnectedHandler(object sender, EventArgs e);
        public delegate void DeviceDisconnectedHandlder(object sender, EventArgs e);
        public delegate void IPodCreatedFinishedEventHander(string serialnumber);
        public delegate void NeedCreateXMLExtentionHandler(ref bool RunHelperExe);

        /// <summary>
        /// sender is the device's DeviceBaseInfo.
        /// </summary>
        public event DeviceConnectedHandler OnIPodConnected;

        /// <summary>
        /// sender is the device's serial number.
        /// </summary>
        public event DeviceDisconnectedHandlder OnIPodDisconnected;

        /// <summary>
        /// Raised once the device's IPod is in CIPodManager.
        /// </summary>
        public event IPodCreatedFinishedEventHander OnIPodCreatedFinished;

        /// <summary>
        /// Never raised: the device folders need no helper program.
        /// </summary>
        public event NeedCreateXMLExtentionHandler NeedCreateXMLEvent;

        private static readonly object _instanceLock = new object();
        private static CIPodConnect _instance;

        private readonly object _lock = new object();
        private readonly Dictionary<string, IPhone> _present = new Dictionary<string, IPhone>();
        private readonly HashSet<string> _reported = new HashSet<string>();
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private IntPtr _windowHandle = IntPtr.Zero;
        private bool _listening;

        private CIPodConnect()
        {
            Thread worker = new Thread(() =>
            {
                foreach (Action action in _queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                    }
                }
            });
            worker.IsBackground = true;
            worker.Name = "CIPodConnect";
            worker.Start();
        }

        public static CIPodConnect GetInstance()
        {
            lock (_instanceLock)
            {
                if (_instance == null)
                {
                    _instance = new CIPodConnect();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Keeps the window handle; arrivals come from IPhoneConnectionListener, not window messages.
        /// </summary>
        public void ListenForDeviceChanges(IntPtr hwnd)
        {
            _windowHandle = hwnd;
        }

        public void StartListen()
        {
            lock (_lock)
            {
                if (!_listening)
                {
                    _listening = true;
                    IPhoneConnectionListener.IPhoneConnected += OnIPhoneConnected;
                    IPhoneConnectionListener.IPhoneDisconnected += OnIPhoneDisconnected;
                }
            }
            IPhoneConnectionListener.StartListen();
        }

        /// <summary>
        /// Reports the devices already connected that have not been reported yet.
        /// </summary>
        public void ConnectedAllIPod(IPodLoadAction action)
        {
            List<string> serials;
            lock (_lock)
            {
                serials = new List<string>(_present.Keys);
            }
            foreach (string serial in serials)
            {
                _queue.Add(() => Report(serial));
            }
        }

        private void OnIPhoneConnected(IPhone iphone)
        {
            lock (_lock)
            {
                _present[iphone.SerialNumber] = iphone;
            }
            _queue.Add(() => Report(iphone.SerialNumber));
        }

        private void OnIPhoneDisconnected(IPhone iphone)
        {
            string serial = iphone.SerialNumber;
            bool reported;
            lock (_lock)
            {
                _present.Remove(serial);
                reported = _reported.Remove(serial);
            }
            if (reported)
            {
                _queue.Add(() =>
                {
                    DeviceDisconnectedHandlder handler = OnIPodDisconnected;
                    if (handler != null)
                    {
                        handler(serial, EventArgs.Empty);
                    }
                });
            }
        }

        private void Report(string serial)
        {
            lock (_lock)
            {
                if (!_present.ContainsKey(serial) || !_reported.Add(serial))
                {
                    return;
                }
            }
            Device.DeviceCount++;
            DeviceConnectedHandler connected = OnIPodConnected;
            if (connected != null)
            {
                connected(new DeviceBaseInfo { Serialnumber = serial }, EventArgs.Empty);
            }
            string root = Environment.GetEnvironmentVariable("IPHONE_STUB_DEVICES") ?? "";
            CIPodManager.getInstence().Add(serial, new IPod(serial, Path.Combine(root, serial)));
            IPodCreatedFinishedEventHander finished = OnIPodCreatedFinished;
            if (finished != null)
            {
                finished(serial);
            }
        }
    }

    /// <summary>
    /// The IPods of the connected devices, by serial number.
    /// </summary>
    public class CIPodManager
    {
        private static readonly object _instanceLock = new object();
        private static CIPodManager _instance;
        private readonly ConcurrentDictionary<string, IPod> _ipods = new ConcurrentDictionary<string, IPod>();

        public static CIPodManager getInstence()
        {
            lock (_instanceLock)
            {
                if (_instance == null)
                {
                    _instance = new CIPodManager();
                }
                return _instance;
            }
        }

        internal void Add(string serial, IPod ipod)
        {
            _ipods[serial] = ipod;
        }

        /// <summary>
        /// Null when no device has that serial number.
        /// </summary>
        public IPod GetCIPodByKey(string serial)
        {
            IPod ipod;
            return serial != null && _ipods.TryGetValue(serial, out ipod) ? ipod : null;
        }

        public void DestoryCIPodByKey(string serial)
        {
            IPod ipod;
            if (serial != null)
            {
                _ipods.TryRemove(serial, out ipod);
            }
        }
    }
}
