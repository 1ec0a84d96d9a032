/*
 * Drives FreakBrain directly with hand-made FreakSenses at a fixed 60 Hz step and checks its
 * timings: wander pauses, peek length, calm after a chase, loss of sight and the lash rhythm.
 * Ticks is the shared loop that measures how long a decision holds, and Attacking builds a brain
 * that is already chasing. Seeded Random instances make the random wander timings the same on
 * every run.
 */
using System;
using Xunit;

namespace PeekingFreak.Tests;

/// <summary>The rules of FreakBrain that the freak's behaviour rests on.</summary>
public sealed class FreakBrainTests
{
    private const float Dt = 1f / 60f;
    /// <summary>
    /// This cooldown is passed to every Tick unless a test overrides it, and it matches the
    /// plug-in's default attack cooldown.
    /// </summary>
    private const float Cooldown = 1.2f;

    private static readonly FreakSenses Close = new()
    {
        TargetValid = true, TargetVisible = true, FacingTarget = true, TargetDistance = 1f,
    };

    [Fact]
    public void Wandering_PausesAfterFiveToTwelveSecondsForTwoToFourAndAHalf()
    {
        var brain = new FreakBrain(new Random(3));
        var walked = Ticks(brain, default, d => !d.Paused, 20f);
        Assert.InRange(walked, 5f, 12f);
        var paused = Ticks(brain, default, d => d.Paused, 10f);
        // Ticks counts the tick on which the decision changed, so each bound is widened by one
        // step.
        Assert.InRange(paused, 2f - Dt, 4.5f + Dt);
        Assert.Equal(FreakState.Wandering, brain.State);
    }

    [Fact]
    public void Peeking_EndsWhenTheTargetTurnsInvalidOrAttacksAfterItsTime()
    {
        var brain = new FreakBrain(new Random(1));
        // One tick with SeesPlayer starts a peek, and the next tick with default senses, whose
        // target is not valid, ends it.
        Assert.True(brain.Tick(Dt, new FreakSenses { SeesPlayer = true }, Cooldown).StateChanged);
        Assert.Equal(FreakState.Peeking, brain.State);
        Assert.True(brain.Tick(Dt, default, Cooldown).StateChanged);
        Assert.Equal(FreakState.Wandering, brain.State);

        brain.Tick(Dt, new FreakSenses { SeesPlayer = true }, Cooldown);
        var peeked = Ticks(brain, Close, d => !d.StateChanged, 5f);
        Assert.InRange(peeked, FreakBrain.PeekSeconds - Dt, FreakBrain.PeekSeconds + Dt);
        Assert.Equal(FreakState.Attacking, brain.State);
    }

    [Fact]
    public void GivingUp_KeepsItCalmForThreeSeconds()
    {
        var brain = Attacking();
        brain.Tick(Dt, default, Cooldown);
        Assert.Equal(FreakState.Wandering, brain.State);
        var calm = Ticks(brain, new FreakSenses { SeesPlayer = true }, d => !d.StateChanged, 5f);
        Assert.InRange(calm, FreakBrain.CalmSeconds - Dt, FreakBrain.CalmSeconds + Dt);
        Assert.Equal(FreakState.Peeking, brain.State);
    }

    [Fact]
    public void LosingSight_OnlyUnbrokenUnseenTimeCounts()
    {
        var brain = Attacking();
        var unseen = new FreakSenses { TargetValid = true, TargetDistance = 10f };
        Ticks(brain, unseen, _ => true, 4f);
        // One tick of sight falls between the two 4 s runs, and the brain still attacks after the
        // second run, so the unseen time was reset. It then gives up after about 1 s more, about 5
        // s unbroken in all.
        brain.Tick(Dt, Close with { TargetDistance = 10f }, Cooldown);
        Ticks(brain, unseen, _ => true, 4f);
        Assert.Equal(FreakState.Attacking, brain.State);
        var lost = Ticks(brain, unseen, d => !d.StateChanged, 2f);
        Assert.InRange(lost, 1f - 2 * Dt, 1f + Dt);
        Assert.Equal(FreakState.Wandering, brain.State);
    }

    [Fact]
    public void Lash_NextComesNoSoonerThanHalfASecond()
    {
        var brain = Attacking();
        // Only 0.2 s of cooldown is passed, yet the next lash still waits 0.5 s, so that gap is a
        // floor under the cooldown.
        Assert.True(brain.Tick(Dt, Close, 0.2f).StartLash);
        var between = Ticks(brain, Close, d => !d.StartLash, 2f);
        Assert.InRange(between, 0.5f - Dt, 0.5f + Dt);
    }

    [Fact]
    public void Lash_ResolvesItsHitOnceAndOnlyWhileAttacking()
    {
        var brain = Attacking();
        Assert.True(brain.Tick(Dt, Close, Cooldown).StartLash);
        // The target has moved to 5 m, yet one hit still resolves. In the second case, default
        // senses leave the target invalid, which ends the chase, so no hit resolves.
        Assert.Equal(1, Hits(brain, Close with { TargetDistance = 5f }));

        // The chase ends before the hit lands.
        brain = Attacking();
        Assert.True(brain.Tick(Dt, Close, Cooldown).StartLash);
        Assert.Equal(0, Hits(brain, default));
    }

    /// <summary>How often the rest of a lash resolves its hit.</summary>
    private static int Hits(FreakBrain brain, FreakSenses senses)
    {
        var hits = 0;
        for (var t = 0f; t < FreakBrain.LashSeconds; t += Dt)
        {
            hits += brain.Tick(Dt, senses, Cooldown).ResolveHit ? 1 : 0;
        }
        return hits;
    }

    /// <summary>A brain that has peeked at a player long enough to chase them, not yet lashing.</summary>
    private static FreakBrain Attacking()
    {
        var brain = new FreakBrain(new Random(1));
        brain.Tick(Dt, new FreakSenses { SeesPlayer = true }, Cooldown);
        // At 10 m the target is visible and faced but not close, so the peek runs its full time
        // and turns into a chase with no lash started.
        Ticks(brain, Close with { TargetDistance = 10f }, _ => brain.State != FreakState.Attacking, 5f);
        Assert.Equal(FreakState.Attacking, brain.State);
        return brain;
    }

    /// <summary>Ticks while <paramref name="going"/> holds for the decision, up to a limit; returns the
    /// seconds ticked, the last tick included.</summary>
    private static float Ticks(FreakBrain brain, FreakSenses senses, Func<FreakDecision, bool> going, float limit)
    {
        var t = 0f;
        do
        {
            t += Dt;
        }
        while (going(brain.Tick(Dt, senses, Cooldown)) && t < limit);
        return t;
    }
}
