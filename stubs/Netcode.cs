// Stand-in for Unity Netcode for GameObjects: only what the plug-in and the game stand-in call.
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        public bool IsListening { get; private set; }
        public bool IsServer { get; private set; }
        public ulong LocalClientId { get; private set; }

        private ulong _lastObjectId;

        private void Awake()
        {
            Singleton = this;
        }

        // A host is the server and its own client 0.
        public void StartHost()
        {
            IsListening = true;
            IsServer = true;
            LocalClientId = 0;
            _lastObjectId = 0;
        }

        public void Shutdown()
        {
            IsListening = false;
            IsServer = false;
        }

        internal ulong NextObjectId()
        {
            return ++_lastObjectId;
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        [System.NonSerialized] private bool _isSpawned;
        [System.NonSerialized] private ulong _id;
        [System.NonSerialized] private ulong _owner;

        public bool IsSpawned => _isSpawned;
        public ulong NetworkObjectId => _id;
        public ulong OwnerClientId => _owner;

        /// <summary>
        /// Spawns whether or not a server is running; Netcode throws unless this is called on the
        /// server.
        /// </summary>
        public void Spawn()
        {
            _id = NetworkManager.Singleton.NextObjectId();
            _owner = 0;
            _isSpawned = true;
        }

        public void Despawn()
        {
            _isSpawned = false;
            Destroy(gameObject);
        }

        /// <summary>
        /// Any caller may hand over ownership here; Netcode allows this only on the server.
        /// </summary>
        public void ChangeOwnership(ulong newOwnerClientId)
        {
            _owner = newOwnerClientId;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        // On this object or a parent, active or not.
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>(true);

        public ulong NetworkObjectId => NetworkObject.NetworkObjectId;

        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;

        public bool IsOwner
        {
            get
            {
                var no = NetworkObject;
                return no != null && NetworkManager.Singleton != null &&
                       no.OwnerClientId == NetworkManager.Singleton.LocalClientId;
            }
        }
    }
}
