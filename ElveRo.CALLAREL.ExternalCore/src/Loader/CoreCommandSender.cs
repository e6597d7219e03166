/*
 * Sends one text command to the core over TCP and returns its reply, cut at the first blank-line
 * terminator. Each Send opens its own connection and retries the connect every 300 ms until the
 * timeout passes. It then writes the ASCII request followed by "\n\n" and reads 1 KB chunks until
 * the terminator shows up. The stream and client are closed in finally whether the call succeeds
 * or throws.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics.CodeAnalysis; 
namespace ElveRo.CALLAREL.ExternalCore.Loader {
    public class CoreCommandSender {
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        private const string TERM_STRING = "\n\n";
        private string host;
        private int port;
        /// <summary>
        /// Milliseconds. It limits the connect retries, each blocking read (through ReadTimeout)
        /// and the whole Send, all counted from the moment Send starts.
        /// </summary>
        private int timeout;

        public CoreCommandSender(string host, int port, int timeout) {
            this.host = host;
            this.port = port;
            this.timeout = timeout;
        }

        public string Send(string req) {
            DateTime startTime = DateTime.Now;
            TcpClient client = new TcpClient();
            NetworkStream netStream = null;

            try {
                bool connected = false;

                // Being a do-while, this makes at least one connect attempt even when timeout is
                // zero or negative. Connect errors are swallowed and retried after 300 ms.
                do {
                    try {
                        client.Connect(host, port);
                        connected = true;
                        break;
                    } catch {
                    }
                    Thread.Sleep(300);
                } while ((DateTime.Now - startTime).TotalMilliseconds < timeout);
                if (!connected) {
                    throw new Exception("Core not responding, connect failed.");

                }
                netStream = client.GetStream();
                netStream.ReadTimeout = timeout;


                // The terminator marks where the request ends. Encoding.ASCII turns characters
                // outside ASCII into '?'.
                byte[] bytes = Encoding.ASCII.GetBytes(req + TERM_STRING);
                netStream.Write(bytes, 0, bytes.Length);
                netStream.Flush();

                byte[] buffer = new byte[1024];
                StringBuilder sb = new StringBuilder();

                bool complete = false;
                // Connect time counts against the same budget: with timeout 3000 and 1000 ms spent
                // connecting, only about 2000 ms are left for this loop to start new reads.
                do {
                    int received = netStream.Read(buffer, 0, buffer.Length);
                    string resp = Encoding.ASCII.GetString(buffer, 0, received);
                    sb.Append(resp);

                    // The whole accumulated text is searched, so a terminator split across two
                    // reads ("\n" at the end of one chunk, "\n" at the start of the next) is still
                    // found.
                    if (sb.ToString().IndexOf(TERM_STRING) > -1) {
                        complete = true;
                        break;
                    }
                } while ((DateTime.Now - startTime).TotalMilliseconds < timeout);

                if (!complete) {
                    throw new Exception("Timeout receiving response from core. Got so far: '" + sb.ToString() + "'");
                }

                string resp2 = sb.ToString();
                // Everything from the first terminator on is dropped, e.g. "pong\n\nxyz" returns
                // "pong".
                return resp2.Substring(0, resp2.IndexOf(TERM_STRING));
            } finally {
                if (netStream != null) {
                    try {
                        netStream.Close();
                    } catch {
                    }
                    netStream = null;
                }
                if (client != null) {
                    try {
                        client.Close();
                    } catch {
                    }
                    client = null;
                }
            }
        }
    }
}
