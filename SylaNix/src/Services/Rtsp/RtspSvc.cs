/*
 * Follows RTSP redirects: GetRealRtspEndpoint calls Describe once per hop, each on a new TCP
 * connection, and reads the status from the first answer line. A 3xx with Location moves on to
 * that address. Any exception from Describe or from the parsing is logged and gives back the
 * endpoint as passed in.
 */
using NLog;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SylaNix.Services.Rtsp
{
    /// <summary>
    /// Sends an RTSP DESCRIBE to the endpoint and follows 3xx redirects to the address that serves
    /// the stream. An error answer or no answer gives back the endpoint as it was given.
    /// </summary>
    internal class RtspSvc : IRtspSvc
    {
        /// <summary>
        /// Used when the URI gives no port; 554 is the standard RTSP port.
        /// </summary>
        private const int DefaultPort = 554;
        /// <summary>
        /// hop runs from 0 to 5, so there are at most six DESCRIBEs: the first one and five
        /// redirects.
        /// </summary>
        private const int MaxRedirects = 5;
        private const int TimeoutMs = 5000;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public async Task<Uri> GetRealRtspEndpoint(Uri endpoint)
        {
            Uri current = endpoint;

            try
            {
                for (int hop = 0; hop <= MaxRedirects; hop++)
                {
                    List<string> answer = await Describe(current);
                    // For "RTSP/1.0 302 Found", the second space-separated word gives 302. A line
                    // without that word throws into the catch below.
                    int status = int.Parse(answer[0].Split(' ')[1]);
                    string location = answer.FirstOrDefault(l => l.StartsWith("Location:", StringComparison.OrdinalIgnoreCase));

                    if (status >= 200 && status < 300)
                    {
                        return current;
                    }

                    // Reached for codes below 200, for 400 and above, or for a 3xx without a
                    // Location header.
                    if (status >= 400 || status < 300 || location == null)
                    {
                        Log.Warn($"RTSP DESCRIBE of {current} answered '{answer[0]}'");
                        return endpoint;
                    }

                    current = new Uri(current, location.Substring("Location:".Length).Trim());
                }

                Log.Warn($"RTSP DESCRIBE of {endpoint} redirected more than {MaxRedirects} times");
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while resolving the RTSP endpoint");
            }

            return endpoint;
        }

        /// <summary>
        /// The status line and headers of the answer to one DESCRIBE.
        /// </summary>
        private static async Task<List<string>> Describe(Uri uri)
        {
            using (var client = new TcpClient { ReceiveTimeout = TimeoutMs, SendTimeout = TimeoutMs })
            {
                Task connect = client.ConnectAsync(uri.Host, uri.Port > 0 ? uri.Port : DefaultPort);
                // ConnectAsync has no timeout of its own, so it races a delay. The using block
                // disposes the client whichever task wins.
                if (await Task.WhenAny(connect, Task.Delay(TimeoutMs)) != connect)
                {
                    throw new TimeoutException($"No connection to {uri}");
                }

                await connect;
                NetworkStream stream = client.GetStream();
                byte[] request = Encoding.ASCII.GetBytes($"DESCRIBE {uri.AbsoluteUri} RTSP/1.0\r\nCSeq: 1\r\nAccept: application/sdp\r\n\r\n");
                await stream.WriteAsync(request, 0, request.Length);

                var answer = new List<string>();
                var reader = new StreamReader(stream, Encoding.ASCII);
                string line;
                // Stops at the blank line after the headers and leaves any SDP body unread. Each
                // read throws once the receive timeout passes.
                while ((line = reader.ReadLine()) != null && line.Length > 0)
                {
                    answer.Add(line);
                }

                if (answer.Count == 0)
                {
                    throw new IOException($"No answer from {uri}");
                }

                return answer;
            }
        }
    }
}
