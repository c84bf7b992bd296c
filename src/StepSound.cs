/*
 * Plays a footstep where WalkLegs reports one: PlayStep moves this object to the point, then
 * layers a generic step clip with a surface clip.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class StepSound : MonoBehaviour
{
	[SerializeField]
	private AudioClip[] _stepClips = new AudioClip[1];

	[SerializeField]
	private AudioClip[] _defaultMaterialClips = new AudioClip[1];

	private AudioSource _stepSource;

	[SerializeField]
	private float _pitchVariance;

	// Start is called once before the first execution of Update after the MonoBehaviour is created
	private void Start()
	{
		_stepSource = GetComponent<AudioSource>();
	}

	public void PlayStep(GameObject steppedOn, Vector3 stepPos)
	{
		transform.position = stepPos;

		// Uses the nearest SoundMaterial on the struck object or its parents, else
		// _defaultMaterialClips.
		AudioClip[] materialClips
			= steppedOn.GetComponentInParent<SoundMaterial>()?.MaterialClips
				?? _defaultMaterialClips;

		// One pitch applies to both one-shots.
		_stepSource.pitch = 1f - _pitchVariance + Random.value * _pitchVariance;

		_stepSource.PlayOneShot(_stepClips.PickRandom());

		_stepSource.PlayOneShot(materialClips.PickRandom());
	}
}
