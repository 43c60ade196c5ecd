// Stand-in for the Unity engine's camera, mesh, renderer and collider components. Nothing is
// drawn: the camera projects world points onto the screen with a real perspective projection,
// and renderers report world-space bounds from their mesh and transform.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// <summary>
        /// The first enabled camera tagged MainCamera on an active object, as the engine finds it.
        /// </summary>
        public static Camera main => Object.Live.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");

        /// <summary>
        /// Pixels from the bottom-left corner in x and y, and the distance in front of the camera
        /// in z (negative behind it).
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float focal = Screen.height * 0.5f / (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            float depth = Mathf.Abs(local.z) < 1e-5f ? 1e-5f : Mathf.Abs(local.z);
            return new Vector3(Screen.width * 0.5f + local.x * focal / depth, Screen.height * 0.5f + local.y * focal / depth, local.z);
        }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }

        /// <summary>
        /// The world-space box around the mesh of the MeshFilter beside it.
        /// </summary>
        public Bounds bounds => WorldBounds.Of(transform, GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? new Bounds(Vector3.zero, Vector3.zero));
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    internal static class WorldBounds
    {
        internal static Bounds Of(Transform transform, Bounds local)
        {
            Bounds world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
            for (int corner = 0; corner < 8; corner++)
            {
                Vector3 offset = new Vector3((corner & 1) == 0 ? -1f : 1f, (corner & 2) == 0 ? -1f : 1f, (corner & 4) == 0 ? -1f : 1f);
                world.Encapsulate(new Bounds(transform.TransformPoint(local.center + Vector3.Scale(local.extents, offset)), Vector3.zero));
            }
            return world;
        }
    }
}
