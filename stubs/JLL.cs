// Stand-in for the JLL plug-in (JLL.Components): a level's event triggers, of which the plug-in raises the
// apparatus event. Not its code.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace JLL.Components
{
    public class JLevelEventTriggers : MonoBehaviour
    {
        public static List<JLevelEventTriggers> EventTriggers = new List<JLevelEventTriggers>();

        public UnityEvent apparatusEvent = new UnityEvent();

        private void Awake() => EventTriggers.Add(this);

        public void InvokeApparatus()
        {
            Debug.Log($"JLL: apparatus event of {name}");
            apparatusEvent.Invoke();
        }
    }
}
