using Screamer.Core.Models;
using System;
using System.Buffers;
using System.Collections.Generic;

namespace Screamer.Core.Services.Protocols.Ogg {
	public class OggFrameBuffer : FrameBufferBase<OggFrame> {
		private static readonly IReadOnlyList<OggFrame> _empty = new List<OggFrame>();

		public OggPage? IncompletePage { get; private set; } = null;

		public OggFrameBuffer(int sizeLimit = 0) : base(sizeLimit) { }

		private void SetIncompletePage(OggPage? page) {
			this.IncompletePage = page;
		}

		/// <summary>
		/// Returns the complete pages found and the offset where scanning stopped. Bytes from that
		/// offset onward were not consumed.
		/// </summary>
		protected override (IReadOnlyList<OggFrame>, int) ReadFrames(ReadOnlySpan<byte> span) {
			// This handles the case when we have a page split between two responses because of
			// we did not receive a full single page before. We first check if we have a
			// complete page waiting to be finished.
			if (this.IncompletePage != null) {
				// A cut-off page is pending. Nothing is consumed until the span can hold at least
				// that page's length.
				if (span.Length < this.IncompletePage.Value.PageLength) {
					return (_empty, 0);
				}
			}

			// Check for min length.
			if (span.Length < OggPage.MinPageLength) {
				return (_empty, 0);
			}

			List<OggFrame> frames = new();
			int i;

			// Scans byte by byte for a page start. After each page is read, it jumps past that
			// page.
			for (i = 0; i < span.Length - OggPage.MinPageLength; i++) {
				if (OggPage.TryParse(span.Slice(i), out OggPage page, out OggParseResult result)) {
					// TryParse returns true even if we don't have enough data to fill the whole
					// page so no we have to check we can actually read all that data we need.
					if (i + page.PageLength > span.Length) {
						// The page runs past the data. It is kept for later, and i stays at its
						// start, so its bytes are not counted as consumed.
						SetIncompletePage(page);
						break;
					}
					else {
						SetIncompletePage(null);
					}

					ReadOnlySpan<byte> pageBytes = span.Slice(i, page.PageLength);
					// A span cannot be stored in the frame, so the page bytes are copied.
					byte[] bytes = new byte[page.PageLength];
					pageBytes.CopyTo(bytes);

					OggFrame frame = new() {
						Data = bytes,
						Page = page,
					};

					// Check if there is a header.
					if (page.HeaderType == OggHeaderType.BeginningOfStream) {
						// The header must be right after the page header.
						ReadOnlySpan<byte> headerBytes = pageBytes.Slice(page.HeaderLength);

						// Only a beginning-of-stream page carries a stream header. If parsing
						// fails, Header is left unset.
						if (VorbisHeader.TryParse(headerBytes, out VorbisHeader header, out VorbisParseResult headerResult)) {
							frame = frame with { Header = header };
						}
					}

					frames.Add(frame);
					// -1 because outer loop will increment i.
					i += page.PageLength - 1;
				}

				// i stays at the truncated position, so the returned count excludes those bytes.
				if (result == OggParseResult.NotEnoughData) {
					// happy path early break
					break;
				}
			}

			return (frames, i);
		}
	}
}
