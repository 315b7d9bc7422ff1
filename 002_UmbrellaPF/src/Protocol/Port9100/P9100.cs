namespace Umbrella.PF.Protocol.Port9100
{
    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using Umbrella.Common.Data.Log;
    using Umbrella.Common.Data.Result;
    using Umbrella.Common.Log;

    /// <summary>
    /// Sends raw data (PJL, print jobs) to the device's TCP port 9100 and optionally reads what
    /// the device writes back.
    /// </summary>
    public class P9100
    {
        public const int Port = 9100;

        /// <summary>Read timeout in milliseconds.</summary>
        public int ReadTimeout { get; set; } = 3000;

        /// <summary>Write timeout in milliseconds.</summary>
        public int WriteTimeout { get; set; } = 3000;

        /// <summary>
        /// Sends a file. Text files are sent as ASCII bytes unless disableEncoding is set, in
        /// which case the bytes go out as they are.
        /// </summary>
        public CallbackResult Send(string file, ref byte[] recv, string ip, bool disableEncoding)
        {
            byte[] data;
            try
            {
                data = disableEncoding ? File.ReadAllBytes(file) : Encoding.ASCII.GetBytes(File.ReadAllText(file, Encoding.ASCII));
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Send, ex.Message);
                return CallbackResult.FileError;
            }
            return this.Send(data, ref recv, ip, false) ? CallbackResult.Success : CallbackResult.ConnectionError;
        }

        /// <summary>
        /// Sends the bytes; with readFlag, waits for the answer and puts it in recv (resized to
        /// what was read). Returns false when the device cannot be reached.
        /// </summary>
        public bool Send(byte[] data, ref byte[] recv, string ip, bool readFlag)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    var connect = client.ConnectAsync(ip, Port);
                    if (!connect.Wait(this.WriteTimeout) || !client.Connected)
                    {
                        return false;
                    }
                    client.SendTimeout = this.WriteTimeout;
                    client.ReceiveTimeout = this.ReadTimeout;
                    using (var stream = client.GetStream())
                    {
                        stream.Write(data, 0, data.Length);
                        stream.Flush();
                        if (!readFlag)
                        {
                            return true;
                        }
                        var answer = new MemoryStream();
                        var buffer = new byte[4096];
                        try
                        {
                            int len;
                            while ((len = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                answer.Write(buffer, 0, len);
                            }
                        }
                        catch (IOException)
                        {
                            // The device keeps the connection open; the read timeout ends the answer.
                        }
                        recv = answer.ToArray();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(LogCategory.Send, "P9100 : " + ex.Message);
                return false;
            }
        }
    }
}
