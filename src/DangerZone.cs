/*
 * While this zone's parent bind cluster is the current one, each frame finds obstacles that
 * overlap the box collider and builds a copy of each new obstacle on the "Highlight" layer. Each
 * copy is redrawn in front of _highlightCamera, using the pose the obstacle had when it was found.
 * Once an obstacle reads as null, a timer starts and its copy switches to the fail material. The
 * copy is removed when TaskAvoided is set or the timer passes _failTime. If another cluster
 * becomes current, every copy is destroyed.
 */
using System.Collections.Generic;
using System.Linq;

using Unity.Netcode;

using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class DangerZone : NetworkBehaviour
{
    /// <summary>
    /// Pairs a copy with its obstacle. Position and Rotation are the obstacle's world pose taken at
    /// construction, so the copy stays where the obstacle was even after the obstacle is gone.
    /// </summary>
    class DangerHighlight
    {
        public DangerHighlight(Transform highlight, Obstacle highlighting)
        {
            Position = highlighting.transform.position;
            Rotation = highlighting.transform.rotation;
            Highlight = highlight;
            Highlighting = highlighting;
        }

        public Vector3 Position { get; }
        public Quaternion Rotation { get; }
        public Transform Highlight { get; }
        public Obstacle Highlighting { get; }
        /// <summary>
        /// Seconds added up since the obstacle became null, compared against _failTime.
        /// </summary>
        public float ExpireTime { get; set; }
        /// <summary>
        /// Set the first time the fail material is applied, so the material is swapped only once.
        /// </summary>
        public bool HasFailed { get; set; }
    }

    BoxCollider _highlightBox;
    List<DangerHighlight> _highlights = new List<DangerHighlight>();
    [SerializeField] Material _highlightMaterial;
    [SerializeField] Material _failMaterial;
    [SerializeField] float _failTime;

    /// <summary>
    /// Found on a parent; highlighting runs only while it is IBindCluster.CurrentBound.
    /// </summary>
    IBindCluster _bindFrom;
    [SerializeField] Transform _highlightCamera;

    void Start()
    {
        _highlightBox = GetComponent<BoxCollider>();
        _bindFrom = GetComponentInParent<IBindCluster>();
    }

    void Update()
    {
        if (IBindCluster.CurrentBound == _bindFrom)
        {
            // The box size is local, so halving it and scaling by lossyScale gives world half
            // extents, and Abs keeps them positive under negative scale. For example, size (2,4,2)
            // with lossyScale (1,-0.5,3) gives (1,-1,3), which becomes (1,1,3).
            Vector3 scaledHalf = Vector3.Scale(_highlightBox.size / 2f, transform.lossyScale);
            Collider[] hitColliders = Physics.OverlapBox(transform.TransformPoint(_highlightBox.center), new Vector3(Mathf.Abs(scaledHalf.x), Mathf.Abs(scaledHalf.y), Mathf.Abs(scaledHalf.z)), transform.rotation);

            foreach (Collider hit in hitColliders)
            {
                // The Any check keeps one copy per obstacle, so later frames and other colliders
                // of the same obstacle add nothing.
                if (hit.TryGetComponent<Obstacle>(out Obstacle zoneObstacle) && !_highlights.Any(highlightData => highlightData.Highlighting == zoneObstacle))
                {
                    GameObject highlightObject = new GameObject("Danger");
                    highlightObject.gameObject.layer = LayerMask.NameToLayer("Highlight");
                    highlightObject.transform.localScale = hit.transform.localScale;

                    MeshFilter[] meshes = zoneObstacle.GetComponentsInChildren<MeshFilter>();
                    // A single mesh goes on the root object. Several meshes each get a child, so
                    // each keeps its own offset from the obstacle.
                    if (meshes.Length == 1)
                    {
                        highlightObject.gameObject.AddComponent<MeshFilter>().sharedMesh = meshes[0].sharedMesh;
                        MeshRenderer itemRenderer = highlightObject.AddComponent<MeshRenderer>();
                        // One highlight material for each submesh, so every submesh is drawn with
                        // it.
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
                            childHighlight.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh.sharedMesh;
                            childHighlight.SetParent(highlightObject.transform);

                            // Sets the child's pose relative to the obstacle: the point goes
                            // through the obstacle's InverseTransformPoint, and the rotation is
                            // the obstacle's inverse rotation times the mesh rotation.
                            childHighlight.SetLocalPositionAndRotation(zoneObstacle.transform.InverseTransformPoint(mesh.transform.position), Quaternion.Inverse(zoneObstacle.transform.rotation) * mesh.transform.rotation);
                            childHighlight.localScale = mesh.transform.localScale;

                            MeshRenderer itemRenderer = childHighlight.gameObject.AddComponent<MeshRenderer>();
                            List<Material> materials = new List<Material>(meshes[0].sharedMesh.subMeshCount);

                            for (int i = 0; i < mesh.sharedMesh.subMeshCount; i++)
                            {
                                materials.Add(_highlightMaterial);
                            }

                            itemRenderer.SetMaterials(materials);
                        }
                    }

                    _highlights.Add(new DangerHighlight(highlightObject.transform, zoneObstacle));
                }
            }

            // After RemoveAt, i is stepped back so the entry that slides into slot i is not
            // skipped.
            for (int i = 0; i < _highlights.Count; i++)
            {
                DangerHighlight highlightData = _highlights[i];
                if (highlightData.Highlighting == null)
                {
                    // Time is added only while the obstacle is null, so this counts seconds since
                    // it disappeared.
                    highlightData.ExpireTime += Time.deltaTime;

                    if (highlightData.Highlighting.TaskAvoided || highlightData.ExpireTime > _failTime)
                    {
                        Destroy(highlightData.Highlight.gameObject);
                        _highlights.RemoveAt(i);
                        i--;
                    }
                    else if (!highlightData.HasFailed)
                    {
                        highlightData.HasFailed = true;

                        foreach (MeshRenderer renderer in highlightData.Highlight.GetComponentsInChildren<MeshRenderer>())
                        {
                            renderer.sharedMaterial = _failMaterial;
                        }
                    }
                }

                // Maps the stored pose from Camera.main's space into _highlightCamera's space. For
                // example, a point 5 units in front of the main camera lands 5 units in front of
                // _highlightCamera.
                highlightData.Highlight.SetPositionAndRotation(_highlightCamera.TransformPoint(Camera.main.transform.InverseTransformPoint(highlightData.Position)), _highlightCamera.rotation * Quaternion.Inverse(Camera.main.transform.rotation) * highlightData.Rotation);
            }
        }
        else if (_highlights.Count > 0)
        {
            // Every copy is destroyed and the list is cleared. The copies are rebuilt from the
            // overlap once this cluster is current again.
            foreach (DangerHighlight highlightData in _highlights)
            {
                Destroy(highlightData.Highlight.gameObject);
            }
            _highlights.Clear();
        }
    }
}
