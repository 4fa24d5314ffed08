// Stand-in for the Hue bridge's REST API, not a bridge: it keeps the bridge's state as JSON in
// memory and answers GET and PUT under /api/<any key>/ as the bridge does.
using LitJson;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace HueBridge {
    /// <summary>
    /// Serves the state on http://127.0.0.1:&lt;port&gt;/ until disposed, one request at a time.
    /// </summary>
    public class BridgeServer : IDisposable {
        private static readonly int[] ZigbeeChannels = { 11, 15, 20, 25 };
        private readonly HttpListener listener = new HttpListener();
        private readonly JsonData state;

        public BridgeServer(int port, string stateFile) {
            this.state = JsonMapper.ToObject(File.ReadAllText(stateFile));
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        private void Serve() {
            while (true) {
                HttpListenerContext context;
                try {
                    context = this.listener.GetContext();
                } catch (Exception) {
                    return; // stopped
                }
                string answer;
                try {
                    answer = this.Answer(context.Request);
                } catch (Exception) {
                    answer = "[" + Error(2, "/", "body contains invalid json").ToJson() + "]";
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// GET gives the node at the path; PUT sets each key of the body on it.
        /// </summary>
        private string Answer(HttpListenerRequest request) {
            // /api/<key>/<path>
            string[] parts = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string path = string.Join("/", parts.Skip(2));
            JsonData node = parts[0] == "api" && parts.Length > 1 ? this.state : null;
            foreach (string part in parts.Skip(2)) {
                node = node != null && node.IsObject && node.ContainsKey(part) ? node[part] : null;
            }
            if (node == null || request.HttpMethod == "PUT" && !node.IsObject) {
                return "[" + Error(3, "/" + path, "resource, /" + path + ", not available").ToJson() + "]";
            }
            // Any method other than PUT, POST and DELETE included, is answered here as a GET,
            // while the real bridge creates or deletes resources for those.
            if (request.HttpMethod != "PUT") {
                // JsonData.ToJson() would give a cached text older than a nested change.
                JsonWriter writer = new JsonWriter();
                node.ToJson(writer);
                return writer.ToString();
            }
            JsonData body = JsonMapper.ToObject(new StreamReader(request.InputStream).ReadToEnd());
            JsonData result = new JsonData();
            result.SetJsonType(JsonType.Array);
            foreach (string key in body.Keys) {
                string address = "/" + path + "/" + key;
                if (path == "config" && key == "zigbeechannel" && !(body[key].IsInt && ZigbeeChannels.Contains((int)body[key]))) {
                    result.Add(Error(7, address, "invalid value, " + body[key].ToJson() + ", for parameter, " + key));
                    continue;
                }
                // Any key is stored as sent, with no check of its name, type or writability, while
                // the bridge refuses unknown or read-only parameters. A group action also changes
                // only this node, not the group's state or lights.
                node[key] = body[key];
                JsonData success = new JsonData();
                success[address] = body[key];
                JsonData entry = new JsonData();
                entry["success"] = success;
                result.Add(entry);
            }
            return result.ToJson();
        }

        private static JsonData Error(int type, string address, string description) {
            JsonData error = new JsonData();
            error["type"] = type;
            error["address"] = address;
            error["description"] = description;
            JsonData entry = new JsonData();
            entry["error"] = error;
            return entry;
        }

        public void Dispose() {
            this.listener.Close();
        }
    }
}
