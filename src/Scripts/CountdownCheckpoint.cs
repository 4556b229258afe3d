/*
 * Holds one timed event for KCountdownTimer, which fires it once when the remaining time drops to
 * checkpointTime and re-arms it on every start.
 */
using UnityEngine;
using UnityEngine.Events;
namespace BrireVio.Scripts
{
    [AddComponentMenu("")]

    [System.Serializable]
    public class CountdownCheckpoint
    {
        [Tooltip("Time, in seconds, at which the checkpoint will be triggered.")]
        public float checkpointTime;
        public UnityEvent onCheckpointReached;
        [System.NonSerialized]
        public bool checkpointHasTriggered = false;
    }
}
