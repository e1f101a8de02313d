/*
 * Runs sync sessions with an iPhone over its mobilesync service. InitSyncService must run first to
 * store the device handle. StartMobileSyncService then connects, pairs when needed, and starts a
 * session and a secure service connection, leaving the device connected with MobileSyncStatus true
 * on success. The session methods build plist arrays of message names and arguments and hand them
 * to SendMessageGetReply. That path frames each one through SendXMLReques and reads the framed
 * reply with ReadXMLReply. StopMobileSyncService releases the connection, stops the session and
 * disconnects.
 */
using System;
using System.Collections.Generic;
using ToolsHelper.Plist;
using IPhoneConnector.Exceptions;

namespace IPhoneConnector
{
    public class MobileSyncService
    {
        /// <summary>
        /// Copied from the IPhone in InitSyncService and IntPtr.Zero until then, so every device
        /// call in StartMobileSyncService depends on InitSyncService having run.
        /// </summary>
        private IntPtr deviceHanlde = IntPtr.Zero;
        private IntPtr _service = IntPtr.Zero;
        private IPhone _iphone;
        /// <summary>
        /// Service connection reference filled in by AMDeviceSecureStartService and used for every
        /// send and receive. StopMobileSyncService releases it with CFRelease and resets it to 0,
        /// which marks it as absent.
        /// </summary>
        protected long socket_fd;
        /// <summary>
        /// True only after every step of StartMobileSyncService succeeded; StopMobileSyncService
        /// always sets it back to false.
        /// </summary>
        private bool _mobileSyncStatus;

        public bool MobileSyncStatus
        {
            set { _mobileSyncStatus = value; }
            get { return _mobileSyncStatus; }
        }

        private object sendReques = new object();

        private object readReply = new object();

        /// <summary>
        /// Holds the last XML built by StartQuerySessionWithDomain, which is the acknowledgment
        /// message; no other method here sets it.
        /// </summary>
        public string SendMsg { get; set; }

        /// <summary>
        /// Must run before StartMobileSyncService; it only stores the handle and the IPhone and
        /// opens nothing.
        /// </summary>
        public void InitSyncService(IPhone iphone)
        {
            _iphone = iphone;

            this.deviceHanlde = iphone.DeviceHandle;
        }

        /// <summary>
        /// The steps run in a fixed order: connect, pairing check, pairing validation, session,
        /// secure service, socket check, secure I/O context. Any failing step sets MobileSyncStatus
        /// false and returns without throwing, so callers must check the flag.
        /// </summary>
        public void StartMobileSyncService()
        {
            int result = AppleMobileDeviceAPI.AMDeviceConnect(deviceHanlde);
            if (result != 0)
            {
                // The device is disconnected even though the connect call itself failed.
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                ToolsHelper.SysLog.LogMessager.WriteInfo("device connect failed.");
                MobileSyncStatus = false;
                return;
            }

            // The device counts as paired only when this returns exactly 1; any other value
            // triggers one pairing attempt.
            result = AppleMobileDeviceAPI.AMDeviceIsPaired(deviceHanlde);
            if (result != 1)
            {
                result = AppleMobileDeviceAPI.AMDevicePair(deviceHanlde);
                if (result != 0)
                {
                    AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                    MobileSyncStatus = false;
                    return;
                }
            }

            // Validation runs even right after a fresh pair. A failed validation gets one more
            // pairing attempt, and if that fails the start ends.
            result = AppleMobileDeviceAPI.AMDeviceValidatePairing(deviceHanlde);
            if (result != 0)
            {
                result = AppleMobileDeviceAPI.AMDevicePair(deviceHanlde);
                if (result != 0)
                {
                    AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                    MobileSyncStatus = false;
                    return;
                }
            }

            result = AppleMobileDeviceAPI.AMDeviceStartSession(deviceHanlde);
            if (result != 0)
            {
                // The session is stopped as well as disconnected, even though it failed to start.
                AppleMobileDeviceAPI.AMDeviceStopSession(deviceHanlde);
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                ToolsHelper.SysLog.LogMessager.WriteInfo("device start session failed.");
                MobileSyncStatus = false;
                return;
            }

            // The connection reference comes back in socket_fd.
            result = AppleMobileDeviceAPI.AMDeviceSecureStartService(
                deviceHanlde, "com.apple.mobilesync", 0, ref socket_fd
            );

            if (result != 0)
            {
                AppleMobileDeviceAPI.AMDeviceStopSession(deviceHanlde);
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                ToolsHelper.SysLog.LogMessager.WriteInfo("device secure start session failed.");
                MobileSyncStatus = false;
                return;
            }

            // For this call a zero result means failure, the reverse of the checks above. Error
            // paths from here leave socket_fd set, and StopMobileSyncService releases it later.
            result = AppleMobileDeviceAPI.AMDServiceConnectionGetSocket(socket_fd);
            if (result == 0)
            {
                AppleMobileDeviceAPI.AMDeviceStopSession(deviceHanlde);
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                ToolsHelper.SysLog.LogMessager.WriteInfo(
                    "device service connection get socket failed."
                );
                MobileSyncStatus = false;
                return;
            }

            // Any non-zero result ends the start here, logged with the same text as the socket
            // check.
            result = AppleMobileDeviceAPI.AMDServiceConnectionGetSecureIOContext(socket_fd);
            if (result != 0)
            {
                AppleMobileDeviceAPI.AMDeviceStopSession(deviceHanlde);
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                ToolsHelper.SysLog.LogMessager.WriteInfo(
                    "device service connection get socket failed."
                );
                MobileSyncStatus = false;
                return;
            }

            // On success the session and connection stay open until StopMobileSyncService.
            MobileSyncStatus = true;
        }

        /// <summary>
        /// Cleanup runs whether or not the service started. The connection is released when
        /// socket_fd is non-zero, then the session is stopped and the device disconnected. Returns
        /// true only when the service was running and AMDServiceConnectionInvalidate returned 0.
        /// </summary>
        public bool StopMobileSyncService()
        {
            if (MobileSyncStatus)
            {
                int result = AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(
                    new IntPtr(socket_fd)
                );

                if (socket_fd != 0)
                    AppleMobileDeviceAPI.CFRelease(socket_fd);
                // Zeroing the field keeps a second Stop call from releasing the same reference
                // again.
                socket_fd = 0;

                AppleMobileDeviceAPI.AMDeviceStopSession(deviceHanlde);
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                MobileSyncStatus = false;

                if (result == 0)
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
                MobileSyncStatus = false;
                if (socket_fd != 0)
                    AppleMobileDeviceAPI.CFRelease(socket_fd);
                socket_fd = 0;

                AppleMobileDeviceAPI.AMDeviceStopSession(deviceHanlde);
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHanlde);
                return false;
            }
        }

        /// <summary>
        /// Returns null when the send fails or no reply is wanted. Otherwise it returns the raw
        /// bytes from ReadXMLReply, which may also be null.
        /// </summary>
        public byte[] SendReciveMessage(string message, bool waitingReply)
        {
            byte[] replyMessage = null;
            if (SendXMLReques(message))
            {
                if (waitingReply)
                {
                    replyMessage = ReadXMLReply();
                }
            }
            return replyMessage;
        }


        #region StartSession

        /// <summary>
        /// Sends four messages in order: version exchange, sync request with a fixed anchor and the
        /// current time, request for all records, then acknowledgment. A null reply to any of the
        /// first three returns null. Otherwise the acknowledgment reply is returned, and it can
        /// itself be null.
        /// </summary>
        public List<object> StartQuerySessionWithDomain(string domainName)
        {
            List<object> sendMessage = null;
            List<object> replyMessage = null;

            string querySyncMessage = "";

            sendMessage = new List<object>();

            sendMessage.Add("DLMessageVersionExchange");
            sendMessage.Add("DLVersionsOk");
            sendMessage.Add(100);

            querySyncMessage = PListReadWrite.writeXml(sendMessage);

            replyMessage = SendMessageGetReply(querySyncMessage, true);
            if (replyMessage == null)
            {
                return null;
            }

            sendMessage = new List<object>();
            sendMessage.Add("SDMessageSyncDataClassWithDevice");
            sendMessage.Add(domainName);
            sendMessage.Add("---");
            // The current local time, to the second, travels as a string.
            sendMessage.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMessage.Add(106);
            sendMessage.Add("___EmptyParameterString___");
            querySyncMessage = PListReadWrite.writeXml(sendMessage);

            replyMessage = SendMessageGetReply(querySyncMessage, true);
            if (replyMessage == null)
            {
                return null;
            }


            sendMessage = new List<object>();
            sendMessage.Add("SDMessageGetAllRecordsFromDevice");
            sendMessage.Add(domainName);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            replyMessage = SendMessageGetReply(querySyncMessage, true);
            if (replyMessage == null)
            {
                return null;
            }


            sendMessage = new List<object>();
            sendMessage.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMessage.Add(domainName);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            replyMessage = SendMessageGetReply(querySyncMessage, true);

            // Set only on the path that reached the acknowledgment step.
            SendMsg = querySyncMessage;
            return replyMessage;
        }

        /// <summary>
        /// Unlike the query session, replies to the first three messages are not checked, so a
        /// failed step does not stop later ones. After the acknowledgment loop and a ping, one more
        /// change request is sent unless the domain is com.apple.Contacts. The method returns the
        /// reply to that request, or the ping reply for contacts.
        /// </summary>
        public List<object> StartInsertSessionWithDomain(string domainName, string anchor)
        {
            List<object> sendMessage = null;
            List<object> replyMessage = null;

            string querySyncMessage = "";

            sendMessage = new List<object>();
            sendMessage.Add("DLMessageVersionExchange");
            sendMessage.Add("DLVersionsOk");
            sendMessage.Add(100);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);

            replyMessage = SendMessageGetReply(querySyncMessage, true);

            sendMessage = new List<object>();
            sendMessage.Add("SDMessageSyncDataClassWithDevice");
            sendMessage.Add(domainName);
            sendMessage.Add(anchor);
            sendMessage.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMessage.Add(106);
            sendMessage.Add("___EmptyParameterString___");
            querySyncMessage = PListReadWrite.writeXml(sendMessage);

            replyMessage = SendMessageGetReply(querySyncMessage, true);

            sendMessage = new List<object>();
            sendMessage.Add("SDMessageGetChangesFromDevice");
            sendMessage.Add(domainName);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            replyMessage = SendMessageGetReply(querySyncMessage, true);

            sendMessage = new List<object>();
            sendMessage.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMessage.Add(domainName);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            // The same acknowledgment is resent until a reply holds a false boolean element or no
            // parsable reply arrives. A reply containing false stops the loop. A reply whose
            // booleans are all true, or that has none, sends it again.
            bool noMoreChanges = false;
            while (!noMoreChanges)
            {
                replyMessage = SendMessageGetReply(querySyncMessage, true);
                if (replyMessage != null)
                {
                    foreach (object o in replyMessage)
                    {
                        // A boxed value's GetType is its exact type, so this matches only
                        // System.Boolean elements.
                        if (o.GetType().IsAssignableFrom(typeof(bool)))
                        {
                            if (!(bool) o)
                            {
                                noMoreChanges = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            sendMessage = new List<object>();
            sendMessage.Add("DLMessagePing");
            sendMessage.Add("Preparing to get changes for device");
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            replyMessage = SendMessageGetReply(querySyncMessage, true);

            // The comparison is exact and case-sensitive.
            if (domainName != "com.apple.Contacts")
            {
                sendMessage = new List<object>();
                sendMessage.Add("SDMessageGetChangesFromDevice");
                sendMessage.Add(domainName);
                querySyncMessage = PListReadWrite.writeXml(sendMessage);
                replyMessage = SendMessageGetReply(querySyncMessage, true);
            }
            return replyMessage;
        }

        /// <summary>
        /// Sends the same messages in the same order as StartInsertSessionWithDomain, but always
        /// sends the final change request and discards every reply.
        /// </summary>
        public void StartModifySessionWithDomain(string domainName, string anchor)
        {
            List<object> sendMessage = null;
            List<object> replyMessage = null;

            string querySyncMessage = "";

            sendMessage = new List<object>();
            sendMessage.Add("DLMessageVersionExchange");
            sendMessage.Add("DLVersionsOk");
            sendMessage.Add(100);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);

            replyMessage = SendMessageGetReply(querySyncMessage, true);

            sendMessage = new List<object>();
            sendMessage.Add("SDMessageSyncDataClassWithDevice");
            sendMessage.Add(domainName);
            sendMessage.Add(anchor);
            sendMessage.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMessage.Add(106);
            sendMessage.Add("___EmptyParameterString___");
            querySyncMessage = PListReadWrite.writeXml(sendMessage);

            replyMessage = SendMessageGetReply(querySyncMessage, true);

            sendMessage = new List<object>();
            sendMessage.Add("SDMessageGetChangesFromDevice");
            sendMessage.Add(domainName);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            replyMessage = SendMessageGetReply(querySyncMessage, true);

            sendMessage = new List<object>();
            sendMessage.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMessage.Add(domainName);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            bool noMoreChanges = false;
            while (!noMoreChanges)
            {
                replyMessage = SendMessageGetReply(querySyncMessage, true);
                if (replyMessage != null)
                {
                    foreach (object o in replyMessage)
                    {
                        if (o.GetType().IsAssignableFrom(typeof(bool)))
                        {
                            if (!(bool) o)
                            {
                                noMoreChanges = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            sendMessage = new List<object>();
            sendMessage.Add("DLMessagePing");
            sendMessage.Add("Preparing to get changes for device");
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            replyMessage = SendMessageGetReply(querySyncMessage, true);

            sendMessage = new List<object>();
            sendMessage.Add("SDMessageGetChangesFromDevice");
            sendMessage.Add(domainName);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            replyMessage = SendMessageGetReply(querySyncMessage, true);
        }
        
        /// <summary>
        /// Same message sequence as StartModifySessionWithDomain, with every reply discarded.
        /// </summary>
        public void StartDeleteSessionWithDomain(string domainName, string anchor)
        {
            List<object> sendMessage = null;
            List<object> replyMessage = null;

            string querySyncMessage = "";

            sendMessage = new List<object>();
            sendMessage.Add("DLMessageVersionExchange");
            sendMessage.Add("DLVersionsOk");
            sendMessage.Add(100);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);

            replyMessage = SendMessageGetReply(querySyncMessage, true);

            sendMessage = new List<object>();
            sendMessage.Add("SDMessageSyncDataClassWithDevice");
            sendMessage.Add(domainName);
            sendMessage.Add(anchor);
            sendMessage.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMessage.Add(106);
            sendMessage.Add("___EmptyParameterString___");
            querySyncMessage = PListReadWrite.writeXml(sendMessage);

            replyMessage = SendMessageGetReply(querySyncMessage, true);

            sendMessage = new List<object>();
            sendMessage.Add("SDMessageGetChangesFromDevice");
            sendMessage.Add(domainName);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            replyMessage = SendMessageGetReply(querySyncMessage, true);

            sendMessage = new List<object>();
            sendMessage.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMessage.Add(domainName);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            bool noMoreChanges = false;
            while (!noMoreChanges)
            {
                replyMessage = SendMessageGetReply(querySyncMessage, true);
                if (replyMessage != null)
                {
                    foreach (object o in replyMessage)
                    {
                        if (o.GetType().IsAssignableFrom(typeof(bool)))
                        {
                            if (!(bool) o)
                            {
                                noMoreChanges = true;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            sendMessage = new List<object>();
            sendMessage.Add("DLMessagePing");
            sendMessage.Add("Preparing to get changes for device");
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            replyMessage = SendMessageGetReply(querySyncMessage, true);

            sendMessage = new List<object>();
            sendMessage.Add("SDMessageGetChangesFromDevice");
            sendMessage.Add(domainName);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            replyMessage = SendMessageGetReply(querySyncMessage, true);
        }

        /// <summary>
        /// Sends three closing messages without reading replies, so a failed send goes unnoticed
        /// here. This does not stop the service; StopMobileSyncService does that.
        /// </summary>
        public void EndSessionWidthDomain(string domainName)
        {
            List<object> sendMessage = null;
            string querySyncMessage = "";
            sendMessage = new List<object>();
            sendMessage.Add("SDMessageFinishSessionOnDevice");
            sendMessage.Add(domainName);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            SendMessageGetReply(querySyncMessage, false);

            sendMessage = new List<object>();
            sendMessage.Add("SDMessageDeviceFinishedSession");
            sendMessage.Add(domainName);
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            SendMessageGetReply(querySyncMessage, false);

            sendMessage = new List<object>();
            sendMessage.Add("DLMessageDisconnect");
            sendMessage.Add("So long and thanks for all the fish");
            querySyncMessage = PListReadWrite.writeXml(sendMessage);
            SendMessageGetReply(querySyncMessage, false);
        }

        #endregion

        #region MessageSend&Get

        /// <summary>
        /// Returns null when no reply is wanted, nothing arrives, the bytes are empty, or the plist
        /// is not an array. A non-array plist surfaces as an invalid cast, which is logged and
        /// swallowed along with parse errors.
        /// </summary>
        private List<object> SendMessageGetReply(string SendMsg, bool waitingReply)
        {
            List<object> ReplyMsg = null;

            byte[] tempRelpyByte = null;

            tempRelpyByte = SendReciveMessage(SendMsg, waitingReply);

            if ((tempRelpyByte != null) && (tempRelpyByte.Length > 0))
            {
                try
                {
                    ReplyMsg = (List<object>) PListReadWrite.readPlist(tempRelpyByte);
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(
                        "SendMessageGetReply readPlist Exception:" + ex.Message
                    );
                    ReplyMsg = null;
                }
            }

            return ReplyMsg;
        }

        /// <summary>
        /// Returns the last element of the reply that is a Dictionary&lt;string, object&gt;, or
        /// null for a null reply or one without such an element.
        /// </summary>
        private Dictionary<string, object> GetDictionaryFromReply(List<object> replyMessage)
        {
            Dictionary<string, object> dicRreply = null;

            if (replyMessage != null)
            {
                foreach (var o in replyMessage)
                {
                    if (typeof(Dictionary<string, object>).IsAssignableFrom(o.GetType()))
                    {
                        dicRreply = (Dictionary<string, object>) o;
                    }
                }
            }
            return dicRreply;
        }

        /// <summary>
        /// Frames the message as a 4-byte big-endian length followed by its UTF-8 bytes; a 300-byte
        /// message is prefixed by 00 00 01 2C. Returns true only when both sends report their full
        /// counts. No lock is taken here.
        /// </summary>
        protected bool SendXMLReques(string message)
        {
            bool sent = false;
            byte[] XMLbyte = System.Text.Encoding.UTF8.GetBytes(message);
            int xmlLen = XMLbyte.Length;
            byte[] bytes = BitConverter.GetBytes(xmlLen);

            bytes = BigEndianBitConverter.ReverseBytes(bytes, 0, 4);

            ToolsHelper.SysLog.LogMessager.WriteInfo(
                "------------AMDServiceConnectionSend 1------------"
            );
            if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, bytes, 4) == 4)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(
                    "------------AMDServiceConnectionSend 2------------"
                );
                if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, XMLbyte, XMLbyte.Length)
                    == xmlLen)
                {
                    sent = true;
                }
                else
                {
                    sent = false;
                }
            }
            else
            {
                sent = false;
            }

            return sent;
        }

        /// <summary>
        /// Reads one framed reply. Returns null when the prefix is short, the length is zero or
        /// negative, the buffer can't be allocated, or the stream stops before the full length
        /// arrives.
        /// </summary>
        protected byte[] ReadXMLReply()
        {
            byte[] bytes = null;
            byte[] lengthBytes = new byte[4];

            int received = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, lengthBytes, 4);

            if (received != 4)
            {
                return bytes;
            }

            ToolsHelper.SysLog.LogMessager.WriteInfo("------------ReadXMLReply------------");

            // Reversing puts the big-endian prefix into the order BitConverter expects on a
            // little-endian host, so 00 00 01 2C becomes 300.
            int xmlLen = BitConverter.ToInt32(ReByte(lengthBytes), 0);

            int receivedBytes = 0;

            if (xmlLen > 0)
            {
                byte[] xmlbytes = null;

                try
                {
                    xmlbytes = new byte[xmlLen];
                    receivedBytes = AppleMobileDeviceAPI.AMDServiceConnectionReceive(
                        socket_fd, xmlbytes, xmlLen
                    );
                }
                catch
                {
                    xmlbytes = null;
                }

                if (xmlbytes == null)
                {
                    return null;
                }

                if (receivedBytes == xmlLen)
                {
                    bytes = xmlbytes;
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(
                        "------------ReadXMLReply While------------"
                    );

                    List<byte> bytelist = new List<byte>();
                    bool finished = false;

                    // Collects chunks until the remaining count is met. For a length of 300, a
                    // first read of 200 leaves 100 to ask for, and a read of 100 finishes with 300
                    // bytes. A read of 0 or less ends the loop unfinished.
                    do
                    {
                        for (int i = 0; i < receivedBytes; i++)
                        {
                            bytelist.Add(xmlbytes[i]);
                        }

                        if (receivedBytes == xmlLen)
                        {
                            finished = true;
                            break;
                        }
                        else
                        {
                            xmlLen = xmlLen - receivedBytes;

                            // A remaining count of zero or less is taken as complete.
                            if (xmlLen > 0)
                            {
                                xmlbytes = new byte[xmlLen];
                                receivedBytes = AppleMobileDeviceAPI.AMDServiceConnectionReceive(
                                    socket_fd, xmlbytes, xmlLen
                                );
                            }
                            else
                            {
                                finished = true;
                                break;
                            }
                        }
                    } while (receivedBytes > 0);

                    if (!finished)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo(
                            "------------ReadXMLReply Break------------"
                        );
                    }
                    ToolsHelper.SysLog.LogMessager.WriteInfo(
                        "------------ReadXMLReply End------------"
                    );

                    // Unlike FileRelayService, a partial reply is discarded here rather than
                    // returned.
                    bytes = finished ? bytelist.ToArray() : null;
                }
            }
            return bytes;
        }

        /// <summary>
        /// Returns a reversed copy; an empty array gives an empty array.
        /// </summary>
        private byte[] ReByte(byte[] SourceByte)
        {
            byte[] reversed = new byte[SourceByte.Length];

            if ((SourceByte != null) && (SourceByte.Length > 0))
            {
                int n = SourceByte.Length - 1;
                for (int i = 0; i < SourceByte.Length; i++)
                {
                    reversed[i] = SourceByte[n];
                    n--;
                }
            }

            return reversed;
        }

        #endregion
    }
}
