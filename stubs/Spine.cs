// Stand-in for the Spine runtime (Spine, Spine.Unity): a SkeletonAnimation whose AnimationState
// plays named animations of 1 s on tracks; an entry fires Complete each time its animation ends
// (once for one that does not loop) unless replaced first. Nothing is drawn. Not Spine's code;
// written from the game's calls.
using System;
using System.Collections.Generic;

namespace Spine
{
    // Every animation lasts 1 s (AnimationState.Duration); the stand-in keeps nothing else of it.
    public class Animation { }

    public class TrackEntry
    {
        internal bool loop;
        internal float time;
        public event AnimationState.TrackEntryDelegate Complete;

        internal void OnComplete() => Complete?.Invoke(this);
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        const float Duration = 1f;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
            => SetAnimation(trackIndex, new Animation(), loop);

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            while (tracks.Count <= trackIndex) tracks.Add(null);
            var entry = new TrackEntry { loop = loop };
            tracks[trackIndex] = entry;
            return entry;
        }

        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry entry = tracks[i];
                if (entry == null) continue;
                float before = entry.time;
                entry.time += delta;
                bool ended = entry.loop
                    ? Math.Floor(entry.time / Duration) > Math.Floor(before / Duration)
                    : before < Duration && entry.time >= Duration;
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

        public Animation Animation => animation ??= new Animation();

        public static implicit operator Animation(AnimationReferenceAsset asset) => asset?.Animation;
    }

    public class SkeletonAnimation : UnityEngine.MonoBehaviour
    {
        [NonSerialized] AnimationState state = new AnimationState();

        public AnimationState AnimationState => state ??= new AnimationState();

        internal override void EngineAnimationStep(float dt) => AnimationState.Update(dt);
    }
}
