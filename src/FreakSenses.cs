namespace PeekingFreak;

/// <summary>What the enemy class reports to FreakBrain about its surroundings. The fields are set
/// one by one as the senses are refreshed, and <c>default</c> clears them all.</summary>
public struct FreakSenses
{
    /// <summary>A targetable player is in sight while wandering.</summary>
    public bool SeesPlayer;
    /// <summary>The current target is still targetable.</summary>
    public bool TargetValid;
    /// <summary>The current target is in the line of sight.</summary>
    public bool TargetVisible;
    /// <summary>The freak's front points at the target.</summary>
    public bool FacingTarget;
    /// <summary>Metres to the target.</summary>
    public float TargetDistance;
}
