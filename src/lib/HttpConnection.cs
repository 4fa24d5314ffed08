using LitJson;
using System.Net.Http;
using System.Text;

namespace PeltaZo.IoT.Hue.lib {
    /// <summary>
    /// Talks to the bridge's REST API: every call goes to http://&lt;server&gt;/api/&lt;key&gt;/&lt;address&gt;.
    /// </summary>
    public class HttpConnection {
        private readonly HttpClient client = new HttpClient();
        private readonly string url;

        public HttpConnection(string server, string key) {
            this.url = "http://" + server + "/api/" + key + "/";
        }

        /// <summary>
        /// Reads a resource, such as "lights" or "config".
        /// </summary>
        public JsonData GetJson(string address) {
            return JsonMapper.ToObject(this.client.GetStringAsync(this.url + address).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Writes the JSON to the resource and returns the bridge's parsed reply.
        /// </summary>
        public JsonData PutJson(string address, string json) {
            var response = this.client.PutAsync(this.url + address, new StringContent(json, Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
            return JsonMapper.ToObject(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }
    }
}
