// Stand-in for the LethalLevelLoader plug-in (LethalLevelLoader): the content lists it fills in the game and
// the entries the plug-in reads from them. Not its code; the host fills the lists.
using System.Collections.Generic;
using UnityEngine;

namespace LethalLevelLoader
{
    public static class PatchedContent
    {
        public static List<ExtendedLevel> ExtendedLevels { get; set; } = new List<ExtendedLevel>();
        public static List<ExtendedEnemyType> ExtendedEnemyTypes { get; set; } = new List<ExtendedEnemyType>();
    }

    public class ExtendedLevel : ScriptableObject
    {
        public string NumberlessPlanetName;
        public ExtendedMod ExtendedMod;
        public SelectableLevel SelectableLevel;
    }

    public class ExtendedMod : ScriptableObject
    {
        public List<ExtendedStoryLog> ExtendedStoryLogs = new List<ExtendedStoryLog>();
    }

    public class ExtendedStoryLog : ScriptableObject
    {
        public string sceneName;
        public int storyLogID;
        public int newStoryLogID;
    }

    public class ExtendedEnemyType : ScriptableObject
    {
        public EnemyType EnemyType;
        public int EnemyID;
    }
}
