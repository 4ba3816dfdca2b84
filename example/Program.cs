using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TalroDor.BreakLiner;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Unity player's part: builds the scene "Main" in code, as its scene file would, with the
/// serialized values set so that a run plays.
/// </summary>
public static class MainScene
{
	public static GameObject startScreen;

	// Lines of the given tags (all kinds when none), spaceBetweenLines apart.
	public static void Build (float spaceBetweenLines, params string[] tags)
	{
		// Destroys everything from an earlier Build and reseeds Random with the same seed, so each
		// build starts from the same scene and the same random sequence.
		Engine.Clear ();
		GameObject prefabs = New ("Prefabs", null);
		// Children of this inactive object are not activeInHierarchy, so the engine sends them no
		// Awake, Start or Update. Copies made by Instantiate with no parent keep their own
		// activeSelf, which is true, so they do run.
		prefabs.SetActive (false);

		GameObject mainCamera = New ("Main Camera", null);
		// Camera.main finds the camera by this tag, so without it the game sees no camera.
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<Camera> ();
		CustomCamera customCamera = mainCamera.AddComponent<CustomCamera> ();
		customCamera.cameraSpeed = 60f;
		Set (customCamera, "minSpeed", 0.02f);

		GameObject player = New ("Player", null, -1.5f, -3f);
		player.AddComponent<Collider2D> ().size = new Vector2 (0.4f, 0.4f);
		New ("Sprite", player.transform).AddComponent<SpriteRenderer> ();
		Character character = player.AddComponent<Character> ();
		Set (customCamera, "character", character);
		Set (character, "LeftPosTransform", New ("Left", null, -1.5f).transform);
		Set (character, "RightPosTransform", New ("Right", null, 1.5f).transform);
		GameObject fakePlayer = New ("FakePlayer", prefabs.transform);
		fakePlayer.AddComponent<SpriteRenderer> ();
		Set (character, "fakeCharacterPrefab", fakePlayer);
		foreach (string explosion in new[] { "endExplosionPrefab", "rightExplosionPrefab", "leftExplosionPrefab" }) {
			// The suffix is dropped from the object's name: "leftExplosionPrefab" becomes
			// "leftExplosion", which is the name the tests look for.
			GameObject prefab = New (explosion.Replace ("Prefab", string.Empty), prefabs.transform);
			prefab.AddComponent<ParticleSystem> ();
			Set (character, explosion, prefab);
		}
		Set (character, "defaultSpeed", 0.04f);
		Set (character, "damping", 0.003f);
		Set (character, "acceleration", 0.3f);

		SoundManager soundManager = New ("SoundManager", null).AddComponent<SoundManager> ();
		soundManager.explosionSource = New ("Explosion", soundManager.transform).AddComponent<AudioSource> ();
		soundManager.breakingSource = New ("Breaking", soundManager.transform).AddComponent<AudioSource> ();
		soundManager.breakingOrangeSource = New ("BreakingOrange", soundManager.transform).AddComponent<AudioSource> ();
		soundManager.wooshSource = New ("Woosh", soundManager.transform).AddComponent<AudioSource> ();

		GameObject label = New ("Score", prefabs.transform);
		Set (label.AddComponent<Score> (), "scoreTxt", label.AddComponent<Text> ());
		startScreen = New ("StartScreen", null);

		// Gives the colour of each line's default part. A tag passed to Build that is not a key
		// here throws KeyNotFoundException when the lines are made.
		var colors = new Dictionary<string, Color> {
			{ Consts.PART_WHITE_TAG, new Color (1f, 1f, 1f) },
			{ Consts.PART_ORANGE_TAG, new Color (1f, 0.5f, 0f) },
			{ Consts.PART_BLACK_TAG, new Color (0f, 0f, 0f) },
			{ Consts.PART_RED_TAG, new Color (1f, 0f, 0f) },
			{ Consts.WALL_TAG, new Color (0.5f, 0.5f, 0.5f) },
		};
		GameManager gameManager = New ("GameManager", null).AddComponent<GameManager> ();
		// Makes one line template per tag, using the given tags or all five colour keys when none
		// are given. ToArray runs the lazy Select, so the templates exist before the field is set.
		Set (gameManager, "obstaclePrefabs", (tags.Length > 0 ? tags : colors.Keys.ToArray ()).Select (tag => {
			GameObject part = New (tag, prefabs.transform);
			part.tag = tag;
			part.AddComponent<SpriteRenderer> ();
			if (tag == Consts.WALL_TAG) {
				part.AddComponent<Collider2D> ().size = new Vector2 (0.4f, 0.2f);
			}
			Set (part.AddComponent<DestroyWhenOutOfCamera> (), "isAnObstacle", tag != Consts.WALL_TAG);
			GameObject line = New (tag + "Line", prefabs.transform);
			GenerateObstacle generateObstacle = line.AddComponent<GenerateObstacle> ();
			Set (generateObstacle, "partPrefab", part);
			GameObject defaultPart = New ("DefaultPart", line.transform);
			defaultPart.AddComponent<SpriteRenderer> ().color = colors[tag];
			Set (generateObstacle, "defaultPart", defaultPart);
			return line;
		}).ToArray ());
		Set (gameManager, "scorePrefab", label);
		Set (gameManager, "startScreen", startScreen);
		// GameManager places each new line this far above the last part of the previous line, so 0
		// stacks the lines back to back.
		Set (gameManager, "spaceBetweenLines", spaceBetweenLines);
	}

	private static GameObject New (string name, Transform parent, float x = 0f, float y = 0f)
	{
		GameObject gameObject = new GameObject (name);
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = new Vector3 (x, y, 0f);
		return gameObject;
	}

	// What the scene file does for a [SerializeField] private field.
	private static void Set (object target, string field, object value)
	{
		// Looks only for non-public instance fields on the target's type. A misspelled or public
		// field makes GetField return null, and SetValue then throws NullReferenceException; a
		// value of the wrong type throws ArgumentException.
		target.GetType ().GetField (field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue (target, value);
	}
}

/// <summary>
/// dotnet run --project example -- TAP...: each TAP a frame number, or FRAME:X for a tap at pixel x.
/// </summary>
public static class Program
{
	private static void Main (string[] args)
	{
		Dictionary<int, float> taps = args.Select (a => a.Split (':'))
			.ToDictionary (a => int.Parse (a[0]), a => a.Length > 1 ? float.Parse (a[1]) : Screen.width / 4f);
		MainScene.Build (1f);
		int end = 3600;
		for (int frame = 1; frame <= end; frame++) {
			float? tap = null;
			if (taps.TryGetValue (frame, out float x)) {
				tap = x;
				System.Console.WriteLine ("frame " + frame + ": tap at x=" + x);
			}
			Engine.Step (tap);
			Character player = Character.instance;
			if (frame % 60 == 0) {
				System.Console.WriteLine (string.Format ("t={0:0.0}s x={1:0.00} y={2:0.00} speed={3:0.0000} coins={4}", frame / 60f,
					player.transform.position.x, player.transform.position.y, player.speed, PlayerPrefs.GetInt (Consts.PLAYERPREFS_COINS)));
			}
			// The end == 3600 check lets only the first frame with zero speed count. The run then
			// goes on for another 120 frames, two seconds at 60 frames a second.
			if (end == 3600 && player.speed == 0f) {
				System.Console.WriteLine ("frame " + frame + ": game over");
				end = frame + 120;
			}
		}
		System.Console.WriteLine (end == 3600 ? "no game over within 60 s" : "end");
	}
}
