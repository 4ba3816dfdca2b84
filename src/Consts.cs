/*
 * Shared string constants: tags that mark obstacle part colours and walls, PlayerPrefs keys for
 * series and coins, and the game scene name.
 */
using UnityEngine;

public class Consts : MonoBehaviour {

	public const string PART_RED_TAG = "RedPart";
	public const string PART_WHITE_TAG = "WhitePart";
	public const string PART_ORANGE_TAG = "OrangePart";
	public const string PART_BLACK_TAG = "BlackPart";
	public const string WALL_TAG = "Wall";

	public const string PLAYERPREFS_SERIE = "CurrentSerie";
	public const string PLAYERPREFS_COINS = "Coin";

	/*
	 * UI
	 */ 
	public const string SCENE_GAME = "Main";
}
