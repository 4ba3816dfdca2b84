/*
 * Holds the four audio sources, which are assigned from outside, behind a static instance; the
 * first instance to wake keeps it, and any later one destroys its own object.
 */
using UnityEngine;

namespace TalroDor.BreakLiner
{
	/// <summary>
	/// Sound singleton: the sources that Character plays.
	/// </summary>
	public class SoundManager : MonoBehaviour
	{

		public static SoundManager instance = null;

		public AudioSource explosionSource;
		public AudioSource breakingSource;
		public AudioSource breakingOrangeSource;
		public AudioSource wooshSource;

		private void Awake ()
		{
			if (instance == null) {
				instance = this;
			} else if (instance != this) {
				Destroy (gameObject);
			}
		}

	}
}
