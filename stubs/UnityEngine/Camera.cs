// Stand-in for the Unity engine (UnityEngine): Camera, a perspective view that decides what is on screen
// (nothing is drawn). Camera space looks along +z, as in Unity.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static Camera mainCamera;

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        // The first active camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                if (mainCamera == null || !mainCamera.isActiveAndEnabled)
                {
                    mainCamera = null;
                    foreach (Camera c in Engine.Find<Camera>())
                    {
                        if (mainCamera == null && c.isActiveAndEnabled && c.CompareTag("MainCamera"))
                        {
                            mainCamera = c;
                        }
                    }
                }
                return mainCamera;
            }
        }

        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        internal static void Reset()
        {
            mainCamera = null;
        }

        // Viewport x, y in 0..1 across the view and z the depth in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            float halfWidth = halfHeight * aspect;
            return new Vector3(0.5f + local.x / (2f * halfWidth), 0.5f + local.y / (2f * halfHeight), local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
        }
    }
}
