/*
 * Tests the HTTP client manager against a loopback HttpListener that answers each request with a
 * JSON echo of what it received. The constructor picks a free port, starts the listener and runs
 * the echo loop on a background task until Dispose closes the listener. Each test builds a client
 * on the listener's api/ path and checks the echoed method, URL, headers and body. The cases cover
 * the constructor overloads, every GET form, query encoding, JSON and form posts, HEAD and the
 * error paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IxdaLia.Atom.Utils.Serialize;
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Utils;
using Xunit;

namespace IxdaLia.Tests
{
    public class HttpTests : IDisposable
    {
        /// <summary>
        /// The listener writes this shape and the tests read it back with the same serializer.
        /// </summary>
        public class Echo
        {
            public string Method { get; set; } = "";
            public string Url { get; set; } = "";
            public Dictionary<string, string> Headers { get; set; } = new();
            public string Body { get; set; } = "";
        }

        private readonly HttpListener _listener = new();
        private readonly DefaultJsonSerializer _json = new();
        private readonly string _base;
        /// <summary>
        /// Per-call headers passed to many requests; finding X-Call in the echo shows they were
        /// sent.
        /// </summary>
        private readonly Dictionary<string, string> _call = new() { ["X-Call"] = "c" };

        /// <summary>Echoes method, raw url, headers and body as JSON; a path ending in /fail answers 500, HEAD echoes X- headers as Echo-X-.</summary>
        public HttpTests()
        {
            // Binding to port 0 makes the OS pick a free port; the probe is stopped so the
            // HttpListener can register that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _base = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(_base);
            _listener.Start();
            // The loop runs in the background without being awaited; the catch ends it once
            // Dispose closes the listener.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    try { ctx = await _listener.GetContextAsync(); } catch { return; }
                    var req = ctx.Request;
                    var echo = new Echo { Method = req.HttpMethod, Url = req.RawUrl!, Body = new StreamReader(req.InputStream).ReadToEnd(),
                        Headers = req.Headers.AllKeys.ToDictionary(k => k!, k => req.Headers[k]!) };
                    // Only HEAD requests get their X- headers copied back as Echo-X- response
                    // headers, because HEAD carries no body to hold the echo.
                    foreach (var k in req.Headers.AllKeys.Where(k => k!.StartsWith("X-")))
                        if (req.HttpMethod == "HEAD") ctx.Response.Headers["Echo-" + k] = req.Headers[k];
                    // Any URL ending in /fail answers 500 but still carries the echo body, which
                    // lets the error-path test check what a failing call returns.
                    ctx.Response.StatusCode = req.RawUrl!.EndsWith("/fail") ? 500 : 200;
                    var bytes = Encoding.UTF8.GetBytes(_json.Serialize(echo));
                    if (req.HttpMethod != "HEAD") ctx.Response.OutputStream.Write(bytes);
                    ctx.Response.Close();
                }
            });
        }

        public void Dispose() => _listener.Close();

        /// <summary>
        /// Each client gets a fresh serializer and the api/ base, so a relative path such as items
        /// resolves to /api/items.
        /// </summary>
        private IHttpClientManager Client() => new HttpClientManager(new DefaultJsonSerializer(), _base + "api/");

        private Echo Read(string json) => _json.Deserialize<Echo>(json);

        [Fact]
        public async Task Constructors_SetBaseAddressAndDefaultHeaders()
        {
            using var token = new HttpClientManager(new DefaultJsonSerializer(), "Bearer t", _base + "api/");
            // The single-string overload is expected to send its text unchanged as the
            // Authorization header.
            Assert.Equal("Bearer t", (await token.GetAsync<Echo>(null, "x")).Headers["Authorization"]);
            using var basic = new HttpClientManager(new DefaultJsonSerializer(), "a", "b", _base + "api/");
            // The two-string overload builds a Basic Authorization value from the pair.
            Assert.Equal("Basic YTpi", (await basic.GetAsync<Echo>(null, "x")).Headers["Authorization"]);
            using var extra = new HttpClientManager(new DefaultJsonSerializer(), new Dictionary<string, string> { ["X-App"] = "1" }, _base + "api/");
            var echo = await extra.GetAsync<Echo>(null, "x");
            Assert.Equal(("/api/x", "1"), (echo.Url, echo.Headers["X-App"]));
            // An empty default-header dictionary is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => new HttpClientManager(new DefaultJsonSerializer(), new Dictionary<string, string>(), _base));
        }

        [Fact]
        public async Task Gets_SendQueryAndCallHeaders()
        {
            using var client = Client();
            var query = new Dictionary<string, string> { ["a"] = "1", ["b"] = "2" };
            var echoes = new[]
            {
                await client.GetAsync<Echo>(query, "items", _call),
                Read(await client.GetStringAsync(query, "items", _call)),
                Read(Encoding.UTF8.GetString(await client.GetBytesAsync(query, "items", _call))),
                Read(await new StreamReader(await client.GetStreamAsync(query, "items", _call)).ReadToEndAsync()),
                Read(await (await client.GetResponseMessageAsync(query, "items", headers: _call)).Content.ReadAsStringAsync()),
            };
            // All five GET forms must make the same request: query pairs appended in insertion
            // order and the per-call header sent.
            Assert.All(echoes, e => Assert.Equal(("GET", "/api/items?a=1&b=2", "c"), (e.Method, e.Url, e.Headers["X-Call"])));
        }

        [Fact]
        public async Task Get_UrlEncodesQueryKeysAndValues()
        {
            using var client = Client();
            var echo = await client.GetAsync<Echo>(new Dictionary<string, string> { ["lang"] = "C++", ["q"] = "Tom & Jerry", ["a#"] = "1" }, "e");
            // Keys and values are form-encoded: + becomes %2B, & becomes %26, # becomes %23 and a
            // space becomes +.
            Assert.Equal("/api/e?lang=C%2B%2B&q=Tom+%26+Jerry&a%23=1", echo.Url);
        }

        [Fact]
        public async Task PostPutDelete_SendJsonAndMethods()
        {
            using var client = Client();
            var post = Read(await client.PostAsync(new Echo { Url = "u" }, "p", headers: _call));
            Assert.Equal(("POST", "/api/p", "application/json", "c"), (post.Method, post.Url, post.Headers["Content-Type"], post.Headers["X-Call"]));
            // The body is the posted object as JSON, so reading it as an Echo recovers its Url.
            Assert.Equal("u", Read(post.Body).Url);
            var put = Read(await client.PutAsync(new Echo { Url = "v" }, "q"));
            Assert.Equal(("PUT", "/api/q", "v"), (put.Method, put.Url, Read(put.Body).Url));
            var delete = Read(await client.DeleteAsync("r/1", headers: _call));
            Assert.Equal(("DELETE", "/api/r/1", "c"), (delete.Method, delete.Url, delete.Headers["X-Call"]));
        }

        [Fact]
        public async Task Forms_AreUrlEncodedMultipartOrBytes()
        {
            using var client = Client();
            var dic = Read(await client.PostDicAsync(new Dictionary<string, string> { ["a"] = "x y", ["b"] = "&" }, "f", headers: _call));
            // The dictionary post form-encodes the body the same way as the query, with a space as
            // + and & as %26.
            Assert.Equal(("a=x+y&b=%26", "application/x-www-form-urlencoded", "c"), (dic.Body, dic.Headers["Content-Type"], dic.Headers["X-Call"]));
            var obj = Read(await client.PostDicObjAsync(new Dictionary<string, object> { ["n"] = 5, ["s"] = "t", ["z"] = null! }, "f"));
            // Object values are written in their string form, and a null value leaves nothing
            // after the equals sign.
            Assert.Equal("n=5&s=t&z=", obj.Body);
            // The stream variant sends the same urlencoded form and hands back the response body
            // as a stream.
            var form = Read(await new StreamReader(await client.PostDicWithStreamAsync(new Dictionary<string, string> { ["a"] = "1" }, "j")).ReadToEndAsync());
            Assert.Equal(("a=1", "application/x-www-form-urlencoded"), (form.Body, form.Headers["Content-Type"]));
            // Raw bytes go out unchanged as an application/octet-stream body.
            var bytes = Read(await new StreamReader(await client.PostByteAsync(Encoding.UTF8.GetBytes("raw"), "b")).ReadToEndAsync());
            Assert.Equal(("POST", "raw", "application/octet-stream"), (bytes.Method, bytes.Body, bytes.Headers["Content-Type"]));
            // Multipart items are either plain fields or files, and a file part carries its file
            // name and bytes.
            var multi = Read(await client.PostFormDataAsync(new[]
            {
                new FormItemModel { Key = "name", Value = "值" },
                new FormItemModel { Key = "file", IsFile = true, FileName = "a.txt", FileContent = Encoding.UTF8.GetBytes("content") },
            }, "m"));
            Assert.StartsWith("multipart/form-data; boundary=", multi.Headers["Content-Type"]);
            // Names in Content-Disposition are not quoted, and the non-ASCII field value appears
            // in the body as text.
            Assert.Contains("Content-Disposition: form-data; name=name\r\n\r\n值\r\n", multi.Body);
            Assert.Contains("Content-Disposition: form-data; name=file; filename=a.txt\r\n\r\ncontent\r\n", multi.Body);
        }

        [Fact]
        public async Task Head_SendsEntityAsHeadersAndReturnsResponseHeaders()
        {
            using var client = Client();
            // The dictionary is sent as request headers next to the per-call ones, and only entity
            // is echoed for X-Call, so the dictionary's value replaces the one from _call.
            var headers = await client.HeadAsync(new Dictionary<string, string> { ["X-A"] = "1", ["X-Call"] = "entity" }, "h", headers: _call);
            Assert.Equal(new[] { "1" }, headers.GetValues("Echo-X-A"));
            Assert.Equal(new[] { "entity" }, headers.GetValues("Echo-X-Call"));
        }

        [Fact]
        public async Task ErrorPaths_EmptyFormsThrowAndFailingStatusKeepsItsBody()
        {
            using var client = Client();
            // Empty form inputs are refused with ArgumentException for both the urlencoded and the
            // multipart post.
            await Assert.ThrowsAsync<ArgumentException>(() => client.PostDicAsync(new Dictionary<string, string>(), "f"));
            await Assert.ThrowsAsync<ArgumentException>(() => client.PostFormDataAsync(Array.Empty<FormItemModel>(), "m"));
            // GetResponseMessageAsync returns the 500 response without throwing, and
            // GetStringAsync on the same path still returns its body.
            using var response = await client.GetResponseMessageAsync(null, "fail");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Equal("/api/fail", Read(await client.GetStringAsync(null, "fail")).Url);
        }
    }
}
