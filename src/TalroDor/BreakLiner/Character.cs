/*
 * Moves the player piece up the screen, switches it between two lanes on tap, and judges which
 * obstacle segment it crosses. After InitPlayer subscribes DoAction to the game manager's
 * OnDoAction event, each raise moves the piece by speed, reads taps and runs the collision check.
 * A tap tweens the piece to the other lane's X. Breaking white or orange segments scores and adds
 * speed; a black segment turns its group red. Touching red, hitting a wall or decaying to minSpeed
 * ends the game, and DoGameOverAnim then plays the death flight and effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace TalroDor.BreakLiner
{
	public class Character : MonoBehaviour
	{

		/// <summary>
		/// Set by the first Awake; GenerateObstacle reads its position every frame.
		/// </summary>
		public static Character instance = null;

		/// <summary>
		/// Only the X of these anchors is used, as the lane switch tween targets.
		/// </summary>
		[SerializeField]
		private Transform LeftPosTransform = null;
		[SerializeField]
		private Transform RightPosTransform = null;

		[SerializeField]
		private GameObject endExplosionPrefab = null;
		[SerializeField]
		private GameObject fakeCharacterPrefab = null;
		[SerializeField]
		private GameObject rightExplosionPrefab = null;
		[SerializeField]
		private GameObject leftExplosionPrefab = null;

		/// <summary>
		/// World units added to y on every DoAction call in MoveForward.
		/// </summary>
		[SerializeField]
		private float defaultSpeed = 1.0f;
		/// <summary>
		/// Once decay brings a positive speed to this value or below, MoveForward ends the game.
		/// </summary>
		[SerializeField]
		private float minSpeed = 0.015f;
		[SerializeField]
		private float translationDuration = 1.0f;
		[SerializeField]
		private float deathDuration = 1.0f;
		[SerializeField]
		private float rotationDuration = 0.5f;
		/// <summary>
		/// Tap cooldown, applied by WaitForTapTiming.
		/// </summary>
		[SerializeField]
		private float timeBetweenHit = 0.1f;
		/// <summary>
		/// Collision check cooldown, applied by WaitBetweenCheck.
		/// </summary>
		[SerializeField]
		private float timeBetweenCheck = 0.1f;

		/// <summary>
		/// Checks run only while x is strictly between these bounds, so segments are judged as the
		/// piece crosses the middle during a switch.
		/// </summary>
		[SerializeField]
		private float minX = -0.1f;
		[SerializeField]
		private float maxX = 0.1f;

		[SerializeField]
		private Vector3 goingLeftRotation = new Vector3(0f, 0f, 60f);
		[SerializeField]
		private Vector3 goingRightRotation = new Vector3(0f, 0f, -60f);

		/// <summary>
		/// Both are scaled by deltaTime, so at 60 fps one broken segment adds 0.005 / 60 ≈ 0.00008
		/// to speed.
		/// </summary>
		[SerializeField]
		private float damping = 0.005f;
		[SerializeField]
		private float acceleration = 0.005f;

		/// <summary>
		/// Scaled by offsetDamping in DoGameOverAnim before it is added to the death position.
		/// </summary>
		[SerializeField]
		private Vector3 rightDeathOffset = new Vector3(-1f, 0f, 0f);
		[SerializeField]
		private Vector3 leftDeathOffset = new Vector3(1f, 0f, 0f);

		/// <summary>
		/// Cleared and restored by the cooldown coroutines.
		/// </summary>
		private bool canTap = true;
		private bool canCheck = true;

		/// <summary>
		/// The lane the piece is heading to; it picks the explosion prefab and the death direction.
		/// </summary>
		public bool isRight;
		public float speed;

		/// <summary>
		/// True until the first accepted tap; while set, speed does not decay.
		/// </summary>
		private bool isNewGame = true;

		/// <summary>
		/// Set only by the wall trigger; it reverses and halves the death flight.
		/// </summary>
		private bool killedByAWall;

		/// <summary>
		/// Kept so that a new switch can kill a running tween before starting its own.
		/// </summary>
		private Tweener translateTweener = null;
		private Tweener rotateTweener = null;

		private void Awake ()
		{
			// The first instance wins and later duplicates destroy their GameObject.
			if (instance == null) {
				instance = this;
			} else if (instance != this) {
				Destroy (gameObject);
			}

			// Rendering and physics both run at 60 steps per second, and one frame may account for
			// at most 1/12 s.
			Application.targetFrameRate = 60;
			Time.fixedDeltaTime = 1f / 60f;
			Time.maximumDeltaTime = 1f / 12f;
		}

		public void InitPlayer ()
		{
			GameManager.instance.OnDoAction += DoAction;
			speed = defaultSpeed;
		}

		public void DoGameOverAnim ()
		{
			GameManager.instance.OnDoAction -= DoAction;
			speed = 0f;

			GetComponentInChildren<SpriteRenderer> ().enabled = false;
			GameObject fakeCharacter = Instantiate (fakeCharacterPrefab, transform.position, Quaternion.identity);

			float offsetDamping = 1f;
			// With the defaults, on the right lane the flight goes by (-1, 0, 0), or by (0.5, 0,
			// 0) after a wall kill.
			if (killedByAWall) {
				offsetDamping = -0.5f;
			}

			if (isRight) {
				fakeCharacter.transform.DOMove (transform.position + (rightDeathOffset * offsetDamping), deathDuration).OnComplete (() => {
					Instantiate (endExplosionPrefab, fakeCharacter.transform.position, Quaternion.identity);
					// The integer Random.Range excludes its maximum, so bursts 1 to 9 and claps 1
					// to 10 are loaded.
					int burstRandom = Random.Range (1, 10);
					GameObject burstEffect = Instantiate (Resources.Load ("Bursts/" + burstRandom)) as GameObject;
					burstEffect.transform.localScale = new Vector2 (0.4f, 0.4f);
					burstEffect.transform.position = fakeCharacter.transform.position;
					burstEffect.SetActive (true);

					int clapRandom = Random.Range (1, 11);
					GameObject clapEffect = Instantiate (Resources.Load ("Claps/" + clapRandom)) as GameObject;
					clapEffect.transform.localScale = new Vector2 (0.4f, 0.4f);
					clapEffect.transform.position = fakeCharacter.transform.position;
					clapEffect.SetActive (true);

					SoundManager.instance.explosionSource.Play ();
					Destroy (fakeCharacter);
				});
				fakeCharacter.transform.DORotate (goingLeftRotation, rotationDuration);
			} else {
				fakeCharacter.transform.DOMove (transform.position + (leftDeathOffset * offsetDamping), deathDuration).OnComplete (() => {
					Instantiate (endExplosionPrefab, fakeCharacter.transform.position, Quaternion.identity);
					int burstRandom = Random.Range (1, 10);
					GameObject burstEffect = Instantiate (Resources.Load ("Bursts/" + burstRandom)) as GameObject;
					burstEffect.transform.localScale = new Vector2 (0.4f, 0.4f);
					burstEffect.transform.position = fakeCharacter.transform.position;
					burstEffect.SetActive (true);

					int clapRandom = Random.Range (1, 11);
					GameObject clapEffect = Instantiate (Resources.Load ("Claps/" + clapRandom)) as GameObject;
					clapEffect.transform.localScale = new Vector2 (0.4f, 0.4f);
					clapEffect.transform.position = fakeCharacter.transform.position;
					clapEffect.SetActive (true);

					SoundManager.instance.explosionSource.Play ();
					Destroy (fakeCharacter);
				});
				fakeCharacter.transform.DORotate (goingRightRotation, rotationDuration);
			}
		}

		/// <summary>
		/// The move comes first, so the tap and the collision check both work from the new
		/// position.
		/// </summary>
		public void DoAction ()
		{
			MoveForward ();
			GetInput ();
			CheckCollision ();
		}

		private void OnTriggerEnter2D (Collider2D other)
		{
			// TRAVERSER UN MUR = FIN DE PARTIE
			if (other.CompareTag (Consts.WALL_TAG) && speed > 0f) {
				// The speed guard stops a stopped piece from triggering GameOver again.
				killedByAWall = true;
				speed = 0f;
				GameManager.instance.GameOver ();
			}
		}
			
		// VERIFIER SI LE JOUEUR ROMPT UN SEGMENT
		private void CheckCollision ()
		{
			// A segment is matched when its y lies within 0.11 of the piece's y: a piece at y 5.00
			// matches a segment at 5.08, because 5.19 > 5.00 and 4.97 < 5.00.
			if (canCheck) {
				
				if (transform.position.x > minX) {
					if (transform.position.x < maxX) {

						foreach (GameObject part in GameManager.instance.obstacles) {
							if (part.transform.position.y + 0.11f > transform.position.y) {
								if (part.transform.position.y - 0.11f < transform.position.y) {

									// 1 SI ON A TOUCHE UN SEGMENT ROUGE -> FIN DE PARTIE
									if (part.CompareTag (Consts.PART_RED_TAG)) {
										// A red hit ends the game only while the piece is still
										// moving.
										if (speed > 0f) {
											SoundManager.instance.breakingSource.Play ();
											speed = 0f;
											GameManager.instance.GameOver ();
										}
									} else if (part.CompareTag (Consts.PART_ORANGE_TAG)) {
										// SI ON A TOUCHE UN SEGMENT ORANGE
										SoundManager.instance.breakingOrangeSource.Play ();
										// The explosion appears at the piece, tinted with the
										// segment's colour, and the score is passed the explosion
										// object.
										GameObject explosion;
										if (isRight) {
											explosion = Instantiate (rightExplosionPrefab);
										} else {
											explosion = Instantiate (leftExplosionPrefab);
										}
										explosion.transform.position = transform.position;
										explosion.GetComponentInChildren<ParticleSystem> ().startColor = part.GetComponent<SpriteRenderer> ().color;
										GameManager.instance.AddScore (explosion);
										GameManager.instance.obstacles.Remove (part);
										Destroy (part);
										speed += acceleration * Time.deltaTime;
										// GetInt returns 0 for a missing key, so the first coin
										// stores 1.
										PlayerPrefs.SetInt (Consts.PLAYERPREFS_COINS, PlayerPrefs.GetInt (Consts.PLAYERPREFS_COINS) + 1);
									} else if (part.CompareTag (Consts.PART_BLACK_TAG)) {
										// SI ON A TOUCHER UN SEGMENT NOIR
										SoundManager.instance.breakingSource.Play ();
										speed += acceleration * Time.deltaTime;
										// Every part under the same parent is retagged red, so the
										// whole group becomes lethal; the black part itself stays
										// in obstacles.
										Transform parentTransform = part.transform.parent;
										for (int j = 0; j < parentTransform.childCount; j++) {
											parentTransform.GetChild (j).GetComponent<SpriteRenderer> ().color = GameManager.instance.obstacleRedColor;
											parentTransform.GetChild (j).tag = Consts.PART_RED_TAG;
										}
										// This forced switch skips the tap cooldown.
										DoRightOrLeftTranslation ();
									} else {
										// SEGMENT BLANC
										SoundManager.instance.breakingSource.Play ();
										GameObject explosion;
										if (isRight) {
											explosion = Instantiate (rightExplosionPrefab);
										} else {
											explosion = Instantiate (leftExplosionPrefab);
										}
										explosion.transform.position = transform.position;
										explosion.GetComponentInChildren<ParticleSystem> ().startColor = part.GetComponent<SpriteRenderer> ().color;
										GameManager.instance.AddScore (explosion);
										GameManager.instance.obstacles.Remove (part);
										Destroy (part);
										speed += acceleration * Time.deltaTime;
									}
									// Only the first matching segment is handled, and leaving the
									// loop here lets the list be changed inside the foreach.
									break;
								}
							}
						}
						// The cooldown starts after any check inside the band, even when nothing
						// was hit.
						StartCoroutine (WaitBetweenCheck ());
					}
				}

			}
		}

		// AVANCER LE JOUEUR
		private void MoveForward ()
		{
			// Decay begins only after the first tap.
			if (!isNewGame) {
				speed -= damping * Time.deltaTime;
			} 
		
			// The speed > 0 test keeps GameOver from firing again once speed is 0.
			if (speed <= minSpeed && speed > 0) {
				speed = 0;
				GameManager.instance.GameOver ();
			}

			transform.position = new Vector3 (transform.position.x, transform.position.y + speed, 0);
		}

		// RECUPERER L'INPUT DU JOUEUR
		private void GetInput ()
		{
			// A starting tap past Screen.width / 1.4 (about 71% of the width, so past about 771 px
			// on a 1080 px screen) is ignored. An accepted starting tap also falls through to the
			// lane switch below.
			if (isNewGame) {
				if (Input.GetMouseButtonDown (0)) {
					if (Input.mousePosition.x > Screen.width / 1.4f) {
						return;
					}
					isNewGame = false;
					GameManager.instance.StartRealGame ();
				}
			}

			if (Input.GetMouseButtonDown (0)) {
				if (!canTap) {
					return;
				}

				DoRightOrLeftTranslation ();
				StartCoroutine (WaitForTapTiming ());
			}
		}

		/// <summary>
		/// The X tween runs in the fixed update with OutExpo. The tilt takes half of
		/// rotationDuration and the return to upright takes the other half.
		/// </summary>
		private void DoRightOrLeftTranslation ()
		{
			SoundManager.instance.wooshSource.Play ();


			if (isRight) {
				translateTweener.Kill ();
				translateTweener = transform.DOMoveX (LeftPosTransform.position.x, translationDuration).SetEase (Ease.OutExpo).SetUpdate (UpdateType.Fixed);
				rotateTweener.Kill ();
				rotateTweener = transform.DORotate (goingLeftRotation, rotationDuration / 2f).OnComplete (() => {
					rotateTweener.Kill ();
					rotateTweener = transform.DORotate (Vector3.zero, rotationDuration / 2f);
				});
				isRight = false;
			} else {
				translateTweener.Kill ();
				translateTweener = transform.DOMoveX (RightPosTransform.position.x, translationDuration).SetEase (Ease.OutExpo).SetUpdate (UpdateType.Fixed);
				rotateTweener.Kill ();
				rotateTweener = transform.DORotate (goingRightRotation, rotationDuration / 2f).OnComplete (() => {
					rotateTweener.Kill ();
					rotateTweener = transform.DORotate (Vector3.zero, rotationDuration / 2f);
				});
				isRight = true;
			}
		}

		// ATTENDRE UN PEU ENTRE LES CHECK
		private IEnumerator WaitBetweenCheck ()
		{
			canCheck = false;
			yield return new WaitForSeconds (timeBetweenCheck);
			canCheck = true;
		}

		// ATTENDRE UN PEU ENTRE TAP
		private IEnumerator WaitForTapTiming ()
		{
			canTap = false;
			yield return new WaitForSeconds (timeBetweenHit);
			canTap = true;
		}

		/// <summary>
		/// Without this unsubscribe, the event would still hold this destroyed piece's DoAction.
		/// </summary>
		private void OnDestroy ()
		{
			GameManager.instance.OnDoAction -= DoAction;
		}

	}
}
