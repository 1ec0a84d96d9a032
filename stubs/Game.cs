// Stand-in for the game's round, levels and enemy base class. Not the game: the host builds the
// round, and an enemy senses players by distance and angle alone, with no walls.
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public enum CauseOfDeath
{
    Unknown,
    Mauling,
}

public sealed class EnemyType : ScriptableObject
{
    public string enemyName;
    public GameObject enemyPrefab;
    /// <summary>How many of this enemy may be alive in one round.</summary>
    public int MaxCount = 1;
}

public sealed class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
    /// <summary>Spawn weight against the level's other enemies.</summary>
    public int rarity;
}

public sealed class SelectableLevel : ScriptableObject
{
    /// <summary>The enemies that can spawn inside this level's facility.</summary>
    public List<SpawnableEnemyWithRarity> Enemies = new();
}

public sealed class AISearchRoutine
{
    public bool inProgress;
}

public sealed class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }

    public SelectableLevel[] levels;
    public int randomMapSeed;
    public bool allPlayersDead;
    public PlayerControllerB[] allPlayerScripts;
    public int collidersAndRoomMaskAndDefault;

    private void Awake()
    {
        Instance = this;
    }
}

public sealed class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }

    /// <summary>The player of this machine.</summary>
    public PlayerControllerB localPlayerController;

    private void Awake()
    {
        Instance = this;
    }
}

/// <summary>Takes a player's weapon hit on an enemy's collider to the enemy.</summary>
public sealed class EnemyAICollisionDetect : MonoBehaviour
{
    public EnemyAI mainScript;

    public bool Hit(int force, Vector3 hitDirection, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        mainScript.HitEnemy(force, playerWhoHit, playHitSFX, hitID);
        return true;
    }
}

public abstract class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public NavMeshAgent agent;
    public Transform eye;
    public AudioSource creatureVoice;
    public AudioSource creatureSFX;
    public AudioClip dieSFX;
    public int enemyHP = 3;
    public int thisEnemyIndex;
    public bool isEnemyDead;
    public PlayerControllerB targetPlayer;
    public bool movingTowardsTargetPlayer;
    public int currentBehaviourStateIndex;
    public int previousBehaviourStateIndex;
    public AISearchRoutine currentSearch;
    /// <summary>Seconds between two runs of DoAIInterval on the server.</summary>
    public float AIIntervalTime = 0.2f;

    private float _untilInterval;

    public virtual void Start()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    /// <summary>On the server, runs DoAIInterval every AIIntervalTime; while moving towards the
    /// target player, heads the agent for where that player stands.</summary>
    public virtual void Update()
    {
        if (IsServer)
        {
            _untilInterval -= Time.deltaTime;
            if (_untilInterval <= 0f)
            {
                _untilInterval += AIIntervalTime;
                DoAIInterval();
            }
        }
        if (movingTowardsTargetPlayer && targetPlayer != null && agent != null)
        {
            agent.destination = targetPlayer.transform.position;
        }
    }

    public virtual void DoAIInterval()
    {
    }

    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
    }

    public void StartSearch(Vector3 startOfSearch, AISearchRoutine newSearch = null)
    {
        currentSearch = newSearch ?? new AISearchRoutine();
        currentSearch.inProgress = true;
    }

    public void StopSearch(AISearchRoutine search, bool clear = true)
    {
        search.inProgress = false;
    }

    /// <summary>The first targetable player within range metres and width degrees of the eye's
    /// forward, or within proximityAwareness metres whatever the angle, with no wall between.</summary>
    public PlayerControllerB CheckLineOfSightForPlayer(float width = 45f, int range = 60, int proximityAwareness = -1)
    {
        var eyes = eye != null ? eye : transform;
        foreach (var player in StartOfRound.Instance.allPlayerScripts)
        {
            if (!PlayerIsTargetable(player))
            {
                continue;
            }
            var toPlayer = player.transform.position - eyes.position;
            var distance = toPlayer.magnitude;
            var inView = distance < range && Vector3.Angle(eyes.forward, toPlayer) < width;
            if ((inView || distance < proximityAwareness) &&
                !Physics.Linecast(eyes.position, player.transform.position, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore))
            {
                return player;
            }
        }
        return null;
    }

    /// <summary>A player can be targeted while someone controls it and it is alive.</summary>
    public bool PlayerIsTargetable(PlayerControllerB playerScript, bool cannotBeInShip = false, bool overrideInsideFactoryCheck = false, bool ignoreInsideFactory = false)
    {
        return playerScript != null && playerScript.isPlayerControlled && !playerScript.isPlayerDead;
    }

    public void SetMovingTowardsTargetPlayer(PlayerControllerB playerScript)
    {
        targetPlayer = playerScript;
        movingTowardsTargetPlayer = true;
    }

    /// <summary>Marks the enemy dead and plays its death sound.</summary>
    public void KillEnemyOnOwnerClient(bool overrideDestroy = false)
    {
        isEnemyDead = true;
        if (creatureVoice != null && dieSFX != null)
        {
            creatureVoice.PlayOneShot(dieSFX);
        }
    }
}
