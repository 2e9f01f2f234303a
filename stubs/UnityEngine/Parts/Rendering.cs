// Stand-in for the engine's rendering components and materials: cameras project and cast rays by a
// plain perspective model of their transform and the screen; everything else is kept as state
// (but material textures, which nothing reads back), nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode
    {
        Depth = 1
    }

    public class Camera : Behaviour
    {
        // The engine's default clear colour; Render has nothing else to draw.
        private Color32 mBackground = new Color32(49, 77, 121, 5);
        private const float NearClip = 0.3f;

        public float fieldOfView { get; } = 60f;
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderTexture targetTexture { get; set; }

        // The first enabled camera on an active object named "Main Camera", else the first enabled
        // one, in creation order.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (GameObject go in EngineHost.SceneObjects)
                {
                    Camera cam = go.GetComponent<Camera>();
                    if (cam == null || !cam.enabled || !go.activeInHierarchy)
                    {
                        continue;
                    }
                    // Unity chooses by the MainCamera tag, not the object's name, and gives null
                    // when no enabled camera carries that tag, where this stub falls back to the
                    // first enabled camera it met.
                    if (go.name == "Main Camera")
                    {
                        return cam;
                    }
                    if (first == null)
                    {
                        first = cam;
                    }
                }
                return first;
            }
        }

        public void Render()
        {
            // Here Render only fills the target texture with the background colour, and does
            // nothing when there is no target; Unity renders the camera's view of the scene into
            // the target or onto the screen.
            if (targetTexture != null)
            {
                Array.Fill(targetTexture.Pixels, mBackground);
            }
        }

        private float Aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            float t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((2f * position.x - 1f) * t * Aspect, (2f * position.y - 1f) * t, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * NearClip, dir.normalized);
        }

        internal Ray ScreenPointToRay(Vector2 position)
        {
            return ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0f));
        }

        // x and y in pixels from the bottom left, z the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float vx = local.x / (local.z * t * Aspect);
            float vy = local.y / (local.z * t);
            return new Vector3((vx + 1f) * 0.5f * Screen.width, (vy + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public class Shader : Object
    {
        private static readonly string[] sKnown =
        {
            "Standard", "Unlit/Color", "Unlit/Texture", "Sprites/Default", "UI/Default",
            "Hidden/Post FX/Blit", "Hidden/Post FX/Bloom", "Hidden/Post FX/Uber Shader"
        };
        private static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> sIds = new Dictionary<string, int>();

        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            Shader shader;
            if (!sShaders.TryGetValue(name, out shader) && Array.IndexOf(sKnown, name) >= 0)
            {
                shader = new Shader { name = name };
                sShaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!sIds.TryGetValue(name, out id))
            {
                id = sIds.Count + 1;
                sIds[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        private static readonly int sColor = Shader.PropertyToID("_Color");
        private Dictionary<int, Color> mColors = new Dictionary<int, Color>();
        private Dictionary<int, float> mFloats = new Dictionary<int, float>();

        internal Material()
        {
            mColors[sColor] = Color.white;
        }

        /// <summary>
        /// The shader is ignored in this stub, and the material keeps only the white _Color set by
        /// the other constructor; Unity builds the material for the given shader.
        /// </summary>
        public Material(Shader shader) : this()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            mColors = new Dictionary<int, Color>(source.mColors);
            mFloats = new Dictionary<int, float>(source.mFloats);
        }

        public Color color
        {
            get { return GetColor(sColor); }
            set { SetColor(sColor, value); }
        }

        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);

        public Color GetColor(int id)
        {
            Color value;
            return mColors.TryGetValue(id, out value) ? value : new Color(0f, 0f, 0f, 0f);
        }

        public void SetColor(int id, Color value)
        {
            mColors[id] = value;
        }

        public float GetFloat(int id)
        {
            float value;
            return mFloats.TryGetValue(id, out value) ? value : 0f;
        }

        public void SetFloat(int id, float value)
        {
            mFloats[id] = value;
        }

        /// <summary>
        /// This stub drops the texture; Unity stores it on the material under that property.
        /// </summary>
        public void SetTexture(int id, Texture value)
        {
        }
    }

    public class Renderer : Component
    {
        private Material mMaterial;
        private bool mOwnsMaterial;

        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        // The first read gives this renderer its own copy of the shared material, as the engine does.
        public Material material
        {
            get
            {
                if (!mOwnsMaterial && mMaterial != null)
                {
                    mMaterial = new Material(mMaterial) { name = mMaterial.name + " (Instance)" };
                    mOwnsMaterial = true;
                }
                return mMaterial;
            }
            set
            {
                mMaterial = value;
                mOwnsMaterial = value != null;
            }
        }

        internal override void OnCloned()
        {
            mOwnsMaterial = false;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        // No trail points are kept, so there is nothing to empty.
        public void Clear()
        {
        }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        /// <summary>
        /// No particles are made here; Unity emits count particles at once.
        /// </summary>
        public void Emit(int count)
        {
        }
    }
}
