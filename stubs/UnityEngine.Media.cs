// Stand-in for Unity's meshes, textures, materials and audio (UnityEngine). Not Unity: nothing is
// drawn or heard; the objects keep what they are given so that the host can show it.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine;

public enum TextureFormat
{
    RGBA32 = 4,
}

public enum FilterMode
{
    Point,
    Bilinear,
}

public enum TextureWrapMode
{
    Repeat,
    Clamp,
}

public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;

    public static Color white => new() { r = 1f, g = 1f, b = 1f, a = 1f };
}

public sealed class Mesh : Object
{
    public Vector3[] vertices;
    public Vector3[] normals;
    public Vector2[] uv;
    public int[] triangles;

    /// <summary>Bounds only matter to a renderer, and there is none here.</summary>
    public void RecalculateBounds()
    {
    }
}

public sealed class Texture2D : Object
{
    public Texture2D(int width, int height, TextureFormat format, bool mipChain)
    {
        this.width = width;
        this.height = height;
    }

    public int width { get; private set; }
    public int height { get; private set; }
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    public TextureWrapMode wrapMode { get; set; }

    /// <summary>Takes the size of a PNG from its header; false for anything that is no PNG.</summary>
    public bool LoadImage(byte[] data)
    {
        // 8 signature bytes, then the IHDR chunk: length and type (8 bytes), width and height as
        // big-endian int32.
        byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        if (data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(signature))
        {
            return false;
        }
        width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
        height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
        return true;
    }
}

public sealed class Shader : Object
{
    /// <summary>Every shader asked for exists here.</summary>
    public static Shader Find(string name)
    {
        return new Shader { name = name };
    }
}

/// <summary>Nothing is drawn, so its property values are dropped.</summary>
public sealed class Material : Object
{
    public Material(Shader shader)
    {
    }

    /// <summary>Every property exists here.</summary>
    public bool HasProperty(string name) => true;

    public void SetTexture(string name, Texture2D value)
    {
    }

    public void SetColor(string name, Color value)
    {
    }

    public void SetFloat(string name, float value)
    {
    }
}

public sealed class MeshFilter : Component
{
    public Mesh sharedMesh;
}

public sealed class MeshRenderer : Component
{
    public Material sharedMaterial;
}

public sealed class AudioClip : Object
{
    private float[] _data;
    private int _channels;
    private int _frequency;

    /// <summary>Seconds of sound.</summary>
    public float length => (float)_data.Length / _channels / _frequency;

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
    {
        return new AudioClip { name = name, _data = new float[lengthSamples * channels], _channels = channels, _frequency = frequency };
    }

    public bool SetData(float[] data, int offsetSamples)
    {
        var start = offsetSamples * _channels;
        Array.Copy(data, 0, _data, start, Math.Min(data.Length, _data.Length - start));
        return true;
    }
}

/// <summary>Plays nothing aloud: it keeps every clip it was given, and counts as playing for as
/// long as the last one lasts.</summary>
public sealed class AudioSource : Behaviour
{
    public float volume = 1f;
    public float pitch = 1f;
    public AudioMixerGroup outputAudioMixerGroup;

    /// <summary>Every clip played, in order, for the host to show.</summary>
    [NonSerialized] public readonly List<AudioClip> Played = new();

    private float _secondsLeft;

    public bool isPlaying => _secondsLeft > 0f;

    public void PlayOneShot(AudioClip clip)
    {
        Played.Add(clip);
        _secondsLeft = Math.Max(_secondsLeft, clip.length);
    }

    public void Stop()
    {
        _secondsLeft = 0f;
    }

    private void Update()
    {
        _secondsLeft -= Time.deltaTime;
    }
}
