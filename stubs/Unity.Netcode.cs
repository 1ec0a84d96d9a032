// Stand-in for Unity's networking library (Unity.Netcode). Not Netcode: there is one machine, an
// RPC runs where it is called, and the network manager says whether that machine is the server.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode;

[AttributeUsage(AttributeTargets.Method)]
public sealed class ClientRpcAttribute : Attribute
{
}

public sealed class NetworkManager : MonoBehaviour
{
    public static NetworkManager Singleton { get; private set; }

    /// <summary>True on the host, which is the server; false on a client.</summary>
    public bool IsServer { get; set; } = true;

    /// <summary>The prefabs that the network may spawn.</summary>
    [NonSerialized] public readonly List<GameObject> NetworkPrefabs = new();

    public void AddNetworkPrefab(GameObject prefab)
    {
        NetworkPrefabs.Add(prefab);
    }

    private void Awake()
    {
        Singleton = this;
    }
}

public sealed class NetworkObject : MonoBehaviour
{
}

public abstract class NetworkBehaviour : MonoBehaviour
{
    public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;

    /// <summary>The server owns what it spawns.</summary>
    public bool IsOwner => IsServer;
}
