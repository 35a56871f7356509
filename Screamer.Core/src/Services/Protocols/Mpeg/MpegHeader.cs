/*
 * Decodes the fixed header at the start of an MPEG audio frame from a byte span into an immutable
 * value that also carries the derived header and frame lengths. TryCheckHeader screens the length
 * and sync bits first; the constructor then pulls each bit field out of bytes 1 to 3 and maps it
 * through the lookup helpers, and the decoded bitrate, sample rate, layer and padding feed
 * GetFrameLength. TryParse is the non-throwing entry point: it reports structural failures through
 * MpegParseResult and turns decoded but unusable headers into InvalidData. Equality and hashing
 * compare all twelve properties.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Screamer.Core.Services.Protocols.Mpeg {
	public readonly struct MpegHeader : IEquatable<MpegHeader> {
		public const int MinHeaderLength = 4;
		/// <summary>
		/// Four bytes of fixed header plus the two-byte CRC that follows them when the protection
		/// bit is clear.
		/// </summary>
		public const int MaxHeaderLength = 6;
		public MpegVersion Version { get; init; }
		public MpegLayer Layer { get; init; }
		public bool Protected { get; init; }
		public int Bitrate { get; init; }
		public int SampleRate { get; init; }
		public bool Padding { get; init; }
		public bool Private { get; init; }
		public MpegChannelMode ChannelMode { get; init; }
		public ushort CRC { get; init; }
		public int HeaderLength { get; init; }
		public int FrameLength { get; init; }
		public bool IsValid { get; init; }

		/// <summary>
		/// Throws InvalidDataException only for structural failures such as a short span or missing
		/// sync; reserved or unsupported field values still construct a header, with IsValid false.
		/// </summary>
		public MpegHeader(ReadOnlySpan<byte> span) {
			if (TryCheckHeader(span) != MpegParseResult.OK) {
				throw new InvalidDataException("Bad header.");
			}

			// Byte 1 holds the version in bits 4-3, the layer in bits 2-1 and the protection bit
			// in bit 0; for example 0xFB gives version bits 11, layer bits 01 and protection bit
			// 1, which decodes to Version1, Layer3 and no CRC.
			this.Version = ParseVersion((byte)((span[1] & 0x18) >> 3));
			this.Layer = ParseLayer((byte)((span[1] & 0x06) >> 1));
			// A cleared protection bit means a CRC is present, so the flag is inverted here.
			this.Protected = (span[1] & 0x01) == 0;
			// Version and Layer must already be set because both select the bitrate table; byte 2
			// holds the bitrate index in its upper nibble.
			this.Bitrate = GetBitrate(this.Version, this.Layer, (byte)((span[2] & 0xF0) >> 4));
			this.SampleRate = GetSampleRate(this.Version, (byte)((span[2] & 0x0C) >> 2));
			this.Padding = (span[2] & 0x02) == 0x02;
			this.Private = (span[2] & 0x01) == 0x01;
			// Two bits can only give 0 to 3, so the Unknown arm of GetChannelMode is never reached
			// from here.
			this.ChannelMode = GetChannelMode((byte)((span[3] & 0xC0) >> 6));

			// 4 is length of basic header
			// 2 is length of CRC
			if (this.Protected) {
				// The CRC is read big-endian; TryCheckHeader has already guaranteed six bytes
				// whenever this branch runs.
				this.CRC = (ushort)((span[4] << 8) + span[5]);
				this.HeaderLength = MaxHeaderLength;
			}
			else {
				this.CRC = 0;
				this.HeaderLength = MinHeaderLength;
			}

			// Must run after Bitrate, SampleRate and Padding are set, since it is computed from
			// them.
			this.FrameLength = GetFrameLength(this.Layer, this.Bitrate, this.SampleRate, this.Padding);
			// Bitrate index 0 or 15 and sample rate index 3 decode to 0, so such headers fail this
			// check rather than the constructor.
			this.IsValid = this.Version != MpegVersion.Unknown && this.Layer != MpegLayer.Unknown && this.ChannelMode != MpegChannelMode.Unknown && this.Bitrate > 0 && this.SampleRate > 0 && this.FrameLength > 0;
		}

		public static readonly MpegHeader Empty = new() {
			Version = MpegVersion.Unknown,
			Layer = MpegLayer.Unknown,
			Protected = false,
			Bitrate = 0,
			SampleRate = 0,
			Padding = false,
			Private = false,
			ChannelMode = MpegChannelMode.Unknown,
			CRC = 0,
			HeaderLength = 0,
			FrameLength = 0,
			IsValid = false
		};

		/// <summary>
		/// When the structural checks pass but IsValid is false, header still holds the decoded
		/// values rather than Empty, and result becomes InvalidData.
		/// </summary>
		public static bool TryParse(ReadOnlySpan<byte> span, out MpegHeader header, out MpegParseResult result) {
			result = TryCheckHeader(span);

			if (result == MpegParseResult.OK) {
				header =  new MpegHeader(span);
				if (header.IsValid) {
					return true;
				}
				else {
					result = MpegParseResult.InvalidData;
					return false;
				}
			} else {
				header = MpegHeader.Empty;
				return false;
			}
		}

		/// <summary>
		/// Only checks length, the eleven sync bits and, when a CRC is present, room for it; it
		/// never looks at the version, layer, bitrate or sample rate fields.
		/// </summary>
		private static MpegParseResult TryCheckHeader(ReadOnlySpan<byte> span) {
			// check well-known values
			// length
			if (span.Length < MinHeaderLength) {
				return MpegParseResult.NotEnoughData;
			}

			// sync
			if (span[0] != 0xFF || (span[1] & 0xE0) != 0xE0) {
				return MpegParseResult.MissingFrameSync;
			}

			// CRC protected?
			bool isCrcProtected = (span[1] & 0x01) == 0;

			// check additional length
			if (span.Length < (isCrcProtected ? MaxHeaderLength : MinHeaderLength)) {
				return MpegParseResult.NotEnoughData;
			}

			return MpegParseResult.OK;
		}

		/// <summary>
		/// Returns the frame length in bytes, header included; integer division truncates before
		/// padding is added.
		/// </summary>
		private static int GetFrameLength(MpegLayer layer, int bitrate, int sampleRate, bool padding) {
			// Guards against division by zero when the sample rate index was reserved.
			if (sampleRate == 0) {
				return 0;
			}
			if (layer == MpegLayer.Layer1) {
				return ((12 * bitrate * 1000 / sampleRate) + (padding ? 1 : 0)) * 4;
			}
			else {
				// MPEG-2 and MPEG-2.5 sample rates all lie below 32000 Hz; their Layer III frames
				// carry half as many samples.
				int coefficient = (layer == MpegLayer.Layer3 && sampleRate < 32000) ? 72 : 144;
				// For example 128 kbps at 44100 Hz in Layer III gives 144*128000/44100 = 417 after
				// truncation, or 418 with padding; 64 kbps at 22050 Hz uses 72 and gives 208.
				return (coefficient * bitrate * 1000 / sampleRate) + (padding ? 1 : 0);
			}

		}

		private static MpegChannelMode GetChannelMode(byte channelModeBits) {
			return channelModeBits switch {
				0x00 => MpegChannelMode.Stereo,
				0x01 => MpegChannelMode.JointStereo,
				0x02 => MpegChannelMode.DualChannel,
				0x03 => MpegChannelMode.SingleChannel,
				_ => MpegChannelMode.Unknown
			};
		}

		/// <summary>
		/// Bit pattern 01 is not mapped and yields Unknown.
		/// </summary>
		private static MpegVersion ParseVersion(byte versionBits) {
			return versionBits switch {
				0x00 => MpegVersion.Version25,
				0x02 => MpegVersion.Version2,
				0x03 => MpegVersion.Version1,
				_ => MpegVersion.Unknown
			};
		}

		/// <summary>
		/// Layer bits 00 yield Unknown; the encoding runs opposite to the layer number, so 01 is
		/// Layer III.
		/// </summary>
		private static MpegLayer ParseLayer(byte layerBits) {
			return layerBits switch {
				0x01 => MpegLayer.Layer3,
				0x02 => MpegLayer.Layer2,
				0x03 => MpegLayer.Layer1,
				_ => MpegLayer.Unknown
			};
		}

		/// <summary>
		/// Each version has three rates; index 3 returns 0, which makes IsValid false.
		/// </summary>
		private static int GetSampleRate(MpegVersion version, byte sampleRateIndex) {
			return version switch {
				MpegVersion.Version1 => sampleRateIndex switch {
					0b00 => 44100,
					0b01 => 48000,
					0b10 => 32000,
					_ => 0,
				},
				MpegVersion.Version2 => sampleRateIndex switch {
					0b00 => 22050,
					0b01 => 24000,
					0b10 => 16000,
					_ => 0,
				},
				MpegVersion.Version25 => sampleRateIndex switch {
					0b00 => 11025,
					0b01 => 12000,
					0b10 => 8000,
					_ => 0
				},
				_ => 0
			};
		}

		/// <summary>
		/// Results are in kbps, which GetFrameLength scales by 1000.
		/// </summary>
		private static int GetBitrate(MpegVersion version, MpegLayer layer, byte bitrateIndex) {
			return version switch {
				MpegVersion.Version1 => layer switch {
					MpegLayer.Layer1 => V1L1(bitrateIndex),
					MpegLayer.Layer2 => V1L2(bitrateIndex),
					MpegLayer.Layer3 => V1L3(bitrateIndex),
					_ => 0
				},
				MpegVersion.Version2 => GetBitrate(layer, bitrateIndex),
				MpegVersion.Version25 => GetBitrate(layer, bitrateIndex),
				_ => 0
			};
		}

		/// <summary>
		/// MPEG-2 and MPEG-2.5 share these tables, and Layer II and Layer III share one of them.
		/// </summary>
		private static int GetBitrate(MpegLayer layer, byte bitrateIndex) {
			return layer switch {
				MpegLayer.Layer1 => V2L1(bitrateIndex),
				MpegLayer.Layer2 => V2L2L3(bitrateIndex),
				MpegLayer.Layer3 => V2L2L3(bitrateIndex),
				_ => 0,
			};
		}

		/// <summary>
		/// Index 0 and index 15 both return 0, so frames with either index fail the IsValid check.
		/// </summary>
		private static int V1L1(byte bitrateIndex) {
			return bitrateIndex switch {
				0b0000 => 0,
				0b0001 => 32,
				0b0010 => 64,
				0b0011 => 96,
				0b0100 => 128,
				0b0101 => 160,
				0b0110 => 192,
				0b0111 => 224,
				0b1000 => 256,
				0b1001 => 288,
				0b1010 => 320,
				0b1011 => 352,
				0b1100 => 384,
				0b1101 => 416,
				0b1110 => 448,
				_ => 0
			};
		}

		private static int V1L2(byte bitrateIndex) {
			return bitrateIndex switch {
				0b0000 => 0,
				0b0001 => 32,
				0b0010 => 48,
				0b0011 => 56,
				0b0100 => 64,
				0b0101 => 80,
				0b0110 => 96,
				0b0111 => 112,
				0b1000 => 128,
				0b1001 => 160,
				0b1010 => 192,
				0b1011 => 224,
				0b1100 => 256,
				0b1101 => 320,
				0b1110 => 384,
				_ => 0
			};
		}

		private static int V1L3(byte bitrateIndex) {
			return bitrateIndex switch {
				0b0000 => 0,
				0b0001 => 32,
				0b0010 => 40,
				0b0011 => 48,
				0b0100 => 56,
				0b0101 => 64,
				0b0110 => 80,
				0b0111 => 96,
				0b1000 => 112,
				0b1001 => 128,
				0b1010 => 160,
				0b1011 => 192,
				0b1100 => 224,
				0b1101 => 256,
				0b1110 => 320,
				_ => 0
			};
		}

		private static int V2L1(byte bitrateIndex) {
			return bitrateIndex switch {
				0b0000 => 0,
				0b0001 => 32,
				0b0010 => 48,
				0b0011 => 56,
				0b0100 => 64,
				0b0101 => 80,
				0b0110 => 96,
				0b0111 => 112,
				0b1000 => 128,
				0b1001 => 144,
				0b1010 => 160,
				0b1011 => 176,
				0b1100 => 192,
				0b1101 => 224,
				0b1110 => 256,
				_ => 0
			};
		}

		private static int V2L2L3(byte bitrateIndex) {
			return bitrateIndex switch {
				0b0000 => 0,
				0b0001 => 8,
				0b0010 => 16,
				0b0011 => 24,
				0b0100 => 32,
				0b0101 => 40,
				0b0110 => 48,
				0b0111 => 56,
				0b1000 => 64,
				0b1001 => 80,
				0b1010 => 96,
				0b1011 => 112,
				0b1100 => 128,
				0b1101 => 144,
				0b1110 => 160,
				_ => 0
			};
		}

		/// <summary>
		/// Append always returns true, so a space is always written before the closing brace.
		/// </summary>
		public override string ToString() {
			StringBuilder builder = new StringBuilder("MpegFrameHeader {");
			builder.Append("Valid: ");
			if (Append(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');

			return builder.ToString();
		}

		/// <summary>
		/// Writes every property in declaration order as name and value pairs separated by commas.
		/// </summary>
		private bool Append(StringBuilder builder) {
			builder.Append("Version: ");
			builder.Append(this.Version.ToString());
			builder.Append(", Layer: ");
			builder.Append(this.Layer.ToString());
			builder.Append(", Protected: ");
			builder.Append(this.Protected.ToString());
			builder.Append(", Bitrate: ");
			builder.Append(this.Bitrate.ToString());
			builder.Append(", SampleRate: ");
			builder.Append(this.SampleRate.ToString());
			builder.Append(", Padding: ");
			builder.Append(this.Padding.ToString());
			builder.Append(", Private: ");
			builder.Append(this.Private.ToString());
			builder.Append(", Mode: ");
			builder.Append(this.ChannelMode.ToString());
			builder.Append(", CRC: ");
			builder.Append(this.CRC.ToString());
			builder.Append(", HeaderLength: ");
			builder.Append(this.HeaderLength.ToString());
			builder.Append(", FrameLength: ");
			builder.Append(this.FrameLength.ToString());
			builder.Append(", Valid: ");
			builder.Append(this.IsValid.ToString());

			return true;
		}

		public static bool operator !=(MpegHeader left, MpegHeader right) {
			return !(left == right);
		}

		/// <summary>
		/// Delegates to the typed Equals, so two headers are equal only when all twelve properties
		/// match.
		/// </summary>
		public static bool operator ==(MpegHeader left, MpegHeader right) {
			return left.Equals(right);
		}
		/// <summary>
		/// Combines the same twelve properties that Equals compares, multiplying by a constant at
		/// each step; overflow wraps in an unchecked context, so the result can be any int.
		/// </summary>
		public override int GetHashCode() {
			int hashCode = EqualityComparer<MpegVersion>.Default.GetHashCode(this.Version);
			hashCode = hashCode * -1521134295 + EqualityComparer<MpegLayer>.Default.GetHashCode(this.Layer);
			hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this.Protected);
			hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this.Bitrate);
			hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this.SampleRate);
			hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this.Padding);
			hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this.Private);
			hashCode = hashCode * -1521134295 + EqualityComparer<MpegChannelMode>.Default.GetHashCode(this.ChannelMode);
			hashCode = hashCode * -1521134295 + EqualityComparer<ushort>.Default.GetHashCode(this.CRC);
			hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this.HeaderLength);
			hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this.FrameLength);
			hashCode = hashCode * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this.IsValid);
			return hashCode;
		}

		public override bool Equals(object obj) {
			// A null or differently typed argument fails the type test and returns false.
			return obj is MpegHeader && this.Equals((MpegHeader)obj);
		}

		public bool Equals(MpegHeader other) {
			return
				EqualityComparer<MpegVersion>.Default.Equals(this.Version, other.Version) &&
				EqualityComparer<MpegLayer>.Default.Equals(this.Layer, other.Layer) &&
				EqualityComparer<bool>.Default.Equals(this.Protected, other.Protected) &&
				EqualityComparer<int>.Default.Equals(this.Bitrate, other.Bitrate) &&
				EqualityComparer<int>.Default.Equals(this.SampleRate, other.SampleRate) &&
				EqualityComparer<bool>.Default.Equals(this.Padding, other.Padding) &&
				EqualityComparer<bool>.Default.Equals(this.Private, other.Private) &&
				EqualityComparer<MpegChannelMode>.Default.Equals(this.ChannelMode, other.ChannelMode) &&
				EqualityComparer<ushort>.Default.Equals(this.CRC, other.CRC) &&
				EqualityComparer<int>.Default.Equals(this.HeaderLength, other.HeaderLength) &&
				EqualityComparer<int>.Default.Equals(this.FrameLength, other.FrameLength) &&
				EqualityComparer<bool>.Default.Equals(this.IsValid, other.IsValid);
		}
	}
}
