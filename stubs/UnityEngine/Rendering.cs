// Stand-in for Unity's textures, cameras and renderers (UnityEngine), headless: textures hold their
// pixels (row 0 is the top row), rendering gives a blank picture, and the phone's two cameras show
// a picture file named by the start.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32,
        RGBA32
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the texture");
            Array.Copy(colors, pixels, colors.Length);
        }

        /// <summary>
        /// Reads the rendered screen: headless, a blank (opaque black) picture of the asked size.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = destY; y < Math.Min(height, destY + (int)source.height); y++)
                for (int x = destX; x < Math.Min(width, destX + (int)source.width); x++)
                    pixels[y * width + x] = new Color32(0, 0, 0, 255);
        }

        /// <summary>
        /// Uploads to the graphics card in Unity; the pixels here are already what is shown.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create() => true;
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    /// <summary>
    /// The phone's cameras: both show the picture file in SourceImage, delivered as a phone's sensor
    /// does (turned 90 degrees: each frame is the picture transposed, so the app's transpose makes it
    /// upright). A new frame every engine frame while playing; 16 x 16 until the first one.
    /// </summary>
    public class WebCamTexture : Texture
    {
        public static string SourceImage;
        internal static readonly List<WebCamTexture> playing = new List<WebCamTexture>();
        static string framePath;
        static Color32[] frame;
        static int frameWidth, frameHeight;

        public static WebCamDevice[] devices => new[]
        {
            new WebCamDevice { name = "Camera 0", isFrontFacing = false },
            new WebCamDevice { name = "Camera 1", isFrontFacing = true }
        };

        public bool didUpdateThisFrame { get; private set; }
        public int videoRotationAngle => 90;
        public bool videoVerticallyMirrored => false;

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            width = height = 16;
        }

        public void Play()
        {
            if (!playing.Contains(this))
                playing.Add(this);
        }

        public void Stop()
        {
            didUpdateThisFrame = false;
            playing.Remove(this);
        }

        public Color32[] GetPixels32() => width == frameWidth && height == frameHeight ? (Color32[])frame.Clone() : new Color32[width * height];

        internal static void NextFrame()
        {
            if (playing.Count > 0 && SourceImage != framePath)
            {
                var picture = OpenCVForUnity.ImageFile.Read(SourceImage, out int w, out int h);
                frameWidth = h;
                frameHeight = w;
                frame = new Color32[w * h];
                for (int y = 0; y < frameHeight; y++)
                    for (int x = 0; x < frameWidth; x++)
                        frame[y * frameWidth + x] = picture[x * w + y];
                framePath = SourceImage;
            }

            foreach (var camera in playing)
            {
                camera.width = frameWidth;
                camera.height = frameHeight;
                camera.didUpdateThisFrame = true;
            }
        }
    }

    public class Material
    {
        public Texture mainTexture;
    }

    public class Renderer : Component
    {
        public Material material = new Material();

        internal override Component CloneFor(GameObject owner)
        {
            var c = (Renderer)base.CloneFor(owner);
            c.material = new Material { mainTexture = material.mainTexture };
            return c;
        }
    }

    /// <summary>
    /// An orthographic camera looking down +z.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public RenderTexture targetTexture;

        public static Camera main => Engine.Live().Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = orthographicSize * 2 / Screen.height;
            var origin = transform.position;
            return new Vector3(
                origin.x + (position.x - Screen.width / 2f) * unitsPerPixel,
                origin.y + (position.y - Screen.height / 2f) * unitsPerPixel,
                origin.z + position.z);
        }

        /// <summary>
        /// Headless: nothing is drawn; ReadPixels gives the blank picture.
        /// </summary>
        public void Render() { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[name] = true;
    }

    public class ParticleSystem : Component { }

    public class Sprite : Object { }

    public class ScriptableObject : Object { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }
}
