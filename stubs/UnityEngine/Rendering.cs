// Stand-in for the engine's rendering types: cameras (Camera.main and the viewport projection),
// lights, renderers, meshes, materials and textures. Nothing is drawn; these hold the state the
// game sets and reads back.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField]
        private float m_FieldOfView = 60f;

        [SerializeField]
        private float m_NearClipPlane = 0.3f;

        [SerializeField]
        private float m_FarClipPlane = 1000f;

        [SerializeField]
        private RenderTexture m_TargetTexture;

        private bool m_AspectSet;

        private float m_Aspect;

        /// <summary>
        /// The first enabled Camera on an active object tagged "MainCamera", or null.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID))
                {
                    if (camera != null && camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Vertical field of view in degrees.
        /// </summary>
        public float fieldOfView
        {
            get
            {
                return m_FieldOfView;
            }
            set
            {
                m_FieldOfView = value;
            }
        }

        /// <summary>
        /// Width over height: the screen's unless set.
        /// </summary>
        public float aspect
        {
            get
            {
                if (m_AspectSet)
                {
                    return m_Aspect;
                }
                Resolution resolution = Screen.currentResolution;
                return resolution.height == 0 ? 1f : (float)resolution.width / resolution.height;
            }
            set
            {
                m_Aspect = value;
                m_AspectSet = true;
            }
        }

        public float nearClipPlane
        {
            get
            {
                return m_NearClipPlane;
            }
            set
            {
                m_NearClipPlane = value;
            }
        }

        public float farClipPlane
        {
            get
            {
                return m_FarClipPlane;
            }
            set
            {
                m_FarClipPlane = value;
            }
        }

        public RenderTexture targetTexture
        {
            get
            {
                return m_TargetTexture;
            }
            set
            {
                m_TargetTexture = value;
            }
        }

        /// <summary>
        /// Perspective projection into the viewport: (0,0) bottom left, (1,1) top right, z the
        /// distance along the camera's forward. The camera's scale is ignored.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tanHalf = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            float vx = 0.5f + p.x / (p.z * tanHalf * aspect) * 0.5f;
            float vy = 0.5f + p.y / (p.z * tanHalf) * 0.5f;
            return new Vector3(vx, vy, p.z);
        }
    }

    public class Light : Behaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;

        public Color color
        {
            get
            {
                return m_Color;
            }
            set
            {
                m_Color = value;
            }
        }
    }

    /// <summary>
    /// Base of the renderers: on/off, materials and shadow mode.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        [SerializeField]
        private Material[] m_Materials = new Material[0];

        [SerializeField]
        private ShadowCastingMode m_ShadowCastingMode = ShadowCastingMode.On;

        public bool enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                m_Enabled = value;
            }
        }

        /// <summary>
        /// The first material; setting it replaces the first slot (making one if there is none).
        /// </summary>
        public Material sharedMaterial
        {
            get
            {
                return m_Materials.Length > 0 ? m_Materials[0] : null;
            }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
            }
        }

        /// <summary>
        /// A copy of the material slots (for the host to read what SetMaterials set).
        /// </summary>
        public Material[] sharedMaterials => (Material[])m_Materials.Clone();

        public ShadowCastingMode shadowCastingMode
        {
            get
            {
                return m_ShadowCastingMode;
            }
            set
            {
                m_ShadowCastingMode = value;
            }
        }

        public void SetMaterials(List<Material> materials)
        {
            m_Materials = materials == null ? new Material[0] : materials.ToArray();
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// A polyline of positionCount points.
    /// </summary>
    public class LineRenderer : Renderer
    {
        [SerializeField]
        private Vector3[] m_Positions = new Vector3[0];

        /// <summary>
        /// Number of points; changing it keeps the leading points and zeroes new ones.
        /// </summary>
        public int positionCount
        {
            get
            {
                return m_Positions.Length;
            }
            set
            {
                Vector3[] resized = new Vector3[Math.Max(0, value)];
                Array.Copy(m_Positions, resized, Math.Min(m_Positions.Length, resized.Length));
                m_Positions = resized;
            }
        }

        /// <summary>
        /// Sets one point. An index outside 0..positionCount-1 is ignored, as the engine only
        /// reports it.
        /// </summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                return;
            }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                return Vector3.zero;
            }
            return m_Positions[index];
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField]
        private Mesh m_SharedMesh;

        public Mesh sharedMesh
        {
            get
            {
                return m_SharedMesh;
            }
            set
            {
                m_SharedMesh = value;
            }
        }
    }

    /// <summary>
    /// A mesh asset; only its submesh count is held.
    /// </summary>
    public class Mesh : Object
    {
        public int subMeshCount { get; set; } = 1;
    }

    /// <summary>
    /// A material asset: its main texture.
    /// </summary>
    public class Material : Object
    {
        public Material()
        {
        }

        /// <summary>
        /// A new material with the source's name and texture.
        /// </summary>
        public Material(Material source)
        {
            if (!ReferenceEquals(source, null))
            {
                name = source.name;
                mainTexture = source.mainTexture;
            }
        }

        public Texture mainTexture { get; set; }
    }

    /// <summary>
    /// Base of the texture assets.
    /// </summary>
    public class Texture : Object
    {
    }

    /// <summary>
    /// A render target: only its size is held.
    /// </summary>
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        /// <summary>
        /// A new texture with the same size and depth.
        /// </summary>
        public RenderTexture(RenderTexture textureToCopy)
        {
            if (!ReferenceEquals(textureToCopy, null))
            {
                name = textureToCopy.name;
                width = textureToCopy.width;
                height = textureToCopy.height;
                depth = textureToCopy.depth;
            }
        }

        public int width { get; set; }

        public int height { get; set; }

        internal int depth;

        public void Release()
        {
        }

        public void DiscardContents()
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// How a renderer casts shadows. ShadowsOnly has the number the game's listing gives it.
    /// </summary>
    public enum ShadowCastingMode
    {
        ShadowsOnly = 0,
        Off = 1,
        On = 2,
        TwoSided = 3,
    }

    /// <summary>
    /// Only named by the game's imports.
    /// </summary>
    public static class VirtualTexturing
    {
        public static class Debugging
        {
        }
    }
}
