// Stand-in for the game's plain data types: only the fields the plug-in sets.
using UnityEngine;

/// <summary>
/// The names match the game's causes but not its numbering, since the game's enum has further
/// causes in between, so a cause kept as a number does not carry over.
/// </summary>
public enum CauseOfDeath
{
    Unknown,
    Bludgeoning,
    Mauling,
    Gunshots,
    Stabbing,
    Snipping,
    Scratching,
    Burning,
    Electrocution
}

public class EnemyType : ScriptableObject
{
    public string enemyName;
    public GameObject enemyPrefab;
    public AnimationCurve probabilityCurve;
    public AnimationCurve numberSpawnedFalloff;
    public bool useNumberSpawnedFalloff;
    public float PowerLevel;
    public int MaxCount;
    public int spawnInGroupsOf;
    public bool isOutsideEnemy;
    public bool isDaytimeEnemy;
    public bool canDie;
    public bool canBeStunned;
    public bool canBeDestroyed;
    public bool destroyOnDeath;
    public float stunTimeMultiplier = 1f;
    public float doorSpeedMultiplier;
    public bool canSeeThroughFog;
    public bool disableAnimatorWhenFar;
    public float pushPlayerForce;
    public float pushPlayerDistance;
    public float timeToPlayAudio;
    public float loudnessMultiplier;
    public MiscAnimation[] miscAnimations;
    public AudioClip[] audioClips;
    public AudioClip hitEnemyVoiceSFX;
    public AudioClip hitBodySFX;
    public AudioClip stunSFX;
}

public class MiscAnimation
{
}

public class EnemyBehaviourState
{
    public string name;
}

public class EnemyAICollisionDetect : MonoBehaviour
{
    public EnemyAI mainScript;
    public bool canCollideWithEnemies;
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
    public string subText;
    public int maxRange;
    public int minRange;
    public bool requiresLineOfSight;
    public int nodeType;
    public int creatureScanID;
}

public class TerminalNode : ScriptableObject
{
    public string creatureName;
    public int creatureFileID;
    public string displayText;
    public bool clearPreviousText;
    public int maxCharactersToType;
}

public class TerminalKeyword : ScriptableObject
{
    public string word;
    public bool isVerb;
}

public static class WalkieTalkie
{
    // The stand-in's round has no walkie-talkies, so nothing carries the sound.
    public static void TransmitOneShotAudio(AudioSource audioSource, AudioClip clip, float vol = 1f)
    {
    }
}
