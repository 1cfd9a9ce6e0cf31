/*
 * Keeps appsettings.json in memory as a Newtonsoft JObject tree for a writable config manager.
 * LoadDataFromFile parses the file, treating unparsable text as an empty object, then descends the
 * colon-separated BaseNodes path to the object that every read, write, remove and clear works on.
 * That object stays inside the root tree, so changes made through it show up in Serialize. The
 * load must run before the other members, since they dereference both tree fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxdaLia.Atom.Extensions;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using IxdaLia.Pure.Utils.Configs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxdaLia.Atom.Utils.Configs
{
    /// <summary>
    /// json配置文件管理器基类
    /// </summary>
    public abstract class JsonConfigManagerBase: ConfigManagerBase
    {
        /// <summary>
        /// Whole parsed document; Serialize writes this root, not only the BaseNodes part.
        /// </summary>
        private JObject _jsonObject;

        private JObject _business;

        protected JsonConfigManagerBase(bool throwWhenExceptionOccurredEvent = false) : base(throwWhenExceptionOccurredEvent)
        {
        }

        public override string ConfigFile => "appsettings.json";

        protected override void LoadDataFromFile()
        {
            var content = File.ReadAllText(this.ConfigFilePath, Encoding.UTF8);
            try
            {
                this._jsonObject = JObject.Parse(content);
            }
            catch (JsonReaderException)
            {
                this._jsonObject = new JObject();
            }

            this._business = this._jsonObject;
            // Descends BaseNodes: for example, "App:Db" leaves _business on root["App"]["Db"], and
            // a missing or scalar step is replaced with an empty object. Only leading blank
            // segments are skipped, so an empty BaseNodes keeps _business at the root.
            foreach (var node in
                this.BaseNodes.Split(':').SkipWhile(node => node.IsNullOrBlank())
            )
            {
                if (this._business[node].IsNullOr(t => t is JValue))
                    this._business[node] = new JObject();

                this._business = this._business[node]!.As<JObject>();
            }
        }

        protected override string Serialize()
        {
            this.CheckDispose();
            return this._jsonObject.SerializeObject(Formatting.Indented);
        }

        /// <summary>
        /// Returns the child object under key, creating it when absent or replacing a scalar there;
        /// WriteConfigNodeCore chains it to build missing parents.
        /// </summary>
        protected JToken TryInitNode(JToken token, string key)
        {
            AppUtils.AssertDataValidation(token.IsNotNullAnd(t=>t is not JValue), "token must not be null or JValue");
            if (token[key].IsNullOr(t => t is JValue))
                token[key] = new JObject();

            return token[key]!;
        }
        /// <summary>
        /// Walks all keys but the last; a missing or scalar parent returns the default without
        /// changing the tree, unlike writes. childKeys must not be empty, because Last() throws on
        /// an empty list.
        /// </summary>
        protected override T? ReadConfigNodeCore<T>(IList<string> childKeys, T? defaultValue = default) where T : default
        {
            JToken token = this._business;

            var father = childKeys.Take(childKeys.Count - 1);

            foreach (var child in father)
            {
                if (token[child].IsNullOr(t => t is JValue))
                {
                    return defaultValue;
                }

                token = token[child]!;
            }

            var leaf = token[childKeys.Last()];
            return leaf == null ? defaultValue : leaf.ToObject<T>(JsonSerializer.CreateDefault());
        }

        protected override void CleanAllCore()
        {
            // Empties the BaseNodes object; it stays in the document, as the YAML twin's Clear().
            this._business!.RemoveAll();
        }

        /// <summary>
        /// Removes the last key from its parent object; false when a parent is missing or not an
        /// object, or the leaf is absent.
        /// </summary>
        protected override bool RemoveCore(IList<string> childKeys)
        {
            JToken? token = this._business;
            // The as-cast turns a missing or non-object step into null, and the null-conditional
            // keeps it null for the remaining steps.
            foreach (var child in childKeys.Take(childKeys.Count - 1))
                token = token?[child] as JObject;

            return token is JObject parent && parent.Remove(childKeys.Last());
        }

        protected override void WriteConfigNodeCore<T>(T value,IList<string> childKeys)
        {
            // The value becomes a token up front with default serializer settings; a null value
            // skips conversion.
            var jvalue = value == null ? null : JToken.FromObject(value, JsonSerializer.CreateDefault());
            JToken latest = this._business;
            foreach (var child in
                childKeys.Take(childKeys.Count - 1))
            {
                latest = TryInitNode(latest, child)!;
            }

            latest[childKeys.Last()] = jvalue;
        }

        /// <summary>
        /// Base disposal runs first; _business is emptied before the root that contains it, and
        /// then both fields are dropped.
        /// </summary>
        protected override void DisposeCore()
        {
            base.DisposeCore();
            this._business!.RemoveAll();
            this._business = null;
            this._jsonObject!.RemoveAll();
            this._jsonObject = null;
        }
    }
}
