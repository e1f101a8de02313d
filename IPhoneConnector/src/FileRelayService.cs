/*
 * Pulls files from a connected iPhone over its file_relay service and writes the raw stream to a
 * local path. The constructor opens the device, starts the service and keeps only the connection
 * handle, then closes the session and disconnects. GetFiles sends one length-prefixed XML plist
 * request naming the sources and reads the framed reply. If the reply has no Error key, it copies
 * every following byte into the output file. StopFileRelayService invalidates the connection
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ToolsHelper.Plist;
namespace IPhoneConnector
{
    public class FileRelayService
    {
        /// <summary>
        /// Filled in by AMDeviceStartService and then used only to create the connection.
        /// </summary>
        private IntPtr _service = IntPtr.Zero;
        /// <summary>
        /// Connection handle from AMDServiceConnectionCreate, where zero means creation failed;
        /// every send, receive and invalidate call goes through it.
        /// </summary>
        protected int socket_fd;
        /// <summary>
        /// True only when the constructor got a non-zero connection handle; StopFileRelayService
        /// does nothing without it.
        /// </summary>
        private bool _fileRelayStatus;

        public bool FileRelayStatus
        {
            set { _fileRelayStatus = value; }
            get { return _fileRelayStatus; }
        }

        /// <summary>
        /// GetFiles sets this before any I/O and never clears it, so a second call on the same
        /// instance returns false at once.
        /// </summary>
        private bool _used;

        public bool Used
        {
            set { _used = value; }
            get { return _used; }
        }


        /// <summary>
        /// Used by SendXMLReques only; ReadXMLReply takes readReply, so sends and reads are
        /// serialized separately from each other.
        /// </summary>
        private object sendReques = new object();

        private object readReply = new object();

        /// <summary>
        /// No failure throws, so callers must check FileRelayStatus. A non-zero
        /// AMDeviceStartService result leaves the flag at its default false.
        /// </summary>
        public FileRelayService(IPhone iphone)
        {
            IntPtr deviceHandle = iphone.DeviceHandle;
            if (AppleMobileDeviceAPI.AMDeviceConnect(deviceHandle) == 0)
            {
                if (AppleMobileDeviceAPI.AMDeviceStartSession(deviceHandle) == 0)
                {
                    int serviceResult = AppleMobileDeviceAPI.AMDeviceStartService(
                        deviceHandle, "com.apple.mobile.file_relay", ref _service, IntPtr.Zero
                    );
                    if (serviceResult == 0)
                    {
                        socket_fd = AppleMobileDeviceAPI.AMDServiceConnectionCreate(
                            _service, IntPtr.Zero, IntPtr.Zero
                        );
                        if (socket_fd != 0)
                        {
                            FileRelayStatus = true;
                        }
                        else
                        {
                            FileRelayStatus = false;
                        }
                    }
                    // The session is stopped and the device disconnected even on success; only the
                    // connection handle is kept for later calls.
                    AppleMobileDeviceAPI.AMDeviceStopSession(deviceHandle);
                    Used = false;
                }
                else
                {
                    FileRelayStatus = false;
                }
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHandle);
            }
            else
            {
                FileRelayStatus = false;
            }
        }

        /// <summary>
        /// Returns true only when a connection was made and AMDServiceConnectionInvalidate reports
        /// 0; FileRelayStatus itself is not changed.
        /// </summary>
        public bool StopFileRelayService()
        {
            if (FileRelayStatus)
            {
                int reslult = AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(socket_fd));

                if (reslult == 0)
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

        public bool GetFiles(string name, string filePath)
        {
            List<object> set = new List<object>();
            set.Add(name);
            return GetFiles(set, filePath);
        }

        /// <summary>
        /// Returns false in any of these cases: already used, the request can't be sent, no reply,
        /// an unparseable or non-dictionary reply, an Error key, or a receive or write that throws.
        /// </summary>
        public bool GetFiles(List<object> set, string filePath)
        {
            if (Used)
            {
                return false;
            }
            else
            {
                Used = true;
            }
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // The request is a plist dictionary whose Sources key holds the requested names.
            dic["Sources"] = set;

            string xmlMessage = PListReadWrite.writeXml(dic);
            if (SendXMLReques(xmlMessage))
            {
                byte[] reply = ReadXMLReply();
                if (reply != null)
                {
                    object o = null;
                    try
                    {
                        // A malformed reply is swallowed and handled like a non-dictionary reply.
                        o = PListReadWrite.readPlist(reply);
                    }
                    catch
                    {
                        o = null;
                    }

                    if ((o != null) && o is Dictionary<string, object>)
                    {
                        Dictionary<string, object> rep = o as Dictionary<string, object>;
                        if (rep.ContainsKey("Error"))
                        {
                            return false;
                        }
                        // File.OpenWrite does not truncate, so deleting first keeps an older,
                        // longer file from leaving stale bytes at its end.
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }

                        using (Stream fileStream = File.OpenWrite(filePath))
                        {
                            try
                            {
                                // Everything after the reply is read in fixed-size chunks until a
                                // receive returns 0 or less. Only the count actually received is
                                // written.
                                byte[] buffer = new byte[124288];
                                while (true)
                                {
                                    int received = AppleMobileDeviceAPI.AMDServiceConnectionReceive(
                                        socket_fd, buffer, buffer.Length
                                    );

                                    if (received <= 0)
                                    {
                                        break;
                                    }

                                    fileStream.Write(buffer, 0, received);
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(
                                    "FileRelay Get Files Error. Exception:" + ex.Message
                                );
                                ToolsHelper.SysLog.LogMessager.WriteInfo(
                                    "FileRelay Get Files Error. Exception:" + ex.Message
                                );
                                // The partly written file stays on disk; the using block still
                                // closes the stream.
                                return false;
                            }
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Frames a message as a 4-byte big-endian length followed by its UTF-8 bytes. Returns true
        /// only when both sends report their full byte counts.
        /// </summary>
        protected bool SendXMLReques(string message)
        {
            bool sent = false;
            lock (sendReques)
            {
                byte[] XMLbyte = System.Text.Encoding.UTF8.GetBytes(message);
                int xmlLen = XMLbyte.Length;
                byte[] bytes = BitConverter.GetBytes(xmlLen);

                // Example: for a 300-byte message, BitConverter gives 2C 01 00 00 on a
                // little-endian host, which is reversed to 00 00 01 2C.
                bytes = BigEndianBitConverter.ReverseBytes(bytes, 0, 4);
                if (AppleMobileDeviceAPI.AMDServiceConnectionSend(socket_fd, bytes, 4) == 4)
                {
                    if (
                        AppleMobileDeviceAPI.AMDServiceConnectionSend(
                            socket_fd, XMLbyte, XMLbyte.Length
                        ) == xmlLen)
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
            }
            return sent;
        }

        /// <summary>
        /// Reads one framed reply. Returns null when the prefix is short, when the length is zero
        /// or negative, or when the buffer can't be allocated.
        /// </summary>
        protected byte[] ReadXMLReply()
        {
            lock (readReply)
            {
                byte[] bytes = null;
                byte[] lengthBytes = new byte[4];

                int received = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, lengthBytes, 4);

                if (received != 4)
                {
                    return bytes;
                }

                // Reversing turns the big-endian prefix into host order for BitConverter: 00 00 01
                // 2C becomes 300 on a little-endian host.
                int xmlLen = BitConverter.ToInt32(ReByte(lengthBytes), 0);
                int receivedBytes = 0;
                if (xmlLen > 0)
                {
                    List<byte> bytelist = new List<byte>();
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

                    // A short first read drops into the loop, which appends each chunk and asks
                    // for the rest. For a length of 300, reads of 200 then 100 yield 300 bytes. A
                    // read of 0 or less stops the loop, and whatever was gathered is returned,
                    // possibly short or empty.
                    if (receivedBytes == xmlLen)
                    {
                        bytes = xmlbytes;
                    }
                    else
                    {
                        while (true)
                        {
                            if (receivedBytes <= 0)
                            {
                                break;
                            }
                            for (int i = 0; i < receivedBytes; i++)
                            {
                                bytelist.Add(xmlbytes[i]);
                            }
                            if (receivedBytes == xmlLen)
                            {
                                break;
                            }
                            else
                            {
                                xmlLen = xmlLen - receivedBytes;
                                xmlbytes = new byte[xmlLen];
                                receivedBytes = AppleMobileDeviceAPI.AMDServiceConnectionReceive(
                                    socket_fd, xmlbytes, xmlLen
                                );
                            }
                        }
                        bytes = bytelist.ToArray();
                    }
                }
                return bytes;
            }
        }

        /// <summary>
        /// Returns a reversed copy; an empty array gives an empty array.
        /// </summary>
        private byte[] ReByte(byte[] SourceByte)
        {
            byte[] reversed = new byte[SourceByte.Length];
            if (SourceByte != null && SourceByte.Length > 0)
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
    }
}
