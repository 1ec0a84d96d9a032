using System.Linq;
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PeekingFreak.Example;

/// <summary>
/// The game's part, played on the stand-ins in stubs/: loads the plug-in as BepInEx does, sets up
/// a round with two levels and two players, spawns the freak from what the plug-in registered, and
/// runs frames.
/// </summary>
public sealed class GameHost
{
    /// <summary>One frame at 60 frames a second.</summary>
    public const float FrameSeconds = 1f / 60f;

    private readonly List<GameObject> _spawned = new();

    /// <param name="isServer">False makes this machine a client in someone else's round.</param>
    public GameHost(bool isServer = true)
    {
        new GameObject("NetworkManager").AddComponent<NetworkManager>().IsServer = isServer;
        // BepInEx adds each plug-in to its manager object as the game starts.
        Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        SceneManager.LoadScene("MainMenu");

        Players = new[] { Player(0), Player(1) };
        Round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        Round.levels = new[] { Level("First moon"), Level("Second moon") };
        Round.allPlayerScripts = Players;
        Round.randomMapSeed = 1;
        new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = Players[0];
        SceneManager.LoadScene("Round");
    }

    public Plugin Plugin { get; }
    public StartOfRound Round { get; }
    /// <summary>Player0 is this machine's own player.</summary>
    public PlayerControllerB[] Players { get; }
    public int Frames { get; private set; }
    public float Now => Frames * FrameSeconds;

    /// <summary>Copies the freak's prefab, as the first level lists it, to a spot facing +z, and
    /// starts it.</summary>
    public PeekingFreakAI Spawn(Vector3 position)
    {
        var enemy = Round.levels[0].Enemies.Single(e => e.enemyType.enemyPrefab.GetComponent<PeekingFreakAI>() != null);
        var copy = Object.Instantiate(enemy.enemyType.enemyPrefab, position, Quaternion.identity);
        _spawned.Add(copy);
        var freak = copy.GetComponent<PeekingFreakAI>();
        freak.Start();
        return freak;
    }

    /// <summary>Runs frames for the given seconds, calling <paramref name="afterFrame"/> after each.</summary>
    public void Run(float seconds, System.Action afterFrame = null)
    {
        var frames = (int)System.Math.Round(seconds / FrameSeconds);
        for (var frame = 0; frame < frames; frame++)
        {
            Time.deltaTime = FrameSeconds;
            Frames++;
            foreach (var spawned in _spawned)
            {
                spawned.SendMessage("Update");
            }
            foreach (var spawned in _spawned)
            {
                spawned.SendMessage("LateUpdate");
            }
            afterFrame?.Invoke();
        }
    }

    private static PlayerControllerB Player(int id)
    {
        var player = new GameObject("Player" + id).AddComponent<PlayerControllerB>();
        player.playerClientId = (ulong)id;
        player.isPlayerControlled = true;
        return player;
    }

    private static SelectableLevel Level(string name)
    {
        var level = ScriptableObject.CreateInstance<SelectableLevel>();
        level.name = name;
        return level;
    }
}
