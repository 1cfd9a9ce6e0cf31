/*
 * Checks that a chat-completions endpoint accepts a model name and API key by sending one small
 * request. The constructor stores the model, key and base URL and rejects null values through
 * AppUtils. ConnectAsync appends /chat/completions to the base URL, serialises the RequestJson
 * body built from RequestConnectDto and RoleContent, and posts it with a bearer header. Only the
 * HTTP status decides the ApiResponse; the response body is never read.
 */
using IxdaLia.Pure.Utils;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace OpenClawInstaller.BigModels
{
    internal abstract class BigModelBase : IBigModel
    {
        private string _modelName;

        private string _apiKey;

        private string _baseUrl;

        protected BigModelBase(string modelName, string apiKey, string baseUrl = "https://dashscope.aliyuncs.com/compatible-mode/v1")
        {
            _modelName = AppUtils.AssertArgumentNotNull(modelName, nameof(modelName));
            _apiKey = AppUtils.AssertArgumentNotNull(apiKey, nameof(apiKey));
            _baseUrl = AppUtils.AssertArgumentNotNull(baseUrl, nameof(baseUrl));

        }

        /// <summary>
        /// Rebuilt on every read. The fixed system and user messages make the smallest possible
        /// chat request, and the lowercase property names serialise as
        /// {"model":...,"messages":[{"role":...,"content":...}]}.
        /// </summary>
        private string RequestJson
        {
            get
            {
                var dto = new RequestConnectDto(_modelName, new[] {
                    new RoleContent("system", "You are a helpful assistant."),
                    new RoleContent("user", "Hello")
                });

                return JsonConvert.SerializeObject(dto);
            }
        }

        public async Task<ApiResponse> ConnectAsync()
        {
            // TrimEnd avoids a double slash: a base ending in /v1/ and one ending in /v1 both give
            // .../v1/chat/completions.
            var requestUrl = _baseUrl.TrimEnd('/') + "/chat/completions";

            // 确保请求 URL 为绝对路径，避免 HttpClient.PostAsync 抛出 InvalidOperationException
            Uri requestUri;
            if (!Uri.TryCreate(requestUrl, UriKind.Absolute, out requestUri))
            {
                // 如果 _baseUrl 不是绝对地址，返回验证失败
                return ApiResponse.Failure("API 地址格式不正确。");
            }

            // A client is created and disposed for each call. Exceptions from PostAsync, including
            // the cancellation raised when the 30-second timeout passes, are not caught here and
            // reach the caller.
            using (var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {_apiKey}");

                var content = new StringContent(RequestJson, Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync(requestUri, content);

                if (response.IsSuccessStatusCode)
                {
                    return ApiResponse.Success();
                }
                else
                {
                    // The message is the ReasonPhrase rather than the body, for example
                    // Unauthorized for a 401.
                    return ApiResponse.Failure(response.ReasonPhrase);
                }
            }
        }
    }

    internal class ApiResponse
    {
        public bool IsSuccess { get; }
        public string Message { get; }

        private ApiResponse(bool isSuccess, string message = "")
        {
            IsSuccess = isSuccess;
            Message = message;
        }

        /// <summary>
        /// Success carries an empty message because the constructor defaults it to "".
        /// </summary>
        public static ApiResponse Success() => new ApiResponse(true);

        public static ApiResponse Failure(string message) => new ApiResponse(false, message);
    }

    struct RequestConnectDto
    {
        public RequestConnectDto(string model, RoleContent[] messages)
        {
            this.model = model;
            this.messages = messages;
        }

        public string model { get; }
        public RoleContent[] messages { get; }
    }

    public struct RoleContent
    {
        public RoleContent(string role, string content)
        {
            this.role = AppUtils.AssertArgumentNotNull(role, "role");
            this.content = AppUtils.AssertArgumentNotNull(content, "content");
        }

        public string role { get; set; }
        public string content { get; set; }
    }
}
