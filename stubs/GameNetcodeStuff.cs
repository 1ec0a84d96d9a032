// Stand-in for the game's player (GameNetcodeStuff). Not the game: a player stands where the host
// puts it, and damage takes its health.
using Unity.Netcode;
using UnityEngine;

namespace GameNetcodeStuff;

public sealed class PlayerControllerB : NetworkBehaviour
{
    /// <summary>Walking speed, metres per second.</summary>
    public float movementSpeed = 4.6f;
    public AudioSource movementAudio;
    public Camera gameplayCamera;
    public ulong playerClientId;
    public bool isPlayerControlled;
    public bool isPlayerDead;
    public int health = 100;

    /// <summary>The push of the last damage taken.</summary>
    public Vector3 knockBack;

    /// <summary>Takes the damage from health and keeps the push; at zero health the player dies.</summary>
    public void DamagePlayer(int damageNumber, bool hasDamageSFX = true, bool callRPC = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown,
        int deathAnimation = 0, bool fallDamage = false, Vector3 force = default)
    {
        if (isPlayerDead)
        {
            return;
        }
        health = Mathf.Max(0, health - damageNumber);
        knockBack = force;
        isPlayerDead = health == 0;
    }
}
