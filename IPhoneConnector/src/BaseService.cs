/*
 * Base for device services that exchange length-prefixed XML plists over a service connection.
 * SendXMLReques writes a four-byte big-endian length and the UTF-8 body, and ReadXMLReply reads
 * the length and then the body. socket_fd is protected and never assigned here, so a derived class
 * has to set it before either method runs. Sends and reads take separate locks, which serializes
 * calls of the same kind on one instance while a send and a read can overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IPhoneConnector
{
    public class BaseService
    {
        protected int socket_fd;
        private object sendReques = new object();
        private object readReply = new object();

        #region Methods
        /// <summary>
        /// Returns true only when the four-byte prefix and then the full UTF-8 byte count of the
        /// body are both sent; the prefix counts bytes, not characters.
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
                    if(sentBytes == messageSize)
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
        /// Returns one message body, or null when the header is short, the size is not positive,
        /// allocation or receive throws, or the body arrives incomplete.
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
                    // The big-endian header is reversed to host order, so 00 00 01 2C reads as
                    // 300.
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
                            // With 1000 declared and 600 received, the next receive asks for 400.
                            // completed is set only when a receive exactly fills the remaining
                            // size. A receive of 0 or less ends the loop, and the partial bytes
                            // are discarded.
                            ToolsHelper.SysLog.LogMessager.WriteInfo("------------BaseService ReadXMLReply While------------");
                            bool completed = false;
                            while (true)
                            {
                                for (int i = 0; i < receivedBytes; i++)
                                {
                                    messageBytes.Add(buffer[i]);
                                }
                                if (receivedBytes == messageSize)
                                {
                                    completed = true;
                                    break;
                                }
                                messageSize -= receivedBytes;
                                buffer = new byte[messageSize];
                                receivedBytes = AppleMobileDeviceAPI.AMDServiceConnectionReceive(socket_fd, buffer, messageSize);
                                if (receivedBytes <= 0)
                                {
                                    break;
                                }
                            }
                            if (!completed)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo("------------BaseService ReadXMLReply Break------------");
                            }
                            reply = completed ? messageBytes.ToArray() : null;
                        }
                    }
                }
                return reply;
            }
        }

        /// <summary>
        /// Returns the bytes in reverse order, turning 00 00 01 2C into 2C 01 00 00 for ToInt32.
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
