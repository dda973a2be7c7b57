// Stand-in for Netcode for GameObjects with Unity Transport: starting a host or a client raises the
// connection event for the local client, ownership is what the spawner sets, and nothing goes over
// a network.
using System;
using Unity.Networking.Transport.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton;
        public bool IsServer, IsClient;
        public event Action<ulong> OnClientConnectedCallback;

        public NetworkManager()
        {
            Singleton = this;
        }

        public bool StartHost() => Begin(true, ServerClientId);

        public bool StartClient() => Begin(false, ServerClientId + 1);

        public void Shutdown() => IsServer = IsClient = false;

        // A running session blocks another start.
        bool Begin(bool server, ulong localClientId)
        {
            if (IsClient)
            {
                return false;
            }
            IsServer = server;
            IsClient = true;
            OnClientConnectedCallback?.Invoke(localClientId);
            return true;
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public bool IsOwner, IsLocalPlayer, IsOwnedByServer;
    }
}

namespace Unity.Netcode.Components
{
    public class NetworkTransform : MonoBehaviour
    {
        bool? serverAuthoritative;

        public bool IsServerAuthoritative() => OnIsServerAuthoritative();

        protected virtual bool OnIsServerAuthoritative() => true;

        // Who writes the transform is settled when the object starts to sync, at its first Update.
        protected virtual void Update() => serverAuthoritative ??= IsServerAuthoritative();
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        public RelayServerData RelayServerData;
        public bool UseWebSockets;

        public void SetRelayServerData(RelayServerData serverData) => RelayServerData = serverData;
    }
}

namespace Unity.Networking.Transport.Relay
{
    public class RelayServerData
    {
        public Guid AllocationId;
        public string ConnectionType;

        public RelayServerData(Allocation allocation, string connectionType)
        {
            AllocationId = allocation.AllocationId;
            ConnectionType = connectionType;
        }
    }
}
