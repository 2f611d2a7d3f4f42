/*
 * Drives a Spine skeleton on track 0. Awake plays the greeting animation once. Each completion
 * starts a random idle, and ShowWowAnimation interrupts with a random wow animation. Every new
 * track entry subscribes OnSpineAnimationComplete, which keeps the chain running.
 */
using Spine.Unity;
using UnityEngine;

public class Skeleton : MonoBehaviour
{
	[Header("Animations")]
    [SerializeField]
    private SkeletonAnimation skeletonAnimation;
    [SerializeField]
    private AnimationReferenceAsset[] skeletonAnimationIdle;
    [SerializeField]
    private AnimationReferenceAsset[] skeletonAnimationWow;

    private void Awake()
    {
        // The animation is found by name, so the skeleton data must contain this exact name.
        var trackEntry = skeletonAnimation.AnimationState.SetAnimation(0, "privitanie_v_obchode", false);
        trackEntry.Complete += OnSpineAnimationComplete;
    }

    public void ShowWowAnimation()
    {
        var trackEntry = skeletonAnimation.AnimationState.SetAnimation(0, skeletonAnimationWow[Random.Range(0, skeletonAnimationWow.Length)], false);
        trackEntry.Complete += OnSpineAnimationComplete;
    }

    public void OnSpineAnimationComplete(Spine.TrackEntry trackEntry)
    {
        // Setting track 0 replaces the current animation. Subscribing on the new entry continues
        // the idle loop.
        trackEntry = skeletonAnimation.AnimationState.SetAnimation(0, skeletonAnimationIdle[Random.Range(0, skeletonAnimationIdle.Length)], false);
        trackEntry.Complete += OnSpineAnimationComplete;
    }
}
