/*
 * Converts objects to and from XML strings with XmlSerializer. It shares one encoding, indented
 * writer settings and an empty namespace set across calls. Serialize writes into a memory stream
 * and decodes the bytes with that encoding. Deserialize encodes the string back to bytes for the
 * reader. After the null check on the argument, both methods wrap any failure in a
 * SerializationException that names the target type.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace IxdaLia.Pure.Utils.Serialize
{
    /// <summary>
    /// 默认Xml序列化器
    /// </summary>
    public class DefaultXmlSerializer : DisposableBase, ISerializer
    {
        private Encoding _encoding;
        private XmlWriterSettings? _writerSettings;
        private XmlSerializerNamespaces? _namespaces;

        /// <summary>
        /// 创建Xml序列化器
        /// </summary>
        /// <param name="encoding">编码</param>
        public DefaultXmlSerializer(Encoding? encoding = null)
        {
            _encoding = encoding ?? Encoding.UTF8;
            // The Encoding setting decides both the bytes written and the encoding named in the
            // declaration. OmitXmlDeclaration set to false keeps the declaration in the output.
            _writerSettings = new XmlWriterSettings
            {
                Indent = true,
                Encoding = _encoding,
                OmitXmlDeclaration = false,
            };
            _namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
            // default xsi and xsd namespace declarations to the root element.
            _namespaces.Add("", "");
        }

        /// <summary>
        /// 序列化对象为字符串
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="obj">要序列化的对象</param>
        /// <returns>序列化后的字符串</returns>
        /// <exception cref="ArgumentNullException">参数为null时抛出</exception>
        /// <exception cref="SerializationException">序列化过程中发生的错误异常</exception>
        public string Serialize<T>(T obj)
        {
            AppUtils.AssertNotNull(obj, "obj");
            try
            {
                // The mapping comes from typeof(T), not from obj.GetType(), so the static type
                // argument decides the XML shape.
                var serializer = new XmlSerializer(typeof(T));
                using (var memoryStream = new MemoryStream())
                {
                    using (var xmlWriter = XmlWriter.Create(memoryStream, _writerSettings))
                    {
                        serializer.Serialize(xmlWriter, obj, _namespaces);
                        // The writer puts the encoding's byte-order mark first; it is dropped so the
                        // string begins with the XML declaration.
                        return _encoding.GetString(memoryStream.ToArray()).TrimStart('\uFEFF');
                    }
                }
            }
            catch (Exception e)
            {
                // Any error, including the InvalidOperationException XmlSerializer throws for
                // types it cannot map, becomes a SerializationException with the original as its
                // inner exception.
                throw new SerializationException(string.Format("序列化类型 {0} 时发生错误", typeof(T)), e);
            }
        }

        /// <summary>
        /// 反序列化字符串为对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="str">要反序列化的字符串</param>
        /// <returns>反序列化后的对象</returns>
        /// <exception cref="ArgumentNullException">参数为null时抛出</exception>
        /// <exception cref="SerializationException">反序列化过程中发生的错误异常</exception>
        public T Deserialize<T>(string str)
        {
            AppUtils.AssertNotNull(str, "str");
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                // Turns the string into bytes with the same encoding Serialize used to decode
                // them.
                using (var memoryStream = new MemoryStream(_encoding.GetBytes(str)))
                {
                    using (var xmlReader = XmlReader.Create(memoryStream))
                    {
                        // Deserialize returns object. A mismatched result throws
                        // InvalidCastException here, and the catch below wraps it.
                        return (T)serializer.Deserialize(xmlReader);
                    }
                }
            }
            catch (Exception e)
            {
                throw new SerializationException(string.Format("反序列化到类型 {0} 时发生错误", typeof(T)), e);
            }
        }

        protected override void DisposeCore()
        {
            _encoding = null;
            _namespaces = null;
            _writerSettings = null;
            base.DisposeCore();
        }
    }
}
