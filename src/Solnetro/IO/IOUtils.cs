/*
 * Thin static helpers over File, Directory and Stream. They create folders, check whether a file
 * exists and how long it is, copy files, and move the whole remaining content of a stream into a
 * file or a string.
 */
using System.IO;
using System.Text;

namespace Solnetro.IO
{
    /// <summary>
    /// 文件与流的辅助方法。
    /// </summary>
    public static class IOUtils
    {
        /// <summary>
        /// 创建文件夹，已经存在时不做任何事。
        /// </summary>
        public static void CreateFolder(string path)
        {
            // Any missing parent folders are created as well.
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// 路径是否指向一个存在的文件。
        /// </summary>
        public static bool IsValidFilePath(string path)
        {
            // The empty check runs first. File.Exists is false for a folder, so a folder path does
            // not count as valid.
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        /// <summary>
        /// 取得文件长度，文件不存在时为 0。
        /// </summary>
        public static long GetFileLength(string path)
        {
            // A missing file and an existing empty file both give 0.
            return IsValidFilePath(path) ? new FileInfo(path).Length : 0;
        }

        /// <summary>
        /// 复制文件，目标已存在时覆盖。
        /// </summary>
        public static void CopyFile(string sourcePath, string destPath)
        {
            File.Copy(sourcePath, destPath, true);
        }

        /// <summary>
        /// 把流的全部内容写入文件。
        /// </summary>
        public static void WriteStreamToFile(string path, Stream stream)
        {
            // File.Create truncates an existing file. Copying starts at the stream's current
            // position, and the source stream is left undisposed.
            using (FileStream file = File.Create(path))
            {
                stream.CopyTo(file);
            }
        }

        /// <summary>
        /// 以 <see cref="Encoding.Default"/> 读出流的全部文本，流保持打开。
        /// </summary>
        public static void ReadStreamToString(Stream stream, out string text)
        {
            // Everything from the current position is buffered and then decoded in one go. What
            // Encoding.Default decodes as depends on the runtime and the system.
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                text = Encoding.Default.GetString(memory.ToArray());
            }
        }
    }
}
