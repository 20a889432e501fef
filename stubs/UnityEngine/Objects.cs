// Stand-in for the engine (UnityEngine.dll): objects, components, the transform hierarchy,
// meshes, materials, textures, the camera and ray picking. Only the members the plug-in calls,
// written from its callers; not the engine's code.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;
        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static void Destroy(Object obj) { if ((object)obj != null) Engine.QueueDestroy(obj); }
        public static void DestroyImmediate(Object obj) { if ((object)obj != null) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)original.Clone(); }
        /// <summary>
        /// Only Mesh overrides this, so Instantiate throws for every other object, whereas Unity
        /// clones game objects, components and assets alike.
        /// </summary>
        internal virtual Object Clone() { throw new NotSupportedException("The stand-in copies meshes only."); }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return this == (o as Object); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        /// <summary>A component is named after its game object.</summary>
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Transform t = new Transform();
            t.gameObject = this;
            components.Add(t);
            Engine.Register(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public int layer { get; set; }
        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            // A particle system always comes with its renderer.
            if (c is ParticleSystem && GetComponent<ParticleSystemRenderer>() == null) AddComponent(typeof(ParticleSystemRenderer));
            if (c is MonoBehaviour) Engine.AddBehaviour((MonoBehaviour)c);
            return c;
        }
        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in components) if (c is T && !c.destroyed) return (T)c;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().mesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            // Every primitive gets a plain Collider, which Physics.Raycast tests as the box around
            // the mesh; Unity adds a collider shaped to the primitive (sphere, capsule, box or
            // mesh).
            go.AddComponent<Collider>();
            return go;
        }
    }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public class Transform : Component, IEnumerable
    {
        Transform parentTrs;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lPos = Vector3.zero;
        Quaternion lRot = Quaternion.identity;
        Vector3 lScale = Vector3.one;

        internal Transform() { }

        public Transform parent { get { return parentTrs; } set { SetParent(value, true); } }
        public Transform root { get { return parentTrs == null ? this : parentTrs.root; } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (parentTrs != null) parentTrs.children.Remove(this);
            parentTrs = p;
            if (p != null) p.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            Vector3 ps = p == null ? Vector3.one : p.lossyScale;
            lScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }
        static float Div(float a, float b) { return b == 0 ? a : a / b; }

        public void DetachChildren() { foreach (Transform c in children.ToArray()) c.SetParent(null, true); }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Vector3 localPosition { get { return lPos; } set { lPos = value; } }
        public Quaternion localRotation { get { return lRot; } set { lRot = value; } }
        public Vector3 localScale { get { return lScale; } set { lScale = value; } }
        public Vector3 localEulerAngles { get { return lRot.eulerAngles; } set { lRot = Quaternion.Euler(value); } }

        public Vector3 lossyScale { get { return parentTrs == null ? lScale : Vector3.Scale(parentTrs.lossyScale, lScale); } }
        public Quaternion rotation
        {
            get { return parentTrs == null ? lRot : parentTrs.rotation * lRot; }
            set { lRot = parentTrs == null ? value : Quaternion.Inverse(parentTrs.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 position
        {
            get { return parentTrs == null ? lPos : parentTrs.TransformPoint(lPos); }
            set { lPos = parentTrs == null ? value : parentTrs.InverseTransformPoint(value); }
        }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p) { return rotation * Vector3.Scale(lossyScale, p) + position; }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        public void Rotate(Vector3 eulers) { lRot = lRot * Quaternion.Euler(eulers); }
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d);
        }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// The getter hands back the assigned material itself; Unity's renderer.material makes and
        /// returns a copy of a shared material for this renderer.
        /// </summary>
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        /// <summary>
        /// Returns the assigned mesh itself; Unity's MeshFilter.mesh getter copies a shared mesh
        /// the first time it is read.
        /// </summary>
        public Mesh mesh { get; set; }
    }

    /// <summary>What a ray can hit: the bounds of the object's mesh.</summary>
    public class Collider : Component { }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        internal Vector3 boundsMin, boundsMax;
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector2[] uv { get; set; }
        /// <summary>
        /// uv and triangles keep and return the caller's own arrays, while Unity's getters return
        /// copies and its setters copy the data in.
        /// </summary>
        public int[] triangles { get; set; }
        public Vector3[] normals { get; private set; }

        public void RecalculateBounds()
        {
            boundsMin = boundsMax = verts.Length > 0 ? verts[0] : Vector3.zero;
            foreach (Vector3 v in verts)
            {
                boundsMin = new Vector3(Math.Min(boundsMin.x, v.x), Math.Min(boundsMin.y, v.y), Math.Min(boundsMin.z, v.z));
                boundsMax = new Vector3(Math.Max(boundsMax.x, v.x), Math.Max(boundsMax.y, v.y), Math.Max(boundsMax.z, v.z));
            }
        }
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 f = Vector3.Cross(verts[triangles[i + 1]] - verts[triangles[i]], verts[triangles[i + 2]] - verts[triangles[i]]);
                for (int k = 0; k < 3; k++) n[triangles[i + k]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        internal override Object Clone()
        {
            Mesh m = new Mesh();
            m.name = name;
            m.vertices = verts;
            m.uv = uv == null ? null : (Vector2[])uv.Clone();
            m.triangles = triangles == null ? null : (int[])triangles.Clone();
            return m;
        }

        internal static Mesh Primitive(PrimitiveType type)
        {
            List<Vector3> v = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> t = new List<int>();
            switch (type)
            {
                case PrimitiveType.Quad:
                    v.AddRange(new[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, .5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(-.5f, .5f, 0) });
                    uv.AddRange(new[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) });
                    t.AddRange(new[] { 0, 1, 2, 1, 0, 3 });
                    break;
                case PrimitiveType.Plane:
                    v.AddRange(new[] { new Vector3(-5, 0, -5), new Vector3(5, 0, 5), new Vector3(5, 0, -5), new Vector3(-5, 0, 5) });
                    uv.AddRange(new[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) });
                    t.AddRange(new[] { 0, 1, 2, 1, 0, 3 });
                    break;
                case PrimitiveType.Cube:
                    // Six faces of four vertices each, 24 in all.
                    Vector3[] n = { Vector3.forward, -Vector3.forward, Vector3.up, -Vector3.up, Vector3.right, -Vector3.right };
                    foreach (Vector3 f in n)
                    {
                        Vector3 a = Math.Abs(f.y) > 0 ? Vector3.forward : Vector3.up, b = Vector3.Cross(f, a);
                        int s = v.Count;
                        v.Add((f - a - b) * .5f); v.Add((f + a + b) * .5f); v.Add((f - a + b) * .5f); v.Add((f + a - b) * .5f);
                        uv.AddRange(new[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) });
                        t.AddRange(new[] { s, s + 1, s + 2, s + 1, s, s + 3 });
                    }
                    break;
                case PrimitiveType.Cylinder:
                    // Side: rings of 20 at y -1 (0-19) and y 1 (20-39), whose 120 indices come first.
                    for (int ring = 0; ring < 2; ring++)
                        for (int i = 0; i < 20; i++)
                        {
                            double a = i * Math.PI / 10;
                            v.Add(new Vector3(.5f * (float)Math.Cos(a), ring == 0 ? -1 : 1, .5f * (float)Math.Sin(a)));
                            uv.Add(new Vector2(i / 20f, ring));
                        }
                    for (int i = 0; i < 20; i++)
                    {
                        int j = (i + 1) % 20;
                        t.AddRange(new[] { i, i + 20, j, j, i + 20, j + 20 });
                    }
                    // Caps: a centre and a ring of 20 at each end.
                    for (int cap = 0; cap < 2; cap++)
                    {
                        float y = cap == 0 ? -1 : 1;
                        int c = v.Count;
                        v.Add(new Vector3(0, y, 0)); uv.Add(new Vector2(.5f, .5f));
                        for (int i = 0; i < 20; i++)
                        {
                            double a = i * Math.PI / 10;
                            v.Add(new Vector3(.5f * (float)Math.Cos(a), y, .5f * (float)Math.Sin(a)));
                            uv.Add(new Vector2(.5f + .5f * (float)Math.Cos(a), .5f + .5f * (float)Math.Sin(a)));
                        }
                        for (int i = 0; i < 20; i++) t.AddRange(new[] { c, c + 1 + i, c + 1 + (i + 1) % 20 });
                    }
                    break;
                default:
                    // Sphere of diameter 1; the capsule stretches its halves apart to a height of 2.
                    for (int lat = 0; lat <= 8; lat++)
                        for (int lon = 0; lon <= 16; lon++)
                        {
                            double th = lat * Math.PI / 8, ph = lon * Math.PI / 8;
                            float y = .5f * (float)Math.Cos(th);
                            if (type == PrimitiveType.Capsule) y += y > 0 ? .5f : y < 0 ? -.5f : 0;
                            v.Add(new Vector3(.5f * (float)(Math.Sin(th) * Math.Cos(ph)), y, .5f * (float)(Math.Sin(th) * Math.Sin(ph))));
                            uv.Add(new Vector2(lon / 16f, 1 - lat / 8f));
                        }
                    for (int lat = 0; lat < 8; lat++)
                        for (int lon = 0; lon < 16; lon++)
                        {
                            int a = lat * 17 + lon, b = a + 17;
                            t.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                        }
                    break;
            }
            Mesh m = new Mesh();
            m.name = type.ToString();
            m.vertices = v.ToArray();
            m.uv = uv.ToArray();
            m.triangles = t.ToArray();
            return m;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>Tests the ray against the mesh bounds of every active object with a collider on the masked layers.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = maxDistance;
            foreach (GameObject go in Engine.AllObjects())
            {
                Collider c = go.GetComponent<Collider>();
                MeshFilter mf = go.GetComponent<MeshFilter>();
                if (c == null || mf == null || mf.mesh == null || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                Vector3 s = go.transform.lossyScale;
                if (s.x == 0 || s.y == 0 || s.z == 0) continue;
                Vector3 o = go.transform.InverseTransformPoint(ray.origin);
                Vector3 d = go.transform.InverseTransformPoint(ray.origin + ray.direction) - o;
                // t0 starts at 0, so a ray whose origin lies inside the box still hits it; Unity's
                // Raycast does not report colliders the ray starts inside.
                float t0 = 0, t1 = best;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float min = mf.mesh.boundsMin[i], max = mf.mesh.boundsMax[i];
                    if (Math.Abs(d[i]) < 1e-9f) { miss = o[i] < min - 1e-6f || o[i] > max + 1e-6f; continue; }
                    float a = (min - o[i]) / d[i], b = (max - o[i]) / d[i];
                    t0 = Math.Max(t0, Math.Min(a, b));
                    t1 = Math.Min(t1, Math.Max(a, b));
                    miss = t0 > t1;
                }
                if (miss) continue;
                best = t0;
                hitInfo.collider = c;
            }
            return hitInfo.collider != null;
        }
    }

    /// <summary>A perspective camera with a 60 degree vertical field of view looking along its forward axis.</summary>
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public static Camera main
        {
            get
            {
                // Takes the first registered object with any Camera, whatever its tag or enabled
                // state; Unity's Camera.main looks for an enabled camera tagged MainCamera.
                foreach (GameObject go in Engine.AllObjects())
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null) return c;
                }
                return null;
            }
        }
        float TanHalf { get { return (float)Math.Tan(fieldOfView * Math.PI / 360); } }
        float Aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>x and y in pixels from the bottom-left corner, z the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float nx = c.x / (c.z * TanHalf * Aspect), ny = c.y / (c.z * TanHalf);
            return new Vector3((nx + 1) / 2 * Screen.width, (ny + 1) / 2 * Screen.height, c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float nx = p.x * 2 / Screen.width - 1, ny = p.y * 2 / Screen.height - 1;
            Vector3 c = new Vector3(nx * p.z * TanHalf * Aspect, ny * p.z * TanHalf, p.z);
            return transform.position + transform.rotation * c;
        }
        public Ray ScreenPointToRay(Vector3 p)
        {
            return new Ray(transform.position, ScreenToWorldPoint(new Vector3(p.x, p.y, 1f)) - transform.position);
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        internal Shader(string name) { this.name = name; }
        /// <summary>Every shader the game or engine would ship is found, one object per name.</summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!found.TryGetValue(name, out s)) found[name] = s = new Shader(name);
            return s;
        }
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Material(Shader shader) { this.shader = shader; renderQueue = 2000; }
        public Shader shader { get; set; }
        public int renderQueue { get; set; }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color color { get { Color c; return colors.TryGetValue("_Color", out c) ? c : Color.white; } set { SetColor("_Color", value); } }
        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
        public void SetTexture(string propertyName, Texture value) { textures[propertyName] = value; }
        public Texture GetTexture(string propertyName) { Texture t; return textures.TryGetValue(propertyName, out t) ? t : null; }
        /// <summary>The stand-in's shaders hold the properties that were set on the material.</summary>
        public bool HasProperty(string propertyName) { return colors.ContainsKey(propertyName) || textures.ContainsKey(propertyName); }
        public Color GetColor(string propertyName) { Color c; return colors.TryGetValue(propertyName, out c) ? c : Color.white; }
    }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Holds its pixels row by row from the bottom-left corner, as the engine does.</summary>
    public sealed class Texture2D : Texture
    {
        Color32[] pixels;
        static Texture2D white;

        public Texture2D(int width, int height) { Resize(width, height); }
        void Resize(int w, int h) { this.width = w; this.height = h; pixels = new Color32[w * h]; }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4);
                    for (int i = 0; i < 16; i++) white.pixels[i] = new Color32(255, 255, 255, 255);
                }
                return white;
            }
        }

        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        /// <summary>
        /// Copies as many pixels as both arrays hold and ignores the rest; Unity reports an error
        /// for an array smaller than the texture.
        /// </summary>
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        /// <summary>
        /// Does nothing here, because SetPixel and SetPixels32 already change what GetPixels32
        /// returns; in Unity it uploads the pending changes to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Decodes a PNG (or any format the served decoder reads) into this texture; false when the data is not an image.</summary>
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null || img.Data == null) return false;
            Resize(img.Width, img.Height);
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    int s = ((img.Height - 1 - y) * img.Width + x) * 4;
                    pixels[y * img.Width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
                }
            return true;
        }
    }

    /// <summary>Gives a shader for each asset name asked, whatever the bundle's bytes hold.</summary>
    public sealed class AssetBundle : Object
    {
        public static AssetBundle LoadFromMemory(byte[] binary) { return binary == null ? null : new AssetBundle(); }
        public Object LoadAsset(string name) { return Shader.Find(name); }
        /// <summary>
        /// Frees nothing here; Unity releases the bundle's data and, when the argument is true, the
        /// assets loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
