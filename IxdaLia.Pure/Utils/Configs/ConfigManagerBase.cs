/*
 * Adds writing, removing and clearing to the read-only config manager, and saves the serialized
 * config to disk when disposed. Each public operation calls CheckDispose, asserts its key path,
 * and hands off to an abstract Core method. The async variants run that same Core method on the
 * thread pool. On dispose, the three events fire in order, Serialize produces the text, and
 * WriteConfigFiles writes it to ConfigFilePath. A second copy goes to a folder further up the tree
 * whose name matches ProgramName, but only when that folder already holds the file.
 */
using IxdaLia.Pure.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace IxdaLia.Pure.Utils.Configs
{
    /// <summary>
    /// 配置项管理器
    /// <para>* 配置文件采用多级节点</para>
    /// <para>* 采用xpath方式寻址</para>
    /// </summary>
    [DebuggerDisplay("MaxDepth={MaxDepth}, ConfigFilePath={ConfigFilePath}")]
    public abstract class ConfigManagerBase : ReadOnlyConfigManagerBase, IxdaLia.Pure.Contracts.IConfigManager
    {
        #region Events

        /// <summary>
        /// 设置前
        /// </summary>
        public event Action<IxdaLia.Pure.Contracts.IConfigManager> PreSetConfig;

        /// <summary>
        /// 设置
        /// </summary>
        public event Action<IxdaLia.Pure.Contracts.IConfigManager> SetConfig;

        /// <summary>
        /// 设置后
        /// </summary>
        public event Action<IxdaLia.Pure.Contracts.IConfigManager> PostSetConfig;

        #endregion



        #region Abstract

        /// <summary>
        /// 序列化
        /// </summary>
        /// <returns></returns>
        protected abstract string Serialize();

        /// <summary>
        /// 进程结束时自动保存
        /// </summary>
        protected abstract void DisposeWhenAppExit();

        /// <summary>
        /// Returns a success flag. Remove does not pass it on, and RemoveAsync drops it.
        /// </summary>
        protected abstract bool RemoveCore(IList<string> childKeys);

        /// <summary>
        /// Reached only from WriteConfigNode and WriteConfigNodeAsync, after their non-empty and
        /// depth assertions.
        /// </summary>
        protected abstract void WriteConfigNodeCore<T>(T value, IList<string> childKeys);

        protected abstract void CleanAllCore();
        #endregion

        #region Properties

        /// <summary>
        /// Only the write methods check against this limit; Remove and ReadConfigNode do not. With
        /// the default of 5, a path of six keys fails the depth assertion.
        /// </summary>
        public virtual int MaxDepth => 5;

        #endregion

        #region Constructors

        /// <summary>
        /// The base constructor runs first and calls LoadDataFromFile, and DisposeWhenAppExit is
        /// called here. Both are virtual calls made before a derived constructor body runs, so
        /// overrides can rely only on field initializers, not on constructor-set state.
        /// </summary>
        public ConfigManagerBase(bool throwWhenExceptionOccurredEvent = false) : base(throwWhenExceptionOccurredEvent)
        {
            DisposeWhenAppExit();
        }

        #endregion

        #region Methods

        #region Remove

        /// <summary>
        /// 删除若干个位置的节点
        /// </summary>
        /// <param name="childKeys">子节点xpath</param>
        /// <exception cref="ObjectDisposedException">配置管理器已释放了</exception>
        public void Remove(IList<string> childKeys)
        {
            // The disposal check runs before the key assertion, so a disposed manager fails on
            // that check even when childKeys is empty.
            CheckDispose();

            AppUtils.AssertNotEmpty(childKeys, nameof(childKeys));

            this.RemoveCore(childKeys);
        }

        /// <summary>
        /// 删除若干个位置的节点
        /// </summary>
        /// <param name="childKeys">子节点xpath</param>
        /// <exception cref="ObjectDisposedException">配置管理器已释放了</exception>
        public async Task RemoveAsync(IList<string> childKeys)
        {
            CheckDispose();

            AppUtils.AssertNotEmpty(childKeys, nameof(childKeys));
            // Task.Run moves the Core call onto the thread pool, and ConfigureAwait(false) keeps
            // the continuation from posting back to the caller's context. The bool returned by
            // RemoveCore is discarded.
            await Task.Run(() =>
            {
                return this.RemoveCore(childKeys);
            }).ConfigureAwait(false);
        }
        #endregion

        #region Write
        /// <summary>
        /// 写入配置项
        /// </summary>
        /// <typeparam name="T">要写入的配置值类型</typeparam>
        /// <param name="value">要写入的配置值</param>
        /// <param name="childKeys">子节点xpath</param>
        public void WriteConfigNode<T>(T value, IList<string> childKeys)
        {
            CheckDispose();

            AppUtils.AssertNotEmpty(childKeys, nameof(childKeys));

            // Three keys pass under the default MaxDepth of 5, while six keys fail the assertion
            // before WriteConfigNodeCore is reached.
            AppUtils.Assert(childKeys.IsNotNullAnd(keys => keys.Count <= MaxDepth), "childKeys is too deep");

            this.WriteConfigNodeCore(value, childKeys);
        }

        /// <summary>
        /// 异步写入配置项
        /// </summary>
        /// <typeparam name="T">要写入的配置值类型</typeparam>
        /// <param name="value">要写入的配置值</param>
        /// <param name="childKeys">子节点xpath</param>
        public async Task WriteConfigNodeAsync<T>(T value, IList<string> childKeys)
        {
            CheckDispose();

            AppUtils.AssertNotEmpty(childKeys, nameof(childKeys));

            AppUtils.Assert(childKeys.IsNotNullAnd(keys => keys.Count <= MaxDepth), "childKeys is too deep");

            // The checks run on the caller's thread, so a disposed manager or a bad key path is
            // reported before any work is queued.
            await Task.Run(() => this.WriteConfigNodeCore(value, childKeys)).ConfigureAwait(false);
        }

        #endregion

        #region CleanAll
        /// <summary>
        /// 清空所有内容，仅保留根节点
        /// </summary>
        /// <exception cref="ObjectDisposedException">配置管理器已释放了</exception>
        public void CleanAll()
        {
            CheckDispose();
            CleanAllCore();
        }

        /// <summary>
        /// 异步清空所有内容，仅保留根节点
        /// </summary>
        /// <exception cref="ObjectDisposedException">配置管理器已释放了</exception>
        public async Task CleanAllAsync()
        {
            CheckDispose();
            // Same disposal check as CleanAll, with CleanAllCore run on the thread pool.
            await Task.Run(() => CleanAllCore()).ConfigureAwait(false);
        }

        #endregion
        #endregion

        #region Dispose

        /// <summary>
        /// The events fire before Serialize, so handlers can push their latest values into the
        /// store and have them included in the text. The files are written before base.DisposeCore.
        /// The handlers are dropped last, so the manager no longer keeps subscribers reachable.
        /// </summary>
        protected override void DisposeCore()
        {
            PreSetConfig?.Invoke(this);
            SetConfig?.Invoke(this);
            PostSetConfig?.Invoke(this);
            var convertString = this.Serialize();
            WriteConfigFiles(convertString);

            base.DisposeCore();
            PreSetConfig = null;
            SetConfig = null;
            PostSetConfig = null;
        }

        /// <summary>
        /// Writes the same text to up to two places: always to ConfigFilePath, and conditionally to
        /// a copy under a project folder found by walking up the directory tree.
        /// </summary>
        private void WriteConfigFiles(string convertString)
        {
            {
                //第一个地方写入
                using var fs = new FileStream(this.ConfigFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096);
                using StreamWriter sw = new StreamWriter(fs);
                // FileMode.Create truncates an existing file or creates a new one, and
                // FileShare.None blocks other opens during the write. Leaving the block disposes
                // the writer, which flushes the text to disk.
                sw.Write(convertString);
            }

            {
                #region 打包编译调试时写入程序目录下的配置文件
                {
                    // Stays empty when no ancestor folder matches, and in that case the second
                    // write is skipped.
                    var configFileFullName = string.Empty;
                    //从配置目录往上查找与程序名称同名的文件夹，作为项目根目录
                    var dir = System.IO.Directory.GetParent(this.ConfigBasePath);
                    // The search starts at the parent of ConfigBasePath and climbs towards the
                    // root, comparing folder names with ProgramName under
                    // CurrentCultureIgnoreCase. For a base path ending in Demo\bin\Debug with
                    // ProgramName Demo, it checks bin, then matches Demo, and targets
                    // Demo\ConfigFile.
                    var configEntryName = ProgramName;
                    while (dir != null)
                    {
                        if (dir.Name.EqualsIgnoreCase(configEntryName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            configFileFullName = Path.Combine(dir.FullName, this.ConfigFile);
                            break;
                        }
                        dir = dir.Parent;
                    }
                    //在项目文件目录下已有配置文件时再写一份
                    if (File.Exists(configFileFullName))
                    {
                        // Reached only when that file already exists there, so this copy is only
                        // ever overwritten, never created.
                        using var fs = new FileStream(configFileFullName, FileMode.Create, FileAccess.Write, FileShare.None, 4096);
                        using StreamWriter sw = new StreamWriter(fs);
                        sw.Write(convertString);
                    }
                }
                #endregion
            }
        }

        #endregion
    }
}
