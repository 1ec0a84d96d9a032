using Xunit;

namespace PeekingFreak.Tests;

public sealed class FreakMathTests
{
    [Fact]
    public void LashExtension_RisesHoldsAndWithdraws()
    {
        Assert.Equal(0f, FreakMath.LashExtension(-1f));
        Assert.Equal(0.75f, FreakMath.LashExtension(0.09f), 4);
        Assert.Equal(1f, FreakMath.LashExtension(0.2f));
        Assert.Equal(0.25f, FreakMath.LashExtension(0.37f), 4);
        Assert.Equal(0f, FreakMath.LashExtension(FreakBrain.LashSeconds));
    }

    [Fact]
    public void TongueHits_OnlyPlayersWithinReach()
    {
        // Mouth 0.8 m up, facing +z: the tip reaches z 1.6, and a player counts 0.55 m around.
        Assert.True(FreakMath.TongueHits(0f, 0.8f, 0f, 0f, 0f, 1f, 0f, 0f, 2.1f));
        Assert.True(FreakMath.TongueHits(0f, 0.8f, 0f, 0f, 0f, 1f, 0.5f, 0f, 1f));
        Assert.False(FreakMath.TongueHits(0f, 0.8f, 0f, 0f, 0f, 1f, 0f, 0f, 2.2f));
        Assert.False(FreakMath.TongueHits(0f, 0.8f, 0f, 0f, 0f, 1f, 0.6f, 0f, 1f));
        Assert.False(FreakMath.TongueHits(0f, 0.8f, 0f, 0f, 0f, 1f, 0f, 0f, -0.6f));
    }

    [Fact]
    public void SegmentDistance_ParallelAndPointSegments()
    {
        // Parallel, overlapping in x: the gap between the lines.
        Assert.Equal(2f, FreakMath.SegmentDistance(0, 0, 0, 4, 0, 0, 1, 2, 0, 3, 2, 0), 4);
        // Parallel, apart in x: end to end.
        Assert.Equal(5f, FreakMath.SegmentDistance(0, 0, 0, 1, 0, 0, 4, 4, 0, 6, 4, 0), 4);
        // Two points.
        Assert.Equal(5f, FreakMath.SegmentDistance(0, 0, 0, 0, 0, 0, 3, 4, 0, 3, 4, 0), 4);
        // A point and a segment, either way round.
        Assert.Equal(1f, FreakMath.SegmentDistance(2, 1, 0, 2, 1, 0, 0, 0, 0, 4, 0, 0), 4);
        Assert.Equal(2f, FreakMath.SegmentDistance(0, 0, 0, 4, 0, 0, 6, 0, 0, 6, 0, 0), 4);
    }
}
