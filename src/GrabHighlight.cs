/*
 * Each frame a ray from the main camera looks for a grabbable, as long as the local player is not
 * swinging. When it finds one, it builds a copy of that item on the "Highlight" layer, placed
 * relative to this object the way the item sits relative to Camera.main. The copy is rebuilt only
 * when the target changes. Between changes, only its pose and the poses of its parts are updated.
 * Losing the target destroys the copy.
 */
using System.Collections.Generic;

using Unity.VisualScripting;

using UnityEngine;

public class GrabHighlight : MonoBehaviour
{
    [SerializeField] float _grabDistance;
    [SerializeField] Material _highlightMaterial;
    Grabbable _currentHighlight;
    Transform _highlightObject;

    /// <summary>
    /// Maps each source mesh to its part in the copy. It is filled only for items with several
    /// meshes.
    /// </summary>
    Dictionary<MeshFilter, Transform> _compositeEquivalents = new Dictionary<MeshFilter, Transform>();

    void Update()
    {
        // The mask covers every layer except Player, so the ray passes through the player's own
        // colliders.
        if (PlayerComponents.LocalComponents != null && !PlayerComponents.LocalComponents.Movement.IsSwinging && Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out RaycastHit hit, _grabDistance, ~LayerMask.GetMask("Player")))
        {
            // Searching up through parents means a child collider still selects the whole item.
            Grabbable hitGrabbable = hit.transform.GetComponentInParent<Grabbable>();

            if (hitGrabbable != null && hitGrabbable.CanBeGrabbed)
            {
                // Same target as last frame, so only the poses are refreshed.
                if (_currentHighlight == hitGrabbable)
                {
                    _highlightObject.SetPositionAndRotation(transform.TransformPoint(Camera.main.transform.InverseTransformPoint(hitGrabbable.transform.position)), transform.rotation * Quaternion.Inverse(Camera.main.transform.rotation) * hitGrabbable.transform.rotation);

                    if (_compositeEquivalents.Count > 0)
                    {
                        // The keys are the meshes found when the copy was built, and the parts follow
                        // any live movement of the children. A mesh activated since has no part.
                        foreach (MeshFilter mesh in hitGrabbable.GetComponentsInChildren<MeshFilter>())
                        {
                            if (_compositeEquivalents.TryGetValue(mesh, out Transform part))
                                part.SetLocalPositionAndRotation(hitGrabbable.transform.InverseTransformPoint(mesh.transform.position), Quaternion.Inverse(hitGrabbable.transform.rotation) * mesh.transform.rotation);
                        }
                    }
                }
                else
                {
                    _currentHighlight = hitGrabbable;

                    if (_highlightObject != null)
                    {
                        Destroy(_highlightObject.gameObject);
                    }
                    // Cleared along with the old copy, so parts of the previous target are never
                    // moved.
                    _compositeEquivalents.Clear();
                    _highlightObject = new GameObject("Highlight").transform;
                    _highlightObject.gameObject.layer = LayerMask.NameToLayer("Highlight");

                    MeshFilter[] meshes = hitGrabbable.GetComponentsInChildren<MeshFilter>();
                    if (meshes.Length == 1)
                    {
                        _highlightObject.AddComponent<MeshFilter>().sharedMesh = meshes[0].sharedMesh;
                        MeshRenderer itemRenderer = _highlightObject.AddComponent<MeshRenderer>();
                        List<Material> materials = new List<Material>(meshes[0].sharedMesh.subMeshCount);

                        for (int i = 0; i < meshes[0].sharedMesh.subMeshCount; i++)
                        {
                            materials.Add(_highlightMaterial);
                        }

                        itemRenderer.SetMaterials(materials);
                    }
                    else
                    {
                        foreach (MeshFilter mesh in meshes)
                        {
                            Transform childHighlight = new GameObject("Highlighted Mesh").transform;
                            childHighlight.gameObject.layer = LayerMask.NameToLayer("Highlight");
                            childHighlight.AddComponent<MeshFilter>().sharedMesh = mesh.sharedMesh;
                            childHighlight.SetParent(_highlightObject);

                            childHighlight.SetLocalPositionAndRotation(hitGrabbable.transform.InverseTransformPoint(mesh.transform.position), Quaternion.Inverse(hitGrabbable.transform.rotation) * mesh.transform.rotation);
                            // The root's own scale is on the copy already.
                            childHighlight.localScale = mesh.transform == hitGrabbable.transform ? Vector3.one : mesh.transform.localScale;

                            MeshRenderer itemRenderer = childHighlight.AddComponent<MeshRenderer>();
                            List<Material> materials = new List<Material>(meshes[0].sharedMesh.subMeshCount);

                            for (int i = 0; i < mesh.sharedMesh.subMeshCount; i++)
                            {
                                materials.Add(_highlightMaterial);
                            }

                            itemRenderer.SetMaterials(materials);

                            // Recorded so that later frames can move this part.
                            _compositeEquivalents[mesh] = childHighlight;
                        }
                    }

                    _highlightObject.SetPositionAndRotation(transform.TransformPoint(Camera.main.transform.InverseTransformPoint(hitGrabbable.transform.position)), transform.rotation * Quaternion.Inverse(Camera.main.transform.rotation) * hitGrabbable.transform.rotation);
                    // The root takes the item's local scale. Each part keeps its own local scale,
                    // apart from the root's mesh.
                    _highlightObject.localScale = hitGrabbable.transform.localScale;
                }
            }
            else
            {
                if (_currentHighlight != null)
                {
                    // Clearing the target makes the next hit on the same item build a new copy,
                    // because the old copy is destroyed below.
                    _currentHighlight = null;
                }

                if (_highlightObject != null)
                {
                    Destroy(_highlightObject.gameObject);
                }
            }
        }
        else
        {
            if (_currentHighlight != null)
            {
                _currentHighlight = null;
            }

            if (_highlightObject != null)
            {
                Destroy(_highlightObject.gameObject);
            }
        }
    }
}
