// Stand-in for the Unity engine (UnityEngine): meshes, renderers and visibility. Nothing is drawn: a renderer is
// visible when it is enabled, active and inside the main camera's view frustum.
namespace UnityEngine
{
    public class Mesh : Object
    {
        internal Vector3[] vertexArray = new Vector3[0];
        internal int[] triangleArray = new int[0];

        public Bounds bounds;

        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set { vertexArray = (Vector3[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])triangleArray.Clone(); }
            set { triangleArray = (int[])value.Clone(); }
        }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            triangleArray = new int[0];
        }

        /// <summary>
        /// This does nothing here, since the stub keeps no normals; Unity computes vertex normals
        /// from the triangles.
        /// </summary>
        public void RecalculateNormals()
        {
        }

        public void RecalculateBounds()
        {
            Bounds b = new Bounds(vertexArray.Length > 0 ? vertexArray[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 v in vertexArray)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        // One mesh of all the instances, each put through its matrix.
        public void CombineMeshes(CombineInstance[] combine)
        {
            System.Collections.Generic.List<Vector3> points = new System.Collections.Generic.List<Vector3>();
            System.Collections.Generic.List<int> indices = new System.Collections.Generic.List<int>();
            foreach (CombineInstance instance in combine)
            {
                int offset = points.Count;
                foreach (Vector3 v in instance.mesh.vertexArray)
                {
                    points.Add(instance.transform.MultiplyPoint3x4(v));
                }
                foreach (int i in instance.mesh.triangleArray)
                {
                    indices.Add(i + offset);
                }
            }
            vertexArray = points.ToArray();
            triangleArray = indices.ToArray();
            RecalculateBounds();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        /// <summary>
        /// This gives the shared mesh itself, where Unity's getter makes and keeps a copy of the
        /// shared mesh on first use; edits made through it here reach every filter that shares the
        /// mesh.
        /// </summary>
        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;

        // The mesh's bounds where the object has a mesh with vertices, else a unit cube scaled with the object.
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter != null && filter.sharedMesh != null && filter.sharedMesh.vertexArray.Length > 0)
                {
                    Vector3[] points = filter.sharedMesh.vertexArray;
                    Matrix4x4 m = transform.localToWorldMatrix;
                    Bounds b = new Bounds(m.MultiplyPoint3x4(points[0]), Vector3.zero);
                    foreach (Vector3 p in points)
                    {
                        b.Encapsulate(m.MultiplyPoint3x4(p));
                    }
                    return b;
                }
                Vector3 scale = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            }
        }

        public bool isVisible
        {
            get
            {
                Camera camera = Camera.main;
                return enabled && !destroyed && gameObject.activeInHierarchy && camera != null
                    && GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(camera), bounds);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public static class GeometryUtility
    {
        // Near, far, left, right, bottom, top, each plane's normal pointing into the view.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 position = t.position, forward = t.forward, right = t.right, up = t.up;
            float tanV = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float tanH = tanV * camera.aspect;
            // Unity returns the planes in the order left, right, bottom, top, near, far; this stub
            // starts with near and far, so code that picks a plane by index gets a different one.
            return new[]
            {
                new Plane(forward, position + forward * camera.nearClipPlane),
                new Plane(-forward, position + forward * camera.farClipPlane),
                new Plane(right + forward * tanH, position),
                new Plane(-right + forward * tanH, position),
                new Plane(up + forward * tanV, position),
                new Plane(-up + forward * tanV, position),
            };
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                Vector3 farthest = new Vector3(c.x + (n.x >= 0 ? e.x : -e.x), c.y + (n.y >= 0 ? e.y : -e.y), c.z + (n.z >= 0 ? e.z : -e.z));
                if (plane.GetDistanceToPoint(farthest) < 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
