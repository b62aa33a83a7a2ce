/*
 * Holds one profile's progress in memory. Load reads the named file, or starts empty. The setters
 * and marker methods change only the in-memory Data, and nothing reaches disk until Save or Clear
 * runs. Every member except Loaded reads data, and Save needs the persistence that Load creates,
 * so Load must come first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The open profile's progress; nothing is loaded until Profiles opens a slot.
/// </summary>
public class Progress : MonoBehaviour
{
    public class Data
    {
        /// <summary>
        /// Names of completed levels, each listed once; Profiles counts them to describe a slot.
        /// </summary>
        public List<string> levels = new List<string>();
        /// <summary>
        /// Levels whose secret solution was found, each listed once; the count unlocks the
        /// final-level variants.
        /// </summary>
        public List<string> secretSolutions = new List<string>();
        public bool unlockAllLevels;
        public bool showedIntroForFinalLevelTwoMonoliths;
        public bool showedIntroForFinalLevelFourMonoliths;
        public bool completedFinalLevelWithTwoMonoliths;
        public bool completedFinalLevelWithFourMonoliths;
        public FinalLevel.SecretObstacleRaiseCondition finalLevelFirstConditionMet = FinalLevel.SecretObstacleRaiseCondition.None;
        public FinalLevel.SecretObstacleRaiseCondition finalLevelSecondConditionMet = FinalLevel.SecretObstacleRaiseCondition.None;
    }

    private FilePersistence<Data> persistence;
    private Data data;

    public bool Loaded => data != null;

    public bool UnlockAllLevels
    {
        get { return data.unlockAllLevels; }
        set { data.unlockAllLevels = value; }
    }

    public FinalLevel.SecretObstacleRaiseCondition FinalLevelFirstConditionMet
    {
        get { return data.finalLevelFirstConditionMet; }
        set { data.finalLevelFirstConditionMet = value; }
    }

    public FinalLevel.SecretObstacleRaiseCondition FinalLevelSecondConditionMet
    {
        get { return data.finalLevelSecondConditionMet; }
        set { data.finalLevelSecondConditionMet = value; }
    }

    public void Load(string profile)
    {
        persistence = new FilePersistence<Data>(Application.persistentDataPath, profile);
        // A null load gives a fresh Data, so a new slot starts with no levels and both conditions
        // set to None.
        data = persistence.Load() ?? new Data();
    }

    public void Save()
    {
        persistence.Save(data);
    }

    public void Clear()
    {
        // Keeps the current slot's persistence, so the slot's file is overwritten with the empty
        // Data.
        data = new Data();
        Save();
    }

    public void CompleteLevel(string level)
    {
        // The Contains check makes a repeated completion harmless, so the list length counts
        // distinct levels.
        if (!data.levels.Contains(level)) data.levels.Add(level);
    }

    public void CompleteSecretSolution(string level)
    {
        if (!data.secretSolutions.Contains(level)) data.secretSolutions.Add(level);
    }

    /// <summary>
    /// Two secret solutions unlock the two-monolith variant. Four pass both checks, so both
    /// variants are then unlocked.
    /// </summary>
    public bool HasUnlockedFinalLevelTwoMonoliths() => data.secretSolutions.Count >= 2;
    public bool HasUnlockedFinalLevelFourMonoliths() => data.secretSolutions.Count >= 4;

    /// <summary>
    /// An intro is due once its variant is unlocked, until the matching Showed call marks it. That
    /// mark lasts past the session only after Save.
    /// </summary>
    public bool ShouldIntroFinalLevelTwoMonoliths() => HasUnlockedFinalLevelTwoMonoliths() && !data.showedIntroForFinalLevelTwoMonoliths;
    public bool ShouldIntroFinalLevelFourMonoliths() => HasUnlockedFinalLevelFourMonoliths() && !data.showedIntroForFinalLevelFourMonoliths;

    public void ShowedIntroForFinalLevelTwoMonoliths() => data.showedIntroForFinalLevelTwoMonoliths = true;
    public void ShowedIntroForFinalLevelFourMonoliths() => data.showedIntroForFinalLevelFourMonoliths = true;

    public bool HasShownIntroForFinalLevelTwoMonoliths() => data.showedIntroForFinalLevelTwoMonoliths;
    public bool HasShownIntroForFinalLevelFourMonoliths() => data.showedIntroForFinalLevelFourMonoliths;

    public void CompletedFinalLevelWithTwoMonoliths() => data.completedFinalLevelWithTwoMonoliths = true;
    public void CompletedFinalLevelWithFourMonoliths() => data.completedFinalLevelWithFourMonoliths = true;

    public bool HasCompletedFinalLevelWithFourMonoliths() => data.completedFinalLevelWithFourMonoliths;
}
