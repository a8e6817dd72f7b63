// Stand-in for the Unity engine: an orthographic Camera mapping world to screen and back; it renders nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float depth;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public int cullingMask = -1;

        /// <summary>The first enabled camera tagged MainCamera, as Unity finds it.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        /// <summary>
        /// Always the screen's ratio here; Unity's aspect can also be set.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>
        /// Whole screen here; Unity uses the camera's viewport rect.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }

        public int pixelHeight { get { return Screen.height; } }

        /// <summary>
        /// Always orthographic here; a Unity camera with orthographic off maps with perspective
        /// instead.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * orthographicSize * aspect, (position.y - 0.5f) * 2f * orthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, transform.forward);
        }
    }
}
