namespace PeekingFreak;

/// <summary>What one FreakBrain tick asks the enemy class to do.</summary>
public struct FreakDecision
{
    /// <summary>The brain entered another state on this tick.</summary>
    public bool StateChanged;
    /// <summary>A tongue lash starts now.</summary>
    public bool StartLash;
    /// <summary>The running lash reaches its hit moment: resolve who the tongue touches.</summary>
    public bool ResolveHit;
    /// <summary>The wanderer stands still for a while.</summary>
    public bool Paused;
}
