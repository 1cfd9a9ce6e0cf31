/*
 * Keeps appsettings.yml in memory as nested Dictionary<object, object> maps for a writable config
 * manager, using YamlDotNet in both directions. LoadDataFromFile stores the whole document in
 * _data and descends the colon-separated BaseNodes path to _business, the map that reads, writes,
 * removes and clears work on. Because _business lives inside _data, Serialize sees every change.
 * The load must come before the other members, which dereference these fields.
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
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace IxdaLia.Atom.Utils.Configs
{
    /// <summary>
    /// yaml配置文件管理器基类
    /// </summary>
    public abstract class YamlConfigManagerBase: ConfigManagerBase
    {

        /// <summary>
        /// Root of the loaded document; Serialize writes this whole tree.
        /// </summary>
        private Dictionary<object, object>? _data;
        /// <summary>
        /// Map at the BaseNodes path inside _data; null before the load and after disposal.
        /// </summary>
        private Dictionary<object, object>? _business;

        protected YamlConfigManagerBase(bool throwWhenExceptionOccurredEvent = false) : base(throwWhenExceptionOccurredEvent)
        {
        }

        public override string ConfigFile => "appsettings.yml";


        private ISerializer _serializer = new SerializerBuilder()
            .WithNamingConvention(PascalCaseNamingConvention.Instance) 
            .Build();

        /// <summary>
        /// ForceStringKeysResolver makes every scalar a string, so a freshly loaded tree holds only
        /// string keys and leaves, which lets the string path keys match.
        /// </summary>
        private IDeserializer _deserializer = new DeserializerBuilder()
            .WithNamingConvention(PascalCaseNamingConvention.Instance)
            .IgnoreUnmatchedProperties()
            .WithNodeTypeResolver(new ForceStringKeysResolver()) 
            .Build();
        protected override void LoadDataFromFile()
        {
            var content = File.ReadAllText(this.ConfigFilePath, Encoding.UTF8);
            this._data = this._deserializer.Deserialize<Dictionary<object, object>?>(content);
            if (_data == null)
            {
                _data = new Dictionary<object, object>();
            }
            this._business = this._data;

            // "App:Db" leaves _business on the map under App and then Db; a missing or non-map
            // step gets a new empty map, which discards any scalar there. Leading blank segments
            // are skipped, so an empty BaseNodes stays at the root.
            foreach (var node in
                this.BaseNodes.Split(':').SkipWhile(node => node.IsNullOrBlank())
            )
            {
                this._business.TryGetValue(node, out var leaf);
                if (leaf.IsNullOr(n=>n is not Dictionary<object,object>))
                    this._business[node] = new Dictionary<object, object>();

                this._business = this._business[node]!.As<Dictionary<object, object>>();
            }
        }


        /// <summary>
        /// Emits the entire document from _data, so values written through _business appear under
        /// their BaseNodes path.
        /// </summary>
        protected override string Serialize()
        {
            this.CheckDispose();
            return this._serializer.Serialize(_data!);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing parent or leaf and fails an assertion when a
        /// parent is not a map; both callers turn these into OnException calls.
        /// </summary>
        private Dictionary<object, object> GetLeafParent(IList<string> childKeys)
        {
            var node = this._business;

            var fathers = childKeys.Take(childKeys.Count - 1);
            foreach (var child in fathers)
            {
                if (!node!.ContainsKey(child))
                {
                    throw new KeyNotFoundException($"节点{child}不存在");
                }

                AppUtils.AssertDataValidation(node[child] is Dictionary<object, object>, $"节点{child}必须拥有下级");

                node = node[child] as Dictionary<object, object>;
            }

            if (!node!.ContainsKey(childKeys.Last()))
            {
                throw new KeyNotFoundException($"节点{childKeys.Last()}不存在");
            }

            return node;
        }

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
        /// Empties the BaseNodes map but leaves it attached in _data, so the path remains with no
        /// children.
        /// </summary>
        protected override void CleanAllCore() => this._business!.Clear();

        /// <summary>
        /// False when the path is missing, since GetLeafParent throws and the catch reports it;
        /// otherwise the result of Dictionary.Remove.
        /// </summary>
        protected override bool RemoveCore(IList<string> childKeys)
        {
            try
            {
                var node = GetLeafParent(childKeys);
                return node.Remove(childKeys.Last());
            }
            catch (Exception ex)
            {
                OnException(ex);
                return false;
            }
        }

        /// <summary>
        /// Stores the value itself, not a YAML form, so until the next save and reload a read of
        /// the same type returns it through ConvertNode's exact-type branch. For example, writing
        /// 5432 at ["Db","Port"] creates Db if needed and sets Port to the boxed int.
        /// </summary>
        protected override void WriteConfigNodeCore<T>(T value,IList<string> childKeys)
        {
            var node = this._business;

            // 先搞父
            for (var j = 0; j < childKeys.Count - 1; j++)
            {
                // A missing step, or one holding a scalar, is replaced with a new empty map.
                if (!node!.TryGetValue(childKeys[j], out var next) || next is not Dictionary<object, object>)
                {
                    next = new Dictionary<object, object>();
                    node[childKeys[j]] = next;
                }
                node = next as Dictionary<object, object>;
            }
            node![childKeys.Last()] = value!;
        }

        protected override void DisposeCore()
        {
            base.DisposeCore();
            _serializer = null!;
            _deserializer = null!; 
            this._business?.Clear();
            this._business = null;
            this._data?.Clear();
            this._data = null;
        }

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
