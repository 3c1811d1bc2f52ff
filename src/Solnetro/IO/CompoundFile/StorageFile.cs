/*
 * Detects, opens and creates OLE compound files. Opening and creating return the root Storage
 * wrapper, which owns the open file and must be disposed to close it.
 */
using System.IO;
using OpenMcdf;

namespace Solnetro.IO.CompoundFile
{
    /// <summary>
    /// 打开和创建 OLE 复合文件，由 OpenMcdf 完成读写。
    /// </summary>
    public static class StorageFile
    {
        /// <summary>
        /// The fixed eight-byte header signature that begins every compound file.
        /// </summary>
        private static readonly byte[] Signature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        /// <summary>
        /// 文件是否以复合文件的签名开头。
        /// </summary>
        public static bool IsStorageFile(string path)
        {
            byte[] header = new byte[Signature.Length];
            using (FileStream file = File.OpenRead(path))
            {
                // A file shorter than the signature is not a compound file; the stream is closed
                // before the bytes are compared.
                if (file.Read(header, 0, header.Length) != header.Length)
                {
                    return false;
                }
            }

            for (int i = 0; i < Signature.Length; ++i)
            {
                if (header[i] != Signature[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 以只读方式打开复合文件的根存储对象。
        /// </summary>
        public static Storage OpenStorageFile(string path)
        {
            // Opened non-transacted, so Commit on it goes to Flush.
            return new Storage(RootStorage.OpenRead(path), path, false);
        }

        /// <summary>
        /// 创建复合文件，返回它的根存储对象。
        /// </summary>
        public static Storage CreateStorageFile(string path, StorageCreateMode createMode, StorageOpenMode openMode,
                                                StorageShareMode shareMode, StorageTransactedMode transactedMode)
        {
            bool transacted = transactedMode == StorageTransactedMode.Transacted;
            // Always format version 3. The transacted choice goes both to OpenMcdf and to the
            // wrapper, so that Commit later matches the mode the file was created with.
            RootStorage root = RootStorage.Create(path, Version.V3,
                                                  transacted ? StorageModeFlags.Transacted : StorageModeFlags.None);
            return new Storage(root, path, transacted);
        }
    }
}
