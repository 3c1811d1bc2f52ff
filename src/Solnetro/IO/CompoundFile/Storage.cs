/*
 * Wraps OpenMcdf storages for the rest of the program. A root wrapper, made by StorageFile, holds
 * the RootStorage both as its own storage and as its root, and only a root commits, flushes or
 * closes the file. Child wrappers made by OpenStorage or CreateStorage hold just their OpenMcdf
 * storage, so their Commit and Dispose do nothing. Changes written through children reach the file
 * when the root commits or flushes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OpenMcdf;
using Solnetro.Util;

namespace Solnetro.IO.CompoundFile
{
    /// <summary>
    /// 复合文件中的存储对象。名称不区分大小写，子元素按文件中的顺序列出。
    /// 根存储对象的名称是文件名（不含扩展名），释放它时关闭文件。
    /// </summary>
    public class Storage : IDisposable
    {
        private readonly OpenMcdf.Storage storage;
        private readonly RootStorage root;
        /// <summary>
        /// Chooses between Commit and Flush in Commit; set only for a root.
        /// </summary>
        private readonly bool transacted;

        public string Name
        { get; private set; }

        /// <summary>
        /// The root's name is the file name without its extension; for example, C:\a\pack.eip gives
        /// "pack".
        /// </summary>
        internal Storage(RootStorage root, string path, bool transacted)
            : this(root, Path.GetFileNameWithoutExtension(path))
        {
            this.root = root;
            this.transacted = transacted;
        }

        private Storage(OpenMcdf.Storage storage, string name)
        {
            this.storage = storage;
            this.Name = name;
        }

        public List<StgElementInfo> GetChildElementsInfo()
        {
            List<StgElementInfo> elements = new List<StgElementInfo>();
            foreach (EntryInfo entry in this.storage.EnumerateEntries())
            {
                elements.Add(new StgElementInfo(entry.Name,
                    entry.Type == EntryType.Storage ? StgElementType.Storage : StgElementType.Stream));
            }
            return elements;
        }

        /// <summary>
        /// 打开子存储对象，不存在时返回 null。
        /// </summary>
        public Storage OpenStorage(string name)
        {
            OpenMcdf.Storage child;
            // A child wrapper has no root, so disposing it leaves the file open.
            return this.storage.TryOpenStorage(name, out child) ? new Storage(child, name) : null;
        }

        /// <summary>
        /// 在所有下级中查找并打开指定名称的存储对象，找不到时返回 null。
        /// </summary>
        public Storage RecurOpenStorage(string name)
        {
            // The search is depth first: a direct child wins, and then each substorage is searched
            // in listed order. For "x" under A/B/x, the root and A miss directly and B finds it.
            Storage found = this.OpenStorage(name);
            if (found != null)
            {
                return found;
            }
            foreach (StgElementInfo element in this.GetChildElementsInfo())
            {
                if (element.StgType == StgElementType.Storage)
                {
                    // Intermediate wrappers are dropped without being disposed; a child's Dispose
                    // would do nothing anyway.
                    found = this.OpenStorage(element.Name).RecurOpenStorage(name);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 打开子流，不存在时返回 null。
        /// </summary>
        public StorageStream OpenStream(string name)
        {
            CfbStream stream;
            return this.storage.TryOpenStream(name, out stream) ? new StorageStream(stream) : null;
        }

        public Storage CreateStorage(string name, StorageCreateMode createMode, StorageOpenMode openMode,
                                     StorageTransactedMode transactedMode)
        {
            Validation.CheckStorageName(name);
            return new Storage(this.storage.CreateStorage(name), name);
        }

        public StorageStream CreateStream(string name)
        {
            Validation.CheckStorageName(name);
            return new StorageStream(this.storage.CreateStream(name));
        }

        /// <summary>
        /// 提交更改。子存储对象的更改由根存储对象的事务持有，在根存储对象提交时写入文件。
        /// </summary>
        public void Commit()
        {
            if (this.root == null)
            {
                return;
            }
            // A transacted root commits its pending changes, while a direct one only flushes its
            // buffers to the file.
            if (this.transacted)
            {
                this.root.Commit();
            }
            else
            {
                this.root.Flush();
            }
        }

        public void Dispose()
        {
            if (this.root != null)
            {
                this.root.Dispose();
            }
        }
    }
}
