// Stand-in for the Unity engine (UnityEngine): plain physics. Rigidbodies move by their velocity; where a moving
// (non-kinematic) body's solid collider then overlaps a static solid collider (one with no Rigidbody), the body is
// moved back out along the ground axis (x or z) of least overlap and loses the velocity's part into it. Colliders
// touch when their world bounds overlap (a MeshCollider: one of its triangles on the ground plane x/z against the
// other's bounds, heights overlapping); OnTriggerEnter / OnCollisionEnter are sent on the step in which touching
// begins, for pairs where at least one collider has an attached Rigidbody, and reach a collider only while both
// are still enabled and active. Layer pairs set by IgnoreLayerCollision neither touch nor push.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Bodies here have no mass, drag or gravity: the position moves only by velocity, and velocity
    /// changes only where Push clears its part into a static collider, whereas a Unity Rigidbody
    /// falls under gravity unless useGravity is turned off.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;

        internal override void OnAttached()
        {
            Physics.bodies.Add(this);
        }

        internal override void OnDestroyed()
        {
            Physics.bodies.Remove(this);
        }
    }

    public class Collider : Component
    {
        [SerializeField] private bool colliderEnabled = true;
        public bool isTrigger;

        public bool enabled
        {
            get { return colliderEnabled; }
            set { colliderEnabled = value; }
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        internal bool Live
        {
            get { return colliderEnabled && !destroyed && gameObject.activeInHierarchy; }
        }

        internal override void OnAttached()
        {
            Physics.colliders.Add(this);
        }

        internal override void OnDestroyed()
        {
            Physics.colliders.Remove(this);
        }

        // A box in local space turned into its world bounds.
        internal Bounds WorldBounds(Vector3 localCenter, Vector3 localSize)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 half = localSize * 0.5f;
            Vector3 extents = new Vector3(
                Mathf.Abs(m.m00) * half.x + Mathf.Abs(m.m01) * half.y + Mathf.Abs(m.m02) * half.z,
                Mathf.Abs(m.m10) * half.x + Mathf.Abs(m.m11) * half.y + Mathf.Abs(m.m12) * half.z,
                Mathf.Abs(m.m20) * half.x + Mathf.Abs(m.m21) * half.y + Mathf.Abs(m.m22) * half.z);
            return new Bounds(m.MultiplyPoint3x4(localCenter), extents * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get { return WorldBounds(center, size); }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
                return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        public override Bounds bounds
        {
            get
            {
                Vector3[] points = WorldVertices();
                if (points.Length == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Bounds b = new Bounds(points[0], Vector3.zero);
                foreach (Vector3 p in points)
                {
                    b.Encapsulate(p);
                }
                return b;
            }
        }

        internal Vector3[] WorldVertices()
        {
            if (sharedMesh == null)
            {
                return new Vector3[0];
            }
            Vector3[] points = (Vector3[])sharedMesh.vertexArray.Clone();
            Matrix4x4 m = transform.localToWorldMatrix;
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = m.MultiplyPoint3x4(points[i]);
            }
            return points;
        }

        // Does one of the mesh's triangles overlap the box on the ground plane, with their heights overlapping?
        internal bool Touches(Bounds box)
        {
            if (sharedMesh == null)
            {
                return false;
            }
            Vector3[] p = WorldVertices();
            int[] t = sharedMesh.triangleArray;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                if (TriangleTouches(p[t[i]], p[t[i + 1]], p[t[i + 2]], box))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool TriangleTouches(Vector3 a, Vector3 b, Vector3 c, Bounds box)
        {
            Vector3 min = box.min, max = box.max;
            if (Mathf.Max(a.y, Mathf.Max(b.y, c.y)) < min.y || Mathf.Min(a.y, Mathf.Min(b.y, c.y)) > max.y)
            {
                return false;
            }
            if (Mathf.Max(a.x, Mathf.Max(b.x, c.x)) < min.x || Mathf.Min(a.x, Mathf.Min(b.x, c.x)) > max.x
                || Mathf.Max(a.z, Mathf.Max(b.z, c.z)) < min.z || Mathf.Min(a.z, Mathf.Min(b.z, c.z)) > max.z)
            {
                return false;
            }
            // Separating axes: the normals of the triangle's edges on the x/z plane.
            Vector2[] tri = { new Vector2(a.x, a.z), new Vector2(b.x, b.z), new Vector2(c.x, c.z) };
            Vector2[] rect = { new Vector2(min.x, min.z), new Vector2(max.x, min.z), new Vector2(max.x, max.z), new Vector2(min.x, max.z) };
            for (int i = 0; i < 3; i++)
            {
                Vector2 edge = tri[(i + 1) % 3] - tri[i];
                Vector2 axis = new Vector2(-edge.y, edge.x);
                float triMin = float.MaxValue, triMax = float.MinValue, rectMin = float.MaxValue, rectMax = float.MinValue;
                foreach (Vector2 v in tri)
                {
                    float d = Vector2.Dot(axis, v);
                    triMin = Mathf.Min(triMin, d);
                    triMax = Mathf.Max(triMax, d);
                }
                foreach (Vector2 v in rect)
                {
                    float d = Vector2.Dot(axis, v);
                    rectMin = Mathf.Min(rectMin, d);
                    rectMax = Mathf.Max(rectMax, d);
                }
                if (triMax < rectMin || rectMax < triMin)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Only the other collider and its object are given here; Unity's Collision also carries
    /// contact points, the relative velocity and the other rigidbody.
    /// </summary>
    public class Collision
    {
        public Collider collider { get; internal set; }

        public GameObject gameObject
        {
            get { return collider.gameObject; }
        }
    }

    public static class Physics
    {
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        private static HashSet<(int, int)> touching = new HashSet<(int, int)>(), touchingNow = new HashSet<(int, int)>();
        private static readonly List<Collider> live = new List<Collider>();
        private static readonly List<(Collider, Collider)> begun = new List<(Collider, Collider)>();
        private static Bounds[] bounds = new Bounds[0];
        private static Vector3[] mins = new Vector3[0], maxs = new Vector3[0];
        private static Rigidbody[] attached = new Rigidbody[0];
        private static int[] layers = new int[0];
        private static readonly bool[,] ignoredLayers = new bool[32, 32];

        internal static void Reset()
        {
            bodies.Clear();
            colliders.Clear();
            touching.Clear();
            Array.Clear(ignoredLayers);
        }

        /// <summary>
        /// Layers can only be set to ignore each other here; Unity's version takes a third
        /// argument, ignore, which defaults to true and can be passed false to undo the setting.
        /// </summary>
        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
            ignoredLayers[layer1, layer2] = true;
            ignoredLayers[layer2, layer1] = true;
        }

        internal static void Simulate(float deltaTime)
        {
            foreach (Rigidbody body in bodies.ToArray())
            {
                if (!body.isKinematic && !body.destroyed && body.gameObject.activeInHierarchy)
                {
                    body.transform.position += body.velocity * deltaTime;
                }
            }

            live.Clear();
            foreach (Collider c in colliders)
            {
                if (c.Live)
                {
                    live.Add(c);
                }
            }
            if (bounds.Length < live.Count)
            {
                bounds = new Bounds[live.Count * 2];
                mins = new Vector3[live.Count * 2];
                maxs = new Vector3[live.Count * 2];
                attached = new Rigidbody[live.Count * 2];
                layers = new int[live.Count * 2];
            }
            for (int i = 0; i < live.Count; i++)
            {
                bounds[i] = live[i].bounds;
                mins[i] = bounds[i].min;
                maxs[i] = bounds[i].max;
                // Engine objects here are alive: plain reference tests keep the pair loop cheap.
                attached[i] = live[i].attachedRigidbody;
                layers[i] = live[i].gameObject.layer;
            }

            HashSet<(int, int)> now = touchingNow;
            now.Clear();
            begun.Clear();
            // Contact response first: a moving body's solid colliders against the static solid ones.
            for (int i = 0; i < live.Count; i++)
            {
                if (ReferenceEquals(attached[i], null) || attached[i].isKinematic || live[i].isTrigger)
                {
                    continue;
                }
                for (int j = 0; j < live.Count; j++)
                {
                    if (!ReferenceEquals(attached[j], null) || live[j].isTrigger || !Overlap(i, j))
                    {
                        continue;
                    }
                    Push(attached[i], i, j);
                    Touched(i, j, now);
                }
            }
            // This loop does not check isKinematic, so a kinematic body that meets a static or
            // another kinematic solid collider gets OnCollisionEnter here, where Unity sends no
            // collision message for those pairs.
            for (int i = 0; i < live.Count; i++)
            {
                if (ReferenceEquals(attached[i], null))
                {
                    continue;
                }
                for (int j = 0; j < live.Count; j++)
                {
                    // Pairs of two bodies are looked at once; colliders of one body never touch each other.
                    if ((j < i && !ReferenceEquals(attached[j], null)) || ReferenceEquals(attached[j], attached[i]) || !Overlap(i, j))
                    {
                        continue;
                    }
                    Touched(i, j, now);
                }
            }
            touchingNow = touching;
            touching = now;

            // Only the Enter messages are sent here; Unity also sends OnTriggerStay,
            // OnTriggerExit, OnCollisionStay and OnCollisionExit, which never arrive in this stub.
            foreach ((Collider a, Collider b) in begun.ToArray())
            {
                if (a.isTrigger || b.isTrigger)
                {
                    Notify(a, b, "OnTriggerEnter", b);
                    Notify(b, a, "OnTriggerEnter", a);
                }
                else
                {
                    Notify(a, b, "OnCollisionEnter", new Collision { collider = b });
                    Notify(b, a, "OnCollisionEnter", new Collision { collider = a });
                }
            }
        }

        // Do the live colliders i and j (not the same, of layers that collide) touch after this step's moves?
        private static bool Overlap(int i, int j)
        {
            return maxs[j].x >= mins[i].x && mins[j].x <= maxs[i].x && maxs[j].z >= mins[i].z && mins[j].z <= maxs[i].z
                && j != i && !ignoredLayers[layers[i], layers[j]] && Touch(live[i], bounds[i], live[j], bounds[j]);
        }

        private static void Touched(int i, int j, HashSet<(int, int)> now)
        {
            (int, int) key = Key(live[i], live[j]);
            if (now.Add(key) && !touching.Contains(key))
            {
                begun.Add((live[i], live[j]));
            }
        }

        // Moves the body out of the static collider j along x or z, whichever needs less, with the colliders
        // of the body; the velocity's part into j is taken away.
        private static void Push(Rigidbody body, int i, int j)
        {
            float right = maxs[j].x - mins[i].x, left = maxs[i].x - mins[j].x;
            float forward = maxs[j].z - mins[i].z, back = maxs[i].z - mins[j].z;
            Vector3 shift;
            if (Mathf.Min(right, left) <= Mathf.Min(forward, back))
            {
                shift = new Vector3(right < left ? right : -left, 0, 0);
                if (shift.x * body.velocity.x < 0)
                {
                    body.velocity.x = 0;
                }
            }
            else
            {
                shift = new Vector3(0, 0, forward < back ? forward : -back);
                if (shift.z * body.velocity.z < 0)
                {
                    body.velocity.z = 0;
                }
            }
            body.transform.position += shift;
            for (int k = 0; k < live.Count; k++)
            {
                if (ReferenceEquals(attached[k], body))
                {
                    bounds[k].center += shift;
                    mins[k] += shift;
                    maxs[k] += shift;
                }
            }
        }

        private static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        private static bool Touch(Collider a, Bounds boundsA, Collider b, Bounds boundsB)
        {
            if (!boundsA.Intersects(boundsB))
            {
                return false;
            }
            if (a is MeshCollider meshA)
            {
                return meshA.Touches(boundsB);
            }
            if (b is MeshCollider meshB)
            {
                return meshB.Touches(boundsA);
            }
            return true;
        }

        // Sends the message to the collider's object and its body's, each only while both colliders are live.
        private static void Notify(Collider self, Collider other, string message, object argument)
        {
            if (!self.Live || !other.Live)
            {
                return;
            }
            Engine.Send(self.gameObject, message, argument);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject && self.Live && other.Live)
            {
                Engine.Send(body.gameObject, message, argument);
            }
        }

        /// <summary>
        /// The test uses the collider's world bounds box rather than its shape, so a sphere, a
        /// rotated box or a mesh is found from corners of that box where Unity's query would miss
        /// it.
        /// </summary>
        private static bool InSphere(Collider c, Vector3 position, float radius, int layerMask)
        {
            if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0)
            {
                return false;
            }
            Bounds b = c.bounds;
            Vector3 min = b.min, max = b.max;
            Vector3 nearest = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
            return (nearest - position).sqrMagnitude <= radius * radius;
        }

        // Fills results from index 0 and writes nothing past the count it returns.
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            int count = 0;
            foreach (Collider c in colliders)
            {
                if (count < results.Length && InSphere(c, position, radius, layerMask))
                {
                    results[count++] = c;
                }
            }
            return count;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            return colliders.Exists(c => InSphere(c, position, radius, layerMask));
        }
    }
}
