/*
 * Plays three music channels and fades each with its own coroutine. A channel's Volume setter
 * stores the value and writes it, times the config's music volume, to its AudioSource, and Update
 * rewrites all three every frame. A new fade on a channel cancels the one running, and FadeOut
 * stops the source once the volume reaches 0.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Three music channels; each channel's Volume is scaled by Config.MusicVolume into its source.
/// </summary>
public class Music : MonoBehaviour
{
    [Serializable]
    public class Channel
    {
        public AudioSource audio;

        internal Coroutine fade;
        private float volume;

        public float Volume
        {
            get { return volume; }
            set
            {
                volume = value;
                // Looks up Config on each set, so three times a frame from Update; with no Config
                // the volume applies unscaled.
                Config config = UnityEngine.Object.FindObjectOfType<Config>();
                audio.volume = volume * (config ? config.MusicVolume : 1);
            }
        }
    }

    public Channel menu;
    public Channel ambience;
    public Channel overlay;

    protected void Update()
    {
        // Reapplied every frame so a changed music volume setting is heard at once.
        menu.Volume = menu.Volume;
        ambience.Volume = ambience.Volume;
        overlay.Volume = overlay.Volume;
    }

    public void FadeIn(Channel channel, float duration)
    {
        FadeTo(channel, 1, duration);
    }

    public void FadeOut(Channel channel, float duration)
    {
        Fade(channel, 0, duration, true);
    }

    public void FadeTo(Channel channel, float volume, float duration)
    {
        Fade(channel, volume, duration, false);
    }

    void Fade(Channel channel, float volume, float duration, bool stop)
    {
        if (channel.fade != null) StopCoroutine(channel.fade);
        channel.fade = StartCoroutine(FadeTransition(channel, volume, duration, stop));
    }

    IEnumerator FadeTransition(Channel channel, float volume, float duration, bool stop)
    {
        float start = channel.Volume;
        float elapsed = 0;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            // Linear from the volume at the start: fading from 0.8 to 0 over 2 s gives 0.4 after 1
            // s.
            channel.Volume = Mathf.Lerp(start, volume, elapsed / duration);
            yield return null;
        }
        channel.Volume = volume;
        if (stop) channel.audio.Stop();
    }
}
