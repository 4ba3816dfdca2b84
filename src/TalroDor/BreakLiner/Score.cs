/*
 * Shows a score number that follows a target object on screen, shifted by offset in world space.
 * Once the target is destroyed, the text is parked off-screen.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalroDor.BreakLiner
{
	public class Score : MonoBehaviour
	{

		[SerializeField]
		private Text scoreTxt = null;

		private GameObject myTarget;
		[SerializeField]
		private Vector3 offset = new Vector3 (2f, 0, 0);

		public void Init (GameObject target, int score)
		{
			myTarget = target;
			scoreTxt.text = score.ToString ();
		}

		void FixedUpdate ()
		{
			if (myTarget != null) {
				scoreTxt.rectTransform.position = Camera.main.WorldToScreenPoint (myTarget.transform.position + offset);
			} else {
				scoreTxt.rectTransform.position = new Vector3 (-200f, -200f, 10f);
			}
		}
	}
}
