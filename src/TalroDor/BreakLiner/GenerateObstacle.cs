/*
 * Builds one obstacle group of parts stacked upward as children of this object. It removes the
 * whole group once the character has passed it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalroDor.BreakLiner
{
	public class GenerateObstacle : MonoBehaviour
	{

		[SerializeField]
		private GameObject partPrefab = null;
		[SerializeField]
		private GameObject defaultPart = null;
		public Vector3 lastPartPos;

		[SerializeField]
		private float destroyOffset = 2f;

		public float OFFSET_Y = 0.2f;

		/// <summary>
		/// With defaultPart at y 1, OFFSET_Y 0.2 and 3 parts, the parts sit at 1.2, 1.4 and 1.6,
		/// and lastPartPos keeps the 1.6 position.
		/// </summary>
		public void InitObstacle (float nPart)
		{
			Vector3 initialPartPos = defaultPart.transform.position;
			for (int i = 0; i < nPart; i++) {
				initialPartPos.y += OFFSET_Y;
				GameObject part = Instantiate (partPrefab, initialPartPos, transform.rotation, transform);
				part.GetComponent<SpriteRenderer> ().color = defaultPart.GetComponent<SpriteRenderer> ().color;

				if (i == nPart - 1) { // Si c'est le dernier de la serie, on le met en variable
					lastPartPos = initialPartPos;
				}
			}
		}

		void Update ()
		{
			// The children are dropped from obstacles first, so the collision loop no longer sees
			// them after the Destroy.
			if (Character.instance.transform.position.y > gameObject.transform.position.y + destroyOffset) {
				for (int i = 0; i < transform.childCount; i++) {
					GameManager.instance.obstacles.Remove (transform.GetChild (i).gameObject);
				}
				Destroy (gameObject);
			}
		}

	}
}
