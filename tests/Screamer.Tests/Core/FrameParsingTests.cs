/*
 * Feeds hand-built audio data into the MPEG and Ogg frame buffers and checks the format reported
 * for the first frame. Each test subscribes to WhenFrameReceived before writing, and the timeout
 * turns a frame that never comes into a failure instead of a hang.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Screamer.Core.Services.Protocols.Mpeg;
using Screamer.Core.Services.Protocols.Ogg;

namespace Screamer.Tests.Core;

public class FrameParsingTests
{
	/// <summary>
	/// Only the first three bytes are set; the rest of the frame stays zero.
	/// </summary>
	private static byte[] MpegFrame(int length, byte versionAndLayer, byte bitrateAndSampleRate)
	{
		var frame = new byte[length];
		frame[0] = 0xFF;
		frame[1] = versionAndLayer;
		frame[2] = bitrateAndSampleRate;
		return frame;
	}

	/// <summary>Layer III, stereo: MPEG-1 at 128 kbit/s and 44.1 kHz, then MPEG-2, whose frames hold half the samples.</summary>
	[Theory]
	[InlineData(417, 0xFB, 0x90, 128, 44100)]
	[InlineData(208, 0xF3, 0x80, 64, 22050)]
	public async Task Mpeg_frames_written_in_pieces_give_their_format(int length, byte versionAndLayer, byte bitrateAndSampleRate, int bitrate, int sampleRate)
	{
		using var buffer = new MpegFrameBuffer();
		var frame = buffer.WhenFrameReceived.FirstAsync().Timeout(TimeSpan.FromSeconds(5)).ToTask();
		var data = Enumerable.Repeat(MpegFrame(length, versionAndLayer, bitrateAndSampleRate), 3).SelectMany(f => f).ToArray();

		// Written in pieces that cut through headers, as a download hands them on.
		for (int offset = 0; offset < data.Length; offset += 100)
		{
			// Math.Min keeps the last piece inside the array: three 417-byte frames, 1251 bytes,
			// go in as twelve pieces of 100 and one of 51.
			buffer.Write(data.AsMemory(offset, Math.Min(100, data.Length - offset)));
		}

		var header = (await frame).Header;
		Assert.Equal(MpegLayer.Layer3, header.Layer);
		Assert.Equal(bitrate, header.Bitrate);
		Assert.Equal(sampleRate, header.SampleRate);
		// The expected lengths follow the Layer III rule: 144 × 128000 / 44100 ≈ 417.9 gives 417
		// for MPEG-1, and with half that factor 72 × 64000 / 22050 ≈ 208.98 gives 208 for MPEG-2.
		Assert.Equal(length, header.FrameLength);
	}

	[Fact]
	public async Task An_ogg_page_with_a_vorbis_header_gives_its_format()
	{
		// The body follows the Vorbis identification header: packet type 1, "vorbis", the channel
		// count at offset 11, and the sample rate and nominal bitrate as four-byte values at 12
		// and 20.
		var body = new byte[30];
		body[0] = 1;
		"vorbis"u8.CopyTo(body.AsSpan(1));
		body[11] = 2;
		BitConverter.GetBytes(48000).CopyTo(body, 12);
		BitConverter.GetBytes(160000).CopyTo(body, 20);
		// The page is the fixed header, one segment-table byte holding the body length (30) and
		// then the body.
		var page = new byte[OggPage.MinPageLength + 1 + body.Length];
		"OggS"u8.CopyTo(page);
		page[5] = 0x02;
		page[26] = 1;
		page[OggPage.MinPageLength] = (byte)body.Length;
		body.CopyTo(page, OggPage.MinPageLength + 1);

		using var buffer = new OggFrameBuffer();
		var frame = buffer.WhenFrameReceived.FirstAsync().Timeout(TimeSpan.FromSeconds(5)).ToTask();
		buffer.Write(page.Concat(page).ToArray());

		var received = await frame;
		Assert.Equal(page.Length, received.Page.PageLength);
		Assert.Equal(2, received.Header!.Value.AudioChannels);
		Assert.Equal(48000, received.Header.Value.AudioSampleRate);
		Assert.Equal(160000, received.Header.Value.BitrateNominal);
	}
}
