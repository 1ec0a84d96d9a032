using System;
using System.Globalization;
using System.IO;
using System.Linq;
using PeekingFreak;
using PeekingFreak.Example;
using UnityEngine;

// dotnet run --project example [-- X,Y,Z [X,Y,Z]]
// The freak spawns at 0,0,0 facing +z. The first point is where Player0 steps at 6 s (default
// 0,0,10: 10 m in front of it); the second is where Player1 waits (default -12,0,0: out of its
// sight) until, at 20 s, it walks up behind the freak and hits it until it dies.
var stepTo = args.Length > 0 ? Point(args[0]) : new Vector3(0f, 0f, 10f);
var waitAt = args.Length > 1 ? Point(args[1]) : new Vector3(-12f, 0f, 0f);

var host = new GameHost();
Console.WriteLine("Config file: " + Path.GetFullPath(host.Plugin.Config.ConfigFilePath));
foreach (var level in host.Round.levels)
{
    foreach (var enemy in level.Enemies)
    {
        Console.WriteLine($"{level.name}: {enemy.enemyType.enemyName}, spawn weight {enemy.rarity}, at most {enemy.enemyType.MaxCount}");
    }
}

var (seeker, hitter) = (host.Players[0], host.Players[1]);
seeker.transform.position = new Vector3(0f, 0f, -10f);
hitter.transform.position = waitAt;
var freak = host.Spawn(Vector3.zero);
var model = freak.transform.Find("Model");
Console.WriteLine($"Spawned {freak.gameObject.name}: HP {freak.enemyHP}, body built: {model?.Find("Body") != null}");

var state = (FreakState)freak.currentBehaviourStateIndex;
var target = freak.targetPlayer;
var speed = -1f;
var hp = freak.enemyHP;
var health = host.Players.Select(p => p.health).ToArray();
AudioSource[] sources = { freak.creatureVoice, freak.creatureSFX };
var heard = new int[sources.Length];

host.Run(6f, Watch);
seeker.transform.position = stepTo;
Say($"{seeker.gameObject.name} steps to {stepTo}");
host.Run(14f, Watch);
hitter.transform.position = freak.transform.position - freak.transform.forward * 1.5f;
Say($"{hitter.gameObject.name} walks up behind the freak");
// A player's swing reaches the freak through the collider's hit receiver, once every 0.5 s.
for (var swings = 0; !freak.isEnemyDead && swings < 10; swings++)
{
    Say($"{hitter.gameObject.name} hits the freak");
    freak.GetComponent<EnemyAICollisionDetect>().Hit(1, freak.transform.position - hitter.transform.position, hitter);
    host.Run(0.5f, Watch);
}
host.Run(2f, Watch);

void Watch()
{
    var now = (FreakState)freak.currentBehaviourStateIndex;
    if (now != state || freak.targetPlayer != target)
    {
        (state, target) = (now, freak.targetPlayer);
        Say($"state {state}, target {(target != null ? target.gameObject.name : "none")}");
    }
    for (var i = 0; i < sources.Length; i++)
    {
        while (heard[i] < sources[i].Played.Count)
        {
            var clip = sources[i].Played[heard[i]++].name.Replace("PeekingFreak_", "");
            Say(clip == "lash" ? "tongue lash (sound lash)" : $"sound {clip} ({(i == 0 ? "voice" : "sfx")}, volume {sources[i].volume:0.00})");
        }
    }
    if (Math.Abs(freak.agent.speed - speed) > 0.005f)
    {
        speed = freak.agent.speed;
        Say($"moves at {speed:0.00} m/s");
    }
    for (var i = 0; i < host.Players.Length; i++)
    {
        var player = host.Players[i];
        if (player.health != health[i])
        {
            health[i] = player.health;
            Say($"{player.gameObject.name} is hit: health {player.health}, knocked back {player.knockBack}{(player.isPlayerDead ? ", dead" : "")}");
        }
    }
    if (freak.enemyHP != hp)
    {
        hp = freak.enemyHP;
        Say($"freak HP {hp}{(freak.isEnemyDead ? ", dead" : "")}");
    }
    // Once a second, a few of the body's animated parts: its bob, the jaw's opening, the tongue's
    // stretch and how far it lies on its side (1 when dead).
    if (host.Frames % 60 == 0)
    {
        Say($"pose: body {model.Find("Body").localScale.y:0.000}, jaw {model.Find("Jaw").localScale.y:0.00}, " +
            $"tongue {model.Find("Tongue0").localScale.y:0.00}, lying {model.localPosition.y / 0.36f:0.00}");
    }
}

void Say(string text)
{
    Console.WriteLine($"[{host.Now,6:0.00}s] {text}");
}

static Vector3 Point(string text)
{
    var xyz = text.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
    return new Vector3(xyz[0], xyz[1], xyz[2]);
}
