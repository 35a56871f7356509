/*
 * Holds a growable window of items in a pooled array. Writes are appended at the end, and reads
 * consume from the front by advancing an offset. All public operations lock on one object. A read
 * hands the live items to a callback, which returns how many it consumed. When more room is
 * needed, the storage is swapped for a bigger array rented from ArrayPool, and consumed space at
 * the front is reclaimed by shifting the remaining items back to index 0.
 */
using CommunityToolkit.Diagnostics;
using System;
using System.Buffers;
using System.Runtime.CompilerServices;

namespace Screamer.Core.Services.Data
{
    public class Buffer<T> : IDisposable
    {
        /// <summary>
        /// Null means no limit, because the lifted comparison in AssertSizeLimit is false against
        /// null.
        /// </summary>
        private readonly int? _sizeLimit;

        private bool _isDisposed;
        /// <summary>
        /// Counts growths so that the chunk size doubles on every second one.
        /// </summary>
        private int _growthCount;
        private T[] _buffer;
        private int _count;
        /// <summary>
        /// Index of the first live item; the live items occupy _offset up to _offset + _count.
        /// </summary>
        private int _offset;
        private int _chunkSize = 1024;

        private readonly object _lock = new object();

        public Buffer(int? initalChunkSize = null, int? sizeLimit = null)
        {
            _sizeLimit = sizeLimit;
            _chunkSize = initalChunkSize ?? 1024;
            _buffer = ArrayPool<T>.Shared.Rent(_chunkSize);
        }

        protected object Lock => _lock;

        public int Length => _count;

        private void SetLength(int value)
        {
            _count = value;
        }

        public int Size => _buffer.Length;

        public long TotalWritten { get; protected set; }

        ~Buffer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            ArrayPool<T>.Shared.Return(_buffer);
            _isDisposed = true;
        }

        public void WriteAndRead(ReadOnlyMemory<T> source, Func<ReadOnlyMemory<T>, int> callback)
        {
            if (_isDisposed)
            {
                return;
            }

            lock (Lock)
            {
                if (!source.IsEmpty)
                {
                    WriteInternal(source);
                }

                // The callback sees the data just written plus anything left over, and the size
                // limit is applied only after the callback has consumed what it wants.
                ReadInternal(callback);
                AssertSizeLimit();
            }
        }

        public void Read(Func<ReadOnlyMemory<T>, int> callback)
        {
            if (_isDisposed)
            {
                return;
            }

            lock (Lock)
            {
                ReadInternal(callback);
            }
        }

        protected void ReadInternal(Func<ReadOnlyMemory<T>, int> callback)
        {
            if (_isDisposed)
            {
                return;
            }

            var bytesRead = callback.Invoke(ToReadOnlyMemory());
            if (bytesRead > 0)
            {
                TruncateInternal(bytesRead);
            }
        }

        public void Write(ReadOnlyMemory<T> source)
        {
            if (_isDisposed || source.IsEmpty)
            {
                return;
            }

            lock (Lock)
            {
                WriteInternal(source);
                AssertSizeLimit();
            }
        }

        protected void WriteInternal(ReadOnlyMemory<T> source)
        {
            WriteInternal(source.Length, (t, o, l) =>
            {
                // Copies to o + l, just past the current live items.
                source.CopyTo(new Memory<T>(t, o + l, source.Length));
            });
        }

        protected void WriteInternal(int sourceLength, Action<T[], int, int> write)
        {
            // Room is ensured before the callback runs, and the callback receives the old length,
            // so SetLength must come after it.
            AssertBufferSize(Length + sourceLength);

            write.Invoke(_buffer, _offset, Length);
            SetLength(Length + sourceLength);

            TotalWritten += sourceLength;
        }

        public void Truncate(int? bytesRead = null)
        {
            if (_isDisposed)
            {
                return;
            }

            if (bytesRead != null)
            {
                Guard.IsGreaterThan(bytesRead.Value, 0, nameof(bytesRead));
            }

            lock (Lock)
            {
                TruncateInternal(bytesRead);
            }
        }

        private void TruncateInternal(int? bytesRead = null)
        {
            // Null consumes everything, and larger counts are clamped to Length; for example, 10
            // of 6 removes 6.
            var totalRead = Math.Min(Length, bytesRead ?? Length);

            _offset += totalRead;
            SetLength(Length - totalRead);

            TruncateStaleData();
        }

        public T[] ToArray()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(Buffer<T>));
            }

            return ToReadOnlySpan().ToArray();
        }

        public ReadOnlyMemory<T> ToReadOnlyMemory()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(Buffer<T>));
            }

            // The view points into the pooled array. A later write that grows the buffer, or a
            // truncate that compacts it, can move the items it shows.
            return new ReadOnlyMemory<T>(_buffer, _offset, _count);
        }

        public ReadOnlySpan<T> ToReadOnlySpan()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(Buffer<T>));
            }

            return new ReadOnlySpan<T>(_buffer, _offset, _count);
        }

        public static implicit operator ReadOnlyMemory<T>(Buffer<T> buffer)
        {
            return buffer.ToReadOnlyMemory();
        }

        public static implicit operator ReadOnlySpan<T>(Buffer<T> buffer)
        {
            return buffer.ToReadOnlySpan();
        }

        protected void AssertBufferSize(int size)
        {
            if (_offset + size > _buffer.Length)
            {
                if (++_growthCount > 1)
                {
                    _chunkSize *= 2;
                    _growthCount = 0;
                }

                // Gives floor(size / chunk) + 1 chunks. Size 1500 with chunk 1024 rents 2048
                // items, and size 1024 also rents 2048. The pool may hand back a larger array.
                var chunkCount = (size + _chunkSize) / _chunkSize;
                var newBuffer = ArrayPool<T>.Shared.Rent(chunkCount * _chunkSize);

                // Only the live items move, packed to index 0, which is why the offset is reset.
                Array.Copy(_buffer, _offset, newBuffer, 0, _count);

                ArrayPool<T>.Shared.Return(_buffer);

                _buffer = newBuffer;
                _offset = 0;
            }
        }

        protected void AssertSizeLimit()
        {
            // When over the limit, the oldest items are dropped; for example, 5000 items with a
            // limit of 4096 discards the first 904.
            if (_count > _sizeLimit)
            {
                TruncateInternal(_count - _sizeLimit);
            }
        }

        protected void TruncateStaleData()
        {
            // An empty buffer restarts at index 0 with no copying.
            if (Length == 0)
            {
                _offset = 0;

                return;
            }

            // Compacts only once the consumed space exceeds a fifth of the array. Copying upward
            // from index 0 works despite the overlap, because each source index is ahead of its
            // destination.
            if (_offset > _buffer.Length / 5)
            {
                for (var index = 0; index < Length; index++)
                {
                    _buffer[index] = _buffer[_offset + index];
                }

                _offset = 0;
            }
        }
    }
}
