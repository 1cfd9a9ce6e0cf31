/*
 * Base for reading a layered config file addressed by a list of child keys. The constructor
 * asserts BaseNodes and loads the file through the abstract LoadDataFromFile. ReadConfigNode and
 * IsTrue check disposal and a non-empty key path, then defer to the abstract ReadConfigNodeCore.
 * The file location comes from ConfigBasePath plus ConfigFile, and derived classes may override
 * either one.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace IxdaLia.Pure.Utils.Configs
{
    [DebuggerDisplay("BaseNodes={BaseNodes}, ConfigFilePath={ConfigFilePath}, ProgramName={ProgramName}")]
    public abstract class ReadOnlyConfigManagerBase : ExceptionBase, IxdaLia.Pure.Contracts.IReadOnlyConfigManager
    {
        #region Abstract

        /// <summary>
        /// 配置文件名称
        /// </summary>
        public abstract string ConfigFile { get; }

        protected abstract void LoadDataFromFile();

        /// <summary>
        /// ReadConfigNode passes its defaultValue straight through, so returning it when a node is
        /// absent is up to the override.
        /// </summary>
        protected abstract T ReadConfigNodeCore<T>(IList<string> childKeys, T defaultValue = default);

        #endregion

        #region Properties

        /// <summary>
        /// 节点层级
        /// </summary>
        /// <remarks>
        /// 资源节点根值
        /// </remarks>
        public virtual string BaseNodes => "BusinessConfig";

        /// <summary>
        /// 配置文件路径
        /// </summary>
        /// <remarks>不包含文件名的路径</remarks>
        public virtual string ConfigBasePath => AppStatics.ExeDirectory;

        /// <summary>
        /// 配置文件的完整路径
        /// </summary>
        /// <remarks>
        /// 由配置文件目录与配置文件名组合而成。
        /// </remarks>
        public virtual string ConfigFilePath => Path.Combine(this.ConfigBasePath, ConfigFile);

        /// <summary>
        /// 父级应用程序名称
        /// </summary>
        public virtual string ProgramName => AppDomain.CurrentDomain.FriendlyName;

        #endregion

        #region Constructor

        /// <summary>
        /// BaseNodes and LoadDataFromFile are virtual members used here, before a derived
        /// constructor body has run. An override can therefore depend only on field initializers,
        /// and the file has been loaded before any derived constructor code executes.
        /// </summary>
        protected ReadOnlyConfigManagerBase(bool throwWhenExceptionOccurredEvent = false) : base(throwWhenExceptionOccurredEvent)
        {
            AppUtils.AssertNotNull(BaseNodes, nameof(BaseNodes));
            LoadDataFromFile();
        }

        #endregion

        #region Read

        /// <summary>
        /// 读取布尔型配置项
        /// </summary>
        public bool IsTrue(IList<string> childKeys, bool defaultValue = false)
           => ReadConfigNode(childKeys, defaultValue);

        /// <summary>
        /// 读取配置项并转换为目标类型
        /// </summary>
        /// <typeparam name="T">要转换到的类型</typeparam>
        /// <param name="childKeys">子节点xpath</param>
        /// <param name="defaultValue">默认值</param>
        /// <exception cref="ObjectDisposedException">配置管理器已释放了</exception>
        /// <returns>配置项的值，未找到时返回默认值</returns>
        public T ReadConfigNode<T>(IList<string> childKeys, T defaultValue = default)
        {
            CheckDispose();

            AppUtils.AssertNotEmpty(childKeys, nameof(childKeys));

            // Every read, including IsTrue with T as bool, reaches the abstract core through this
            // one method.
            return this.ReadConfigNodeCore(childKeys, defaultValue);
        }

        #endregion

    }
}
