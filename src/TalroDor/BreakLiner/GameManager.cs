using System.Collections.Generic;
using UnityEngine;

namespace TalroDor.BreakLiner
{
	/// <summary>
	/// Game singleton. Each frame it raises OnDoAction, which moves the player and the camera, and
	/// places the next line of segments ahead of them.
	/// </summary>
	public class GameManager : MonoBehaviour
	{

		public static GameManager instance = null;

		public delegate void DoActionEvent ();
		public event DoActionEvent OnDoAction;

		// Segments that Character scans; each removal path keeps destroyed ones out.
		public List<GameObject> obstacles = new List<GameObject> ();
		public Color obstacleRedColor = new Color (1f, 0f, 0f);

		[SerializeField]
		private GameObject[] obstaclePrefabs = null;
		[SerializeField]
		private GameObject scorePrefab = null;
		[SerializeField]
		private GameObject startScreen = null;

		[SerializeField]
		private int minParts = 2;
		[SerializeField]
		private int maxParts = 6;
		[SerializeField]
		private float spaceBetweenLines = 1f;

		private Vector3 lastPartPos;
		private int score;

		private void Awake ()
		{
			if (instance == null) {
				instance = this;
			} else if (instance != this) {
				Destroy (gameObject);
			}
		}

		private void Start ()
		{
			Character.instance.InitPlayer ();
			Camera.main.GetComponent<CustomCamera> ().InitCamera ();
		}

		private void Update ()
		{
			if (OnDoAction != null) {
				OnDoAction ();
			}

			// PLACER LA LIGNE SUIVANTE
			// A line starts when the last one ends below the top of the camera.
			Camera mainCamera = Camera.main;
			if (lastPartPos.y < mainCamera.transform.position.y + mainCamera.orthographicSize) {
				GameObject prefab = obstaclePrefabs [Random.Range (0, obstaclePrefabs.Length)];
				GameObject line = Instantiate (prefab, new Vector3 (0f, lastPartPos.y + spaceBetweenLines, 0f), Quaternion.identity);
				GenerateObstacle generateObstacle = line.GetComponent<GenerateObstacle> ();
				generateObstacle.InitObstacle (Random.Range (minParts, maxParts + 1));
				lastPartPos = generateObstacle.lastPartPos;
			}
		}

		public void StartRealGame ()
		{
			startScreen.SetActive (false);
		}

		public void AddScore (GameObject target)
		{
			score++;
			Instantiate (scorePrefab).GetComponent<Score> ().Init (target, score);
		}

		public void GameOver ()
		{
			Character.instance.DoGameOverAnim ();
		}

	}
}
