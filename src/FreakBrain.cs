/*
 * Keeps the freak's behaviour as a timer-driven state machine with no Unity dependency. The caller
 * runs Tick once per frame with the elapsed time, what the freak perceives and the attack
 * cooldown, then acts on the returned decision flags. A freak that sees the player starts Peeking,
 * unless it is still calm from giving up. After PeekSeconds it starts Attacking and lashes when
 * close, visible and facing the target. It gives up after losing sight for LoseSeconds, which
 * starts a calm period. The random source only times the idle pauses.
 */
using System;

namespace PeekingFreak;

/// <summary>The freak's small decision machine. Pure logic: the enemy class only reports what
/// the freak can perceive and acts on the returned decision.</summary>
public sealed class FreakBrain
{
    public const float PeekSeconds = 2.4f;
    public const float LoseSeconds = 5f;
    public const float LashStartDistance = 2.2f;
    public const float LashHitDelay = 0.18f;
    public const float LashSeconds = 0.5f;
    public const float CalmSeconds = 3f;

    public FreakState State { get; private set; } = FreakState.Wandering;
    public float StateTime { get; private set; }
    /// <summary>
    /// Minus one means no lash is running; any value from zero up is seconds into the current lash.
    /// </summary>
    public float LashTime { get; private set; } = -1f;
    public bool IsLashing => LashTime >= 0f;

    private readonly Random _random;
    private float _cooldown;
    private float _lost;
    private float _calm;
    private bool _hitResolved;
    private float _pauseLeft;
    private float _untilPause;

    public FreakBrain(Random random)
    {
        // Passing a seeded Random makes the pause timing repeatable.
        _random = random ?? new Random();
        _untilPause = Range(5f, 12f);
    }

    public FreakDecision Tick(float dt, FreakSenses senses, float attackCooldown)
    {
        var decision = new FreakDecision();
        // Timers count down before the state logic runs and may go below zero; every check
        // compares against zero.
        StateTime += dt;
        if (_cooldown > 0f)
        {
            _cooldown -= dt;
        }
        if (_calm > 0f)
        {
            _calm -= dt;
        }
        // A running lash always plays out whatever the state, but ResolveHit is true only if the
        // freak is still Attacking when the hit moment arrives.
        if (IsLashing)
        {
            LashTime += dt;
            // _hitResolved reports the hit once per lash; with a large dt, the hit and the lash
            // end can both land in the same tick.
            if (!_hitResolved && LashTime >= LashHitDelay)
            {
                _hitResolved = true;
                decision.ResolveHit = State == FreakState.Attacking;
            }
            if (LashTime >= LashSeconds)
            {
                LashTime = -1f;
            }
        }
        switch (State)
        {
            case FreakState.Wandering:
                // Seeing the player during the calm period after giving up does not restart
                // peeking.
                if (senses.SeesPlayer && _calm <= 0f)
                {
                    Enter(FreakState.Peeking, ref decision);
                }
                else if (_pauseLeft > 0f)
                {
                    _pauseLeft -= dt;
                    // Paused stays true on every tick of the pause except the one where the
                    // remaining time runs out.
                    decision.Paused = _pauseLeft > 0f;
                }
                else
                {
                    _untilPause -= dt;
                    if (_untilPause <= 0f)
                    {
                        // The new pause counts as starting this tick, and the next one comes 6 to
                        // 14 seconds after it ends.
                        _pauseLeft = Range(2f, 4.5f);
                        _untilPause = Range(6f, 14f);
                        decision.Paused = true;
                    }
                }
                break;
            case FreakState.Peeking:
                if (!senses.TargetValid)
                {
                    Enter(FreakState.Wandering, ref decision);
                }
                else if (StateTime >= PeekSeconds)
                {
                    // Clearing both timers lets the first lash start as soon as the attack
                    // conditions hold.
                    _lost = 0f;
                    _cooldown = 0f;
                    Enter(FreakState.Attacking, ref decision);
                }
                break;
            case FreakState.Attacking:
                if (!senses.TargetValid)
                {
                    GiveUp(ref decision);
                }
                else
                {
                    // Time unseen only builds up across consecutive unseen ticks, and any visible
                    // tick resets it.
                    _lost = senses.TargetVisible ? 0f : _lost + dt;
                    if (_lost >= LoseSeconds)
                    {
                        GiveUp(ref decision);
                    }
                    else if (!IsLashing && _cooldown <= 0f && senses.TargetVisible && senses.FacingTarget &&
                             senses.TargetDistance <= LashStartDistance)
                    {
                        LashTime = 0f;
                        _hitResolved = false;
                        // The cooldown never drops below the lash length, so one lash cannot start
                        // over another, e.g. an attackCooldown of 0.2 still waits 0.5 s.
                        _cooldown = Math.Max(attackCooldown, LashSeconds);
                        decision.StartLash = true;
                    }
                }
                break;
        }
        return decision;
    }

    private void GiveUp(ref FreakDecision decision)
    {
        _calm = CalmSeconds;
        Enter(FreakState.Wandering, ref decision);
    }

    /// <summary>
    /// Entering any state restarts StateTime and cancels a pending pause, and clears Paused even if
    /// it was set earlier in the same tick.
    /// </summary>
    private void Enter(FreakState state, ref FreakDecision decision)
    {
        State = state;
        StateTime = 0f;
        _pauseLeft = 0f;
        decision.StateChanged = true;
        decision.Paused = false;
    }

    private float Range(float min, float max)
    {
        // Uniform in [min, max).
        return min + (float)_random.NextDouble() * (max - min);
    }
}
