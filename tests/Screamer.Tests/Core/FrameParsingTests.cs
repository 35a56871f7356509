using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Screamer.Core.Services.Protocols.Mpeg;
using Screamer.Core.Services.Protocols.Ogg;

namespace Screamer.Tests.Core;

public class FrameParsingTests
{
	/// <summary>MPEG-1 layer III, 128 kbit/s, 44.1 kHz, stereo: 417 bytes a frame.</summary>
	private static byte[] MpegFrame()
	{
		var frame = new byte[417];
		frame[0] = 0xFF;
		frame[1] = 0xFB;
		frame[2] = 0x90;
		return frame;
	}

	[Fact]
	public async Task Mpeg_frames_written_in_pieces_give_their_format()
	{
		using var buffer = new MpegFrameBuffer();
		var frame = buffer.WhenFrameReceived.FirstAsync().Timeout(TimeSpan.FromSeconds(5)).ToTask();
		var data = MpegFrame().Concat(MpegFrame()).Concat(MpegFrame()).ToArray();

		// Written in pieces that cut through headers, as a download hands them on.
		for (int offset = 0; offset < data.Length; offset += 100)
		{
			buffer.Write(data.AsMemory(offset, Math.Min(100, data.Length - offset)));
		}

		var header = (await frame).Header;
		Assert.Equal(MpegLayer.Layer3, header.Layer);
		Assert.Equal(128, header.Bitrate);
		Assert.Equal(44100, header.SampleRate);
		Assert.Equal(417, header.FrameLength);
	}

	[Fact]
	public async Task An_ogg_page_with_a_vorbis_header_gives_its_format()
	{
		var body = new byte[30];
		body[0] = 1;
		"vorbis"u8.CopyTo(body.AsSpan(1));
		body[11] = 2;
		BitConverter.GetBytes(48000).CopyTo(body, 12);
		BitConverter.GetBytes(160000).CopyTo(body, 20);
		var page = new byte[OggPage.MinPageLength + 1 + body.Length];
		"OggS"u8.CopyTo(page);
		page[5] = 0x02;
		page[26] = 1;
		page[27] = (byte)body.Length;
		body.CopyTo(page, 28);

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
