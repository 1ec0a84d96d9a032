/*
 * Holds the freak's attack geometry as plain float math so it runs without Unity. LashExtension
 * turns seconds into a lash into a 0-to-1 tongue extension, using the brain's lash timing
 * constants. TongueHits builds the tongue as a segment from the mouth along the forward direction.
 * It models the player as a vertical segment of PlayerHeight and counts a hit when SegmentDistance
 * between the two is within TongueHitRadius.
 */
using System;

namespace PeekingFreak;

/// <summary>Pure geometry the freak uses for its attacks, kept free of Unity types.</summary>
public static class FreakMath
{
    public const float TongueReach = 1.6f;
    public const float TongueHitRadius = 0.55f;
    public const float PlayerHeight = 2.2f;
    public const float RestTongueTilt = 14f;
    public const float AlertYapsPerSecond = 4.5f;

    /// <summary>0 at rest, 1 at full extension. A lash pokes out, holds, then withdraws.</summary>
    public static float LashExtension(float lashTime)
    {
        // The running-lash sentinel of minus one and any time past the lash length both give zero.
        if (lashTime < 0f || lashTime >= FreakBrain.LashSeconds)
        {
            return 0f;
        }
        if (lashTime < FreakBrain.LashHitDelay)
        {
            // Ease-out poke, e.g. halfway to the hit moment (t = 0.5) the tongue is already 0.75
            // out.
            float t = lashTime / FreakBrain.LashHitDelay;
            return 1f - (1f - t) * (1f - t);
        }
        // Full extension holds from 0.18 s to 0.24 s, covering the moment the brain resolves the
        // hit.
        const float hold = 0.06f;
        if (lashTime < FreakBrain.LashHitDelay + hold)
        {
            return 1f;
        }
        // w runs 0 to 1 over the remaining 0.26 s with an ease-in withdrawal, e.g. at 0.37 s w =
        // 0.5 and extension is 0.25.
        float w = (lashTime - FreakBrain.LashHitDelay - hold) / (FreakBrain.LashSeconds - FreakBrain.LashHitDelay - hold);
        return (1f - w) * (1f - w);
    }

    /// <summary>True when the forward tongue out of the mouth touches the capsule of the local
    /// player standing at the feet point.</summary>
    public static bool TongueHits(float mouthX, float mouthY, float mouthZ,
                                  float forwardX, float forwardY, float forwardZ,
                                  float feetX, float feetY, float feetZ)
    {
        // Forward is used as given, so the tongue is 1.6 long only when forward has unit length.
        var tipX = mouthX + forwardX * TongueReach;
        var tipY = mouthY + forwardY * TongueReach;
        var tipZ = mouthZ + forwardZ * TongueReach;
        // Testing distance between the tongue and a feet-to-head segment against one radius is a
        // capsule-versus-segment test.
        return SegmentDistance(mouthX, mouthY, mouthZ, tipX, tipY, tipZ,
                               feetX, feetY, feetZ, feetX, feetY + PlayerHeight, feetZ) <= TongueHitRadius;
    }

    /// <summary>Shortest distance between two segments, standard clamped closest-point solution.</summary>
    public static float SegmentDistance(float p1x, float p1y, float p1z, float q1x, float q1y, float q1z,
                                        float p2x, float p2y, float p2z, float q2x, float q2y, float q2z)
    {
        // Intermediate math runs in double to keep the near-parallel cases stable.
        double d1x = q1x - p1x, d1y = q1y - p1y, d1z = q1z - p1z;
        double d2x = q2x - p2x, d2y = q2y - p2y, d2z = q2z - p2z;
        double rx = p1x - p2x, ry = p1y - p2y, rz = p1z - p2z;
        double a = d1x * d1x + d1y * d1y + d1z * d1z;
        double e = d2x * d2x + d2y * d2y + d2z * d2z;
        double f = d2x * rx + d2y * ry + d2z * rz;

        double s, t;
        // Both segments collapsed to points: the distance is just between their start points.
        if (a <= 1e-9 && e <= 1e-9)
        {
            s = t = 0;
        }
        else if (a <= 1e-9)
        {
            s = 0;
            // The first segment is a point, so it is projected onto the second and clamped.
            t = Clamp01(f / e);
        }
        else
        {
            double c = d1x * rx + d1y * ry + d1z * rz;
            if (e <= 1e-9)
            {
                t = 0;
                s = Clamp01(-c / a);
            }
            else
            {
                double b = d1x * d2x + d1y * d2y + d1z * d2z;
                double denom = a * e - b * b;
                // Near-parallel segments give a denominator near zero, so s starts at 0 and t is
                // derived from it.
                s = denom > 1e-9 ? Clamp01((b * f - c * e) / denom) : 0;
                t = (b * s + f) / e;
                // When t falls outside the second segment it is clamped and s is recomputed
                // against that endpoint.
                if (t < 0)
                {
                    t = 0;
                    s = Clamp01(-c / a);
                }
                else if (t > 1)
                {
                    t = 1;
                    s = Clamp01((b - c) / a);
                }
            }
        }
        // Vector between the two closest points; its length is the result.
        double cx = rx + d1x * s - d2x * t;
        double cy = ry + d1y * s - d2y * t;
        double cz = rz + d1z * s - d2z * t;
        return (float)Math.Sqrt(cx * cx + cy * cy + cz * cz);
    }

    private static double Clamp01(double v)
    {
        return v < 0 ? 0 : (v > 1 ? 1 : v);
    }
}
