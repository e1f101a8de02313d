/*
 * A console walk-through of ToolsHelper. It sets ProgramAppName, starts the log, and prints the
 * start resources, a corrected file name, an iTunes version round trip through its code, and the
 * volume serial. It then raises a device's delete counter and tries to register and then activate
 * with the key given, or with a sample key.
 */
using System;
using ToolsHelper.AppLoadImg;
using ToolsHelper.KeygenKey;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace ToolsHelperExample
{
    /// <summary>
    /// Calls ToolsHelper the way the program does. Usage: ToolsHelperExample.exe [licence key]
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            string key = args.Length > 0 ? args[0] : "ABCD-EFGH-IJKL-MNOP";
            // This is set before the first getInstence call, so SoftwareInfo's shared instance
            // starts with this name; setting it later would rename the existing instance.
            SoftwareInfo.ProgramAppName = "PhotoTrans";
            LogMessager.Init();
            LogMessager.WriteInfo("ToolsHelperExample started");
            Console.WriteLine("Log file:         " + LogMessager.LogFilePath);
            Console.WriteLine("Start image:      " + StartImg.getInstence().GetLoadImg(LoadImg.StartImg));
            Console.WriteLine("Window icon:      " + StartImg.getInstence().GetLoadImg(LoadImg.WinIcon));
            Console.WriteLine("File name:        " + DirectoryNameValidater.CorrectFileName("Trip: <Paris>/2013?"));
            string code = iTunesVersionDictionary.getInstence().GetiTunesVerSerialByKey("10.7.0.21");
            Console.WriteLine("iTunes 10.7.0.21: code " + code + " -> " + iTunesVersionDictionary.getInstence().GetiTunesVerByValue(code));
            // GetHardDiskID throws when the volume cannot be read, and nothing here catches it, so
            // the example would end at this line.
            Console.WriteLine("Volume serial:    " + OperatingRegister.GetHardDiskID());

            DeviceRegInfo devices = DeviceRegInfo.getInstence();
            devices.GetDeviceRegIniInfoByKey("EXAMPLE-DEVICE", true);
            devices.WriteIniDeleteNumByKey("EXAMPLE-DEVICE", 3);
            // DeleteNum is the trial limit for unregistered copies, fixed at 10 in
            // ProgramBaseInfo.
            Console.WriteLine("Deleted on device: " + devices.CheckIniUsedTime("EXAMPLE-DEVICE", RegKeyEnum.Count_Delete_Enum)
                + " of " + SoftwareInfo.getInstence().DeleteNum + " allowed unregistered");

            // WriteRegIniLicence reports a refused key by throwing, so the reason printed is the
            // exception's message.
            try
            {
                RegisterClass.getInstence().WriteRegIniLicence(key);
                Console.WriteLine("Registered with " + key);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Register " + key + ": refused (" + ex.Message + ")");
            }
            bool activated = ActivateManager.CreateInstence().RegisterActivateSoftware(key, 'T', 'B');
            Console.WriteLine("Activate " + key + ": " + (activated ? "activated" : "refused"));
        }
    }
}
