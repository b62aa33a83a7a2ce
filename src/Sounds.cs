/*
 * Keeps a clip and volume for each game event, plus fade timings, as an asset. Play fires an entry
 * once on a source. Loop makes the entry the source's looping clip. Both scale the entry's volume
 * by the scene's Config volume.
 */
using System;
using UnityEngine;

public class Sounds : ScriptableObject
{
    [Serializable]
    public class SoundsEntry
    {
        public AudioClip clip;
        /// <summary>
        /// This is multiplied by the config volume: 0.5 here with 0.8 there plays at 0.4.
        /// </summary>
        public float volume = 1;
    }

    public SoundsEntry button_click;
    public SoundsEntry menu_open_submenu;
    public SoundsEntry menu_close_submenu;
    public SoundsEntry level_start;
    public SoundsEntry level_complete;
    public SoundsEntry level_failed;
    public SoundsEntry train_starting;
    public SoundsEntry train_going;
    public SoundsEntry train_stopping;
    public SoundsEntry train_interrupted;
    public SoundsEntry train_moving_into_wormhole;
    public SoundsEntry monolith_lower;
    public SoundsEntry secret_ending;
    public SoundsEntry music_menu;
    public SoundsEntry music_play_overlay;
    public SoundsEntry music_monolith_ambience;
    public SoundsEntry[] music_level_ambience;

    public float ambienceFadeInDuration = 2;
    public float ambienceFadeOutDuration = 2;
    public float ambienceVolumeWhilePlaying = 0.5f;
    public float overlayFadeInDuration = 1;
    public float overlayFadeOutDuration = 1;

    public void Play(SoundsEntry entry, AudioSource source)
    {
        source.PlayOneShot(entry.clip, entry.volume * GetSoundsVolume());
    }

    /// <summary>
    /// With keepIfPlaying, a source already playing this clip goes on undisturbed.
    /// </summary>
    public void Loop(SoundsEntry entry, AudioSource source, bool keepIfPlaying)
    {
        if (keepIfPlaying && source.isPlaying && source.clip == entry.clip) return;
        source.clip = entry.clip;
        source.loop = true;
        // The volume is set only here, when the loop starts, so a later change to the config
        // volume does not reach a source that is already looping.
        source.volume = entry.volume * GetSoundsVolume();
        source.Play();
    }

    private float GetSoundsVolume()
    {
        Config config = FindObjectOfType<Config>();
        // With no Config in the scene, sounds play at the entry's own volume.
        return config ? config.SoundsVolume : 1;
    }
}
