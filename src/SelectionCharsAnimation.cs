/*
 * Each time the object is enabled, it plays three clips in order: the first two clamp at their end
 * and the third loops.
 */
using UnityEngine;

public class SelectionCharsAnimation : MonoBehaviour
{
	public Animation		animation;
	public AnimationClip[]	clips;
	
	void OnEnable() {
		animation[clips[0].name].wrapMode = WrapMode.ClampForever;
		animation.Play(clips[0].name);
		// Each next clip starts in a callback given to Tweener with the previous clip's length.
		Tweener.AddTween(animation, clips[0].length, delegate() {
			animation[clips[1].name].wrapMode = WrapMode.ClampForever;
			animation.Play(clips[1].name);
			Tweener.AddTween(animation, clips[1].length, delegate() {
				animation[clips[2].name].wrapMode = WrapMode.Loop;
				animation.Play(clips[2].name);
			});
		});
	}
}
