/*
 * Plays grapple sounds when the sibling GrappleHand's IsGrappled turns true, checked each physics
 * step. _wasGrappled holds last step's state, so the sounds fire once per attach and are ready
 * again only after a release.
 */
using UnityEngine;

[RequireComponent(typeof(GrappleHand), typeof(AudioSource))]
public class GrappleSound : MonoBehaviour
{
	[SerializeField]
	private AudioClip[] _attachClips = new AudioClip[1];

	[SerializeField]
	private AudioClip[] _clangClips = new AudioClip[1];

	private PlayerComponents _playerComponents;

	private GrappleHand _grappler;

	private AudioSource _clipLoader;

	private bool _wasGrappled;

	// Start is called once before the first execution of Update after the MonoBehaviour is created
	private void Start()
	{
		_playerComponents = GetComponentInParent<PlayerComponents>();
		_grappler = GetComponent<GrappleHand>();
		_clipLoader = GetComponent<AudioSource>();
	}

	private void FixedUpdate()
	{
		if (_grappler.IsGrappled && !_wasGrappled)
		{
			_wasGrappled = true;

			_clipLoader.PlayOneShot(_clangClips.PickRandom());

			// PlayOneShot leaves clip untouched, so the clang keeps sounding while Play starts the
			// attach clip.
			_clipLoader.clip = _attachClips.PickRandom();

			_clipLoader.Play();

		}

		if (!_grappler.IsGrappled && _wasGrappled)
		{
			_wasGrappled = false;

		}
	}
}
