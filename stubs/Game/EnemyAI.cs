// Stand-in for the game's enemy base class: only what the plug-in's AI and the host call.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public class AISearchRoutine
{
    public bool inProgress;
    internal Vector3 startOfSearch;
    internal Vector3 currentTargetPosition;
}

public class EnemyAI : NetworkBehaviour
{
    // A search roams between random points within this many metres of its start, and picks the
    // next one once it is this close to the current one.
    private const float SearchRadius = 12f;
    private const float SearchReach = 1.5f;

    public EnemyType enemyType;
    public int enemyHP = 3;
    public NavMeshAgent agent;
    public Transform eye;
    public AudioSource creatureVoice;
    public AudioSource creatureSFX;
    public Animator creatureAnimator;
    public EnemyBehaviourState[] enemyBehaviourStates;
    public EnemyBehaviourState currentBehaviourState;
    public int currentBehaviourStateIndex;
    public PlayerControllerB targetPlayer;
    public bool movingTowardsTargetPlayer;
    public bool moveTowardsDestination = true;
    public Vector3 destination;
    public bool isEnemyDead;
    public float stunNormalizedTimer;
    public float AIIntervalTime = 0.2f;
    public AISearchRoutine currentSearch;

    [System.NonSerialized] private float _nextInterval;

    public virtual void Start()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    public virtual void Update()
    {
        if (isEnemyDead) return;
        if (stunNormalizedTimer > 0f) stunNormalizedTimer = Mathf.Max(0f, stunNormalizedTimer - Time.deltaTime);
        if (!IsOwner) return;

        // A little slack keeps float sums of deltaTime from slipping an interval by a frame.
        _nextInterval -= Time.deltaTime;
        if (_nextInterval > 0.0001f) return;
        _nextInterval = AIIntervalTime;
        DoAIInterval();
    }

    public virtual void DoAIInterval()
    {
        if (currentSearch != null && currentSearch.inProgress)
        {
            var toPoint = currentSearch.currentTargetPosition - transform.position;
            toPoint.y = 0f;
            if (toPoint.magnitude < SearchReach) NextSearchPoint(currentSearch);
        }

        if (movingTowardsTargetPlayer && targetPlayer != null) agent.SetDestination(targetPlayer.transform.position);
        else if (moveTowardsDestination) agent.SetDestination(destination);
    }

    public void SwitchToBehaviourState(int stateIndex)
    {
        currentBehaviourStateIndex = stateIndex;
        currentBehaviourState = enemyBehaviourStates[stateIndex];
    }

    /// <summary>
    /// Search points here are random spots around the start, chosen as intervals pass; the game
    /// instead runs a coroutine over the level's AI nodes.
    /// </summary>
    public void StartSearch(Vector3 startOfSearch)
    {
        currentSearch = new AISearchRoutine();
        currentSearch.inProgress = true;
        currentSearch.startOfSearch = startOfSearch;
        NextSearchPoint(currentSearch);
    }

    public void StopSearch(AISearchRoutine search)
    {
        search.inProgress = false;
    }

    private void NextSearchPoint(AISearchRoutine search)
    {
        search.currentTargetPosition = search.startOfSearch + new Vector3(
            Random.Range(-SearchRadius, SearchRadius), 0f, Random.Range(-SearchRadius, SearchRadius));
        SetDestinationToPosition(search.currentTargetPosition);
    }

    public bool SetDestinationToPosition(Vector3 position, bool checkForPath = false)
    {
        // The stand-in's NavMesh is flat and open, so every point has a path.
        destination = position;
        moveTowardsDestination = true;
        movingTowardsTargetPlayer = false;
        return true;
    }

    public void SetMovingTowardsTargetPlayer(PlayerControllerB playerScript)
    {
        targetPlayer = playerScript;
        movingTowardsTargetPlayer = true;
    }

    /// <summary>
    /// Only being controlled and alive count here; the game also checks, among other things, that
    /// the player is inside when the enemy is an inside one and outside when it is an outside one.
    /// </summary>
    public bool PlayerIsTargetable(PlayerControllerB playerScript)
    {
        return playerScript.isPlayerControlled && !playerScript.isPlayerDead;
    }

    public PlayerControllerB CheckLineOfSightForPlayer(float width = 45f, int range = 60, int proximityAwareness = -1)
    {
        foreach (var player in StartOfRound.Instance.allPlayerScripts)
            if (PlayerIsTargetable(player) &&
                CheckLineOfSightForPosition(player.gameplayCamera.transform.position, width, range, proximityAwareness))
                return player;
        return null;
    }

    public bool CheckLineOfSightForPosition(Vector3 objectPosition, float width = 45f, int range = 60,
        float proximityAwareness = -1f, Transform overrideEye = null)
    {
        var from = overrideEye != null ? overrideEye : eye != null ? eye : transform;
        var to = objectPosition - from.position;
        var distance = to.magnitude;
        if (distance > range) return false;
        if (distance > proximityAwareness && Vector3.Angle(from.forward, to) > width) return false;
        return !Physics.Linecast(from.position, objectPosition,
            StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore);
    }

    public void SetEnemyStunned(bool setToStunned, float setToStunTime = 1f)
    {
        stunNormalizedTimer = setToStunned ? setToStunTime * enemyType.stunTimeMultiplier : 0f;
        if (setToStunned && enemyType.stunSFX != null) creatureSFX.PlayOneShot(enemyType.stunSFX);
    }

    /// <summary>
    /// The base does nothing in this stub; the game's base plays the type's hit sounds when asked
    /// to.
    /// </summary>
    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
    }

    public virtual void DetectNoise(Vector3 noisePosition, float noiseLoudness, int timesPlayedInOneSpot = 0, int noiseID = 0)
    {
    }

    public void KillEnemyOnOwnerClient()
    {
        if (!IsOwner || isEnemyDead) return;
        KillEnemy(enemyType.destroyOnDeath);
    }

    public virtual void KillEnemy(bool destroy = false)
    {
        isEnemyDead = true;
        // A dead body no longer walks.
        if (agent != null) agent.enabled = false;
        if (destroy) Destroy(gameObject);
    }
}
