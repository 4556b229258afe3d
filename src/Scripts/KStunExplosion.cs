/*
 * Creates a blast at a point: the local player's screen flash and ear ringing scale with distance
 * and occlusion, and enemies inside a radius are stunned if they see the blast or have a clear
 * path to it. Every StunFlash overload resolves a position and funnels into the Vector3 version,
 * and enabling the object can fire it automatically. Player effects touch only the local HUD and
 * sound managers, so each peer that runs the blast affects only its own player.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace BrireVio.Scripts;

/// <summary>
///     A controller that creates a stun explosion effect.
/// </summary>
public class KStunExplosion : MonoBehaviour
{
    [Tooltip("When enabled, the stun flash will affect the audio.")]
    public bool affectAudio = true;
    
    [Tooltip("The multiplier for the flash severity based on distance.")]
    public float flashSeverityMultiplier = 1f;
    
    [Tooltip("The time the enemy will be stunned.")]
    public float enemyStunTime = 7.5f;
    
    [Tooltip("The distance at which the flash severity starts to roll off.")]
    public float flashSeverityDistanceRolloff = 1f;
    
    [Tooltip("The radius of the area where enemies will get affected by the stun.")]
    public float areaOfEffectRadius = 12f;

    [Header("Stun Explosion")]
    [Tooltip("When enabled, the stun flash will be triggered when this object is enabled.")]
    public bool stunOnEnabled = false;
    
    [Tooltip("When enabled, the area of effect of the stun explosion will be displayed.")]
    public bool ShowGizmo = true;

    /// <summary>
    /// Draws the enemy stun radius in the editor; the player flash has no radius cutoff, so the
    /// sphere does not bound it.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (this.ShowGizmo)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(this.gameObject.transform.position, this.areaOfEffectRadius);
        }
    }
    
    private void OnEnable()
    {
        if (this.stunOnEnabled)
        {
            this.StunFlash();
            KLogger.Debug($"KStunExplosion: Stun flash from {gameObject.name} triggered on enable at position {this.transform.position}");
        }
    }

    public void StunFlash()
    {
        this.StunFlash(this.transform.position);
        KLogger.Debug($"KStunExplosion: Stun flash from {gameObject.name} triggered at position {this.transform.position}");
    }
    
    public void StunFlash(MonoBehaviour target)
    {
        if (target != null)
        {
            this.StunFlash(target.transform.position);
            KLogger.Debug($"KStunExplosion: Stun flash from {gameObject.name} triggered at position {target.transform.position}");
        }
    }
    
    public void StunFlash(GameObject target)
    {
        if (target != null)
        {
            this.StunFlash(target.transform.position);
            KLogger.Debug($"KStunExplosion: Stun flash from {gameObject.name} triggered at position {target.transform.position}");
        }
    }
    
    public void StunFlash(Vector3 position)
    {
        var localPlayer = GameNetworkManager.Instance.localPlayerController;
        if (localPlayer == null)
        {
            return;
        }

        // A dead player who is spectating feels the flash from the position of the player being
        // watched.
        if (localPlayer.isPlayerDead && localPlayer.spectatedPlayerScript != null)
        {
            localPlayer = localPlayer.spectatedPlayerScript;
        }
        
        var distance = Vector3.Distance(localPlayer.transform.position, position);
        // Severity starts as 7 over the scaled distance, floored at 0.01 so zero distance or zero
        // rolloff never divides by zero. Example with rolloff 1: at 14 units it is 0.5, and about
        // 0.04 if the linecast hits geometry; unblocked at 3.5 units it is 2, or about 0.67 when
        // out of view.
        var flashSeverity = 7f / Mathf.Max(distance * this.flashSeverityDistanceRolloff, 0.01f);
        if (Physics.Linecast(position + Vector3.up * 0.5f, localPlayer.gameplayCamera.transform.position, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore))
        {
            flashSeverity /= 13f;
        }
        else if (distance < 2f)
        {
            // Unblocked blasts within 2 units always give full severity, whatever the rolloff.
            flashSeverity = 1f;
        }
        else if (!localPlayer.HasLineOfSightToPosition(position, 60f, 15))
        {
            flashSeverity = Mathf.Clamp(flashSeverity / 3f, 0f, 1f);
        }
        
        // The clamp keeps the value in 0..1 for both the HUD filter and the ringing timer; a
        // blocked blast at distance zero, 700/13, still ends at 1.
        flashSeverity = Mathf.Clamp(flashSeverity * this.flashSeverityMultiplier, 0f, 1f);
        HUDManager.Instance.flashFilter = flashSeverity;
        
        if (this.affectAudio)
        {
            SoundManager.Instance.earsRingingTimer = flashSeverity;
        }

        // A zero or negative stun time still flashes the player but skips the enemy search.
        if (this.enemyStunTime <= 0f)
        {
            return;
        }
        
        var colliders = Physics.OverlapSphere(position, this.areaOfEffectRadius, 524288);
        foreach (var collider in colliders)
        {
            var enemyAICollisionDetect = collider.GetComponent<EnemyAICollisionDetect>();
                
            if (enemyAICollisionDetect == null || enemyAICollisionDetect.mainScript == null)
            {
                continue;
            }
                
            var sourcePoint = position + Vector3.up * 0.5f;
            var enemyPos = enemyAICollisionDetect.mainScript.transform.position;
            var targetPoint = enemyPos + Vector3.up * 0.5f;
                
            // && binds tighter than ||, so an enemy is stunned when its own sight check reaches
            // the raised blast point, or when nothing on the given mask lies between the two
            // points and the enemy is within 11 units.
            var los = enemyAICollisionDetect.mainScript.CheckLineOfSightForPosition(sourcePoint, 120f, 23, 7f)
                      || !Physics.Linecast(sourcePoint, targetPoint, 256)
                      && Vector3.Distance(position, targetPoint) < 11f;
                
            if (los)
            {
                enemyAICollisionDetect.mainScript.SetEnemyStunned(true, this.enemyStunTime);
            }
        }
    }
}
