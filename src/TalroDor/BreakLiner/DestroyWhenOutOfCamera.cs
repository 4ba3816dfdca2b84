using System.Collections.Generic;
using UnityEngine;

namespace TalroDor.BreakLiner
{
	public class DestroyWhenOutOfCamera : MonoBehaviour
	{
		[SerializeField]
		private bool isAnObstacle;

		private Vector2 widthThresold;
		private Vector2 heightThresold;
		private float cameraHeight;
		private float cameraWidth;

		private float YOFFSET = 150f;

		void Start ()
		{
			// Obstacles register in the shared list that Character scans. Each removal path below
			// keeps destroyed objects out of that list.
			if (isAnObstacle) {
				GameManager.instance.obstacles.Add (gameObject);
			}
			
			Camera mainCamera = Camera.main;

			// An orthographic view is 2 * orthographicSize tall, and its width is height * aspect.
			cameraHeight = 2f * mainCamera.orthographicSize;
			cameraWidth = cameraHeight * mainCamera.aspect;
		}

		void Update ()
		{
			// If the object has gone beyond the bottom of the camera, destroy it out of existence
			// The object is destroyed once it is more than a full camera height below the camera
			// centre.
			if (transform.position.y < Camera.main.transform.position.y - cameraHeight) {
				if (isAnObstacle) {
					GameManager.instance.obstacles.Remove (gameObject);
				}
				Destroy (gameObject);
			}
		}


	}
}
