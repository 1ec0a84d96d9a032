/*
 * Reads the freak's body geometry from a binary format and checks it strictly, throwing
 * InvalidDataException on any mismatch. The file holds the ASCII magic "PFRK", int32 version 1 and
 * an int32 part count. Each part then has a name and a parent name, a float pivot, an int32 vertex
 * count, and per vertex three position, three normal and two UV floats. BinaryReader reads all of
 * these little-endian. The interleaved vertex data is split into the flat arrays of FreakPart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PeekingFreak;

/// <summary>One piece of the freak's body: a merged primitive with its own pivot.</summary>
public sealed class FreakPart
{
    public string Name = "";
    /// <summary>
    /// Empty means the part hangs from the model root.
    /// </summary>
    public string Parent = "";
    public float PivotX;
    public float PivotY;
    public float PivotZ;
    /// <summary>
    /// Always a multiple of three, since every three vertices form one triangle.
    /// </summary>
    public int VertexCount;
    public float[] Positions = Array.Empty<float>();
    public float[] Normals = Array.Empty<float>();
    public float[] Uvs = Array.Empty<float>();
}

/// <summary>Reads the compact geometry file of the freak's body.</summary>
public static class FreakModelFile
{
    public static List<FreakPart> Read(byte[] data)
    {
        using var reader = new BinaryReader(new MemoryStream(data));
        var magic = Encoding.ASCII.GetString(reader.ReadBytes(4));
        if (magic != "PFRK")
        {
            throw new InvalidDataException("Not a PeekingFreak model file.");
        }
        var version = reader.ReadInt32();
        if (version != 1)
        {
            throw new InvalidDataException("Unsupported model version " + version + ".");
        }
        var count = reader.ReadInt32();
        var parts = new List<FreakPart>(count);
        for (var i = 0; i < count; i++)
        {
            var part = new FreakPart();
            part.Name = ReadName(reader);
            part.Parent = ReadName(reader);
            part.PivotX = reader.ReadSingle();
            part.PivotY = reader.ReadSingle();
            part.PivotZ = reader.ReadSingle();
            var vertices = reader.ReadInt32();
            // The multiple-of-three rule matches the mesh builder, which treats each run of three
            // vertices as a triangle.
            if (vertices < 0 || vertices % 3 != 0)
            {
                throw new InvalidDataException("Bad vertex count in part " + part.Name + ".");
            }
            part.VertexCount = vertices;
            // Arrays are sized from the count, e.g. 36 vertices give 108 position floats, 108
            // normal floats and 72 UV floats.
            part.Positions = new float[vertices * 3];
            part.Normals = new float[vertices * 3];
            part.Uvs = new float[vertices * 2];
            for (var v = 0; v < vertices; v++)
            {
                for (var c = 0; c < 3; c++)
                {
                    part.Positions[v * 3 + c] = reader.ReadSingle();
                }
                for (var c = 0; c < 3; c++)
                {
                    part.Normals[v * 3 + c] = reader.ReadSingle();
                }
                for (var c = 0; c < 2; c++)
                {
                    part.Uvs[v * 2 + c] = reader.ReadSingle();
                }
            }
            parts.Add(part);
        }
        // Bytes left after the last part are rejected, not ignored.
        if (reader.BaseStream.Position != reader.BaseStream.Length)
        {
            throw new InvalidDataException("Trailing data in model file.");
        }
        return parts;
    }

    private static string ReadName(BinaryReader reader)
    {
        // The one-byte length prefix limits names to 255 ASCII characters.
        var length = reader.ReadByte();
        return Encoding.ASCII.GetString(reader.ReadBytes(length));
    }
}
