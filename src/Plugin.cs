using BepInEx;
using BepInEx.Logging;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

namespace PeekingFreak;

/// <summary>The start: BepInEx loads this once as the game starts. It reads the settings and the
/// bundled data, builds the enemy and adds it to every level as the game's scenes load.</summary>
[BepInPlugin(Guid, "PeekingFreak", "1.0.0")]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Guid = "PeekingFreak";

    internal static ManualLogSource Log;
    internal static FreakConfig Settings;

    /// <summary>The enemy the levels spawn. Static like the settings, so that a plug-in loaded
    /// again registers its own enemy and no other.</summary>
    internal static EnemyType Enemy;

    private bool _prefabRegistered;

    private void Awake()
    {
        Log = Logger;
        Settings = new FreakConfig(Config);
        FreakAssets.LoadRawData();
        Enemy = BuildEnemy();
        SceneManager.sceneLoaded += OnSceneLoaded;
        Log.LogInfo("Loaded " + FreakAssets.Parts.Count + " model parts and the sounds; spawn weight " +
                    Settings.SpawnRarity.Value + ", at most " + Enemy.MaxCount + " a round.");
    }

    /// <summary>The prefab that every spawned freak is copied from, and its enemy type.</summary>
    private static EnemyType BuildEnemy()
    {
        // Hidden and unsaved, so it stays out of the world and survives scene loads.
        // PeekingFreakAI.Start makes each spawned copy an ordinary object again.
        var prefab = new GameObject("PeekingFreak") { hideFlags = HideFlags.HideAndDontSave };
        // 19 is the game's Enemies layer, the one a player's weapon hits.
        prefab.layer = 19;
        prefab.AddComponent<NetworkObject>();
        prefab.AddComponent<NavMeshAgent>();
        var ai = prefab.AddComponent<PeekingFreakAI>();
        ai.creatureVoice = prefab.AddComponent<AudioSource>();
        ai.creatureSFX = prefab.AddComponent<AudioSource>();

        // The game delivers a player's hit through a collider's EnemyAICollisionDetect. The box
        // covers the body: 1.2 m tall, with the mouth at 0.8 m.
        var body = prefab.AddComponent<BoxCollider>();
        body.isTrigger = true;
        body.center = new Vector3(0f, 0.6f, 0f);
        body.size = new Vector3(0.9f, 1.2f, 0.9f);
        prefab.AddComponent<EnemyAICollisionDetect>().mainScript = ai;

        var type = ScriptableObject.CreateInstance<EnemyType>();
        type.name = type.enemyName = "PeekingFreak";
        type.enemyPrefab = prefab;
        type.MaxCount = Settings.MaxCount.Value;
        ai.enemyType = type;
        return type;
    }

    /// <summary>Registers the prefab with the network once, and the enemy with each level once.</summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!_prefabRegistered && NetworkManager.Singleton != null)
        {
            NetworkManager.Singleton.AddNetworkPrefab(Enemy.enemyPrefab);
            _prefabRegistered = true;
        }
        if (StartOfRound.Instance == null)
        {
            return;
        }
        foreach (var level in StartOfRound.Instance.levels)
        {
            if (!level.Enemies.Exists(e => e.enemyType == Enemy))
            {
                level.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = Enemy, rarity = Settings.SpawnRarity.Value });
            }
        }
    }
}
