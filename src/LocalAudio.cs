/*
 * Plays the serialized clip once at full volume through this object's AudioSource.
 */
using UnityEngine;

public class LocalAudio : MonoBehaviour {

	[SerializeField]
	private AudioClip audioClip;

	private AudioSource source;

	void Awake () {
		source = GetComponent<AudioSource>();
	}

	public void PlayAudio()
	{
		source.PlayOneShot(audioClip, 1.0f);
	}
}
