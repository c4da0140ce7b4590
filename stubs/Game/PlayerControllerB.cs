// Stand-in for the game's player controller: only what the plug-in and the host call.
using Unity.Netcode;
using UnityEngine;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public bool isPlayerControlled;
        public bool isPlayerDead;
        public int health = 100;
        public CauseOfDeath causeOfDeath;
        public Camera gameplayCamera;

        /// <summary>
        /// Death here only sets flags; the game calls KillPlayer, which leaves a body.
        /// </summary>
        public void DamagePlayer(int damageNumber, bool hasDamageSFX = true, bool callRPC = true,
            CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, Vector3 force = default)
        {
            if (isPlayerDead) return;
            health = Mathf.Max(0, health - damageNumber);
            this.causeOfDeath = causeOfDeath;
            if (health > 0) return;
            isPlayerDead = true;
            isPlayerControlled = false;
        }
    }
}
