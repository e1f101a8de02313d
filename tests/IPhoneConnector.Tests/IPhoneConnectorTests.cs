/*
 * Runs the connector's listener and its app-install, file-relay and mobile-sync services end to
 * end against devices laid out as folders in a temp directory. The constructor points
 * IPHONE_STUB_DEVICES at that directory and hooks the listener's static events. Their handlers
 * append to shared lists under one lock and pulse an event, and WaitFor polls those lists until a
 * condition holds. Each test first builds its device folder, then calls Plug to start listening
 * and get the matching IPhone, and only then opens services. Dispose stops the listener, unhooks
 * the events and deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using IPhoneConnector;
using ToolsHelper.Plist;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPhoneConnector.Tests
{
    /// <summary>
    /// The services and the listener against the stand-in device (stubs/native/MobileDevice.c): each test builds its device
    /// folders in a temp dir named by IPHONE_STUB_DEVICES and gets its IPhone from the listener.
    /// Where a test takes a chunk size, the device hands its replies back in pieces of that many bytes;
    /// where it takes a drop, the device is unplugged on the caller's message of that number (0: at once).
    /// </summary>
    public class IPhoneConnectorTests : IDisposable
    {
        /// <summary>
        /// The sync data class that every sync test writes records into and queries; it is also the
        /// subfolder name under a device's sync folder.
        /// </summary>
        private const string Contacts = "com.apple.Contacts";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty device
        /// directory.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "iphone-stub-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The three lists are filled from listener callbacks and are all guarded by the lock on
        /// _connected, which WaitFor also takes while it tests its condition.
        /// </summary>
        private readonly List<IPhone> _connected = new List<IPhone>();
        private readonly List<IPhone> _disconnected = new List<IPhone>();
        private readonly List<string> _failures = new List<string>();
        /// <summary>
        /// Auto-reset, so one Set releases one WaitOne; WaitFor still re-checks every 200 ms, so a
        /// missed Set only delays it.
        /// </summary>
        private readonly AutoResetEvent _changed = new AutoResetEvent(false);

        public IPhoneConnectorTests()
        {
            Directory.CreateDirectory(_root);
            // Set before any StartListen, because the device side finds its folders through this
            // variable; a test may repoint it before listening, as the open-failure test does.
            Environment.SetEnvironmentVariable("IPHONE_STUB_DEVICES", _root);
            // The events are static, so handlers added here must be removed in Dispose, or later
            // tests would still append to this instance's lists.
            IPhoneConnectionListener.IPhoneConnected += OnConnected;
            IPhoneConnectionListener.IPhoneDisconnected += OnDisconnected;
            IPhoneConnectionListener.FailToConnect += OnFailToConnect;
        }

        public void Dispose()
        {
            // Listening stops before the handlers are removed and the directory is deleted; the
            // recursive delete also clears files the tests wrote there, such as relay.cpio.gz or
            // info.plist.
            IPhoneConnectionListener.StopListen();
            IPhoneConnectionListener.IPhoneConnected -= OnConnected;
            IPhoneConnectionListener.IPhoneDisconnected -= OnDisconnected;
            IPhoneConnectionListener.FailToConnect -= OnFailToConnect;
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Each handler records under the shared lock and signals after releasing it, so a waiting
        /// WaitFor wakes and re-checks at once instead of after its 200 ms timeout.
        /// </summary>
        private void OnConnected(IPhone iphone) { lock (_connected) { _connected.Add(iphone); } _changed.Set(); }
        private void OnDisconnected(IPhone iphone) { lock (_connected) { _disconnected.Add(iphone); } _changed.Set(); }
        private void OnFailToConnect(string key) { lock (_connected) { _failures.Add(key); } _changed.Set(); }

        /// <summary>
        /// Returns true as soon as condition holds and false after about 10 seconds; the condition
        /// runs under the lock so it reads the lists only while no handler is appending.
        /// </summary>
        private bool WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (true)
            {
                lock (_connected)
                {
                    if (condition())
                    {
                        return true;
                    }
                }
                // The deadline is checked after the condition, so a condition that becomes true
                // right at the deadline still returns true.
                if (DateTime.Now > end)
                {
                    return false;
                }
                _changed.WaitOne(200);
            }
        }

        /// <summary>
        /// The defaults (chunk 0, drop -1) write no control file, so the device replies whole and
        /// stays plugged; for example DeviceFolder("SN-DROP", 5, 3) writes chunk "5" and drop "3".
        /// </summary>
        private string DeviceFolder(string serial, int chunk = 0, int drop = -1)
        {
            string folder = Path.Combine(_root, serial);
            Directory.CreateDirectory(folder);
            if (chunk > 0)
            {
                File.WriteAllText(Path.Combine(folder, "chunk"), chunk.ToString());
            }
            if (drop >= 0)
            {
                File.WriteAllText(Path.Combine(folder, "drop"), drop.ToString());
            }
            return folder;
        }

        private IPhone Plug(string serial)
        {
            // The listener reports folders that already exist, so every test creates its folder
            // before this call; the assert fails the test if the serial is not reported within
            // WaitFor's 10 seconds.
            IPhoneConnectionListener.StartListen();
            Assert.True(WaitFor(() => _connected.Exists(i => i.SerialNumber == serial)));
            // The lists only grow, so once Exists has matched under the lock, Find outside it
            // still returns that device.
            return _connected.Find(i => i.SerialNumber == serial);
        }

        /// <summary>
        /// DisplayName equals the id so that detail lookups can be checked against the key.
        /// </summary>
        private static Dictionary<string, object> App(string id, string type)
        {
            return new Dictionary<string, object> { { "CFBundleIdentifier", id }, { "ApplicationType", type }, { "DisplayName", id } };
        }

        /// <summary>
        /// Writes the record as sync/&lt;domain&gt;/&lt;id&gt;.plist with a single Name field, the
        /// layout the device returns as that domain's records.
        /// </summary>
        private static void WriteRecord(string folder, string id, string name)
        {
            string dir = Path.Combine(folder, "sync", Contacts);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, id + ".plist"), PListReadWrite.writeXml(new Dictionary<string, object> { { "Name", name } }));
        }

        /// <summary>
        /// Each call opens its own sync connection, runs a query session, ends it and stops;
        /// element 0 of the reply is the message name and element 2 the records keyed by id.
        /// </summary>
        private static Dictionary<string, object> RecordsOnDevice(IPhone iphone)
        {
            MobileSyncService sync = StartSync(iphone);
            List<object> reply = sync.StartQuerySessionWithDomain(Contacts);
            sync.EndSessionWidthDomain(Contacts);
            Assert.True(sync.StopMobileSyncService());
            Assert.Equal("SDMessageProcessChanges", reply[0]);
            return (Dictionary<string, object>)reply[2];
        }

        private static string Name(Dictionary<string, object> records, string id)
        {
            return (string)((Dictionary<string, object>)records[id])["Name"];
        }

        [Theory]
        [InlineData(0)]
        [InlineData(7)]
        public void ListsInstalledUserAppsOnly(int chunk)
        {
            string folder = DeviceFolder("SN-APPS", chunk);
            // The list holds a system app and a duplicate notes entry, yet only two user ids are
            // expected back, so system apps are dropped and duplicates collapse to one key.
            List<object> apps = new List<object> { App("com.example.notes", "User"), App("com.apple.mobilesafari", "System"), App("com.example.game", "User"), App("com.example.notes", "User") };
            File.WriteAllText(Path.Combine(folder, "apps.plist"), PListReadWrite.writeXml(apps));

            AppInstallProxyService service = new AppInstallProxyService(Plug("SN-APPS"));
            Assert.True(service.AppInstallProxyStatus);
            Dictionary<string, object> installed = service.GetAppDetailInfo();
            Assert.True(service.StopAppInstallProxyService());

            // The SortedSet makes the check independent of the order of the reply.
            Assert.Equal(new[] { "com.example.game", "com.example.notes" }, new SortedSet<string>(installed.Keys));
            Assert.Equal("com.example.game", ((Dictionary<string, object>)installed["com.example.game"])["DisplayName"]);
        }

        [Theory]
        [InlineData("CrashReporter", 0, -1, true)]
        [InlineData("CrashReporter", 7, -1, true)]
        [InlineData("NoSuchSource", 0, -1, false)]
        [InlineData("CrashReporter", 0, 0, false)]
        public void FetchesRelaySourceIntoFile(string source, int chunk, int drop, bool found)
        {
            string folder = DeviceFolder("SN-RELAY", chunk, drop);
            byte[] data = new byte[300];
            // The fixed seed gives the same 300 bytes on every run, so the comparison is
            // repeatable.
            new Random(1).NextBytes(data);
            Directory.CreateDirectory(Path.Combine(folder, "relay"));
            // Only CrashReporter exists under relay, so the NoSuchSource row expects false and no
            // target file.
            File.WriteAllBytes(Path.Combine(folder, "relay", "CrashReporter"), data);
            string target = Path.Combine(_root, "relay.cpio.gz");

            FileRelayService service = new FileRelayService(Plug("SN-RELAY"));
            Assert.True(service.FileRelayStatus);
            // With drop 0 the device unplugs at once, so the fetch must report false.
            Assert.Equal(found, service.GetFiles(source, target));
            service.StopFileRelayService();

            // A failed fetch must also leave no target file, not just return false.
            Assert.Equal(found, File.Exists(target));
            if (found)
            {
                Assert.Equal(data, File.ReadAllBytes(target));
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(5)]
        public void ReadsAllRecordsOfDataClass(int chunk)
        {
            // With chunk 5 each reply arrives in 5-byte pieces, so the records parse only if the
            // reader joins them first.
            string folder = DeviceFolder("SN-SYNC", chunk);
            WriteRecord(folder, "1", "Anna");
            WriteRecord(folder, "2", "Ben");

            Dictionary<string, object> records = RecordsOnDevice(Plug("SN-SYNC"));

            Assert.Equal(2, records.Count);
            Assert.Equal("Anna", Name(records, "1"));
            Assert.Equal("Ben", Name(records, "2"));
        }

        [Fact]
        public void InsertModifyAndDeleteSessionsChangeDeviceRecords()
        {
            // One plugged device serves several sync connections in turn; each Change and
            // RecordsOnDevice opens and stops its own.
            string folder = DeviceFolder("SN-CHANGE");
            WriteRecord(folder, "1", "Anna");
            IPhone iphone = Plug("SN-CHANGE");

            Change(iphone, "insert", "2", new Dictionary<string, object> { { "Name", "Carl" } });
            Assert.Equal("Carl", Name(RecordsOnDevice(iphone), "2"));

            Change(iphone, "modify", "1", new Dictionary<string, object> { { "Name", "Anne" } });
            Assert.Equal("Anne", Name(RecordsOnDevice(iphone), "1"));

            Change(iphone, "delete", "2", "___EmptyParameterString___");
            Dictionary<string, object> records = RecordsOnDevice(iphone);
            // Only record 1 remains: 2 was inserted and then deleted, and 1 was modified.
            Assert.Equal(new[] { "1" }, records.Keys);
        }

        [Theory]
        [InlineData("insert")]
        [InlineData("modify")]
        [InlineData("delete")]
        public void SessionEndsWhenDeviceIsUnpluggedInTheMiddleOfAReply(string kind)
        {
            // messages: version exchange, sync data class, get changes (its reply is cut in half)
            string folder = DeviceFolder("SN-DROP", 5, 3);
            // A stored record makes the get-changes reply long enough to be cut partway.
            WriteRecord(folder, "1", "Anna");
            MobileSyncService sync = StartSync(Plug("SN-DROP"));

            // Runs the session on another task so a hang shows up as the 10-second Wait failing;
            // every kind must yield null, including insert, which otherwise returns its reply.
            System.Threading.Tasks.Task session = System.Threading.Tasks.Task.Run(() => Assert.Null(StartSession(sync, kind)));
            Assert.True(session.Wait(TimeSpan.FromSeconds(10)));
            // After the unplug, a further message must come back as null rather than block.
            Assert.Null(sync.SendReciveMessage(PListReadWrite.writeXml(new List<object> { "DLMessagePing", "x" }), true));
            sync.StopMobileSyncService();
        }

        private static MobileSyncService StartSync(IPhone iphone)
        {
            MobileSyncService sync = new MobileSyncService();
            sync.InitSyncService(iphone);
            sync.StartMobileSyncService();
            Assert.True(sync.MobileSyncStatus);
            return sync;
        }

        /// <summary>Starts an insert, modify or delete session; only insert has a reply to give back.</summary>
        private static List<object> StartSession(MobileSyncService sync, string kind)
        {
            if (kind == "insert")
            {
                return sync.StartInsertSessionWithDomain(Contacts, "anchor-1");
            }
            else if (kind == "modify")
            {
                sync.StartModifySessionWithDomain(Contacts, "anchor-2");
            }
            else
            {
                sync.StartDeleteSessionWithDomain(Contacts, "anchor-3");
            }
            return null;
        }

        /// <summary>
        /// One full connection per change: start the session, send one process-changes message
        /// holding only {id: record}, expect a remap reply, end the session and stop.
        /// </summary>
        private static void Change(IPhone iphone, string kind, string id, object record)
        {
            MobileSyncService sync = StartSync(iphone);
            List<object> started = StartSession(sync, kind);
            if (kind == "insert")
            {
                Assert.NotNull(started);
            }
            List<object> changes = new List<object> { "SDMessageProcessChanges", Contacts, new Dictionary<string, object> { { id, record } }, false, "___EmptyParameterString___" };
            byte[] reply = sync.SendReciveMessage(PListReadWrite.writeXml(changes), true);
            Assert.Equal("SDMessageRemapRecordIdentifiers", ((List<object>)PListReadWrite.readPlist(reply))[0]);
            sync.EndSessionWidthDomain(Contacts);
            sync.StopMobileSyncService();
        }

        [Fact]
        public void ListenerReportsArrivalRemovalAndPasscodeFailure()
        {
            string folder = DeviceFolder("SN-PLUG");
            // SN-LOCKED carries a locked marker file, so it must show up only as a FailToConnect
            // with the passcode key, never as connected.
            File.WriteAllText(Path.Combine(DeviceFolder("SN-LOCKED"), "locked"), "");

            IPhone iphone = Plug("SN-PLUG");
            // Plug returns once SN-PLUG is connected; the failure for the other device can come
            // later, so it is awaited on its own.
            Assert.True(WaitFor(() => _failures.Count == 1));
            Assert.Equal("Message_Ex_NeedInputPasscode", _failures[0]);
            Assert.DoesNotContain(_connected, i => i.SerialNumber == "SN-LOCKED");

            // Deleting the folder unplugs the device, and the disconnect must carry the same
            // IPhone instance the connect event gave.
            Directory.Delete(folder, true);
            Assert.True(WaitFor(() => _disconnected.Count == 1));
            Assert.Same(iphone, _disconnected[0]);
        }

        [Fact]
        public void ListenerRaisesOpenServiceFailedWhenItCannotListen()
        {
            // Only _root exists, so this folder is missing and StartListen cannot listen.
            Environment.SetEnvironmentVariable("IPHONE_STUB_DEVICES", Path.Combine(_root, "missing"));
            int failed = 0;
            IPhoneConnectionListener.OpenServiceFaildHandler handler = () => failed++;
            IPhoneConnectionListener.OpenServiceFaildEvent += handler;
            IPhoneConnectionListener.StartListen();
            IPhoneConnectionListener.OpenServiceFaildEvent -= handler;
            // Counted with no WaitFor, so the failure event must fire before StartListen returns.
            Assert.Equal(1, failed);
        }

        [Fact]
        public void GetXmlFileDataTurnsBinaryPlistIntoXml()
        {
            string path = Path.Combine(_root, "info.plist");
            // Written in binary form, so GetXmlFileData has to convert it to XML; a missing path
            // must give null.
            PListReadWrite.writeBinary(new Dictionary<string, object> { { "ProductVersion", "9.3" } }, path);

            byte[] xml = UtilityTool.GetXmlFileData(path);

            Assert.Contains("<string>9.3</string>", Encoding.UTF8.GetString(xml));
            Assert.Null(UtilityTool.GetXmlFileData(Path.Combine(_root, "none.plist")));
        }
    }
}
