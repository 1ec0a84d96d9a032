/*
 * Builds model and sound files byte by byte in memory and checks that FreakModelFile and WavFile
 * read them. Model writes a one-part model file; Format and Wav wrap a fmt chunk and any other
 * chunks in a RIFF/WAVE container. Each reject test changes one field and expects
 * InvalidDataException, so each helper parameter stands for one way a file can be wrong.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace PeekingFreak.Tests;

/// <summary>The readers of the bundled model and sound files.</summary>
public sealed class FileFormatTests
{
    [Fact]
    public void ModelFile_ReadsParts()
    {
        var part = Assert.Single(FreakModelFile.Read(Model()));
        Assert.Equal(("Jaw", "Head"), (part.Name, part.Parent));
        Assert.Equal((0.5f, 1f, 1.5f), (part.PivotX, part.PivotY, part.PivotZ));
        Assert.Equal(3, part.VertexCount);
        // Each vertex is 8 floats counting up: position, normal, uv.
        Assert.Equal(new float[] { 8, 9, 10 }, part.Positions[3..6]);
        // Vertex 1 holds floats 8 to 15, so its position 8 to 10 and normal 11 to 13 start at
        // index 3; vertex 2's uv is its last two floats, 22 and 23, at index 4.
        Assert.Equal(new float[] { 11, 12, 13 }, part.Normals[3..6]);
        Assert.Equal(new float[] { 22, 23 }, part.Uvs[4..6]);
    }

    [Fact]
    public void ModelFile_RejectsBadMagicVersionVertexCountAndTrailingBytes()
    {
        Assert.Throws<InvalidDataException>(() => FreakModelFile.Read(Model(magic: "PFRX")));
        Assert.Throws<InvalidDataException>(() => FreakModelFile.Read(Model(version: 2)));
        // A count of 4 still comes with all 32 of its floats, so the reader must refuse the count
        // itself, not a lack of bytes.
        Assert.Throws<InvalidDataException>(() => FreakModelFile.Read(Model(vertices: 4)));
        Assert.Throws<InvalidDataException>(() => FreakModelFile.Read(Model(trailing: true)));
    }

    [Fact]
    public void Wav_ReadsSamplesAndSkipsAnOddChunkWithItsPad()
    {
        // The fmt body gives 2 channels at 22050 Hz and 16 bits, and the 3-byte LIST chunk is
        // followed by a pad byte that must be skipped. The data bytes are the little-endian values
        // 0x4000, 0x8000 and 0x7FFF, which divided by 32768 give 0.5, -1 and 32767/32768.
        var wav = WavFile.Read(Wav(("fmt ", Format()), ("LIST", new byte[] { 1, 2, 3 }), ("data", new byte[] { 0, 0x40, 0, 0x80, 0xFF, 0x7F })));
        Assert.Equal((2, 22050), (wav.Channels, wav.SampleRate));
        Assert.Equal(new[] { 0.5f, -1f, 32767f / 32768f }, wav.Samples);
    }

    [Fact]
    public void Wav_ReadsADataChunkOfUnknownLengthToTheEnd()
    {
        // The data chunk comes last, so its 4-byte size field starts 6 bytes before the end, just
        // ahead of the 2-byte body.
        var bytes = Wav(("fmt ", Format()), ("data", new byte[] { 0, 0x40 }));
        // 0xFFFFFFFF, the size a streaming recorder writes before it knows the length.
        BitConverter.GetBytes(uint.MaxValue).CopyTo(bytes, bytes.Length - 6);
        Assert.Equal(new[] { 0.5f }, WavFile.Read(bytes).Samples);
    }

    [Fact]
    public void Wav_RejectsOtherFormatsDataBeforeFormatAndNoData()
    {
        // Each case breaks one rule: 8-bit samples, a format tag of 3 instead of 1 (PCM), data
        // ahead of fmt, and no data chunk at all.
        Assert.Throws<InvalidDataException>(() => WavFile.Read(Wav(("fmt ", Format(bits: 8)), ("data", new byte[2]))));
        Assert.Throws<InvalidDataException>(() => WavFile.Read(Wav(("fmt ", Format(format: 3)), ("data", new byte[2]))));
        Assert.Throws<InvalidDataException>(() => WavFile.Read(Wav(("data", new byte[2]), ("fmt ", Format()))));
        Assert.Throws<InvalidDataException>(() => WavFile.Read(Wav(("fmt ", Format()))));
    }

    /// <summary>A model of one part, Jaw under Head, whose floats count up from 0.</summary>
    private static byte[] Model(string magic = "PFRK", int version = 1, int vertices = 3, bool trailing = false)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write(Encoding.ASCII.GetBytes(magic));
        writer.Write(version);
        writer.Write(1);
        foreach (var name in new[] { "Jaw", "Head" })
        {
            writer.Write((byte)name.Length);
            writer.Write(Encoding.ASCII.GetBytes(name));
        }
        writer.Write(0.5f);
        writer.Write(1f);
        writer.Write(1.5f);
        writer.Write(vertices);
        for (var i = 0; i < vertices * 8; i++)
        {
            writer.Write((float)i);
        }
        if (trailing)
        {
            writer.Write((byte)0);
        }
        return stream.ToArray();
    }

    private static byte[] Format(short format = 1, short bits = 16)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write(format);
        writer.Write((short)2);
        writer.Write(22050);
        writer.Write(22050 * 4);
        writer.Write((short)4);
        writer.Write(bits);
        return stream.ToArray();
    }

    /// <summary>A RIFF/WAVE file of the given chunks, odd-sized ones padded to an even size.</summary>
    private static byte[] Wav(params (string Tag, byte[] Body)[] chunks)
    {
        var body = new MemoryStream();
        var writer = new BinaryWriter(body);
        writer.Write(Encoding.ASCII.GetBytes("WAVE"));
        foreach (var (tag, bytes) in chunks)
        {
            writer.Write(Encoding.ASCII.GetBytes(tag));
            writer.Write(bytes.Length);
            writer.Write(bytes);
            if (bytes.Length % 2 == 1)
            {
                // The pad makes an odd chunk even-sized, as RIFF requires, and is not counted in
                // the chunk's size field.
                writer.Write((byte)0xEE);
            }
        }
        var file = new MemoryStream();
        var fileWriter = new BinaryWriter(file);
        fileWriter.Write(Encoding.ASCII.GetBytes("RIFF"));
        // The RIFF size counts everything after this field: the WAVE tag and every chunk with its
        // pad.
        fileWriter.Write((int)body.Length);
        fileWriter.Write(body.ToArray());
        return file.ToArray();
    }
}
