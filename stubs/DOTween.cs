// Stand-in for DOTween (DG.Tweening), which no package registry serves: a small working replacement
// with only what the game calls. Tweens really move and turn transforms over their duration; a
// behaviour of its own advances them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public enum Ease { OutQuad, OutExpo }

	public enum UpdateType { Normal, Fixed }

	public class Tweener
	{
		internal float duration, elapsed;
		internal Action<float> apply;
		internal Ease ease;
		internal UpdateType updateType;
		internal Action onComplete;
		internal bool killed;
	}

	// Extension methods, so that they accept a null tween.
	public static class Tweening
	{
		public static Tweener DOMove (this Transform transform, Vector3 end, float duration)
		{
			Vector3 start = transform.position;
			return Begin (duration, e => transform.position = start + (end - start) * e);
		}

		public static Tweener DOMoveX (this Transform transform, float end, float duration)
		{
			float start = transform.position.x;
			return Begin (duration, e => transform.position = new Vector3 (start + (end - start) * e, transform.position.y, transform.position.z));
		}

		public static Tweener DORotate (this Transform transform, Vector3 end, float duration)
		{
			Vector3 start = transform.rotation.eulerAngles;
			return Begin (duration, e => transform.rotation = new Quaternion { eulerAngles = start + (end - start) * e });
		}

		public static Tweener SetEase (this Tweener tweener, Ease ease)
		{
			tweener.ease = ease;
			return tweener;
		}

		public static Tweener SetUpdate (this Tweener tweener, UpdateType updateType)
		{
			tweener.updateType = updateType;
			return tweener;
		}

		public static Tweener OnComplete (this Tweener tweener, Action action)
		{
			tweener.onComplete = action;
			return tweener;
		}

		// Stops where it is, with no OnComplete.
		public static void Kill (this Tweener tweener)
		{
			if (tweener != null) {
				tweener.killed = true;
			}
		}

		private static Tweener Begin (float duration, Action<float> apply)
		{
			if (TweenRunner.instance == null) {
				TweenRunner.instance = new GameObject ("[DOTween]").AddComponent<TweenRunner> ();
			}
			Tweener tweener = new Tweener { duration = duration, apply = apply };
			TweenRunner.instance.tweens.Add (tweener);
			return tweener;
		}
	}

	internal class TweenRunner : MonoBehaviour
	{
		internal static TweenRunner instance;
		internal readonly List<Tweener> tweens = new List<Tweener> ();

		private void FixedUpdate () => Advance (UpdateType.Fixed);

		private void Update () => Advance (UpdateType.Normal);

		private void Advance (UpdateType updateType)
		{
			foreach (Tweener t in tweens.ToArray ()) {
				if (t.killed || t.updateType != updateType) {
					continue;
				}
				t.elapsed += Time.deltaTime;
				float k = t.duration > 0f ? Math.Min (t.elapsed / t.duration, 1f) : 1f;
				t.apply (k >= 1f ? 1f : t.ease == Ease.OutExpo ? 1f - (float)Math.Pow (2, -10 * k) : k * (2f - k));
				if (k >= 1f) {
					// The end value is set exactly before OnComplete, which may start or kill tweens.
					t.killed = true;
					t.onComplete?.Invoke ();
				}
			}
			tweens.RemoveAll (t => t.killed);
		}
	}
}
