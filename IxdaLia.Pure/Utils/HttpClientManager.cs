/*
 * Wraps one HttpClient bound to a base address and sends GET, PUT, DELETE, POST and HEAD requests
 * to paths resolved against that address. Results come back as bytes, a stream, a string, a
 * deserialized object or response headers. Each public call builds a fresh HttpRequestMessage,
 * merges per-call headers through AddHeaders and sends it on the shared client, whose default
 * headers are fixed by the chosen constructor. The POST variants only build the body, then pass it
 * to one of two private PostAsync overloads, told apart by argument order: one returns text and
 * the other a stream. The injected ISerializer produces JSON-labelled bodies, turns response text
 * back into objects, and is disposed along with the manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;

namespace IxdaLia.Pure.Utils
{
    /// <summary>
    ///     客户端Http操作类
    /// </summary>
    public class HttpClientManager : DisposableBase, IHttpClientManager
    {
        /// <summary>
        ///     Http基类端
        /// </summary>
        private HttpClient _httpClient;

        /// <summary>
        ///     Api地址
        /// </summary>
        private string _baseAddress;

        /// <summary>
        ///     <see cref="ISerializer" />
        /// </summary>
        private ISerializer _serializer;

        /// <summary>
        ///     ctor.
        /// </summary>
        /// <param name="serializer">
        ///     <see cref="ISerializer" />
        /// </param>
        /// <param name="baseAddress">
        ///     base address.
        /// </param>
        /// <param name="timeoutSeconds">
        ///     timeout seconds.
        /// </param>
        public HttpClientManager(ISerializer serializer, string baseAddress, int timeoutSeconds = 30)
        {
            // Main constructor: the other three chain to it with a 30-second timeout and then add
            // default headers, so every request from this instance carries them. baseAddress must
            // parse as an absolute URI, because the Uri constructor below rejects relative
            // strings.
            _baseAddress = baseAddress.AssertNotNull(nameof(baseAddress));
            _serializer = serializer.AssertNotNull(nameof(serializer));

            // A handler with default settings, so server certificates get the platform's standard
            // validation. HttpClient disposes this handler when the client itself is disposed.
            var handler = new HttpClientHandler(); //使用默认证书验证

            // BaseAddress is what ConcatURL resolves every api path against, and Timeout bounds
            // each SendAsync call.
            this._httpClient = new HttpClient(handler)
            {
                BaseAddress = new Uri(_baseAddress),
                Timeout = TimeSpan.FromSeconds(timeoutSeconds)
            };
        }

        /// <summary>
        /// The token goes into the Authorization header exactly as passed, so any scheme such as
        /// Bearer must already be part of the string.
        /// </summary>
        public HttpClientManager(ISerializer serializer, string accessToken, string baseAddress) : this(serializer, baseAddress, 30)
        {
            //验证方式
            this._httpClient.DefaultRequestHeaders.Add("Authorization", accessToken.AssertNotNull(nameof(accessToken)));
        }

        public HttpClientManager(ISerializer serializer, IDictionary<string, string> requestHeaders, string baseAddress) : this(serializer, baseAddress, 30)
        {
            // Every pair becomes a default header on the client. Names that HttpRequestHeaders
            // rejects, such as content headers like Content-Type, make Add throw.
            requestHeaders.AssertNotEmpty(nameof(requestHeaders));
            foreach (KeyValuePair<string, string> header in requestHeaders)
            {
                //验证方式
                this._httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
            }
        }

        public HttpClientManager(ISerializer serializer, string userName, string pwd, string baseAddress) : this(serializer, baseAddress, 30)
        {
            // Every request from this instance carries a Basic Authorization header built by
            // CreateBasicCredentials from the user name and password.
            this._httpClient.DefaultRequestHeaders.Authorization = this.CreateBasicCredentials(
                userName: userName.AssertNotNull(nameof(userName)),
                password: pwd.AssertNotNull(nameof(pwd)));
        }

        /// <summary>
        /// The status code is not checked, so whatever body the server sends, error pages included,
        /// is returned as bytes.
        /// </summary>
        public async Task<byte[]> GetBytesAsync(IDictionary<string, string> parameters, string api, IDictionary<string, string> headers = null)
        {
            api = this.GetRequestUrl(api, parameters);
            var request = new HttpRequestMessage(HttpMethod.Get, api);
            this.AddHeaders(request, headers);
            var response = await this._httpClient.SendAsync(request).ConfigureAwait(false);
            return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds per-call headers to one request, skipping names the request already has. HeadAsync
        /// relies on this, so its entity headers win over a same-named per-call header. Contains
        /// looks only at this message, not at the client's default headers, and a null dictionary
        /// adds nothing.
        /// </summary>
        private void AddHeaders(HttpRequestMessage request, IDictionary<string, string> headers)
        {
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> keyValuePair in headers)
                {
                    if (!request.Headers.Contains(keyValuePair.Key))
                    {
                        request.Headers.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// SendAsync uses the default completion option, which buffers the whole body before
        /// returning, so the returned stream reads from memory rather than from the connection.
        /// </summary>
        public async Task<Stream> GetStreamAsync(IDictionary<string, string> parameters, string api, IDictionary<string, string> headers = null)
        {
            api = this.GetRequestUrl(api, parameters);
            var request = new HttpRequestMessage(HttpMethod.Get, api);
            this.AddHeaders(request, headers);
            var response = await this._httpClient.SendAsync(request).ConfigureAwait(false);
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The only GET variant that takes a cancellation token and returns the whole
        /// HttpResponseMessage, leaving status checks, content reading and disposal to the caller.
        /// It is not async, so errors from building the URL are thrown directly rather than inside
        /// the task.
        /// </summary>
        public Task<HttpResponseMessage> GetResponseMessageAsync(IDictionary<string, string> parameters, string api,
            CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string> headers = null)
        {
            api = this.GetRequestUrl(api, parameters);
            var request = new HttpRequestMessage(HttpMethod.Get, api);
            this.AddHeaders(request, headers);
            return this._httpClient.SendAsync(request, cancellationToken);
        }

        /// <summary>
        /// Reads the body as text using the charset from the response's Content-Type, whatever the
        /// status code.
        /// </summary>
        public async Task<string> GetStringAsync(IDictionary<string, string> parameters, string api, IDictionary<string, string> headers = null)
        {
            api = this.GetRequestUrl(api, parameters);
            var request = new HttpRequestMessage(HttpMethod.Get, api);
            this.AddHeaders(request, headers);
            var result = await this._httpClient.SendAsync(request).ConfigureAwait(false);
            return await result.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches text through GetStringAsync and hands it to the serializer; T is limited to
        /// reference types.
        /// </summary>
        public async Task<T> GetAsync<T>(IDictionary<string, string> parameters, string api, IDictionary<string, string> headers = null) where T : class
        {
            var jsonString = await this.GetStringAsync(parameters, api, headers).ConfigureAwait(false);
            return this._serializer.Deserialize<T>(jsonString.AssertNotNull(nameof(jsonString)));
        }

        /// <summary>
        /// Serializes entity into a JSON body and sends it as a PUT to the resolved path. If the
        /// token is cancelled while SendAsync runs, HttpClient throws. The check after it only
        /// catches cancellation that arrives once the response is in, and then returns an empty
        /// string instead of the body.
        /// </summary>
        public async Task<string> PutAsync(object entity, string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string> headers = null)
        {
            var request = this._serializer.Serialize(entity.AssertNotNull(nameof(entity)));
            var httpContent = new StringContent(request);
            // Replacing ContentType drops the charset parameter that StringContent had set, so the
            // body is still UTF-8 but the header no longer says so.
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var httpRequest = new HttpRequestMessage(HttpMethod.Put, this.ConcatURL(api))
            {
                Content = httpContent
            };
            this.AddHeaders(httpRequest, headers);
            var httpResponseMessage = await this._httpClient.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false);
            if (cancellationToken.IsCancellationRequested)
            {
                return string.Empty;
            }
            return await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Same flow as PutAsync but without a body: an empty string means cancellation was seen
        /// after the response arrived.
        /// </summary>
        public async Task<string> DeleteAsync(string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string> headers = null)
        {
            var httpRequest = new HttpRequestMessage(HttpMethod.Delete, this.ConcatURL(api));
            this.AddHeaders(httpRequest, headers);
            var httpResponseMessage = await this._httpClient.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false);
            if (cancellationToken.IsCancellationRequested)
            {
                return string.Empty;
            }
            return await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Putting api before the content selects the private PostAsync that returns the body as
        /// text.
        /// </summary>
        public Task<string> PostAsync(object entity, string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string> headers = null)
        {
            var request = this._serializer.Serialize(entity.AssertNotNull(nameof(entity)));
            var content = new StringContent(request);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return this.PostAsync(api, content, cancellationToken, headers);
        }

        /// <summary>
        /// Flattens a mixed-type dictionary into form fields: strings pass through, other non-null
        /// values become their serialized text, and null becomes an empty field. For example name
        /// "a", tags set to a list and note set to null yield name=a, tags=the serializer's text
        /// for the list, and an empty note. PostDicAsync then sends the result as a URL-encoded
        /// form.
        /// </summary>
        public Task<string> PostDicObjAsync(IDictionary<string, object> para, string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string> headers = null)
        {
            para.AssertNotEmpty(nameof(para));

            var form = new Dictionary<string, string>();
            foreach (var pair in para)
            {
                if (pair.Value != null)
                {
                    // The exact runtime type is compared, so only actual strings skip
                    // serialization.
                    if (typeof(string) != pair.Value.GetType())
                    {
                        form.Add(pair.Key, this._serializer.Serialize(pair.Value));
                    }
                    else
                    {
                        form.Add(pair.Key, pair.Value.ToString());
                    }
                }
                else
                {
                    form.Add(pair.Key, string.Empty);
                }
            }
            return this.PostDicAsync(form, api, cancellationToken, headers);
        }

        /// <summary>
        /// FormUrlEncodedContent URL-encodes each key and value, and the api-first PostAsync
        /// returns the response as text.
        /// </summary>
        public Task<string> PostDicAsync(IDictionary<string, string> form, string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string> headers = null)
        {
            form.AssertNotEmpty(nameof(form));
            var content = new FormUrlEncodedContent(form);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            return this.PostAsync(api, content, cancellationToken, headers);
        }

        /// <summary>
        /// The body is form-encoded and labelled so; the response is returned as a stream.
        /// </summary>
        public Task<Stream> PostDicWithStreamAsync(IDictionary<string, string> form, string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string> headers = null)
        {
            form.AssertNotEmpty(nameof(form));
            var content = new FormUrlEncodedContent(form);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            // Putting the content first selects the stream-returning PostAsync; that is the only
            // difference from PostDicAsync.
            return this.PostAsync(content, api, cancellationToken, headers);
        }

        /// <summary>
        /// Sends raw bytes labelled application/octet-stream and returns the response body as a
        /// stream.
        /// </summary>
        public Task<Stream> PostByteAsync(byte[] bytes, string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string> headers = null)
        {
            bytes.AssertNotEmpty(nameof(bytes));
            var content = new ByteArrayContent(bytes);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return this.PostAsync(content, api, cancellationToken, headers);
        }

        /// <summary>
        /// Builds a multipart/form-data body with one part per item: file items carry their bytes
        /// and a file name, plain items carry their Value. MultipartFormDataContent supplies the
        /// boundary, and no part gets its own Content-Type.
        /// </summary>
        public Task<string> PostFormDataAsync(IEnumerable<FormItemModel> formItems,
            string api,
            CancellationToken cancellationToken = new CancellationToken(),
            IDictionary<string, string> headers = null)
        {
            formItems.AssertNotEmpty(nameof(formItems));
            var content = new MultipartFormDataContent();

            foreach (var formItem in formItems)
            {
                if (formItem.IsFile)
                {
                    var fileContent = new ByteArrayContent(formItem.FileContent);
                    //指定为form-data格式，而其他可能的格式有form-file
                    fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = formItem.Key,
                        FileName = formItem.FileName
                    };
                    content.Add(fileContent);
                }
                else
                {
                    // Value is encoded as UTF-8; a null Value makes GetBytes throw.
                    var fileContent = new ByteArrayContent(Encoding.UTF8.GetBytes(formItem.Value));
                    fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = formItem.Key };
                    content.Add(fileContent);
                }
            }
            return this.PostAsync(api, content, cancellationToken, headers);
        }

        /// <summary>
        /// Despite its type, entity supplies request headers rather than a body, since HEAD sends
        /// none. Headers.Add throws on content header names, and per-call headers with the same
        /// names are then skipped by AddHeaders. Returns the response headers, or null when
        /// cancellation is seen after the response arrives.
        /// </summary>
        public async Task<HttpResponseHeaders> HeadAsync(Dictionary<string, string> entity,
            string api,
            CancellationToken cancellationToken = new CancellationToken(),
            IDictionary<string, string> headers = null)
        {
            entity.AssertNotEmpty(nameof(entity));
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Head, this.ConcatURL(api));
            foreach (var item in entity)
            {
                httpRequestMessage.Headers.Add(item.Key, item.Value);
            }
            this.AddHeaders(httpRequestMessage, headers);
            var response = await this._httpClient.SendAsync(httpRequestMessage, cancellationToken).ConfigureAwait(false);
            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }
            return response.Headers;
        }

        /// <summary>
        /// Stream-returning POST used by PostDicWithStreamAsync and PostByteAsync. Late
        /// cancellation returns null here, while the text overload returns an empty string, so each
        /// caller must test for its own sentinel.
        /// </summary>
        private async Task<Stream> PostAsync(HttpContent content, string api,
            CancellationToken cancellationToken = new CancellationToken(),
            IDictionary<string, string> headers = null)
        {
            content.AssertNotNull(nameof(content));
            var request = new HttpRequestMessage(HttpMethod.Post, this.ConcatURL(api))
            {
                Content = content
            };
            this.AddHeaders(request, headers);
            var response = await this._httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Text-returning POST used by PostAsync(object), PostDicAsync and PostFormDataAsync; the
        /// body is returned whatever the status code.
        /// </summary>
        private async Task<string> PostAsync(string api,
            HttpContent content,
            CancellationToken cancellationToken = new CancellationToken(),
            IDictionary<string, string> headers = null)
        {
            content.AssertNotNull(nameof(content));
            var request = new HttpRequestMessage(HttpMethod.Post, this.ConcatURL(api))
            {
                Content = content
            };
            this.AddHeaders(request, headers);
            HttpResponseMessage result = await this._httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (cancellationToken.IsCancellationRequested)
            {
                return string.Empty;
            }

            return await result.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>
        ///     Create base-64 encode Authorization String.
        /// </summary>
        /// <param name="userName">
        ///     user name.
        /// </param>
        /// <param name="password">
        ///     password.
        /// </param>
        /// <returns>
        ///     <see cref="AuthenticationHeaderValue" />
        /// </returns>
        private AuthenticationHeaderValue CreateBasicCredentials(string userName, string password)
        {
            // Builds the Basic scheme value: user name and password joined by a colon, UTF-8
            // encoded, then Base64. For user a and password b, "a:b" becomes YTpi.
            var credentialString = userName + ":" + password;
            var byteArray = Encoding.UTF8.GetBytes(credentialString);
            var encodedCredentials = Convert.ToBase64String(byteArray);
            return new AuthenticationHeaderValue("Basic", encodedCredentials);
        }

        private string GetRequestUrl(string api, IDictionary<string, string> parameters = null)
        {
            if (parameters != null)
            {
                // Keys and values are URL-encoded, as the form posts are.
                string query = StringExtensions.Join("&", parameters.Select(o => WebUtility.UrlEncode(o.Key) + '=' + WebUtility.UrlEncode(o.Value)));
                api = this.ConcatURL(api) + '?' + query;
            }
            else
            {
                api = this.ConcatURL(api);
            }
            return api;
        }

        private string ConcatURL(string api) => new Uri(this._httpClient.BaseAddress, api).OriginalString;

        /// <summary>
        /// Disposes the client (and through it the handler) and the serializer, so a serializer
        /// passed in must not be shared with code that outlives this manager. The fields are then
        /// nulled, so any call after disposal fails with a NullReferenceException.
        /// </summary>
        protected override void DisposeCore()
        {
            this._httpClient.Dispose();
            this._httpClient = null;
            this._serializer.Dispose();
            this._serializer = null;
            // call base.
            base.DisposeCore();
        }
    }
}
