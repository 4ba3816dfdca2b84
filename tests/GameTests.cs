using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalroDor.BreakLiner;
using UnityEngine;
using Xunit;

// One class: the tests run one at a time, as the engine stand-in is shared state.
public class GameTests
{
	private readonly StringWriter log = new StringWriter ();

	public GameTests ()
	{
		// xUnit makes a new instance for each test, so each test gets a fresh log for Printed.
		System.Console.SetOut (log);
	}

	private static Character Player => Character.instance;

	private static void Frames (int count)
	{
		for (int i = 0; i < count; i++) {
			Engine.Step ();
		}
	}

	private static void TapAfter (int frames, float x = 100f)
	{
		Frames (frames);
		Engine.Step (x);
	}

	/// <summary>
	/// Counts whole output lines equal to the given text; TrimEnd drops a trailing \r where
	/// WriteLine ends lines with \r\n.
	/// </summary>
	private int Printed (string line) => log.ToString ().Split ('\n').Count (l => l.TrimEnd () == line);

	/// <summary>
	/// Counts active objects only, which leaves out the templates under the inactive Prefabs
	/// object.
	/// </summary>
	private static List<GameObject> Live (string name) => GameObject.scene.Where (g => g.name == name && g.activeInHierarchy).ToList ();

	[Fact]
	public void OnlyAFirstTapOnTheLeftStartsTheGame ()
	{
		MainScene.Build (1f);
		// A tap near the right edge, at 530 px, does not start the game. After 61 steps at 0.04,
		// the player is at -3 + 2.44 = -0.56, and its speed and x are unchanged.
		TapAfter (30, Screen.width - 10f);
		Frames (30);
		Assert.Equal (-3f + 61 * 0.04f, Player.transform.position.y, 3);
		Assert.Equal (0.04f, Player.speed);
		Assert.Equal (-1.5f, Player.transform.position.x);
		Assert.True (MainScene.startScreen.activeSelf);
		TapAfter (0);
		Frames (1);
		Assert.False (MainScene.startScreen.activeSelf);
		Assert.True (Player.speed < 0.04f);
	}

	[Fact]
	public void ATapMovesThePlayerAcrossAndATapInTheCooldownIsIgnored ()
	{
		MainScene.Build (1f);
		TapAfter (1);
		TapAfter (0);
		Frames (5);
		Assert.True (Player.transform.rotation.eulerAngles.z < -10f);
		Frames (60);
		Assert.Equal (1.5f, Player.transform.position.x);
		Assert.Equal (0f, Player.transform.rotation.eulerAngles.z);
		Assert.Equal (1, Printed ("sound: Woosh"));
		TapAfter (0);
		Frames (70);
		Assert.Equal (-1.5f, Player.transform.position.x);
	}

	[Theory]
	[InlineData (Consts.PART_WHITE_TAG, "sound: Breaking", 0)]
	[InlineData (Consts.PART_ORANGE_TAG, "sound: BreakingOrange", 1)]
	public void CrossingAtASegmentBreaksIt (string tag, string sound, int coinsWon)
	{
		int coins = PlayerPrefs.GetInt (Consts.PLAYERPREFS_COINS);
		MainScene.Build (0f, tag);
		TapAfter (100);
		// Copied because the game removes a broken part from the live list; the copy still holds
		// the destroyed part, which compares equal to null.
		List<GameObject> before = GameManager.instance.obstacles.ToList ();
		Frames (10);
		GameObject broken = Assert.Single (before, part => part == null);
		Assert.DoesNotContain (broken, GameManager.instance.obstacles);
		Assert.Equal (1, Printed (sound));
		Assert.Equal (1, Printed ("Score: 1"));
		GameObject explosion = Assert.Single (Live ("rightExplosion"));
		Assert.Equal (broken.GetComponent<SpriteRenderer> ().color, explosion.GetComponent<ParticleSystem> ().startColor);
		Assert.True (Player.speed > 0.04f);
		Assert.Equal (coins + coinsWon, PlayerPrefs.GetInt (Consts.PLAYERPREFS_COINS));
	}

	[Fact]
	public void ABlackSegmentTurnsItsLineRedAndPushesThePlayerBack ()
	{
		MainScene.Build (0f, Consts.PART_BLACK_TAG);
		TapAfter (100);
		Frames (10);
		// The red part's parent is its line. Every part of that line must be red in both tag and
		// colour, while a black part is still in the list.
		Transform line = GameManager.instance.obstacles.First (part => part.CompareTag (Consts.PART_RED_TAG)).transform.parent;
		for (int i = 0; i < line.childCount; i++) {
			Assert.Equal (Consts.PART_RED_TAG, line.GetChild (i).tag);
			Assert.Equal (GameManager.instance.obstacleRedColor, line.GetChild (i).GetComponent<SpriteRenderer> ().color);
		}
		Assert.Contains (GameManager.instance.obstacles, part => part.CompareTag (Consts.PART_BLACK_TAG));
		Frames (60);
		Assert.Equal (-1.5f, Player.transform.position.x);
		Assert.Equal (2, Printed ("sound: Woosh"));
	}

	[Theory]
	[InlineData (Consts.PART_RED_TAG, 0f, 100)]
	[InlineData (Consts.WALL_TAG, 0f, 100)]
	[InlineData (Consts.PART_WHITE_TAG, 1f, 0)] // one crossing below the lines, then too slow
	public void EachWayOfLosingPlaysTheGameOverAnimationOnce (string tag, float spaceBetweenLines, int tapAfter)
	{
		MainScene.Build (spaceBetweenLines, tag);
		TapAfter (tapAfter);
		Frames (700);
		Assert.Equal (0f, Player.speed);
		Assert.False (Player.GetComponentInChildren<SpriteRenderer> ().enabled);
		Assert.Equal (1, Printed ("sound: Explosion"));
		Assert.Empty (Live ("FakePlayer"));
		Assert.Single (Live ("endExplosion"));
		// These names start with a path because the stub names Resources.Load placeholders by
		// their path, and Copy keeps the original's name.
		Assert.Single (GameObject.scene, g => g.name.StartsWith ("Bursts/") && g.activeSelf);
		Assert.Single (GameObject.scene, g => g.name.StartsWith ("Claps/") && g.activeSelf);
		// The camera climbs on: what it leaves a camera height behind goes.
		Assert.All (GameManager.instance.obstacles, part => Assert.True (part.transform.position.y > Camera.main.transform.position.y - 11f));
	}

	[Fact]
	public void LinesComeAheadStackedAndLeaveOncePassedOrOutOfTheCamera ()
	{
		MainScene.Build (1f);
		Frames (100);
		List<GameObject> first = GameManager.instance.obstacles.ToList ();
		Frames (200);
		List<GameObject> obstacles = GameManager.instance.obstacles;
		Assert.Contains (first, part => part == null);
		Assert.All (obstacles, part => Assert.True (part != null && part.transform.parent.position.y + 2f >= Player.transform.position.y));
		Assert.Contains (obstacles, part => part.transform.position.y > Player.transform.position.y);
		foreach (Transform line in obstacles.Select (part => part.transform.parent).Distinct ()) {
			for (int i = 1; i < line.childCount; i++) {
				Assert.Equal (0.2f, line.GetChild (i).position.y - line.GetChild (i - 1).position.y, 3);
			}
		}
		GameObject top = obstacles.Last ();
		// A point 11 units below the camera centre is past its 5-unit half height, so the next
		// frame must destroy this part and drop it from the list.
		top.transform.position = Camera.main.transform.position - new Vector3 (0f, 11f, 0f);
		Frames (1);
		Assert.True (top == null);
		Assert.DoesNotContain (top, GameManager.instance.obstacles);
	}

	[Fact]
	public void TheCameraClimbsWithThePlayerNeverSlowerThanItsMinimum ()
	{
		MainScene.Build (1f);
		TapAfter (60);
		Frames (60);
		Assert.Equal (Player.transform.position.y + 3f, Camera.main.transform.position.y, 3);
		Frames (400);
		float y = Camera.main.transform.position.y;
		Frames (1);
		// After 520 frames, the camera's climb per frame equals the minSpeed of 0.02 that Build
		// sets.
		Assert.Equal (0.02f, Camera.main.transform.position.y - y, 4);
	}

	[Fact]
	public void AScoreLabelFollowsItsTargetAndParksOnceItIsGone ()
	{
		MainScene.Build (0f, Consts.PART_WHITE_TAG);
		TapAfter (100);
		Frames (10);
		GameObject explosion = Live ("rightExplosion")[0];
		Transform label = Live ("Score")[0].transform;
		Vector3 expected = Camera.main.WorldToScreenPoint (explosion.transform.position + new Vector3 (2f, 0f, 0f));
		Frames (1);
		Assert.Equal (expected, label.position);
		Object.Destroy (explosion);
		// A Destroy called between frames takes effect at the end of the next step, so the label
		// can see its target gone only in the frame after that.
		Frames (2);
		Assert.Equal (new Vector3 (-200f, -200f, 10f), label.position);
	}
}
