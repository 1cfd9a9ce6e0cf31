/*
 * Loads appsettings.json into a Newtonsoft JObject for read-only access and keeps only the object
 * found at the colon-separated BaseNodes path. Unparsable text yields an empty object, and missing
 * or scalar steps on that path are replaced with empty objects in memory. Reads walk down from
 * that object and turn every failure into an OnException call plus the default value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using IxdaLia.Pure.Utils.Configs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxdaLia.Atom.Utils.Configs
{
    public class ReadOnlyJsonConfigManager: ReadOnlyConfigManagerBase
    {
        public ReadOnlyJsonConfigManager(bool throwWhenExceptionOccurredEvent = false): base(throwWhenExceptionOccurredEvent)
        {

        }
        public override string ConfigFile { get; } = "appsettings.json";

        /// <summary>
        /// Object at the BaseNodes path; the root is not kept, so only this part stays reachable
        /// after the load.
        /// </summary>
        private JObject _business;
        protected override void LoadDataFromFile()
        {
            var content = File.ReadAllText(ConfigFilePath, Encoding.UTF8);
            JObject? obj = null;
            try
            {
                obj = JObject.Parse(content);
            }
            catch (JsonReaderException)
            {
                obj = new JObject(); 
            }
            _business = obj;
            foreach (var node in
                this.BaseNodes.Split(':').SkipWhile(node => node.IsNullOrBlank())
            )
            {
                if (this._business[node].IsNullOr(t=>t is JValue))
                    _business[node] = new JObject();

                _business = _business[node]!.As<JObject>();
            }
        }

        /// <summary>
        /// A missing or scalar parent yields the default directly. A present leaf is converted with
        /// ToObject, and any exception, such as text where a number is expected, goes to
        /// OnException and returns the default.
        /// </summary>
        protected override T? ReadConfigNodeCore<T>(IList<string> childKeys, T? defaultValue = default) where T : default
        {
            try
            {
                JToken node = this._business;
                var fathers = childKeys.Take(childKeys.Count - 1);
                foreach (var child in fathers)
                {
                    if (node[child].IsNullOr(t => t is JValue))
                    {
                        return defaultValue;
                    }

                    node = node[child]!;
                }

                var leaf = node[childKeys.Last()];

                return leaf == null ? defaultValue : leaf.ToObject<T>(JsonSerializer.CreateDefault());
            }catch(Exception ex)
            {
                OnException(ex);
                return defaultValue;
            }
        }

        protected override void DisposeCore()
        {
            _business!.RemoveAll();
            _business = null;
            base.DisposeCore();
        }
    }
}
