/*
 * Lists the four severity levels that log messages can be tagged with.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

namespace BrireVio
{
    public enum LogSeverity
    {
        ImportantOnly,
        User,
        Debug,
        Bravenix
    }
}
