using System;
using UnityEngine;

public class LevelDatabase : ScriptableObject
{
    public string[] filenames;
    /// <summary>
    /// Per level, in the order of filenames: its index into Sounds.music_level_ambience.
    /// </summary>
    public int[] ambience;

    public int GetIndexByFilename(string filename)
    {
        return Array.IndexOf(filenames, filename);
    }

    public int GetAmbienceIndex(int index, bool fallBackToFirst)
    {
        if (index == -1) return fallBackToFirst ? 0 : -1;
        return ambience[index];
    }
}
