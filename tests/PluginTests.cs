/*
 * Runs the plug-in end to end in GameHost: each test builds a host, spawns a PeekingFreakAI at the
 * origin facing +z and moves players around it. Run advances time frame by frame. Each result is
 * read from the AI's state index, target, agent speed and HP, from the players' health, and from
 * the clips its AudioSources played. The timings asserted are the plug-in's defaults, except in
 * the last test, which edits the config file before it builds a host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PeekingFreak.Example;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace PeekingFreak.Tests;

/// <summary>
/// One test for each thing the freak does, each from the plug-in loaded as its host loads it and
/// the freak spawned from what it registered. The host's world is static, so these run one at a time, each in a new
/// folder with a new config file.
/// </summary>
public sealed class PluginTests
{
    public PluginTests()
    {
        // xUnit builds a new instance for every test, so this runs before each one, and every host
        // writes its settings into an empty folder.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("freak").FullName);
    }

    [Fact]
    public void Load_WritesSettingsLoadsDataAndRegistersOnEveryLevelOnce()
    {
        var host = new GameHost();
        // The lines that contain " = " are the seven settings that the settings test edits.
        Assert.Equal(7, File.ReadAllLines(host.Plugin.Config.ConfigFilePath).Count(l => l.Contains(" = ")));
        Assert.Equal(17, FreakAssets.Parts.Count);
        var prefab = Assert.Single(NetworkManager.Singleton.NetworkPrefabs);

        // The enemy is added to the levels when the Round scene loads, and Single checks that each
        // level got it only once.
        SceneManager.LoadScene("Round");
        foreach (var level in host.Round.levels)
        {
            var enemy = Assert.Single(level.Enemies);
            Assert.Equal(30, enemy.rarity);
            Assert.Equal(2, enemy.enemyType.MaxCount);
            Assert.Same(prefab, enemy.enemyType.enemyPrefab);
        }

        host.Spawn(Vector3.zero);
        var clips = FreakAssets.Squeaks.Concat(FreakAssets.Yaps).Concat(FreakAssets.Wets).Concat(FreakAssets.Slaps)
            .Append(FreakAssets.Alert).Append(FreakAssets.Lash).Append(FreakAssets.Die);
        // Thirteen distinct names means no two clip slots share a clip.
        Assert.Equal(13, clips.Select(c => c.name).Distinct().Count());
    }

    [Fact]
    public void SpawnAndWander_BuildsBodyWalksPausesAndMakesIdleSounds()
    {
        var host = Host(out var freak);
        Assert.Equal(3, freak.enemyHP);
        Assert.NotNull(freak.transform.Find("Model/Tongue3"));
        // Walking speed 2.6 is below the chase speed of 80% of 4.6.
        Assert.Equal(2.6f, freak.agent.speed, 3);

        var speeds = new List<float>();
        // Over 20 s the speed falls to 0 during a pause and is back at the walking speed by the
        // end.
        host.Run(20f, () => speeds.Add(freak.agent.speed));
        Assert.Equal(FreakState.Wandering, State(freak));
        Assert.Contains(0f, speeds);
        Assert.Equal(2.6f, speeds.Last(), 3);
        Assert.NotEmpty(Heard(freak.creatureVoice));
        Assert.All(Heard(freak.creatureVoice), clip => Assert.Matches("^(squeak|yap|wet)[123]$", clip));
        Assert.Equal(0.8f, freak.creatureVoice.volume);
    }

    [Fact]
    public void NoticeAndPeek_OnlyInsideSeventyDegreesAndSixteenMetres()
    {
        var host = Host(out var freak);
        var (seeker, other) = (host.Players[0], host.Players[1]);
        // The seeker is 5 m away but 75 degrees off the freak's forward axis, outside the sight
        // angle; the other player is straight ahead at 17 m, beyond sight range.
        seeker.transform.position = Quaternion.Euler(0f, 75f, 0f) * Vector3.forward * 5f;
        other.transform.position = new Vector3(0f, 0f, 17f);
        host.Run(1f);
        Assert.Equal(FreakState.Wandering, State(freak));

        // At 65 degrees the seeker is inside the angle and is noticed within 0.25 s; the peek
        // stops the agent and plays the alert.
        seeker.transform.position = Quaternion.Euler(0f, 65f, 0f) * Vector3.forward * 5f;
        host.Run(0.25f);
        Assert.Equal(FreakState.Peeking, State(freak));
        Assert.Same(seeker, freak.targetPlayer);
        Assert.Equal(0f, freak.agent.speed);
        Assert.Equal("alert", Heard(freak.creatureVoice).Last());
        host.Run(1f);
        Assert.InRange(Vector3.Angle(freak.transform.forward, seeker.transform.position - freak.transform.position), 0f, 5f);
    }

    [Fact]
    public void Chase_FollowsSwitchesTargetGivesUpAndCalms()
    {
        var host = Host(out var freak);
        var (seeker, other) = (host.Players[0], host.Players[1]);
        seeker.transform.position = new Vector3(0f, 0f, 10f);
        // With the seeker 10 m straight ahead, the freak still peeks at 2.3 s and attacks by 2.6
        // s, chasing at 80% of 4.6, that is 3.68.
        host.Run(2.3f);
        Assert.Equal(FreakState.Peeking, State(freak));
        host.Run(0.3f);
        Assert.Equal(FreakState.Attacking, State(freak));
        Assert.Equal(4.6f * 0.8f, freak.agent.speed, 3);
        host.Run(1.2f);
        Assert.Contains(Heard(freak.creatureVoice), clip => clip.StartsWith("yap"));

        // The target runs beyond sight while another player stands in front.
        seeker.transform.position = new Vector3(0f, 0f, -60f);
        // With the target 60 m behind, a player 6 m in front becomes the new target within 0.25 s
        // and the chase goes on.
        other.transform.position = freak.transform.position + freak.transform.forward * 6f;
        host.Run(0.25f);
        Assert.Equal(FreakState.Attacking, State(freak));
        Assert.Same(other, freak.targetPlayer);

        other.transform.position = new Vector3(60f, 0f, 0f);
        // Both players are now out of sight: 4.5 s is too short to give up and 5.25 s is long
        // enough, and giving up clears the target.
        host.Run(4.5f);
        Assert.Equal(FreakState.Attacking, State(freak));
        host.Run(0.75f);
        Assert.Equal(FreakState.Wandering, State(freak));
        Assert.Null(freak.targetPlayer);

        // 14 m ahead is within sight range, but after giving up the freak stays calm for 2.5 s and
        // notices only by 3.5 s.
        seeker.transform.position = freak.transform.position + freak.transform.forward * 14f;
        host.Run(2.5f);
        Assert.Equal(FreakState.Wandering, State(freak));
        host.Run(1f);
        Assert.Equal(FreakState.Peeking, State(freak));
    }

    [Fact]
    public void TongueLash_SlowsHitsEveryoneInReachAndWaitsForTheCooldown()
    {
        var host = Host(out var freak);
        var (seeker, other) = (host.Players[0], host.Players[1]);
        // Player1 stands 0.4 m beside the seeker, so one lash reaches both.
        seeker.transform.position = new Vector3(0f, 0f, 6f);
        other.transform.position = new Vector3(0.4f, 0f, 6f);
        Assert.True(RunUntil(host, () => Heard(freak.creatureSFX).Contains("lash"), 8f));
        var lashedAt = host.Now;
        // While lashing, the agent moves at a quarter of chase speed: 4.6 × 0.8 × 0.25 = 0.92.
        Assert.Equal(4.6f * 0.8f * 0.25f, freak.agent.speed, 3);

        // The hit lands between 0.15 s and 0.2 s after the lash: 25 damage and a knockback of
        // magnitude 3.
        host.Run(0.15f);
        Assert.Equal(100, seeker.health);
        host.Run(0.05f);
        Assert.Equal(75, seeker.health);
        Assert.Equal(3f, seeker.knockBack.magnitude, 3);
        // The tongue reached both; only this machine's own player takes the damage here.
        Assert.Equal(2, Heard(freak.creatureSFX).Count(clip => clip.StartsWith("slap")));
        Assert.Equal(100, other.health);

        Assert.True(RunUntil(host, () => Heard(freak.creatureSFX).Count(clip => clip == "lash") == 2, 3f));
        // The next lash follows the 1.2 s cooldown, give or take a frame.
        Assert.InRange(host.Now - lashedAt, 1.19f, 1.22f);
    }

    [Fact]
    public void BeingHit_TakesHpNoticesTheHitterAndDiesAtZero()
    {
        var host = Host(out var freak);
        var hitter = host.Players[1];
        // Behind it and beyond its 2 m proximity, so only the hit makes it notice. Two frames
        // in, the next AI interval is still ahead.
        hitter.transform.position = new Vector3(0f, 0f, -2.5f);
        var receiver = freak.GetComponent<EnemyAICollisionDetect>();
        host.Run(2 * GameHost.FrameSeconds);

        receiver.Hit(1, Vector3.forward, hitter);
        // One hit takes 1 of the 3 HP and plays squeak3 on the SFX source at once; the notice
        // waits for the next frame.
        Assert.Equal(2, freak.enemyHP);
        Assert.Equal("squeak3", Heard(freak.creatureSFX).Last());
        host.Run(GameHost.FrameSeconds);
        Assert.Equal(FreakState.Peeking, State(freak));
        Assert.Same(hitter, freak.targetPlayer);

        // Three more hits from 2 HP leave it at 0, not below, and it dies; after that the agent is
        // stopped and the body stays where it fell.
        receiver.Hit(1, Vector3.forward, hitter);
        receiver.Hit(1, Vector3.forward, hitter);
        receiver.Hit(1, Vector3.forward, hitter);
        Assert.True(freak.isEnemyDead);
        Assert.Equal(0, freak.enemyHP);
        Assert.Equal("die", Heard(freak.creatureVoice).Last());
        var at = freak.transform.position;
        host.Run(1f);
        Assert.Equal(0f, freak.agent.speed);
        Assert.Equal(at, freak.transform.position);
    }

    [Fact]
    public void Animation_MovesTheBodyEveryFrameInEveryState()
    {
        var host = Host(out var freak);
        var model = freak.transform.Find("Model");
        var bob = new List<float>();
        var chew = 1f;
        host.Run(3f, () =>
        {
            bob.Add(model.Find("Body").localScale.y);
            chew = Math.Max(chew, model.Find("Jaw").localScale.y);
        });
        // Every recorded Body scale is different, so the bob changes on every frame.
        Assert.Equal(bob.Count, bob.Distinct().Count());
        // It voiced in these 3 s, and chews while it does.
        Assert.NotEmpty(Heard(freak.creatureVoice));
        Assert.True(chew > 1.2f);

        // A player 6 m ahead makes the freak peek, with the jaw opened past 1.5, and then lash;
        // 0.2 s into the lash, Tongue0 is stretched past 2.5 and the left leg has turned.
        host.Players[0].transform.position = new Vector3(0f, 0f, 6f);
        host.Run(1f);
        Assert.True(model.Find("Jaw").localScale.y > 1.5f);
        Assert.True(RunUntil(host, () => Heard(freak.creatureSFX).Contains("lash"), 8f));
        var legs = model.Find("LegL").localRotation;
        host.Run(0.2f);
        Assert.True(model.Find("Tongue0").localScale.y > 2.5f);
        Assert.NotEqual(legs, model.Find("LegL").localRotation);

        // After death, 2 s is enough for the model to settle at height 0.36 and for DropT0 to
        // scale to zero.
        freak.KillEnemyOnOwnerClient();
        host.Run(2f);
        Assert.Equal(0.36f, model.localPosition.y, 2);
        Assert.Equal(Vector3.zero, model.Find("DropT0").localScale);
    }

    [Fact]
    public void Clients_FollowTheServersRpcsAndOnlyTheVictimTakesDamage()
    {
        var host = Host(out var freak, isServer: false);
        var (local, other) = (host.Players[0], host.Players[1]);
        other.transform.position = new Vector3(3f, 0f, 3f);
        // Player1 stands about 4.2 m away at 45 degrees, inside sight range and angle, yet the
        // client neither notices nor targets anyone.
        host.Run(1f);
        // A client leaves every decision to the server.
        Assert.Equal(FreakState.Wandering, State(freak));
        Assert.Null(freak.targetPlayer);

        // The RPC carries the state index and a player index; index 1 makes Player1 the target and
        // plays the alert, as on the server.
        freak.SetStateClientRpc((int)FreakState.Peeking, 1);
        Assert.Same(other, freak.targetPlayer);
        Assert.Equal("alert", Heard(freak.creatureVoice).Last());
        host.Run(1f);
        Assert.InRange(Vector3.Angle(freak.transform.forward, other.transform.position - freak.transform.position), 0f, 5f);

        freak.VoiceClientRpc(1, 4, 1.1f);
        Assert.Equal("yap2", Heard(freak.creatureVoice).Last());
        Assert.Equal(1.1f, freak.creatureVoice.pitch);
        freak.LashClientRpc();
        Assert.Equal("lash", Heard(freak.creatureSFX).Last());
        host.Run(0.2f);
        Assert.True(freak.transform.Find("Model/Tongue0").localScale.y > 2.5f);

        // Index 1 is not this machine's player, so only the slap plays; index 0 is, and that
        // player loses 25.
        freak.TongueHitClientRpc(1, 25);
        Assert.Equal(100, other.health);
        freak.TongueHitClientRpc(0, 25);
        Assert.Equal(75, local.health);
        Assert.Equal(2, Heard(freak.creatureSFX).Count(clip => clip.StartsWith("slap")));

        // Only the owner, the server, decides death.
        for (var i = 0; i < 3; i++)
        {
            freak.HitEnemy(1, other);
        }
        Assert.False(freak.isEnemyDead);
    }

    [Fact]
    public void Settings_EditedInTheConfigFileTakeEffect()
    {
        var path = new GameHost().Plugin.Config.ConfigFilePath;
        // Each replacement must match the exact "Key = Value" text that Save wrote with the
        // defaults; otherwise the line stays unchanged and the asserts below fail.
        File.WriteAllText(path, File.ReadAllText(path)
            .Replace("Indoor spawn rarity = 30", "Indoor spawn rarity = 77")
            .Replace("Maximum number of PeekingFreaks = 2", "Maximum number of PeekingFreaks = 5")
            .Replace("Walking speed = 2.6", "Walking speed = 5")
            .Replace("Chase speed percent of player walking speed = 80", "Chase speed percent of player walking speed = 50")
            .Replace("Tongue attack damage = 25", "Tongue attack damage = 40")
            .Replace("Attack cooldown = 1.2", "Attack cooldown = 2")
            .Replace("Sound volume = 0.8", "Sound volume = 0.3"));

        var host = Host(out var freak);
        Assert.All(host.Round.levels, level => Assert.Equal(77, Assert.Single(level.Enemies).rarity));
        Assert.Equal(5, host.Round.levels[0].Enemies[0].enemyType.MaxCount);
        Assert.Equal(0.3f, freak.creatureVoice.volume);
        // Walking never outruns the chase: 50% of 4.6 is below 5.
        Assert.Equal(2.3f, freak.agent.speed, 3);

        var seeker = host.Players[0];
        seeker.transform.position = new Vector3(0f, 0f, 6f);
        Assert.True(RunUntil(host, () => Heard(freak.creatureSFX).Contains("lash"), 8f));
        var lashedAt = host.Now;
        host.Run(0.2f);
        // Damage of 40 leaves 60 of 100 health, and the next lash comes at the 2 s cooldown.
        Assert.Equal(60, seeker.health);
        Assert.True(RunUntil(host, () => Heard(freak.creatureSFX).Count(clip => clip == "lash") == 2, 3f));
        Assert.InRange(host.Now - lashedAt, 1.99f, 2.02f);
    }

    /// <summary>A round with Player0 behind the freak and Player1 to its side, both out of sight.</summary>
    private static GameHost Host(out PeekingFreakAI freak, bool isServer = true)
    {
        var host = new GameHost(isServer);
        host.Players[0].transform.position = new Vector3(0f, 0f, -10f);
        host.Players[1].transform.position = new Vector3(-12f, 0f, 0f);
        freak = host.Spawn(Vector3.zero);
        return host;
    }

    /// <summary>
    /// The AI's behaviour state index is read as the FreakState value.
    /// </summary>
    private static FreakState State(PeekingFreakAI freak) => (FreakState)freak.currentBehaviourStateIndex;

    /// <summary>
    /// Strips the "PeekingFreak_" prefix from clip names, so asserts can use short names such as
    /// yap2.
    /// </summary>
    private static IEnumerable<string> Heard(AudioSource source) => source.Played.Select(clip => clip.name.Replace("PeekingFreak_", ""));

    private static bool RunUntil(GameHost host, Func<bool> done, float seconds)
    {
        // done is checked before each frame, so a condition that is already true returns at once
        // without running time; once Now passes end, false is returned.
        for (var end = host.Now + seconds; !done(); host.Run(GameHost.FrameSeconds))
        {
            if (host.Now > end)
            {
                return false;
            }
        }
        return true;
    }
}
