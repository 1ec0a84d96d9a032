namespace PeekingFreak;

/// <summary>What the freak is doing. The values travel as the enemy's behaviour index, so their
/// order is part of the network protocol.</summary>
public enum FreakState
{
    Wandering,
    Peeking,
    Attacking,
}
