/*
 * Specializes the buffer to bytes and adds writes from unmanaged memory, copying a given number of
 * bytes from a pointer straight into the pooled array. It keeps its own disposed flag because the
 * base flag is private. It passes no size limit to the base, so AssertSizeLimit never trims here.
 */
using System;

namespace Screamer.Core.Services.Data
{
    public class ByteBuffer : Buffer<byte>
    {
        private bool _isDisposed;

        public ByteBuffer(int? initialChunkSize = null) : base(initialChunkSize)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            base.Dispose(disposing);
        }

        public void WriteAndRead(IntPtr source, int sourceLength, Func<ReadOnlyMemory<byte>, int> callback)
        {
            if (_isDisposed)
            {
                return;
            }

            lock (Lock)
            {
                if (sourceLength > 0)
                {
                    // A zero or negative length skips the write, but the callback still runs on
                    // the existing data.
                    WriteInternal(source, sourceLength);
                }

                ReadInternal(callback);
                AssertSizeLimit();
            }
        }

        public void Write(IntPtr source, int sourceLength)
        {
            if (_isDisposed || source == IntPtr.Zero || sourceLength <= 0)
            {
                return;
            }

            lock (Lock)
            {
                WriteInternal(source, sourceLength);
                AssertSizeLimit();
            }
        }

        protected void WriteInternal(IntPtr source, int sourceLength)
        {
            base.WriteInternal(sourceLength, (t, o, l) =>
            {
                unsafe
                {
                    // The array is pinned at the end of the live items, and the base has already
                    // grown it to fit sourceLength bytes.
                    fixed (byte* target = &t[o + l])
                    {
                        global::System.Buffer.MemoryCopy(source.ToPointer(), target, sourceLength, sourceLength);
                    }
                }
            });
        }
    }
}
