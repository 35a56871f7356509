using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Screamer.Core.Services.Protocols.Ogg;

/// <summary>
/// Represents a
/// <see href="https://xiph.org/ogg/doc/framing.html">Ogg Page</see>
/// which is a small unit in compressed bitstreams. Normally, they are typically
/// less than 8kB in length and including enough information to decode without
/// access to the rest of the bitstream. A page consists of a small header and
/// a number of segments.
/// </summary>
public readonly partial struct OggPage : IEquatable<OggPage>
{
    /// <summary>
    /// Gets an empty page.
    /// 
    /// Use <see cref="OggPage.Equals(OggPage)" /> to determine if an instance of the structure is empty.
    /// </summary>
    public static readonly OggPage Empty = new OggPage
    {
        StreamStructureVersion = 0,
        HeaderType = OggHeaderType.Unknown,
        AbsoluteGranulePosition = 0,
        StreamSerialNumber = 0,
        PageSequenceNumber = 0,
        PageChecksum = 0,
        PageSegments = 0,
        HeaderLength = 0,
        PageLength = 0,
    };

    /// <summary>
    /// Gets the absolute minimum length for a page.
    /// </summary>
    public const int MinPageLength = 27;


    /// <summary>
    /// Gets the stream structure revision (0).
    /// </summary>
    public byte StreamStructureVersion { get; init; }

    /// <summary>
    /// Gets the type flags for the page.
    /// </summary>
    public OggHeaderType HeaderType { get; init; }

    /// <summary>
    /// Gets the absolute granule position.
    /// </summary>
    public ulong AbsoluteGranulePosition { get; init; }

    /// <summary>
    /// Gets the unique serial number by which the logical bitstream is identified.
    /// </summary>
    public uint StreamSerialNumber { get; init; }

    /// <summary>
    /// Gets the sequential counter, iterating each page within the logical bitstream.
    /// </summary>
    public uint PageSequenceNumber { get; init; }

    /// <summary>
    /// Gets the 32 bit CRC checksum of the page.
    /// </summary>
    public uint PageChecksum { get; init; }

    /// <summary>
    /// Gets the number of segments the header contains definitions for.
    /// </summary>
    public byte PageSegments { get; init; }

    /// <summary>
    /// Gets the total length of the header.
    /// </summary>
    public int HeaderLength { get; init; }

    /// <summary>
    /// Gets the total length of the Page.
    /// </summary>
    public int PageLength { get; init; }



    /// <summary>
    /// Initializes a new instance of the <see cref="OggPage"/> struct.
    /// </summary>
    /// <param name="span">
    /// Parses the <paramref name="span"/> to initialize an instance of the
    /// <see cref="OggPage"/> structure.
    /// </param>
    /// <exception cref="InvalidDataException">
    /// The data in <paramref name="span"/> is not a complete Ogg page header.
    /// </exception>
    public OggPage(ReadOnlySpan<byte> span)
    {
        // Validate before any indexing: once Parse returns OK, the span holds the 27 fixed bytes
        // plus the lacing table, so every read below is in range.
        if (Parse(span) != OggParseResult.OK)
        {
            throw new InvalidDataException("Not a valid Ogg Page");
        }

        // Fixed header layout: version at byte 4, flag byte at 5, then little-endian fields at 6,
        // 14, 18 and 22, and the segment count at 26.
        StreamStructureVersion = span[4];
        // Only one flag survives. A byte with several bits set, such as 0x06, reports
        // BeginningOfStream.
        HeaderType = Parse(span[5]);
        // Little-endian 64-bit value, e.g. bytes 10 27 00 00 00 00 00 00 (hex) give 0x2710 =
        // 10000. Shifted bytes never overlap, so + acts as |.
        AbsoluteGranulePosition = (ulong)span[6] +
            ((ulong)span[7] << 8) +
            ((ulong)span[8] << 16) +
            ((ulong)span[9] << 24) +
            ((ulong)span[10] << 32) +
            ((ulong)span[11] << 40) +
            ((ulong)span[12] << 48) +
            ((ulong)span[13] << 56);
        StreamSerialNumber = (uint)span[14] +
            ((uint)span[15] << 8) +
            ((uint)span[16] << 16) +
            ((uint)span[17] << 24);
        PageSequenceNumber = (uint)span[18] +
            ((uint)span[19] << 8) +
            ((uint)span[20] << 16) +
            ((uint)span[21] << 24);
        PageChecksum = (uint)span[22] +
            ((uint)span[23] << 8) +
            ((uint)span[24] << 16) +
            ((uint)span[25] << 24);
        PageSegments = span[26];
        // One lacing byte per segment follows the 27 fixed bytes. 3 segments give 30, and the byte
        // type caps it at 27 + 255 = 282.
        HeaderLength = MinPageLength + PageSegments;
        PageLength = HeaderLength + Parse(span, PageSegments);
    }

    /// <summary>
    /// Tries to parse the <paramref name="span" /> to get an instance of the
    /// the <see cref="OggPage" /> structure.
    /// </summary>
    /// <param name="span">
    /// The span which represents the structure.
    /// </param>
    /// <param name="oggPage">
    /// If the method returns <c>true</c>, the <paramref name="oggPage"/> will hold
    /// the instance of <see cref="OggPage" /> which was parsed from the
    /// <paramref name="span" />; otherwise, <see cref="Empty" />.
    /// </param>
    /// <param name="result">
    /// The <see cref="OggParseResult"/> of the operation.
    /// </param>
    /// <returns>
    /// Returns <c>true</c> if the method successfully parses the
    /// <paramref name="span" />; otherwise, <c>false</c>.
    /// </returns>
    public static bool TryParse(ReadOnlySpan<byte> span, out OggPage oggPage, out OggParseResult result)
    {
        // Failure is reported through result and Empty rather than an exception.
        result = Parse(span);
        if (result != OggParseResult.OK)
        {
            oggPage = Empty;
            return false;
        }

        // The constructor repeats the same check on the same span, so it cannot throw here.
        oggPage = new OggPage(span);
        return true;
    }

    /// <summary>
    /// Parses the specified span.
    /// </summary>
    private static OggParseResult Parse(ReadOnlySpan<byte> span)
    {
        // Checked first so the index reads below, up to span[26], stay in range. An empty span
        // reports NotEnoughData, not a missing pattern.
        if (span.Length < MinPageLength)
        {
            return OggParseResult.NotEnoughData;
        }

        // Every page starts with the four-byte capture pattern. Anything else is rejected before
        // the segment count is trusted.
        if ((span[0] != 0x4F)
            || (span[1] != 0x67)
            || (span[2] != 0x67)
            || (span[3] != 0x53))
        {
            return OggParseResult.MissingCapturePattern;
        }

        // The span must also contain the whole lacing table, but payload bytes are not required
        // here. E.g. 255 segments need 282 bytes.
        var segments = span[26];
        if (span.Length >= (MinPageLength + segments))
        {
            return OggParseResult.OK;
        }

        return OggParseResult.NotEnoughData;
    }

    private static OggHeaderType Parse(byte headerType)
    {
        // Bits are tested lowest first, so Continuation wins over the other flags, and bits above
        // 0x04 are ignored.
        if ((headerType & 0x01) == 0x01)
        {
            return OggHeaderType.Continuation;
        }

        if ((headerType & 0x02) == 0x02)
        {
            return OggHeaderType.BeginningOfStream;
        }

        if ((headerType & 0x04) == 0x04)
        {
            return OggHeaderType.EndOfStream;
        }

        return OggHeaderType.Fresh;
    }

    /// <summary>
    /// Returns a string that represents the current structure.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder("{ Ogg Page ");
        builder.Append('{');
        // Print always returns true, so the closing space is always written.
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
        builder.Append($" Stream Structure Revision ");
        builder.Append(StreamStructureVersion.ToString());
        builder.Append($", Header Type ");
        builder.Append(HeaderType.ToString());
        builder.Append($", Absolute Granule Position ");
        builder.Append(AbsoluteGranulePosition.ToString());
        builder.Append($", Stream Serial Number ");
        builder.Append(StreamSerialNumber.ToString());
        builder.Append($", Page Sequence Number ");
        builder.Append(PageSequenceNumber.ToString());
        builder.Append($", Page Checksum ");
        builder.Append(PageChecksum.ToString());
        builder.Append($", Page Segments ");
        builder.Append(PageSegments.ToString());
        builder.Append($", Page Length ");
        builder.Append(HeaderLength.ToString());
        builder.Append($", Total Length ");
        builder.Append(PageLength.ToString());
        return true;
    }


    /// <inheritdoc />
    public static bool operator !=(OggPage left, OggPage right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public static bool operator ==(OggPage left, OggPage right)
    {
        return left.Equals(right);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Combines every compared field, so equal values give equal hashes. The multiply wraps on
        // overflow in the default unchecked context.
        int hashCode = EqualityComparer<byte>.Default.GetHashCode(StreamStructureVersion);
        hashCode = hashCode * -1521134295 + EqualityComparer<OggHeaderType>.Default.GetHashCode(HeaderType);
        hashCode = hashCode * -1521134295 + EqualityComparer<ulong>.Default.GetHashCode(AbsoluteGranulePosition);
        hashCode = hashCode * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(StreamSerialNumber);
        hashCode = hashCode * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(PageSequenceNumber);
        hashCode = hashCode * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(PageChecksum);
        hashCode = hashCode * -1521134295 + EqualityComparer<byte>.Default.GetHashCode(PageSegments);
        hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(HeaderLength);
        hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(PageLength);
        return hashCode;
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        // Null and other types return false. A boxed OggPage is unboxed and compared field by
        // field.
        return obj is OggPage && Equals((OggPage)obj);
    }

    /// <inheritdoc />
    public bool Equals(OggPage other)
    {
        // All nine fields take part, so Empty matches only a value whose every field equals its
        // own.
        return EqualityComparer<byte>.Default.Equals(StreamStructureVersion, other.StreamStructureVersion) &&
               EqualityComparer<OggHeaderType>.Default.Equals(HeaderType, other.HeaderType) &&
               EqualityComparer<ulong>.Default.Equals(AbsoluteGranulePosition, other.AbsoluteGranulePosition) &&
               EqualityComparer<uint>.Default.Equals(StreamSerialNumber, other.StreamSerialNumber) &&
               EqualityComparer<uint>.Default.Equals(PageSequenceNumber, other.PageSequenceNumber) &&
               EqualityComparer<uint>.Default.Equals(PageChecksum, other.PageChecksum) &&
               EqualityComparer<byte>.Default.Equals(PageSegments, other.PageSegments) &&
               EqualityComparer<int>.Default.Equals(HeaderLength, other.HeaderLength) &&
               EqualityComparer<int>.Default.Equals(PageLength, other.PageLength);
    }
}
