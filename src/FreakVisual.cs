/*
 * Builds and animates the freak's on-screen body, with no effect on its behaviour. The constructor
 * creates one mesh object per part under a "Model" child of the enemy and parents them by name. It
 * needs the meshes and material from FreakAssets.EnsureUnityObjects to exist first. Tick runs each
 * frame with speed, state, lash time, death and voicing, smoothing peek, chase and death blends.
 * From those blends it poses every part procedurally as offsets from its recorded rest position,
 * so no motion builds up between frames.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeekingFreak;

/// <summary>Drives the freak's hierarchy of blocky parts each frame: gait, sniff, chew, lash.</summary>
internal sealed class FreakVisual
{
    private const float TongueRestLength = 0.59f;
    /// <summary>
    /// About 1.712 (1.6 / 0.59 - 1), so a full lash stretches the first tongue segment by 2.712
    /// times its rest length to reach TongueReach.
    /// </summary>
    private const float TongueExtendRatio = FreakMath.TongueReach / TongueRestLength - 1f;

    private readonly Transform _root;
    private readonly Dictionary<string, Transform> _parts = new();
    /// <summary>
    /// Pivot positions captured once, so each frame adds offsets to the rest pose instead of to
    /// last frame's pose.
    /// </summary>
    private readonly Dictionary<string, Vector3> _rest = new();
    private readonly Transform[] _tongue = new Transform[4];
    private readonly Transform[] _drops = new Transform[4];
    private readonly Vector3[] _dropRest = new Vector3[4];

    private float _time;
    /// <summary>
    /// Walk cycle phase in radians, advanced by distance travelled.
    /// </summary>
    private float _gait;
    private float _tonguePhase;
    /// <summary>
    /// _peek, _chase and _deadBlend are smoothed 0-to-1 weights for the current state.
    /// </summary>
    private float _peek;
    private float _chase;
    private float _mouth;
    private float _deadBlend;

    public FreakVisual(Transform enemy)
    {
        _root = new GameObject("Model").transform;
        _root.SetParent(enemy, false);

        foreach (var part in FreakAssets.Parts)
        {
            var go = new GameObject(part.Name);
            go.layer = enemy.gameObject.layer;
            _parts[part.Name] = go.transform;
            go.AddComponent<MeshFilter>().sharedMesh = FreakAssets.Meshes[part.Name];
            go.AddComponent<MeshRenderer>().sharedMaterial = FreakAssets.Material;
        }
        // Parenting happens in a second pass so a part listed before its parent still finds it.
        foreach (var part in FreakAssets.Parts)
        {
            var node = _parts[part.Name];
            // An empty or unknown parent name falls back to the model root.
            var parent = part.Parent.Length > 0 && _parts.TryGetValue(part.Parent, out var parentNode) ? parentNode : _root;
            node.SetParent(parent, false);
            node.localPosition = new Vector3(part.PivotX, part.PivotY, part.PivotZ);
            _rest[part.Name] = node.localPosition;
        }

        for (var i = 0; i < 4; i++)
        {
            _tongue[i] = Find("Tongue" + i);
        }
        _drops[0] = Find("DropT0");
        _drops[1] = Find("DropT1");
        _drops[2] = Find("DropM0");
        _drops[3] = Find("DropM1");
        for (var i = 0; i < 4; i++)
        {
            _dropRest[i] = _drops[i].localPosition;
        }
    }

    private Transform Find(string name)
    {
        // A missing part name yields the model root itself, so the following code runs without a
        // null check.
        return _parts.TryGetValue(name, out var t) ? t : _root;
    }

    private static float Approach(float value, float target, float rate, float dt)
    {
        // Exponential smoothing that does not depend on frame rate, e.g. rate 8 at dt 1/60 closes
        // about 12.5% of the gap per frame.
        return Mathf.Lerp(value, target, 1f - Mathf.Exp(-rate * dt));
    }

    public void Tick(float dt, float speed, FreakState state, float lashTime, bool dead, bool voicing)
    {
        _time += dt;
        var move = dead ? 0f : Mathf.Clamp01(speed / 1.5f);
        // Stride grows from 0.45 at speed 2 or less to 0.95 at speed 7 or more, so speed 1 gives
        // about 2.2 gait cycles per second.
        var stride = Mathf.Lerp(0.45f, 0.95f, Mathf.InverseLerp(2f, 7f, speed));
        _gait += speed / stride * dt * Mathf.PI * 2f;
        _peek = Approach(_peek, !dead && state == FreakState.Peeking ? 1f : 0f, 8f, dt);
        _chase = Approach(_chase, !dead && state == FreakState.Attacking ? 1f : 0f, 8f, dt);
        _deadBlend = Approach(_deadBlend, dead ? 1f : 0f, 6f, dt);

        var lash = dead ? 0f : FreakMath.LashExtension(lashTime);
        var chewSpeed = state == FreakState.Peeking ? FreakMath.AlertYapsPerSecond : 7f;
        // |sin(pi·k·t)| peaks k times per second, so peeking opens the mouth 4.5 times a second to
        // match the alert yaps.
        var chew = voicing && !dead ? Mathf.Abs(Mathf.Sin(_time * Mathf.PI * chewSpeed)) : 0f;
        var openness = Mathf.Max(Mathf.Max(_peek * 0.55f, _chase * 0.5f), lash) + chew * 0.45f;
        _mouth = Approach(_mouth, Mathf.Clamp01(openness), 30f, dt);

        var idle = Mathf.Sin(_time * 2.4f) * 0.012f * (1f - _deadBlend);
        var step = Mathf.Sin(_gait);
        // Death rolls the whole model 90° onto its side and raises it by 0.36 as the blend reaches
        // 1.
        _root.localRotation = Quaternion.Euler(0f, 0f, 90f * _deadBlend);
        _root.localPosition = new Vector3(0f, 0.36f * _deadBlend, 0f);

        var body = Find("Body");
        var bob = Mathf.Sin(_gait * 2f + 0.6f) * 0.035f * move + idle;
        body.localPosition = _rest["Body"] + Vector3.up * (Mathf.Abs(step) * 0.03f * move);
        body.localRotation = Quaternion.Euler(_chase * 8f, 0f, step * 7f * move + _peek * 12f);
        // Squash and stretch: height grows by bob while width and depth shrink by half as much.
        body.localScale = new Vector3(1f - bob * 0.5f, 1f + bob, 1f - bob * 0.5f);

        // The head only looks around idly when the freak stands still and is neither peeking,
        // chasing nor dead.
        var lookWeight = (1f - move) * (1f - _peek) * (1f - _chase) * (1f - _deadBlend);
        var head = Find("Head");
        head.localRotation = Quaternion.Euler(
            -_chase * 6f + Mathf.Sin(_time * 1.3f) * 2f,
            Mathf.Sin(_time * 0.9f) * 28f * lookWeight,
            _peek * 16f - step * 3f * move);

        for (var i = 0; i < 2; i++)
        {
            var name = i == 0 ? "CheekL" : "CheekR";
            var wobble = Mathf.Sin(_gait * 2f + 1.4f + i * 0.5f) * 0.07f * move +
                         Mathf.Sin(_time * 2.4f + 0.5f) * 0.02f + chew * 0.05f;
            var cheek = Find(name);
            cheek.localScale = Vector3.one * (1f + wobble);
            cheek.localPosition = _rest[name] + Vector3.down * (Mathf.Sin(_gait * 2f + 2f) * 0.015f * move);
        }

        var jaw = Find("Jaw");
        jaw.localScale = new Vector3(1f + 0.15f * _mouth, 1f + 1.1f * _mouth, 1f);
        jaw.localPosition = _rest["Jaw"] + Vector3.down * (0.035f * _mouth);

        for (var i = 0; i < 2; i++)
        {
            var side = i == 0 ? -1f : 1f;
            var leg = Find(i == 0 ? "LegL" : "LegR");
            leg.localRotation = Quaternion.Euler(side * step * 38f * move, 0f, 0f);
            leg.localPosition = _rest[i == 0 ? "LegL" : "LegR"] +
                                Vector3.up * (Mathf.Max(0f, side * Mathf.Cos(_gait)) * 0.035f * move);
            var arm = Find(i == 0 ? "ArmL" : "ArmR");
            var arms = _peek * 30f + _chase * (25f + Mathf.Sin(_time * 22f + i * 2f) * 25f) + side * step * 8f * move;
            arm.localRotation = Quaternion.Euler(0f, 0f, side * arms);
        }

        var sway = Mathf.Lerp(6f, 14f, move) + _peek * 22f + _chase * 18f;
        _tonguePhase += (3f + move * 6f + _peek * 9f + _chase * 8f) * dt;
        // Extension reaches 1 at two thirds of full lash, so the tongue points outward before it
        // is fully stretched.
        var extension = Mathf.Clamp01(lash * 1.5f);
        for (var i = 0; i < 4; i++)
        {
            var angleLeft = sway * Mathf.Sin(_tonguePhase - i * 0.75f) * (0.6f + 0.2f * i);
            var lift = (_chase * 14f + _peek * 8f) * Mathf.Sin(_tonguePhase * 1.3f - i * 0.9f);
            var relaxed = Quaternion.Euler((i == 0 ? -FreakMath.RestTongueTilt * (1f - _deadBlend) : 0f) + lift,
                                           0f, angleLeft * (1f - _deadBlend));
            // Only the first segment swings 98° out of the mouth; the others blend to identity and
            // straighten.
            var outward = i == 0 ? Quaternion.Euler(-98f, 0f, 0f) : Quaternion.identity;
            _tongue[i].localRotation = Quaternion.Slerp(relaxed, outward, extension);
        }
        // Only the first segment is scaled, and the segments parented under it inherit that
        // stretch.
        _tongue[0].localScale = new Vector3(1f, 1f + lash * TongueExtendRatio, 1f);

        for (var i = 0; i < _drops.Length; i++)
        {
            // Drips fall on shorter cycles while peeking or chasing, e.g. 1.3 s drops to 0.8 s for
            // the first drop.
            var period = 1.3f + 0.27f * i - 0.5f * Mathf.Max(_peek, _chase);
            var phase = Mathf.Repeat(_time / period + i * 0.37f, 1f);
            // Each drop falls with a quadratic curve, shrinks to 0.4 of its size, then snaps back;
            // the 0.37 offsets stagger the four drops.
            _drops[i].localPosition = _dropRest[i] + Vector3.down * (0.22f * phase * phase);
            _drops[i].localScale = Vector3.one * (dead ? 0f : 1f - 0.6f * phase);
        }
    }
}
