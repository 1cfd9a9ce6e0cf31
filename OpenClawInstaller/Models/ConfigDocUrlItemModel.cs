/*
 * Holds a title and a URL or file path for a configuration document link. Both values are required
 * to be non-null at construction.
 */
using Newtonsoft.Json;
using System.Windows.Controls;
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Utils;

namespace OpenClawInstaller.Models
{
    /// <summary>
    /// 配置文档链接项
    /// </summary>
    internal class ConfigDocUrlItemModel : NotifyBase
    {
        /// <summary>
        /// Neither property has a setter, so no change notification is ever raised for them.
        /// </summary>
        public ConfigDocUrlItemModel(string title, string urlOrFilePath) : base(false)
        {
            Title = title.AssertArgumentNotNull(nameof(title));
            UrlOrFilePath = urlOrFilePath.AssertArgumentNotNull(nameof(urlOrFilePath));
        }

        public string Title { get; }
        
        public string UrlOrFilePath { get; }
    }
}
