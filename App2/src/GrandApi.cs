/*
 * Sends JSON and form requests to the backend over HttpClient and turns each response body into a
 * typed object with Newtonsoft.Json. The JSON, upload and file-stream calls first add the same
 * session, app and device headers, read from App.Current, so those values must be set before a
 * call; the url-encoded form call adds none of them. QueryStringInBody builds the body for that
 * form call. ProgressableStreamContent streams an upload in chunks and reports percent complete
 * through a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using Xamarin.Essentials;
using Newtonsoft.Json;
using _WELVOTRO.MobileCommon;
using System.Web;

namespace App2
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// Every header is added each time, except AgentType, which is added only when the app has
        /// one and is sent as its integer value, e.g. an enum member with value 2 goes out as "2".
        /// </summary>
        private static void SetHeaders(ref HttpRequestMessage httpRequest)
        {
            httpRequest.Headers.Add("AuthenticationKey", App.Current.AuthenticationKey);
            httpRequest.Headers.Add("ResidentLoginSessionID", App.Current.GrandApiSessionID);
            // SelectedLoginMethod must be non-null here, because its LoginSessionType is read
            // without a null check.
            httpRequest.Headers.Add("ResidentLoginSessionType", App.Current.AuthenticationServiceManager.SelectedLoginMethod.LoginSessionType.ToString());
            httpRequest.Headers.Add("AppVersion", Xamarin.Forms.DependencyService.Get<IAppVersion>().GetVersion());
            // The ?. avoids a null dereference when no resident profile is loaded yet.
            httpRequest.Headers.Add("ResidentPersonalNumber", (App.Current.ResidentProfile?.PersonalNumber));                      
            httpRequest.Headers.Add("DeviceInfo", App.Current.DeviceInfoAsStr);
            httpRequest.Headers.Add("DeviceDisplay", App.Current.DeviceDisplayAsStr);
            httpRequest.Headers.Add("DeviceIdentifier", App.Current.DeviceIdentifier);


            if (App.Current.AgentType != null)
            {
                httpRequest.Headers.Add("AgentType", $"{(int)App.Current.AgentType.Value}");
            }            
        }

        public static async Task<T> GetAsync<T>(this HttpClient client, string url)
        {
            var httpRequest = new HttpRequestMessage(new HttpMethod("GET"), url);
            SetHeaders(ref httpRequest);


            // The five-minute timeout is set on the client that was passed in. HttpClient accepts
            // this change only before its first request, which holds for the fresh client
            // ServiceClient makes for each call.
            client.Timeout = TimeSpan.FromSeconds(300);

            HttpResponseMessage response = await client.SendAsync(httpRequest);
            string responseStr = await response.Content.ReadAsStringAsync();

            // The body is deserialized without looking at the status code. An empty body gives
            // default(T), e.g. null for a class.
            T res = JsonConvert.DeserializeObject<T>(responseStr);
            return res;
        }

        public static async Task<T> PostAsync<T, RequestType>(this HttpClient client, string url, RequestType req)
        {
            var httpRequest = new HttpRequestMessage(new HttpMethod("POST"), url);
            SetHeaders(ref httpRequest);

            // MicrosoftDateFormat writes DateTime values as "\/Date(milliseconds)\/" strings
            // rather than ISO 8601. Only the request uses these settings; the response is read
            // with the defaults.
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat                
            };

            string postData = JsonConvert.SerializeObject(req, settings);
            httpRequest.Content = new StringContent(postData, Encoding.UTF8, "application/json");

            client.Timeout = TimeSpan.FromSeconds(300);

            HttpResponseMessage response = await client.SendAsync(httpRequest);
            string responseStr = await response.Content.ReadAsStringAsync();
            T res = JsonConvert.DeserializeObject<T>(responseStr);

            return res;
        }


        /// <summary> 
        /// Posts a url-encoded form and deserializes the JSON response
        /// </summary> 
        /// <param name="client">HttpClient instance</param> 
        /// <param name="baseUrl">Hostname</param> 
        /// <param name="restOfUrl">Rest of url containing api path</param>
        /// <param name="queryStringInBody">Parameters sent in the body</param>
        /// <returns>PostUrlEncodedForm task</returns> 
        public static async Task<T> PostUrlEncodedFormAsync<T>(this HttpClient client, string baseUrl, string restOfUrl, QueryStringInBody queryStringInBody)
        {
            Encoding encoding = Encoding.UTF8;

            // BaseAddress and the Accept header are set on the client itself, so the client must
            // be fresh. BaseAddress cannot change after a first request, and each call adds
            // another Accept entry.
            client.BaseAddress = new Uri(baseUrl);
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            // restOfUrl is resolved against baseUrl by normal Uri rules, so a leading slash
            // replaces any path in baseUrl.
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, restOfUrl);
            // No session headers are added here; the body is the url-encoded key=value list.
            httpRequestMessage.Content = new StringContent(queryStringInBody.ToString(encoding), encoding, "application/x-www-form-urlencoded");

            HttpResponseMessage response = await client.SendAsync(httpRequestMessage);
            var responseStr = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<T>(responseStr);
        }


        /// <summary>
        /// Uploads the stream as the request body with the session headers and an optional meeting
        /// header, reporting 0-100 percent to StatusUpdated as chunks are written.
        /// </summary>
        public static async Task<T> PostProgressableStreamAsync<T>(this HttpClient client, string url, Stream stream, Int32? groupMeetingID, Action<int> StatusUpdated)
        {
            var httpRequest = new HttpRequestMessage(new HttpMethod("POST"), url);

            SetHeaders(ref httpRequest);

            // A null groupMeetingID sends no GroupMeetingID header at all, rather than an empty
            // one.
            if (groupMeetingID != null)
            {
                httpRequest.Headers.Add("GroupMeetingID", groupMeetingID.ToString());
            }

            // The content takes the stream over and disposes it once it has been copied or when
            // the request is disposed.
            httpRequest.Content = new ProgressableStreamContent(stream, StatusUpdated);            
            httpRequest.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/jpeg2"); // wierd it worked to set jpeg to this, image/jpeg failed

            client.Timeout = TimeSpan.FromSeconds(300);

            HttpResponseMessage response = await client.SendAsync(httpRequest);

            string responseStr = await response.Content.ReadAsStringAsync();

            T res = JsonConvert.DeserializeObject<T>(responseStr);
            return res;
        }   

        /// <summary>
        /// Returns the body as a stream instead of reading it into a string; the caller owns the
        /// stream and must dispose it.
        /// </summary>
        public static async Task<Stream> GetFileStreamAsync(this HttpClient client, string url)
        {
            var httpRequest = new HttpRequestMessage(new HttpMethod("GET"), url);
            SetHeaders(ref httpRequest);
            client.Timeout = TimeSpan.FromSeconds(300);

            HttpResponseMessage response = await client.SendAsync(httpRequest);
            Stream stream = await response.Content.ReadAsStreamAsync();

            return stream;
        }
    }


    /// <summary>
    /// Keeps key/value pairs in insertion order and renders them as an x-www-form-urlencoded body.
    /// Duplicate keys are kept and all written, and an empty list renders as an empty string.
    /// </summary>
    public class QueryStringInBody
    {
        class KeyValueParameter
        {
            string key;
            string value;
            bool shouldBeBase64Encoded;

            public KeyValueParameter(string key, string value, bool shouldBeBase64Encoded)
            {
                this.key = key;
                this.value = value;
                this.shouldBeBase64Encoded = shouldBeBase64Encoded;
            }

            public string ToString(Encoding encoding)
            {
                // Only the value is url-encoded; the key goes out as given. With base64 on, the
                // value's bytes in the given encoding are encoded first, so "hi" becomes "aGk="
                // and then "aGk%3d". Without it, "x y" becomes "x+y".
                return key + '=' + HttpUtility.UrlEncode(shouldBeBase64Encoded == true ? Convert.ToBase64String(encoding.GetBytes(value)) : value, encoding);
            }
        }

        List<KeyValueParameter> keyValueParameterList = new List<KeyValueParameter>();

        public void AddKeyValueParameter(string key, string value, bool shouldBeBase64Encoded = false)
        {
            keyValueParameterList.Add(new KeyValueParameter(key, value, shouldBeBase64Encoded));
        }

        public string ToString(Encoding encoding)
        {
            return string.Join("&", this.keyValueParameterList.Select(x => x.ToString(encoding)));
        }
    }
    //https://stackoverflow.com/questions/16962521/httpclient-and-progress-bar
    class ProgressableStreamContent : HttpContent
    {
        /// <summary>
        /// Bytes copied per read, which also sets how often progress is reported.
        /// </summary>
        private const int defaultBufferSize = 4096;

        private Stream content;
        private int bufferSize;
        /// <summary>
        /// Set on the first serialization, so that a second send either rewinds the stream or is
        /// refused in PrepareContent.
        /// </summary>
        private bool contentConsumed;

        private Action<int> StatusUpdated;

        public ProgressableStreamContent(Stream content, Action<int> StatusUpdated) : this(content, defaultBufferSize, StatusUpdated) {}

        public ProgressableStreamContent(Stream content, int bufferSize, Action<int> StatusUpdated)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            if (bufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException("bufferSize");
            }

            this.content = content;
            this.bufferSize = bufferSize;
            this.StatusUpdated = StatusUpdated;
        }

        /// <summary>
        /// Reports integer percent before the loop, after each chunk and once more at the end. With
        /// 10000 bytes and the 4096 default, the callback gets 0, 40, 81, 100 and then 100 again
        /// after the loop. The percent relies on content.Length, so the stream must report its
        /// length.
        /// </summary>
        protected override async Task SerializeToStreamAsync(Stream stream, System.Net.TransportContext context)
        {
            PrepareContent();

            byte[] buffer = new byte[this.bufferSize];

            var size = content.Length;
            var uploaded = 0L;
            StatusUpdated.Invoke((int)(uploaded * 100 / size));

            // The using disposes the source stream as soon as it has been copied.
            using (content)
            {                
                while (true)
                {
                    var length = await content.ReadAsync(buffer, 0, buffer.Length);
                    if (length <= 0) break;
                    uploaded += length;
                    await stream.WriteAsync(buffer, 0, length);
                    StatusUpdated.Invoke((int)(uploaded * 100 / size));
                }
            }
            StatusUpdated.Invoke((int)(uploaded * 100 / size));
        }

        /// <summary>
        /// Reporting the full length lets HttpClient send a Content-Length header instead of
        /// chunked encoding.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = content.Length;
            return true;
        }

        /// <summary>
        /// Disposes the wrapped stream too, so the caller must not reuse it once the request is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                content.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// On a repeat serialization a seekable stream is rewound to the start; a stream that
        /// cannot seek cannot be replayed, so this throws.
        /// </summary>
        private void PrepareContent()
        {
            if (contentConsumed)
            {
                if (content.CanSeek)
                {
                    content.Position = 0;
                }
                else
                {
                    throw new InvalidOperationException("SR.net_http_content_stream_already_read");
                }
            }

            contentConsumed = true;
        }
    }


}
