/*
 * Invokes a UnityEvent repeatedly, either every frame or at a fixed interval, continuously or
 * within a timed window. onEnable is a master switch checked by UpdateOnEnable and Update; it is
 * not Unity's OnEnable callback. With runForDuration set, Update stays idle until UpdateOnEnable
 * or StartDuration opens a window, and idles again once it ends. Without it, Update invokes
 * continuously while onEnable is true.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BrireVio.Scripts;

internal class KRunOnUpdate : MonoBehaviour
{
    [Header("Run On Update")]
    [Space(5)]

    [Tooltip("When enabled, the specified action will be executed every frame. Please be careful with this action as it may impact performance.")]
    public bool onEnable;
    [Space(3)]

    [Tooltip("The action to execute every frame when enabled.")]
    public UnityEvent onUpdate;
    [Space(3)]
    [Tooltip("If true, the action will run for `durationSeconds` when `UpdateOnEnable` or `StartDuration` is called.")]
    public bool runForDuration;
    [Tooltip("Duration in seconds to run the action when `runForDuration` is true.")]
    public float durationSeconds;

    // How often to run the action (seconds). Set to 0 or less for every frame.
    public float updateFrequency = -1f;

    /// <summary>
    /// Time gathered toward the next interval. The overshoot is carried over, so the average rate
    /// holds, but at most one invoke happens per frame. For example, with an interval of 0.1 and a
    /// 0.35 s frame, it fires once and keeps 0.25, then fires again next frame.
    /// </summary>
    private float _elapsed;
    private float _remainingDuration;
    private bool _isRunningDuration;

    public void UpdateOnEnable()
    {
        if (onEnable && onUpdate != null)
        {
            KLogger.Debug("Attempting to execute action onUpdate.");
            // A window opens only for a positive durationSeconds. With runForDuration set but no
            // positive duration, the else branch invokes once and Update then stays idle.
            if (runForDuration && durationSeconds > 0f)
            {
                _isRunningDuration = true;
                _remainingDuration = durationSeconds;
                _elapsed = 0f;
                // start execution immediately
                if (updateFrequency == -1f) onUpdate?.Invoke();
            }
            else
            {
                // The single immediate call. Further calls come from Update only when
                // runForDuration is false.
                onUpdate?.Invoke();
                _elapsed = 0f;
            }
        }
        else
        {
            KLogger.Warning("The script is disabled or there's no action to execute, skipping.");
        }
    }

    private void Update()
    {
        if (!onEnable) return;
        if (onUpdate == null) return;

        if (_isRunningDuration)
        {
            // Only exactly -1 means every frame. A value of 0 or another negative goes to the
            // interval branch, where the check always passes, so it also fires every frame.
            if (updateFrequency == -1f)
            {
                onUpdate?.Invoke();
            }
            else
            {
                _elapsed += Time.deltaTime;
                if (_elapsed >= updateFrequency)
                {
                    onUpdate?.Invoke();
                    _elapsed -= updateFrequency;
                    if (_elapsed < 0f) _elapsed = 0f;
                }
            }

            // Uses scaled deltaTime. The window closes on the frame the remaining time reaches
            // zero, after that frame's invoke. At 60 fps with a 1 s window and frequency -1, that
            // is about 60 calls plus the immediate one.
            _remainingDuration -= Time.deltaTime;
            if (_remainingDuration <= 0f)
            {
                _isRunningDuration = false;
                _remainingDuration = 0f;
            }

            return;
        }

        if (runForDuration) return;

        if (updateFrequency == -1f)
        {
            onUpdate?.Invoke();
            return;
        }

        _elapsed += Time.deltaTime;
        if (_elapsed >= updateFrequency)
        {
            onUpdate?.Invoke();
            _elapsed -= updateFrequency;
            if (_elapsed < 0f) _elapsed = 0f;
        }
    }

    /// <summary>
    /// Opens a window without checking runForDuration or onEnable. The immediate invoke happens
    /// even with onEnable off, but Update adds nothing until onEnable is true.
    /// </summary>
    public void StartDuration(float seconds)
    {
        if (seconds <= 0f) return;
        _isRunningDuration = true;
        _remainingDuration = seconds;
        _elapsed = 0f;
        // start execution immediately
        if (updateFrequency == -1f) onUpdate?.Invoke();
    }

    /// <summary>
    /// With runForDuration false, Update returns to continuous invoking after this.
    /// </summary>
    public void StopDuration()
    {
        _isRunningDuration = false;
        _remainingDuration = 0f;
    }
}
