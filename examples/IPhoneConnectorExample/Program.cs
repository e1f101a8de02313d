/*
 * A console example. It makes sure IPHONE_STUB_DEVICES names a folder of device folders, creating
 * a sample one if it is unset. It then starts IPhoneConnectionListener and waits up to 10 seconds
 * for a device. Next it lists the device's apps through AppInstallProxyService and copies one
 * file_relay source to a temp file through FileRelayService. Each service is stopped right after
 * its single call, and the listener is stopped both when no device comes and at the normal end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IPhoneConnector;
using ToolsHelper.Plist;

namespace IPhoneConnectorExample
{
    /// <summary>
    /// Waits for the first device, lists its user apps and fetches one file_relay source, the way a caller
    /// of IPhoneConnector does. Usage: IPhoneConnectorExample.exe [relay source]
    /// Off Windows the device is the stand-in of stubs/native/MobileDevice.c: set IPHONE_STUB_DEVICES to a
    /// folder of device folders, or leave it unset and a sample device is made in the temp folder.
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            // The source name also names the output file; for example, CrashReporter goes to
            // CrashReporter.relay in the temp folder.
            string source = args.Length > 0 ? args[0] : "CrashReporter";
            // An existing value is kept; only when it is unset does this process get the sample
            // device root.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("IPHONE_STUB_DEVICES")))
            {
                Environment.SetEnvironmentVariable("IPHONE_STUB_DEVICES", MakeSampleDevice());
            }

            IPhone iphone = null;
            ManualResetEvent connected = new ManualResetEvent(false);
            IPhoneConnectionListener.IPhoneConnected += delegate(IPhone device) { iphone = device; connected.Set(); };
            IPhoneConnectionListener.FailToConnect += delegate(string key) { Console.WriteLine("Failed to connect: " + key); };
            // A failed listen also sets the event but leaves iphone null, so Main stops waiting at
            // once and takes the no-device path below.
            IPhoneConnectionListener.OpenServiceFaildEvent += delegate { Console.WriteLine("Cannot listen for devices."); connected.Set(); };
            IPhoneConnectionListener.StartListen();
            // WaitOne(10000) returns false once 10 seconds pass without a signal.
            if (!connected.WaitOne(10000) || iphone == null)
            {
                Console.WriteLine("No device connected.");
                IPhoneConnectionListener.StopListen();
                return;
            }
            Console.WriteLine("Device " + iphone.SerialNumber);

            AppInstallProxyService apps = new AppInstallProxyService(iphone);
            // A null result counts as no apps. Each value must be a dictionary of the app's
            // properties for the cast below.
            Dictionary<string, object> userApps = apps.GetAppDetailInfo() ?? new Dictionary<string, object>();
            apps.StopAppInstallProxyService();
            Console.WriteLine(userApps.Count + " user apps:");
            foreach (KeyValuePair<string, object> app in userApps)
            {
                Dictionary<string, object> info = (Dictionary<string, object>)app.Value;
                // DisplayName is optional; an app without it prints empty parentheses.
                Console.WriteLine("  " + app.Key + " (" + (info.ContainsKey("DisplayName") ? info["DisplayName"] : "") + ")");
            }

            string target = Path.Combine(Path.GetTempPath(), source + ".relay");
            FileRelayService relay = new FileRelayService(iphone);
            bool fetched = relay.GetFiles(source, target);
            relay.StopFileRelayService();
            // The file length is read only when GetFiles reports success; false is printed as "not
            // on the device".
            Console.WriteLine("Relay source " + source + ": " + (fetched ? new FileInfo(target).Length + " bytes in " + target : "not on the device"));

            IPhoneConnectionListener.StopListen();
        }

        private static string MakeSampleDevice()
        {
            // Builds root/SAMPLE0001 with apps.plist, an XML plist array holding one User and one
            // System app, and relay/CrashReporter, so the default source exists. The root, not the
            // device folder, is returned, because the variable names a folder of device folders.
            string root = Path.Combine(Path.GetTempPath(), "iphone-stub-example");
            string device = Path.Combine(root, "SAMPLE0001");
            Directory.CreateDirectory(Path.Combine(device, "relay"));
            List<object> apps = new List<object>();
            apps.Add(new Dictionary<string, object> { { "CFBundleIdentifier", "com.example.notes" }, { "ApplicationType", "User" }, { "DisplayName", "Notes Plus" } });
            apps.Add(new Dictionary<string, object> { { "CFBundleIdentifier", "com.apple.mobilesafari" }, { "ApplicationType", "System" }, { "DisplayName", "Safari" } });
            File.WriteAllText(Path.Combine(device, "apps.plist"), PListReadWrite.writeXml(apps));
            File.WriteAllText(Path.Combine(device, "relay", "CrashReporter"), "sample crash report\n");
            return root;
        }
    }
}
