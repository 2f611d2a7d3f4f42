// Stand-in for the Spine runtime (Spine, Spine.Unity): a SkeletonAnimation whose AnimationState
// plays named animations of 1 s on tracks; an entry fires Complete each time its animation ends
// (once for one that does not loop) unless replaced first. Nothing is drawn. Not Spine's code;
// written from the game's calls.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        public string Name { get; }
        public float Duration { get; }
        public Animation(string name, float duration = 1f)
        {
            Name = name;
            Duration = duration;
        }
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public bool Loop { get; internal set; }
        internal float time;
        public event AnimationState.TrackEntryDelegate Complete;

        internal void OnComplete() => Complete?.Invoke(this);
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
            => SetAnimation(trackIndex, new Animation(animationName), loop);

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            while (tracks.Count <= trackIndex) tracks.Add(null);
            var entry = new TrackEntry { Animation = animation, Loop = loop };
            tracks[trackIndex] = entry;
            return entry;
        }

        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry entry = tracks[i];
                if (entry == null) continue;
                float duration = entry.Animation.Duration, before = entry.time;
                entry.time += delta;
                if (duration <= 0f) continue;
                bool ended = entry.Loop
                    ? Math.Floor(entry.time / duration) > Math.Floor(before / duration)
                    : before < duration && entry.time >= duration;
                if (ended) entry.OnComplete();
            }
        }
    }
}

namespace Spine.Unity
{
    public class AnimationReferenceAsset : UnityEngine.Object
    {
        [NonSerialized] Animation animation;
        public AnimationReferenceAsset(string animationName) => name = animationName;

        public Animation Animation => animation ??= new Animation(name);

        public static implicit operator Animation(AnimationReferenceAsset asset) => asset?.Animation;
    }

    public class SkeletonAnimation : UnityEngine.MonoBehaviour
    {
        [NonSerialized] AnimationState state = new AnimationState();

        public AnimationState AnimationState => state ??= new AnimationState();

        internal override void EngineAnimationStep(float dt) => AnimationState.Update(dt);
    }
}
