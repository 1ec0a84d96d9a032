// Stand-in for Unity's navigation agent (UnityEngine.AI). Not Unity: there is no navigation mesh,
// so the agent walks straight to its destination.
namespace UnityEngine.AI;

public sealed class NavMeshAgent : Behaviour
{
    public float speed = 3.5f;
    public Vector3 velocity;

    private Vector3 _destination;
    private bool _hasDestination;

    public Vector3 destination
    {
        get => _destination;
        set
        {
            _destination = value;
            _hasDestination = true;
        }
    }

    /// <summary>Each frame moves the transform towards the destination at the agent's speed,
    /// turned the way it walks.</summary>
    private void Update()
    {
        var dt = Time.deltaTime;
        if (!enabled || !_hasDestination || dt <= 0f)
        {
            return;
        }
        var way = _destination - transform.position;
        var distance = way.magnitude;
        var step = distance > 0f ? Mathf.Min(speed * dt, distance) / distance : 0f;
        var move = way * step;
        transform.position += move;
        velocity = move * (1f / dt);
        move.y = 0f;
        if (move.sqrMagnitude > 1e-8f)
        {
            transform.rotation = Quaternion.LookRotation(move);
        }
    }
}
