/*
 * Moves the camera up on each OnDoAction raise after InitCamera subscribes it, at the character's
 * speed times cameraSpeed per second. It never goes slower than minSpeed times cameraSpeed, for
 * example 0.5 × 2 = 1 unit per second.
 */
using UnityEngine;

namespace TalroDor.BreakLiner
{
	public class CustomCamera : MonoBehaviour
	{

		[SerializeField]
		private Character character;
		private float speed;
		public float cameraSpeed = 2f;
		[SerializeField]
		private float minSpeed = 0.5f;

		public void InitCamera ()
		{
			GameManager.instance.OnDoAction += DoAction;
		}

		// MONTER LA CAMERA AVEC LA PERSONNE
		private void DoAction ()
		{
			if (character.speed > minSpeed) {
				speed = (character.speed * cameraSpeed);
			} else {
				speed = (minSpeed * cameraSpeed);
			}
			Vector3 pos = transform.localPosition;
			transform.localPosition = new Vector3 (pos.x, pos.y + speed * Time.deltaTime, pos.z);
		}


	}
}
