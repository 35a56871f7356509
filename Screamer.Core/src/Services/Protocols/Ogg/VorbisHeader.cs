using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Screamer.Core.Services.Protocols.Ogg;

/// <summary>
/// Represents a
/// <see href="https://xiph.org/vorbis/doc/Vorbis_I_spec.html#x1-610004.2"/>
/// which provides the information needed for decoding by transform-based codecs.
/// These fields are largely under the control of the encoder and include, but are not limited to, the following:
/// <ul>
/// <li>bitrate specification</li>
/// <li>audio channels</li>
/// <li>audio sampling rate</li>
/// </ul>
/// </summary>
public readonly struct VorbisHeader : IEquatable<VorbisHeader>
{
    /// <summary>
    /// Gets an empty header.
    /// 
    /// Use <see cref="VorbisHeader.Equals(VorbisHeader)" /> to determine if an instance of the structure is empty.
    /// </summary>
    public static readonly VorbisHeader Empty = new VorbisHeader
    {
        PacketType = 0,
        VorbisVersion = 0,
        AudioChannels = 0,
        AudioSampleRate = 0,
        BitrateMaximum = 0,
        BitrateNominal = 0,
        BitrateMinimum = 0,
    };

    /// <summary>
    /// The absolute minimum size for a header.
    /// </summary>
    public const int MinHeaderLength = 28;


    /// <summary>
    /// Gets the packet type (always 1).
    /// </summary>
    public byte PacketType { get; init; }

    /// <summary>
    /// Gets the Vorbis version (0 for Vorbis I).
    /// </summary>
    public int VorbisVersion { get; init; }

    /// <summary>
    /// Gets the number of audio channels.
    /// </summary>
    public byte AudioChannels { get; init; }

    /// <summary>
    /// Gets the of audio sample rate.
    /// </summary>
    public int AudioSampleRate { get; init; }

    /// <summary>
    /// Gets the maximum bitrate.
    /// </summary>
    public int BitrateMaximum { get; init; }
    /// <summary>
    /// Gets the nominal bitrate.
    /// </summary>
    public int BitrateNominal { get; init; }

    /// <summary>
    /// Gets the minimum bitrate.
    /// </summary>
    public int BitrateMinimum { get; init; }


    /// <summary>
    /// Initializes a new instance of the <see cref="VorbisHeader"/> struct.
    /// </summary>
    /// <param name="span">
    /// Parses the <paramref name="span"/> to initialize an instance of the
    /// <see cref="VorbisHeader"/> structure.
    /// </param>
    /// <exception cref="InvalidDataException">
    /// The data in <paramref name="span"/> does not have the Vorbis identification header.
    /// </exception>
    public VorbisHeader(ReadOnlySpan<byte> span)
    {
        // Parse guarantees at least 28 bytes, so every read up to span[27] below is in range.
        // Otherwise InvalidDataException is thrown.
        if (Parse(span) != VorbisParseResult.OK)
        {
            throw new InvalidDataException("Not a valid Vorbis identification header");
        }

        // Parse does not look at byte 0, so this holds whatever the input carries there.
        PacketType = span[0];
        // Little-endian 32-bit fields are assembled as signed int. A top byte of 0x80 or more
        // gives a negative value, e.g. FF FF FF FF yields -1.
        VorbisVersion = span[7] +
            (span[8] << 8) +
            (span[9] << 16) +
            (span[10] << 24);
        // Channel count is a single byte, so values run from 0 to 255.
        AudioChannels = span[11];
        // E.g. bytes 44 AC 00 00 (hex) give 0xAC44 = 44100.
        AudioSampleRate = span[12] +
            (span[13] << 8) +
            (span[14] << 16) +
            (span[15] << 24);
        BitrateMaximum = span[16] +
            (span[17] << 8) +
            (span[18] << 16) +
            (span[19] << 24);
        BitrateNominal = span[20] +
            (span[21] << 8) +
            (span[22] << 16) +
            (span[23] << 24);
        // Bytes 24 to 27 are the last ones read, which is why MinHeaderLength is 28.
        BitrateMinimum = span[24] +
            (span[25] << 8) +
            (span[26] << 16) +
            (span[27] << 24);
    }

    /// <summary>
    /// Tries to parse the <paramref name="span" /> to get an instance of the
    /// the <see cref="VorbisHeader" /> structure.
    /// </summary>
    /// <param name="span">
    /// The span which represents the structure.
    /// </param>
    /// <param name="vorbisHeader">
    /// If the method returns <c>true</c>, the <paramref name="vorbisHeader"/> will hold
    /// the instance of <see cref="VorbisHeader" /> which was parsed from the
    /// <paramref name="span" />; otherwise, <see cref="Empty" />.
    /// </param>
    /// <param name="result">
    /// The <see cref="VorbisParseResult"/> of the operation.
    /// </param>
    /// <returns>
    /// Returns <c>true</c> if the method successfully parses the
    /// <paramref name="span" />; otherwise, <c>false</c>.
    /// </returns>
    public static bool TryParse(ReadOnlySpan<byte> span, out VorbisHeader vorbisHeader, out VorbisParseResult result)
    {
        result = Parse(span);
        if (result != VorbisParseResult.OK)
        {
            vorbisHeader = Empty;
            return false;
        }

        vorbisHeader = new VorbisHeader(span);
        return true;
    }


    /// <summary>
    /// Parses the specified span.
    /// </summary>
    private static VorbisParseResult Parse(ReadOnlySpan<byte> span)
    {
        // Length is checked before the identifier, so a short span reports NotEnoughData even if
        // its bytes are wrong.
        if (span.Length < MinHeaderLength)
        {
            return VorbisParseResult.NotEnoughData;
        }

        // Bytes 1 to 6 hold the six-byte identifier. Byte 0 and everything after byte 6 are not
        // examined.
        if ((span[1] != 0x76)
            || (span[2] != 0x6F)
            || (span[3] != 0x72)
            || (span[4] != 0x62)
            || (span[5] != 0x69)
            || (span[6] != 0x73))
        {
            return VorbisParseResult.MissingCapturePattern;
        }

        // Only length and identifier are checked, so channels, rate and bitrates are accepted as
        // read, including zero.
        return VorbisParseResult.OK;
    }

    /// <summary>
    /// Returns a string that represents the current structure.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder("{ Vorbis Header ");
        builder.Append('{');
        // Print always returns true, so the trailing space is always added.
        if (Print(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Prints all properties and values to the specified builder.
    /// Returns <c>true</c> if this method adds to the builder; otherwise, <c>false</c>.
    /// </summary>
    private bool Print(StringBuilder builder)
    {
        builder.Append($" Packet Type ");
        builder.Append(PacketType.ToString());
        builder.Append($", Vorbis Version ");
        builder.Append(VorbisVersion.ToString());
        builder.Append($", Audio Channels ");
        builder.Append(AudioChannels.ToString());
        builder.Append($", Audio Sample Rate ");
        builder.Append(AudioSampleRate.ToString());
        builder.Append($" Bitrate Maximum ");
        builder.Append(BitrateMaximum.ToString());
        builder.Append($", Bitrate Nominal ");
        builder.Append(BitrateNominal.ToString());
        builder.Append($", Bitrate Minimum ");
        builder.Append(BitrateMinimum.ToString());
        return true;
    }


    /// <inheritdoc />
    public static bool operator !=(VorbisHeader left, VorbisHeader right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public static bool operator ==(VorbisHeader left, VorbisHeader right)
    {
        return left.Equals(right);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Same combining scheme as OggPage, and overflow wraps the same way in the default
        // unchecked context.
        int hashCode = EqualityComparer<byte>.Default.GetHashCode(PacketType);
        hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(VorbisVersion);
        hashCode = hashCode * -1521134295 + EqualityComparer<byte>.Default.GetHashCode(AudioChannels);
        hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(AudioSampleRate);
        hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(BitrateMaximum);
        hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(BitrateNominal);
        hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(BitrateMinimum);
        return hashCode;
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        // Null and other types return false.
        return obj is VorbisHeader && Equals((VorbisHeader)obj);
    }

    /// <inheritdoc />
    public bool Equals(VorbisHeader other)
    {
        // Compared field by field, so a span with the identifier and every other byte zero parses
        // to a value equal to Empty.
        return EqualityComparer<byte>.Default.Equals(PacketType, other.PacketType) &&
               EqualityComparer<int>.Default.Equals(VorbisVersion, other.VorbisVersion) &&
               EqualityComparer<byte>.Default.Equals(AudioChannels, other.AudioChannels) &&
               EqualityComparer<int>.Default.Equals(AudioSampleRate, other.AudioSampleRate) &&
               EqualityComparer<int>.Default.Equals(BitrateMaximum, other.BitrateMaximum) &&
               EqualityComparer<int>.Default.Equals(BitrateNominal, other.BitrateNominal) &&
               EqualityComparer<int>.Default.Equals(BitrateMinimum, other.BitrateMinimum);
    }
}
