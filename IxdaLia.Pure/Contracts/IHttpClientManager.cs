using IxdaLia.Pure.BaseModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 客户端Http操作
    /// </summary>
    /// <remarks>api为相对基地址的路径；headers为本次请求附加的请求头</remarks>
    public interface IHttpClientManager : IDisposable
    {
        /// <summary>
        /// GET，返回字节
        /// </summary>
        Task<byte[]> GetBytesAsync(IDictionary<string, string>? parameters, string api, IDictionary<string, string>? headers = null);

        /// <summary>
        /// GET，返回流
        /// </summary>
        Task<Stream> GetStreamAsync(IDictionary<string, string>? parameters, string api, IDictionary<string, string>? headers = null);

        /// <summary>
        /// GET，返回响应
        /// </summary>
        Task<HttpResponseMessage> GetResponseMessageAsync(IDictionary<string, string>? parameters, string api,
            CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string>? headers = null);

        /// <summary>
        /// GET，返回字符串
        /// </summary>
        Task<string> GetStringAsync(IDictionary<string, string>? parameters, string api, IDictionary<string, string>? headers = null);

        /// <summary>
        /// GET，返回反序列化后的对象
        /// </summary>
        Task<T> GetAsync<T>(IDictionary<string, string>? parameters, string api, IDictionary<string, string>? headers = null) where T : class;

        /// <summary>
        /// PUT，对象序列化为json
        /// </summary>
        Task<string> PutAsync(object entity, string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string>? headers = null);

        /// <summary>
        /// DELETE
        /// </summary>
        Task<string> DeleteAsync(string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string>? headers = null);

        /// <summary>
        /// POST，对象序列化为json
        /// </summary>
        Task<string> PostAsync(object entity, string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string>? headers = null);

        /// <summary>
        /// POST url-encoded表单，非字符串的值先序列化
        /// </summary>
        Task<string> PostDicObjAsync(IDictionary<string, object> para, string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string>? headers = null);

        /// <summary>
        /// POST url-encoded表单
        /// </summary>
        Task<string> PostDicAsync(IDictionary<string, string> form, string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string>? headers = null);

        /// <summary>
        /// POST url-encoded表单，返回流
        /// </summary>
        Task<Stream> PostDicWithStreamAsync(IDictionary<string, string> form, string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string>? headers = null);

        /// <summary>
        /// POST字节，返回流
        /// </summary>
        Task<Stream> PostByteAsync(byte[] bytes, string api, CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string>? headers = null);

        /// <summary>
        /// POST multipart/form-data
        /// </summary>
        Task<string> PostFormDataAsync(IEnumerable<FormItemModel> formItems, string api,
            CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string>? headers = null);

        /// <summary>
        /// HEAD，entity作为请求头发送，返回响应头
        /// </summary>
        Task<HttpResponseHeaders> HeadAsync(Dictionary<string, string> entity, string api,
            CancellationToken cancellationToken = new CancellationToken(), IDictionary<string, string>? headers = null);
    }
}
