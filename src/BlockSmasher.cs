using UnityEngine;

public class BlockSmasher : MonoBehaviour
{
    [SerializeField]
    private BoxCollider _smashHitbox;

    private void FixedUpdate()
    {
        // The center is converted to world space and the size scaled by the world scale, so the box
        // follows the hitbox's transform; OverlapBox applies the rotation. It takes half extents,
        // hence the /2.
        Collider[] hitColliders = Physics.OverlapBox(_smashHitbox.transform.TransformPoint(_smashHitbox.center), Vector3.Scale(_smashHitbox.size, _smashHitbox.transform.lossyScale) / 2, _smashHitbox.transform.rotation);
        foreach (Collider hit in hitColliders)
        {
            // Retagging keeps the block from being smashed again and drops it from
            // SandboxSaveLoad's save and clear.
            if (hit.gameObject.CompareTag("PlayerBuilt"))
            {
                hit.gameObject.AddComponent<Rigidbody>();
                hit.gameObject.tag = "Removable";
            }
        }
    }
}
