// Stand-in for Unity's frame clock, physics and cameras (UnityEngine). Not Unity: the host sets
// the frame time, and there is no level geometry for physics to find.
namespace UnityEngine;

public static class Time
{
    /// <summary>Seconds since the last frame; the host sets it before each frame.</summary>
    public static float deltaTime { get; set; }
}

public enum QueryTriggerInteraction
{
    UseGlobal,
    Ignore,
    Collide,
}

public static class Physics
{
    /// <summary>Whether a collider lies between the two points: never, with no level here.</summary>
    public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        return false;
    }
}

public class Collider : Component
{
    public bool isTrigger;
}

public sealed class BoxCollider : Collider
{
    public Vector3 center;
    public Vector3 size = Vector3.one;
}

public sealed class Camera : Behaviour
{
}
