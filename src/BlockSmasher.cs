using UnityEngine;

public class BlockSmasher : MonoBehaviour
{
    [SerializeField]
    private BoxCollider _smashHitbox;

    private void FixedUpdate()
    {
        // Center and size are converted to world space so the box follows the hitbox's transform.
        // OverlapBox takes half extents, hence the /2.
        Collider[] hitColliders = Physics.OverlapBox(_smashHitbox.transform.TransformPoint(_smashHitbox.center), _smashHitbox.transform.TransformVector(_smashHitbox.size) / 2, _smashHitbox.transform.rotation);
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
