// Stand-in for Netcode for GameObjects (Unity.Netcode). Not its code: there is one peer, the host, so an RPC
// method called here simply runs on this peer, and the attributes only mark the methods.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        public bool IsListening { get; private set; }
        public bool IsServer { get; private set; }

        public bool StartHost()
        {
            Singleton = this;
            IsListening = true;
            IsServer = true;
            Debug.Log("Network: started as host");
            return true;
        }

        /// <summary>Stops the host, as leaving a game does.</summary>
        public void Shutdown()
        {
            IsListening = false;
            IsServer = false;
            Singleton = null;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
    }

    public enum SendTo
    {
        Server,
        ClientsAndHost
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target) { }

        public bool DeferLocal { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }
}
