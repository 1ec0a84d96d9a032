/*
 * Decodes the freak's sound effects from RIFF/WAVE bytes into float samples. It walks the chunks
 * after the header, skipping unknown ones. The format chunk must come before the data chunk and
 * describe 16-bit integer PCM with at least one channel. The first data chunk is converted to
 * interleaved floats and returned at once; any later chunks are never read.
 */
using System;
using System.IO;
using System.Text;

namespace PeekingFreak;

/// <summary>16-bit PCM sample.</summary>
public sealed class WavData
{
    public int SampleRate;
    public int Channels;
    /// <summary>
    /// Samples are interleaved across channels, so Samples.Length / Channels gives the frame count.
    /// </summary>
    public float[] Samples = Array.Empty<float>();
}

/// <summary>Minimal RIFF/WAVE reader for the freak's sound effects.</summary>
public static class WavFile
{
    public static WavData Read(byte[] data)
    {
        using var reader = new BinaryReader(new MemoryStream(data));
        if (Tag(reader) != "RIFF")
        {
            throw new InvalidDataException("Not a RIFF file.");
        }
        // The declared RIFF size is skipped; the real stream length bounds the parse.
        reader.ReadInt32();
        if (Tag(reader) != "WAVE")
        {
            throw new InvalidDataException("Not a WAVE file.");
        }
        var result = new WavData();
        var haveFormat = false;
        while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
        {
            var tag = Tag(reader);
            var size = reader.ReadUInt32();
            // Chunks are padded to an even size, so an odd-sized chunk is followed by one pad
            // byte.
            var next = reader.BaseStream.Position + size + (size & 1);
            if (tag == "fmt ")
            {
                var format = reader.ReadInt16();
                result.Channels = reader.ReadInt16();
                result.SampleRate = reader.ReadInt32();
                // Byte rate and block align are skipped, since the format check only needs format,
                // channels and bit depth.
                reader.ReadInt32();
                reader.ReadInt16();
                var bits = reader.ReadInt16();
                if (format != 1 || bits != 16 || result.Channels < 1)
                {
                    throw new InvalidDataException("Only 16-bit PCM WAV is supported.");
                }
                haveFormat = true;
            }
            else if (tag == "data")
            {
                if (!haveFormat)
                {
                    throw new InvalidDataException("WAV data before format.");
                }
                // The sample count is clamped to the bytes actually present, at two bytes per
                // sample.
                var samples = Math.Min(size, (int)(reader.BaseStream.Length - reader.BaseStream.Position)) / 2;
                result.Samples = new float[samples];
                for (var i = 0; i < samples; i++)
                {
                    // Dividing by 32768 maps -32768 to -1 and 32767 to just under 1.
                    result.Samples[i] = reader.ReadInt16() / 32768f;
                }
                return result;
            }
            // Clamping to the stream length ends the loop cleanly when a chunk's size runs past
            // the end.
            reader.BaseStream.Position = Math.Min(next, reader.BaseStream.Length);
        }
        throw new InvalidDataException("WAV file has no data chunk.");
    }

    private static string Tag(BinaryReader reader)
    {
        return Encoding.ASCII.GetString(reader.ReadBytes(4));
    }
}
