/*
 * Wraps the device's installation proxy service. The constructor connects to the device, starts
 * the service and opens a service connection whose handle is kept in socket_fd, then ends the
 * session and disconnects, recording success in AppInstallProxyStatus. GetAppDetailInfo sends one
 * Browse request through SendXMLReques and drains replies with ReadXMLReply until a complete
 * status or a null read. Each page of results goes to FilterSystemAppsInfo, which keeps only user
 * apps keyed by bundle ID. On the wire each message is a four-byte big-endian length followed by a
 * UTF-8 XML plist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolsHelper.SysLog;
using ToolsHelper.Plist;
using IPhoneConnector.Exceptions;

namespace IPhoneConnector
{
    public class AppInstallProxyService
    {
        /// <summary>
        /// Connection handle from AMDServiceConnectionCreate that every send and receive uses; 0
        /// means creation failed.
        /// </summary>
        protected int socket_fd;
        private bool _appInstallProxyStatus;
        private bool _used;

        /// <summary>
        /// True only when connect, session start, service start and connection creation all
        /// succeeded; if any step fails it keeps its default false, including when the service does
        /// not start.
        /// </summary>
        public bool AppInstallProxyStatus
        {
            get { return _appInstallProxyStatus; }
            set { _appInstallProxyStatus = value; }
        }

        /// <summary>
        /// The constructor sets this false; GetAppDetailInfo returns null while it is true, and
        /// otherwise sets it true and leaves it so.
        /// </summary>
        public bool Used
        {
            get { return _used; }
            set { _used = value; }
        }

        /// <summary>
        /// Request dictionary reused by each GetAppDetailInfo call, which clears it first because
        /// Add throws on a key that is already present.
        /// </summary>
        Dictionary<string, object> message = new Dictionary<string, object>();
        IntPtr _service = IntPtr.Zero;
        /// <summary>
        /// Separate locks serialize sends and reads independently, so one thread can send while
        /// another reads on the same connection.
        /// </summary>
        private object sendReques = new object();
        private object readReply = new object();


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the installation proxy service.
        /// </summary>
        /// <param name="iphone">Device to connect to the service</param>
        public AppInstallProxyService(IPhone iphone)
        {
            IntPtr handle = iphone.DeviceHandle;
            if (AppleMobileDeviceAPI.AMDeviceConnect(handle) == 0)
            {
                if (AppleMobileDeviceAPI.AMDeviceStartSession(handle) == 0)
                {
                    // On a non-zero result no connection is made and AppInstallProxyStatus stays
                    // false.
                    int retCreateServce = AppleMobileDeviceAPI.AMDeviceStartService(handle, "com.apple.mobile.installation_proxy", ref _service, IntPtr.Zero);

                    if (retCreateServce == 0)
                    {
                        socket_fd = AppleMobileDeviceAPI.AMDServiceConnectionCreate(_service, IntPtr.Zero, IntPtr.Zero);
                        if (socket_fd != 0)
                        {
                            AppInstallProxyStatus = true;
                        }
                        else
                        {
                            AppInstallProxyStatus = false;
                        }
                    }

                    // The session ends and the device disconnects right after the connection is
                    // created; later traffic uses only socket_fd.
                    AppleMobileDeviceAPI.AMDeviceStopSession(handle);
                    Used = false;
                }
                else
                {
                    AppInstallProxyStatus = false;
                }

                AppleMobileDeviceAPI.AMDeviceDisconnect(handle);
            }
            else
            {
                AppInstallProxyStatus = false;
            }
        }


        #endregion

        #region Methods
        /// <summary>
        /// Stop the installation proxy service.
        /// </summary>
        public bool StopAppInstallProxyService()
        {
            if (this.AppInstallProxyStatus == true)
            {
                // socket_fd is wrapped as an IntPtr for the invalidate call; true only when that
                // call returns 0, and false without calling it when the service never started.
                int retClose = AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(socket_fd));
                if (retClose == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }


        }

        /// <summary>
        /// Returns app records keyed by bundle identifier, each value being that app's attribute
        /// dictionary; null if Used is already true, and empty if the request cannot be serialized
        /// or sent.
        /// </summary>
        public Dictionary<string, object> GetAppDetailInfo()
        {
            Dictionary<string, object> allAppsDictionary = new Dictionary<string, object>();
            if (Used)
            {
                return null;
            }
            else
            {
                Used = true;
            }

            if (message.Count>0)
            {
                message.Clear();
            }

            // Limits each returned record to these attributes; ApplicationType and
            // CFBundleIdentifier are the ones FilterSystemAppsInfo reads to filter and key
            // records.
            List<object> returnAttributes = new List<object>();
            returnAttributes.Add("CFBundleIdentifier"); //APP包ID
            returnAttributes.Add("ApplicationType"); //应用类型
            returnAttributes.Add("DisplayName"); //APP名称
            returnAttributes.Add("CFBundleVersion"); //版本
            returnAttributes.Add("MinimumOSVersion"); //系统版本
            returnAttributes.Add("UIDeviceFamily"); //设备种类
            returnAttributes.Add("DynamicDiskUsage");
            returnAttributes.Add("StaticDiskUsage");

            Dictionary<string, object> clientOptions = new Dictionary<string, object>();
            clientOptions.Add("ReturnAttributes", returnAttributes);
            message.Add("ClientOptions", clientOptions);
            message.Add("Command", "Browse");
            string messageStr = "";
            try
            {
                messageStr = PListReadWrite.writeXml(message);
            }
            catch (Exception ex)
            {
                // A serialization failure is logged and leaves messageStr empty, which skips
                // sending and returns the empty result.
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                messageStr = "";
            }

            if (!String.IsNullOrEmpty(messageStr) && SendXMLReques(messageStr))
            {
                // Replies arrive as a series of plists, and the loop ends on a null read or a
                // Status equal to "complete" in any letter case. Status is checked first, so a
                // reply with Status "Complete" ends the loop even if it also carries a
                // CurrentList.
                while (true)
                {
                    byte[] reply = ReadXMLReply();
                    if (reply == null)
                    {
                        break;
                    }
                    else
                    {
                        var appInfoDict = (Dictionary<string, object>)PListReadWrite.readPlist(reply);
                        if (appInfoDict != null && appInfoDict.Count > 0)
                        {
                            string status = "";
                            if (appInfoDict.ContainsKey("Status"))
                            {
                                status = appInfoDict["Status"] != null ? appInfoDict["Status"].ToString() : "";
                                
                            }

                            if (!string.IsNullOrEmpty(status) && status.ToLower() == "complete")
                            {
                                break;
                            }
                            else if (appInfoDict.ContainsKey("CurrentList"))
                            {
                                // Every page's CurrentList is merged into the same result, so apps
                                // spread over several replies accumulate.
                                List<object> appInfoList = (List<object>)appInfoDict["CurrentList"];

                                FilterSystemAppsInfo(appInfoList, allAppsDictionary);

                            }
                        }
                    }


                }
            }

            return allAppsDictionary;
        }

        /// <summary>
        /// 过滤系统预装应用
        /// </summary>
        /// <param name="AppList"></param>
        /// <param name="appsInfoDict"></param>
        private void FilterSystemAppsInfo(List<object> AppList, Dictionary<string, object> appsInfoDict)
        {
            // Keeps only dictionary entries whose ApplicationType is "user" in any case and whose
            // CFBundleIdentifier is non-empty. For example, an entry typed "System" is skipped,
            // and when one ID appears twice the first record stays.
            if (AppList != null && AppList.Count > 0)
            {
                foreach (var item in AppList)
                {
                    var appDictionary = item as Dictionary<string, object>;
                    if (appDictionary != null && appDictionary.Count > 0 && appDictionary.ContainsKey("ApplicationType"))
                    {
                        string appType = appDictionary["ApplicationType"] != null ? appDictionary["ApplicationType"].ToString() : "";

                        if (!string.IsNullOrEmpty(appType) && appType.ToLower() == "user")
                        {
                            string appID = "";
                            if (appDictionary.ContainsKey("CFBundleIdentifier"))
                            {
                                appID = appDictionary["CFBundleIdentifier"] != null ? appDictionary["CFBundleIdentifier"].ToString() : "";
                               
                            }

                            if (!string.IsNullOrEmpty(appID) && !appsInfoDict.ContainsKey(appID))
                            {
                                appsInfoDict.Add(appID, appDictionary);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a four-byte length prefix and then the UTF-8 body, returning true only if both
        /// sends report the full count. The length counts bytes, not characters. For a 300-byte
        /// body, GetBytes on a little-endian host gives 2C 01 00 00, and ReverseBytes turns it into
        /// the prefix 00 00 01 2C.
        /// </summary>
        protected bool SendXMLReques(string message)
        {
            bool state = false;
            lock (sendReques)
            {
                //Build the request
                byte[] xmlBytes = Encoding.UTF8.GetBytes(message);
                int messageSize = xmlBytes.Length;
                byte[] messageSizeBytes = BitConverter.GetBytes(messageSize);
                messageSizeBytes = BigEndianBitConverter.ReverseBytes(messageSizeBytes, 0, 4);
                //Send the request
                int sentBytes = AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, messageSizeBytes, 4);
                if (sentBytes == 4)
                {
                    sentBytes = AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, xmlBytes, xmlBytes.Length);
                    if (sentBytes == messageSize)
                    {
                        state = true;
                    }
                    else
                    {
                        state = false;
                    }
                }
                else
                {
                    state = false;
                }

            }

            return state;
        }

        /// <summary>
        /// Returns one message body, or null if the header read is short, the declared size is not
        /// positive, or allocating or receiving the body throws.
        /// </summary>
        protected byte[] ReadXMLReply()
        {
            lock (readReply)
            {
                //Read the reply

                byte[] reply = null;
                byte[] receiveBuffer = new byte[4];
                int receivedBytesCount = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, receiveBuffer, 4);
                if (receivedBytesCount == 4)
                {
                    // The header is big-endian, so it is reversed before ToInt32; 00 00 01 2C
                    // reads as 300 on a little-endian host.
                    int messageSize = BitConverter.ToInt32(ReByte(receiveBuffer), 0);
                    int receivedBytes = 0;
                    if (messageSize > 0)
                    {
                        List<byte> messageBytes = new List<byte>();
                        byte[] buffer = null;

                        try
                        {
                            buffer = new byte[messageSize];
                            receivedBytes = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, buffer, messageSize);
                        }
                        catch
                        {
                            buffer = null;
                        }

                        if (buffer == null)
                        {
                            return null;
                        }

                        if (receivedBytes == messageSize)
                        {
                            reply = buffer;
                        }
                        else
                        {
                            // A short first receive is completed in chunks. With messageSize 1000
                            // and 600 received, the 600 are appended, messageSize drops to 400 and
                            // the next receive asks for 400, ending with 1000 bytes. A receive of
                            // 0 or less ends the loop with the bytes gathered so far.
                            while (true)
                            {
                                for (int i = 0; i < receivedBytes; i++)
                                {
                                    messageBytes.Add(buffer[i]);
                                }
                                if (receivedBytes == messageSize)
                                    break;
                                if (receivedBytes <= 0)
                                    break;
                                messageSize -= receivedBytes;
                                buffer = new byte[messageSize];
                                receivedBytes = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, buffer, messageSize);
                            }
                            reply = messageBytes.ToArray();
                        }
                    }
                }
                return reply;
            }
        }

        /// <summary>
        /// Returns a new array holding the bytes in reverse order; here it turns the big-endian
        /// length header into host order.
        /// </summary>
        private byte[] ReByte(byte[] SourceByte)
        {
            byte[] reversed = new byte[SourceByte.Length];
            if (SourceByte != null && SourceByte.Length > 0)
            {
                int j = SourceByte.Length - 1;
                for (int i = 0; i < SourceByte.Length; i++)
                {
                    reversed[i] = SourceByte[j];
                    j--;
                }
            }

            return reversed;
        }

        #endregion
    }
}
