// Stand-in for Unity's audio (AudioSource, UnityEngine.Audio): no sound is made; a source keeps
// its clip, volume and playing state, a clip that does not loop ends after its length, and
// PlayOneShot does nothing. Not Unity's code; written from the game's calls.
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        float m_volume = 1f;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float playedTime;

        public float volume { get => m_volume; set => m_volume = Mathf.Clamp01(value); }
        public bool isPlaying => playing;

        // Play after Pause goes on from where it stopped.
        public void Play()
        {
            if (!paused) playedTime = 0f;
            paused = false;
            playing = clip != null;
        }

        public void Stop()
        {
            playing = paused = false;
            playedTime = 0f;
        }

        public void Pause()
        {
            paused |= playing;
            playing = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        internal override void EngineAnimationStep(float dt)
        {
            if (!playing) return;
            playedTime += dt;
            if (clip == null) { Stop(); return; }
            if (playedTime < clip.length) return;
            if (loop && clip.length > 0f) playedTime %= clip.length;
            else Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    // The namespace the game's Audio script imports; no member of it is called.
    public class AudioMixerGroup : Object { }
}
