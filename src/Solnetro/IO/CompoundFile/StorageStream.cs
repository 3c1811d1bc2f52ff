/*
 * Presents a stream inside a compound file as an ordinary System.IO.Stream. Every property and
 * method forwards to the wrapped OpenMcdf CfbStream, so callers work only with Stream.
 * Capabilities, length and position are always those of the inner stream, and the wrapper disposes
 * that stream along with itself.
 */
using System.IO;
using OpenMcdf;

namespace Solnetro.IO.CompoundFile
{
    /// <summary>
    /// 复合文件中的流。
    /// </summary>
    public class StorageStream : Stream
    {
        /// <summary>
        /// The inner stream, which this wrapper owns. Only code in this assembly can supply it,
        /// through the internal constructor.
        /// </summary>
        private readonly CfbStream stream;

        internal StorageStream(CfbStream stream)
        {
            this.stream = stream;
        }

        public override bool CanRead
        {
            get { return this.stream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return this.stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return this.stream.CanWrite; }
        }

        public override long Length
        {
            get { return this.stream.Length; }
        }

        public override long Position
        {
            get { return this.stream.Position; }
            set { this.stream.Position = value; }
        }

        public override void Flush()
        {
            this.stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.stream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Only an explicit Dispose releases the inner stream. A finalizer call, with disposing
        /// false, leaves that managed object alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
