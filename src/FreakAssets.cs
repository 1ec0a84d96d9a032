/*
 * Loads the freak's embedded model, texture and sounds in two stages that share static state.
 * LoadRawData only parses bytes into plain data: parts, PNG bytes and decoded waves.
 * EnsureUnityObjects later turns that data into meshes, a material, a texture and audio clips. It
 * relies on LoadRawData having filled Parts, _texturePng and Waves first. The visual code then
 * reads Parts, Meshes and Material to build each freak.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace PeekingFreak;

/// <summary>Geometry, texture and audio built once per session from the bundled data.</summary>
internal static class FreakAssets
{
    /// <summary>
    /// Replaced wholesale by LoadRawData; the part list also decides which meshes get built and how
    /// the visual hierarchy is parented.
    /// </summary>
    public static List<FreakPart> Parts = new();
    /// <summary>
    /// Keyed by part name and filled only by EnsureUnityObjects.
    /// </summary>
    public static readonly Dictionary<string, Mesh> Meshes = new();
    /// <summary>
    /// Stays null when neither shader can be found.
    /// </summary>
    public static Material Material;
    public static AudioClip[] Squeaks = Array.Empty<AudioClip>();
    public static AudioClip[] Yaps = Array.Empty<AudioClip>();
    public static AudioClip[] Wets = Array.Empty<AudioClip>();
    public static AudioClip[] Slaps = Array.Empty<AudioClip>();
    public static AudioClip Alert;
    public static AudioClip Lash;
    public static AudioClip Die;

    /// <summary>
    /// Each name is read from the resource "&lt;name&gt;.wav", and Clip looks the same strings up
    /// in Waves, so a name used in EnsureUnityObjects but missing here throws KeyNotFoundException.
    /// </summary>
    private static readonly string[] SoundNames =
        { "squeak1", "squeak2", "squeak3", "yap1", "yap2", "yap3", "wet1", "wet2", "alert", "slap1", "slap2", "lash", "die" };

    private static readonly Dictionary<string, WavData> Waves = new();
    private static byte[] _texturePng = Array.Empty<byte>();
    /// <summary>
    /// Guards EnsureUnityObjects so the Unity objects are created at most once per session.
    /// </summary>
    private static bool _unityObjectsReady;

    public static void LoadRawData()
    {
        // A missing or malformed resource throws here, from ReadResource or from the format
        // readers.
        Parts = FreakModelFile.Read(ReadResource("freak.bin"));
        _texturePng = ReadResource("freak.png");
        foreach (var name in SoundNames)
        {
            Waves[name] = WavFile.Read(ReadResource(name + ".wav"));
        }
    }

    /// <summary>The data files are embedded in the assembly next to the code.</summary>
    private static byte[] ReadResource(string fileName)
    {
        var assembly = Assembly.GetExecutingAssembly();
        // Suffix matching lets a manifest name prefixed with a namespace or folder match the bare
        // file name; if several names match, the first in manifest order wins.
        var name = assembly.GetManifestResourceNames().FirstOrDefault(n =>
            n.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase) ||
            n.EndsWith("/" + fileName, StringComparison.OrdinalIgnoreCase) ||
            n.Equals(fileName, StringComparison.OrdinalIgnoreCase));
        if (name == null)
        {
            throw new FileNotFoundException("Embedded resource not found: " + fileName);
        }
        using var stream = assembly.GetManifestResourceStream(name);
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }

    public static void EnsureUnityObjects()
    {
        if (_unityObjectsReady)
        {
            return;
        }
        // The flag is set before any work, so a later call returns at once even if this one threw
        // partway.
        _unityObjectsReady = true;

        foreach (var part in Parts)
        {
            var mesh = new Mesh { name = "PeekingFreak_" + part.Name, hideFlags = HideFlags.HideAndDontSave };
            var count = part.VertexCount;
            var vertices = new Vector3[count];
            var normals = new Vector3[count];
            var uv = new Vector2[count];
            // The index list is simply 0..count-1: vertices are stored unshared and every three in
            // a row form one triangle, e.g. 6 vertices give {0,1,2} and {3,4,5}.
            var triangles = new int[count];
            for (var i = 0; i < count; i++)
            {
                // Positions and normals are flat x,y,z triples, so vertex 2 reads entries 6, 7 and
                // 8.
                vertices[i] = new Vector3(part.Positions[i * 3], part.Positions[i * 3 + 1], part.Positions[i * 3 + 2]);
                normals[i] = new Vector3(part.Normals[i * 3], part.Normals[i * 3 + 1], part.Normals[i * 3 + 2]);
                uv[i] = new Vector2(part.Uvs[i * 2], part.Uvs[i * 2 + 1]);
                triangles[i] = i;
            }
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();
            Meshes[part.Name] = mesh;
        }

        // The 2x2 size is only a placeholder, because LoadImage resizes the texture to the PNG's
        // own dimensions.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false)
        {
            name = "PeekingFreak_Texture",
            hideFlags = HideFlags.HideAndDontSave,
        };
        texture.LoadImage(_texturePng);
        texture.filterMode = FilterMode.Point;
        texture.wrapMode = TextureWrapMode.Clamp;

        // HDRP/Lit is tried first and Standard second; the HasProperty checks below cover the
        // property names of either shader (_BaseColorMap and _BaseColor, or _MainTex).
        var shader = Shader.Find("HDRP/Lit");
        if (shader == null)
        {
            Plugin.Log.LogError("Shader HDRP/Lit not found; PeekingFreak will render with a fallback shader.");
            shader = Shader.Find("Standard");
        }
        if (shader != null)
        {
            Material = new Material(shader) { name = "PeekingFreak_Material", hideFlags = HideFlags.HideAndDontSave };
            if (Material.HasProperty("_BaseColorMap"))
            {
                Material.SetTexture("_BaseColorMap", texture);
            }
            if (Material.HasProperty("_MainTex"))
            {
                Material.SetTexture("_MainTex", texture);
            }
            if (Material.HasProperty("_BaseColor"))
            {
                Material.SetColor("_BaseColor", Color.white);
            }
            if (Material.HasProperty("_Smoothness"))
            {
                Material.SetFloat("_Smoothness", 0.25f);
            }
            if (Material.HasProperty("_Metallic"))
            {
                Material.SetFloat("_Metallic", 0f);
            }
        }

        Squeaks = new[] { Clip("squeak1"), Clip("squeak2"), Clip("squeak3") };
        Yaps = new[] { Clip("yap1"), Clip("yap2"), Clip("yap3") };
        Wets = new[] { Clip("wet1"), Clip("wet2") };
        Slaps = new[] { Clip("slap1"), Clip("slap2") };
        Alert = Clip("alert");
        Lash = Clip("lash");
        Die = Clip("die");
    }

    private static AudioClip Clip(string name)
    {
        var wav = Waves[name];
        // Clip length is counted in frames per channel, e.g. 88200 interleaved stereo samples make
        // 44100 frames.
        var clip = AudioClip.Create("PeekingFreak_" + name, wav.Samples.Length / wav.Channels, wav.Channels, wav.SampleRate, false);
        clip.SetData(wav.Samples, 0);
        clip.hideFlags = HideFlags.HideAndDontSave;
        return clip;
    }
}
