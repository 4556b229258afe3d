/*
 * Runs a per-object countdown that shows the remaining seconds in a TextMeshPro label, raises
 * events at checkpoint times and once at zero, and accepts extra time while running. Awake
 * resolves the randomize mode and the base duration, OnEnable may reroll it and start, and
 * StartCountdown resets all run state. Update then ticks the remaining time down each frame and
 * eases the displayed number toward it, so added time counts up smoothly instead of jumping.
 */
using UnityEngine;
using BrireVio.Scripts;
using UnityEngine.Events;
using System.Collections.Generic;
using TMPro;

namespace BrireVio.Scripts
{
    public class KCountdownTimer : MonoBehaviour
    {
        [Header("Countdown Timer")]
        [Space(5f)]

        [Tooltip("When enabled, the countdown will start automatically when the object is enabled.")]
        public bool countdownOnEnable = true;
        [Tooltip("The amount of time in seconds for the countdown.")]
        public float countdownAmount = 60f;
        [Tooltip("The text to display during the countdown after the number. Leave empty to not display any text.")]
        public string CountdownText = " sec.";
        [Tooltip("When enabled, the countdown will be cleared when the object is disabled.")]
        public bool clearCountdownOnDisable;
        [Tooltip("The TextMeshPro component that will display the countdown.")]
        public TextMeshProUGUI countdownTextMeshPro;
        public UnityEvent onCountdownFinished;

        [Space(10f)]
        [Header("Countdown Checkpoints")]
        [Space(5f)]

        [Tooltip("When enabled, the countdown will trigger events at specific time checkpoints.")]
        public bool enableCheckpoints;
        public List<CountdownCheckpoint> checkpoints = new List<CountdownCheckpoint>();

        [Space(10f)]
        [Header("Extra Options")]
        [Space(5f)]

        [Tooltip("When enabled, the countdown will be randomized between the specified minimum and maximum values.")]
        public bool enableRandomCountdown;
        [Tooltip("The minimum value for the randomized countdown.")]
        public float randomCountdownMin = 60f;
        [Tooltip("The maximum value for the randomized countdown.")]
        public float randomCountdownMax = 120f;

        [Tooltip(
        "When enabled, the countdown will be randomized based on the selected option: " +
        "OnAwake: The countdown will be randomized when the object is awakened. " +
        "OnEnable: The countdown will be randomized every time the object is enabled. " +
        "Always: The countdown will always be randomized when started.")]
        public randomizeCountdownOptions randomizeCoundownMode;
        /// <summary>
        /// Unset fields hold OnAwake, the first member, so randomization defaults to once per Awake
        /// whenever enableRandomCountdown is on.
        /// </summary>
        public enum randomizeCountdownOptions
        {
            OnAwake,
            OnEnable,
            Always
        }

        [Space(5f)]
        public UnityEvent onTimeAdded;
        [Tooltip("The speed at which the countdown display will catch up to the actual countdown time. Used to create a smooth visual effect when adding time.")]
        [Min(1f)]
        public float displayCatchUpSpeed = 5f;

        /// <summary>
        /// countdownTime is the real remaining time, configuredCountdownTime is the duration a
        /// plain start uses, and displayedCountdownTime is the eased value drawn on screen.
        /// </summary>
        private float countdownTime;
        private float configuredCountdownTime;
        private float displayedCountdownTime;
        private bool timeAddedDisabled = false;
        private bool countdownRunning = false;
        private bool countdownFinished = false;

        private bool randomizeOnAwake = false;
        private bool randomizeOnEnable = false;
        private bool alwaysRandomize = false;

        public void Awake()
        {
            switch (randomizeCoundownMode)
            {
                case randomizeCountdownOptions.OnAwake:
                    randomizeOnAwake = true;
                    break;
                case randomizeCountdownOptions.OnEnable:
                    randomizeOnEnable = true;
                    break;
                case randomizeCountdownOptions.Always:
                    alwaysRandomize = true;
                    break;
            }

            // The duration is fixed unless randomization is on in OnAwake mode, in which case a
            // single roll is kept for the object's lifetime.
            configuredCountdownTime = countdownAmount;
            if (enableRandomCountdown && randomizeOnAwake)
            {
                configuredCountdownTime = GetRandomCountdownTime();
            }
        }

        float GetRandomCountdownTime()
        {
            // Random.Range for floats can return either bound. The result is rounded to whole
            // seconds, so a range of 60 to 120 might give 87.6 and return 88.
            return Mathf.RoundToInt(UnityEngine.Random.Range(randomCountdownMin, randomCountdownMax));
        }

        private void OnEnable()
        {
            // With randomization in OnAwake or Always mode, neither branch runs: the Awake roll is
            // kept, or the roll is left to StartCountdown. Without randomization countdownAmount
            // is read again, so changes made while the object was disabled apply.
            if (enableRandomCountdown && randomizeOnEnable)
            {
                configuredCountdownTime = GetRandomCountdownTime();
            }
            else if(!enableRandomCountdown)
            {
                configuredCountdownTime = countdownAmount;
            }

            if (countdownOnEnable)
            {
                StartCountdown();
            }
        }

        private void OnDisable()
        {
            // Clearing stops the run without invoking onCountdownFinished. Without clearing, the
            // remaining time is kept and resumes on re-enable, unless countdownOnEnable restarts
            // the countdown from the full duration.
            if (clearCountdownOnDisable)
            {
                countdownRunning = false;
                countdownTime = 0f;
                KLogger.Debug($"KCountdownTimer: Countdown for {gameObject.name} cleared on disable.");
            }
        }

        void Update()
        {
            if (!countdownRunning)
            {
                return;
            }

            // This branch is reached one frame after the time crosses zero. The countdownFinished
            // flag limits the event to a single call per start.
            if (countdownTime <= 0)
            {
                countdownRunning = false;
                if (countdownTextMeshPro != null)
                {
                    countdownTextMeshPro.text = "0" + CountdownText; // Ensure it doesn't catch up slowly when the countdown finishes, and finishes before the displayed countdown, just in case
                }
                if (!countdownFinished)
                {
                    countdownFinished = true;
                    onCountdownFinished?.Invoke();
                }
                return;
            }

            // Moves the display at least 1 unit per second toward the real time. Example: 30 s are
            // added at 40 s remaining with speed 5. The display climbs 5 per second while the
            // target falls 1 per second, closing the 30 s gap in about 5 s.
            displayedCountdownTime = Mathf.MoveTowards(displayedCountdownTime, countdownTime, Mathf.Max(1f, displayCatchUpSpeed) * Time.deltaTime);

            if (countdownTextMeshPro != null)
            {
                // Rounded up, so 0.2 s left still shows as 1.
                countdownTextMeshPro.text = Mathf.CeilToInt(displayedCountdownTime) + CountdownText;
            }

            // Decremented after drawing, so the label lags the real time by one frame.
            countdownTime -= Time.deltaTime;

            if (enableCheckpoints)
            {
                foreach (CountdownCheckpoint checkpoint in checkpoints)
                {
                    if (checkpoint == null) continue;

                    // A checkpoint at 0 or below never fires. Each checkpoint fires once per
                    // start, and several can fire in the same frame. If a run starts below a
                    // checkpoint's time, that checkpoint fires on the first tick. Time added later
                    // does not re-arm a checkpoint that has already fired.
                    if (!checkpoint.checkpointHasTriggered && checkpoint.checkpointTime > 0 && countdownTime <= checkpoint.checkpointTime)
                    {
                        checkpoint.checkpointHasTriggered = true;
                        checkpoint.onCheckpointReached?.Invoke();
                    }
                }
            }
        }
        public void StartCountdown()
        {
            // Always mode rolls a new duration on every start. Otherwise the value chosen in Awake
            // or OnEnable is used.
            countdownTime = (enableRandomCountdown && alwaysRandomize) ? GetRandomCountdownTime() : configuredCountdownTime;
            displayedCountdownTime = countdownTime;
            countdownFinished = false;
            countdownRunning = true;
            // Checkpoints are re-armed even when enableCheckpoints is off, so turning it on later
            // starts from armed checkpoints.
            foreach (CountdownCheckpoint checkpoint in checkpoints)
            {
                if (checkpoint != null)
                {
                    checkpoint.checkpointHasTriggered = false;
                }
            }
            KLogger.Debug($"KCountdownTimer: Countdown for {gameObject.name} started for {countdownTime} seconds.");
        }

        public void DisableTimeAddition()
        {
            timeAddedDisabled = true;
            KLogger.Debug($"KCountdownTimer: Time addition for countdown for {gameObject.name} has been disabled.");
        }

        public void EnableTimeAddition()
        {
            timeAddedDisabled = false;
            KLogger.Debug($"KCountdownTimer: Time addition for countdown for {gameObject.name} has been enabled.");
        }

        public void AddTime(float seconds)
        {
            if (timeAddedDisabled)
            {
                KLogger.Debug($"KCountdownTimer: Cannot add time to countdown for {gameObject.name} because time addition is disabled.");
                return;
            }
            // Time is added only to a running countdown and only in positive amounts. The message
            // covers both cases.
            if (!countdownRunning || seconds <= 0)
            {
                KLogger.Debug($"KCountdownTimer: Cannot add time to countdown for {gameObject.name} because countdown is not running and seconds to add is less than or equal to zero.");
                return;
            }

            countdownTime += seconds;
            KLogger.Debug($"KCountdownTimer: Added {seconds} seconds to countdown for {gameObject.name}. New countdown time: {countdownTime} seconds.");
            // Raised only when an addition succeeds.
            onTimeAdded?.Invoke();
        }

    }
}
