// Stand-in for the game's round managers: only what the plug-in and the host call.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;

    public PlayerControllerB[] allPlayerScripts;
    public bool inShipPhase;
    // Layers Default (0), Room (8) and Colliders (11).
    public int collidersAndRoomMaskAndDefault = (1 << 0) | (1 << 8) | (1 << 11);

    public bool allPlayersDead
    {
        get
        {
            foreach (var player in allPlayerScripts)
                if (player.isPlayerControlled && !player.isPlayerDead) return false;
            return true;
        }
    }

    // Stand-in only: ends any previous round and starts a new one, hosted here, with that many
    // players at the origin. Player 0 is the local one.
    public static StartOfRound CreateRound(int playerCount)
    {
        if (Instance != null)
        {
            foreach (var player in Instance.allPlayerScripts) Destroy(player.gameObject);
            Destroy(Instance.gameObject);
        }
        if (RoundManager.Instance != null) Destroy(RoundManager.Instance.gameObject);
        if (GameNetworkManager.Instance != null) Destroy(GameNetworkManager.Instance.gameObject);

        var network = NetworkManager.Singleton != null
            ? NetworkManager.Singleton
            : new GameObject("NetworkManager").AddComponent<NetworkManager>();
        network.Shutdown();
        network.StartHost();

        var round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        round.allPlayerScripts = new PlayerControllerB[playerCount];
        for (var i = 0; i < playerCount; i++)
        {
            var player = new GameObject("Player" + i).AddComponent<PlayerControllerB>();
            player.isPlayerControlled = true;
            var camera = new GameObject("PlayerCamera");
            camera.transform.SetParent(player.transform, false);
            camera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            player.gameplayCamera = camera.AddComponent<Camera>();
            round.allPlayerScripts[i] = player;
        }
        Instance = round;

        RoundManager.Instance = new GameObject("RoundManager").AddComponent<RoundManager>();
        GameNetworkManager.Instance = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
        GameNetworkManager.Instance.localPlayerController = playerCount > 0 ? round.allPlayerScripts[0] : null;
        return round;
    }
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance;

    // Stand-in only: spawns an enemy as the game does, from its type's (inactive) prefab.
    public GameObject SpawnEnemy(EnemyType type, Vector3 position, float yRotation)
    {
        var enemy = Instantiate(type.enemyPrefab, position, Quaternion.Euler(0f, yRotation, 0f));
        enemy.SetActive(true);
        enemy.GetComponent<NetworkObject>().Spawn();
        return enemy;
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;

    public PlayerControllerB localPlayerController;
}
