/// <summary>
/// AudioClipPlayer.cs
/// </summary>
using UnityEngine;

/// <summary>
/// Every Play method is static, so callers need no reference to this component. Each method borrows
/// the clip and volume fields of the registered instance.
/// </summary>
public class AudioClipPlayer : MonoBehaviour {
	public AudioClip itsTileStopClip;
	public float itsTileStopVolume;
	public AudioClip itsResultClip;
	public float itsResultVolume;
	public AudioClip itsSolverClip;
	public float itsSolverVolume;

	/// <summary>
	/// Awake sets this. The Play methods read it and the shared source, so calling one before any
	/// instance has woken throws. The last instance to wake is the one used.
	/// </summary>
	static AudioClipPlayer itsPlayerInstance;
	static AudioSource itsAudio;

	void Awake() {
		// set as static
		itsPlayerInstance = this;
		// refer audiosource
		itsAudio = GetComponent<AudioSource>();
	}

	public static void PlayTileStop() {
		// PlayOneShot lets this clip overlap any sound already playing on the source.
		itsAudio.PlayOneShot(itsPlayerInstance.itsTileStopClip, itsPlayerInstance.itsTileStopVolume);
	}

	public static void PlayResult() {
		itsAudio.PlayOneShot(itsPlayerInstance.itsResultClip, itsPlayerInstance.itsResultVolume);
	}

	public static void PlaySolver() {
		itsAudio.PlayOneShot(itsPlayerInstance.itsSolverClip, itsPlayerInstance.itsSolverVolume);
	}
}
