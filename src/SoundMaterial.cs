/*
 * Supplies the footstep clips StepSound plays for this object and anything under it.
 */
using UnityEngine;

public class SoundMaterial : MonoBehaviour
{
	[field: SerializeField]
	public AudioClip[] MaterialClips { get; private set; } = new AudioClip[1];
}
