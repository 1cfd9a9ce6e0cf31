/*
 * Loads appsettings.yml with YamlDotNet into nested Dictionary<object, object> maps for read-only
 * access, rooted at the BaseNodes path. An empty document becomes an empty map, and missing or
 * non-map steps on that path are replaced with new maps. Reads find the leaf's parent map with
 * GetLeafParent, and then ConvertNode turns the raw value into the requested type, falling back to
 * a YAML round trip through the same serializer pair. Any exception during lookup or conversion
 * goes to OnException and yields the default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;
using IxdaLia.Pure.Utils.Configs;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace IxdaLia.Atom.Utils.Configs
{
    /// <summary>
    /// 只读yaml格式的配置文件管理器
    /// </summary>
    public class ReadOnlyYamlConfigManager: ReadOnlyConfigManagerBase
    {
        public ReadOnlyYamlConfigManager(bool throwWhenExceptionOccurredEvent = false):base(throwWhenExceptionOccurredEvent)
        {
            
        }

        public override string ConfigFile => "appsettings.yml";

        /// <summary>
        /// Used only by ConvertNodePro to turn a raw node back into YAML text. With PascalCase
        /// naming on the deserializer as well, YAML keys map onto typed properties by their
        /// PascalCase names, so key Port fills property Port.
        /// </summary>
        private ISerializer _serializer = new SerializerBuilder()
            .WithNamingConvention(PascalCaseNamingConvention.Instance) 
            .Build();

        /// <summary>
        /// ForceStringKeysResolver resolves every scalar as a string, so the loaded maps hold
        /// string keys and string leaves. The string path keys therefore match through ContainsKey,
        /// and reads of other types must go through ConvertNode.
        /// </summary>
        private IDeserializer _deserializer = new DeserializerBuilder()
            .WithNamingConvention(PascalCaseNamingConvention.Instance)
            .IgnoreUnmatchedProperties()
            .WithNodeTypeResolver(new ForceStringKeysResolver()) 
            .Build();

        /// <summary>
        /// Map at the BaseNodes path; the root map is not kept in a field.
        /// </summary>
        private Dictionary<object, object> _business;

        protected override void LoadDataFromFile()
        {
            var content = File.ReadAllText(ConfigFilePath, Encoding.UTF8);
            var data = _deserializer.Deserialize<Dictionary<object, object>?>(content);
            if (data == null)
            {
                data = new Dictionary<object, object>();
            }
            _business = data;

            // For example, "App:Db" leaves _business on the map under App and then Db, and a
            // missing or non-map step is replaced by a new empty map, which discards any scalar
            // there. Only leading blank segments are skipped.
            foreach (var node in
                this.BaseNodes.Split(':').SkipWhile(node => node.IsNullOrBlank())
            )
            {
                _business.TryGetValue(node, out var leaf);
                if(leaf.IsNullOr(n=>n is not Dictionary<object,object>))
                    _business[node] = new Dictionary<object, object>();

                _business = _business[node]!.As<Dictionary<object, object>>();
            }
        }

        /// <summary>
        /// Returns the map that holds the last key. It throws KeyNotFoundException when a parent or
        /// the leaf is absent and fails the assertion when a parent is not a map. For example,
        /// ["Db","Port"] returns the map under Db once it contains Port.
        /// </summary>
        private Dictionary<object, object> GetLeafParent(IList<string> childKeys)
        {
            var node = _business;

            var fathers = childKeys.Take(childKeys.Count - 1);
            foreach (var child in fathers)
            {
                if (!node.ContainsKey(child))
                {
                    throw new KeyNotFoundException($"节点{child}不存在");
                }

                AppUtils.AssertDataValidation(node[child] is Dictionary<object, object>, $"节点{child}必须拥有下级");

                node = node[child] as Dictionary<object, object>;
            }

            if (!node.ContainsKey(childKeys.Last()))
            {
                throw new KeyNotFoundException($"节点{childKeys.Last()}不存在");
            }

            return node;
        }

        /// <summary>
        /// CheckDispose runs outside the try, so anything it raises is not routed to OnException,
        /// while lookup and conversion failures are.
        /// </summary>
        protected override T? ReadConfigNodeCore<T>(IList<string> childKeys, T? defaultValue = default) where T : default
        {
            this.CheckDispose();
            try
            {
                var node = GetLeafParent(childKeys);
                var value = node[childKeys.Last()];
                return ConvertNode<T>(value, typeof(T), defaultValue);

            }
            catch (Exception ex)
            {
                base.OnException(ex);
                return defaultValue;
            }
        }

        /// <summary>
        /// Drops the serializer pair and empties the BaseNodes map before base disposal.
        /// </summary>
        protected override void DisposeCore()
        {
            _serializer = null!;
            _deserializer = null!;
            _business?.Clear();
            _business = null;
            base.DisposeCore();
        }


        /// <summary>
        /// Null yields the default, and a value whose runtime type is exactly the target is cast
        /// directly, as with a loaded string read as string. Otherwise To&lt;TV&gt; is tried; if it
        /// throws, ConvertNodePro re-parses the node, and its exceptions reach the caller's catch.
        /// </summary>
        private TV? ConvertNode<TV>(object node, Type targetType, TV defaultV)
        {
            if (node == null)
                return defaultV;

            if (node.GetType() == targetType)
            {
                return (TV?)node;
            }

            TV? v;
            //直接转换失败
            try
            {
                v = node.To<TV>();
            }
            catch
            {
                v = ConvertNodePro<TV>(node);
            }

            return v;
        }

        /// <summary>
        /// Serializes the raw node back to YAML and deserializes it as TT, letting the deserializer
        /// map nested dictionaries onto typed properties.
        /// </summary>
        private TT? ConvertNodePro<TT>(object node)
        {

            var str = _serializer.Serialize(node);
            using var reader = new StringReader(str);
            return _deserializer.Deserialize<TT>(reader);
        }
        class ForceStringKeysResolver : INodeTypeResolver
        {
            public bool Resolve(NodeEvent nodeEvent, ref Type currentType)
            {
                //强制将所有标量（Key 和 Value）转换为 string 类型
                if (nodeEvent is Scalar scalar)
                {
                    currentType = typeof(string);
                    return true;
                }
                return false; // 对于非标量节点，保持原样
            }
        }
    }
}
