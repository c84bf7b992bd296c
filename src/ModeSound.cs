/*
 * Plays a cue whenever Movement raises OnSwitched, subscribed in Start: the swinging clip if
 * IsSwinging, else the braced walk if IsBracing, else the plain walk.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class ModeSound : MonoBehaviour
{
	private AudioSource _switchSource;

	[SerializeField]
	private float _pitchVariance;

	[SerializeField]
	private AudioClip _nowSwinging;

	[SerializeField]
	private AudioClip _nowWalking;

	[SerializeField]
	private AudioClip _nowWalkingBraced;

	private PlayerComponents _componentSet;

	// Start is called once before the first execution of Update after the MonoBehaviour is created
	private void Start()
	{
		_switchSource = GetComponent<AudioSource>();
		_componentSet = GetComponentInParent<PlayerComponents>();

		_componentSet.Movement.OnSwitched += OnSwitchMovement;
	}

	private void OnSwitchMovement()
	{
		// Pitch falls between 1 minus _pitchVariance and 1, e.g. 0.2 gives 0.8 to 1.0, and stays
		// set until the next switch.
		_switchSource.pitch = 1f - _pitchVariance + Random.value * _pitchVariance;

		if (_componentSet.Movement.IsSwinging)
		{
			_switchSource.clip = _nowSwinging;

		}

		else if (_componentSet.Movement.IsBracing)
		{
			_switchSource.clip = _nowWalkingBraced;

		}

		else
		{
			_switchSource.clip = _nowWalking;
		}

		_switchSource.Play();
	}
}
