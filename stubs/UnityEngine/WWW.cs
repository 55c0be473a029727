// Stand-in for Unity's legacy UnityEngine.WWW: a yield instruction for one GET request. The YouTube Data API
// host is answered in-process by its stand-in; any other URL really goes out through HttpClient (5 s timeout).
// The answer is taken on the next frame (waiting there for the request if needed), so simulated time does
// not depend on the network.
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using YouTubeDataApi;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        readonly int frame;
        Action pending;
        string failure;
        byte[] body = new byte[0];

        public bool isDone
        {
            get
            {
                if (pending != null && EngineHost.frame > frame)
                {
                    Action finish = pending;
                    pending = null;
                    finish();
                }
                return pending == null;
            }
        }

        public string error
        {
            get { return isDone ? failure : null; }
        }

        public byte[] bytes
        {
            get { return isDone ? body : new byte[0]; }
        }

        public WWW(string url)
        {
            frame = EngineHost.frame;
            string answer;
            if (!EngineHost.Online)
            {
                pending = () => Finish(null, "Cannot resolve destination host");
            }
            else if (YouTubeDataApiServer.TryAnswer(url, out answer))
            {
                pending = () => Finish(Encoding.UTF8.GetBytes(answer), StatusOf(answer));
            }
            else
            {
                Task<HttpResponseMessage> request;
                try
                {
                    request = client.GetAsync(url);
                }
                catch (Exception e)
                {
                    request = Task.FromException<HttpResponseMessage>(e);
                }
                pending = () => Complete(request);
            }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        /// <summary>A blank texture of the PNG's size (8x8 for other data), or null when nothing was downloaded.</summary>
        public Texture2D texture
        {
            get
            {
                byte[] bytes = this.bytes;
                if (bytes.Length == 0)
                {
                    return null;
                }
                // Only PNG data gets its real size, read from the IHDR width and height. JPEG
                // data, which Unity decodes at its real size, gets 8x8 here like any other data.
                bool png = bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
                return png ? new Texture2D(BigEndian(bytes, 16), BigEndian(bytes, 20)) : new Texture2D(8, 8);
            }
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose aborts a request that is still running and frees it.
        /// </summary>
        public void Dispose()
        {
        }

        static int BigEndian(byte[] bytes, int at)
        {
            return bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
        }

        void Finish(byte[] data, string problem)
        {
            body = data ?? new byte[0];
            failure = problem;
        }

        void Complete(Task<HttpResponseMessage> request)
        {
            try
            {
                HttpResponseMessage response = request.GetAwaiter().GetResult();
                byte[] body = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                Finish(body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
            }
            catch (TaskCanceledException)
            {
                Finish(null, "Request timeout");
            }
            catch (Exception e)
            {
                SocketException socket = e.InnerException as SocketException;
                bool unresolved = socket != null && (socket.SocketErrorCode == SocketError.HostNotFound
                    || socket.SocketErrorCode == SocketError.TryAgain || socket.SocketErrorCode == SocketError.NoData);
                Finish(null, unresolved ? "Cannot resolve destination host" : socket != null ? "Cannot connect to destination host" : e.Message);
            }
        }

        // The in-process server answers errors as the API does: { "error": { "code": 400, ... } }.
        static string StatusOf(string answer)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(answer))
                {
                    JsonElement failure, code;
                    if (doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty("error", out failure)
                        && failure.TryGetProperty("code", out code))
                    {
                        int status = code.GetInt32();
                        return status + " " + new HttpResponseMessage((HttpStatusCode)status).ReasonPhrase;
                    }
                }
            }
            catch (JsonException)
            {
            }
            return null;
        }
    }
}
