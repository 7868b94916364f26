// Plain stand-in of the engine's textures, sprites, audio, camera, renderers and WWW. Textures
// hold real pixels (PNG in and out through System.Drawing), clips hold real samples read from
// WAV files; nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode;
    }

    /// <summary>Pixels are kept bottom row first, as the engine keeps them.</summary>
    public class Texture2D : Texture
    {
        Color[] pixels;

        internal Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// The format and mipChain arguments are ignored: every texture keeps full RGBA floats, so
        /// an RGB24 texture here keeps alpha values that Unity's RGB24 would drop.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, pixels.Length); }
        /// <summary>
        /// Apply and Compress do nothing here; in Unity Apply uploads the pixels to the GPU and
        /// Compress converts them to a lossy compressed format, while here GetPixels gives back the
        /// pixels exactly as set.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public void Compress(bool highQuality) { }
        /// <summary>
        /// Empty body: the texture's pixels stay unchanged, while Unity copies the region from the
        /// active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        /// <summary>Decodes a PNG or JPG, as the engine does, and takes its size; false for other bytes.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data.Length < 2 || !(data[0] == 0x89 && data[1] == 0x50 || data[0] == 0xFF && data[1] == 0xD8)) return false;
            try
            {
                using (var bmp = new Bitmap(new MemoryStream(data))) SetBitmap(bmp);
                return true;
            }
            catch (ArgumentException) { return false; }
        }

        public byte[] EncodeToPNG()
        {
            using (var bmp = ToBitmap())
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>Takes the pixels of a System.Drawing image (top row first) into this texture.</summary>
        public void SetBitmap(Bitmap bmp)
        {
            Resize(bmp.Width, bmp.Height);
            var argb = new int[width * height];
            using (var copy = new Bitmap(bmp))
            {
                BitmapData d = copy.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < height; y++) Marshal.Copy(d.Scan0 + y * d.Stride, argb, y * width, width);
                copy.UnlockBits(d);
            }
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int p = argb[(height - 1 - y) * width + x];
                    pixels[y * width + x] = new Color((p >> 16 & 255) / 255f, (p >> 8 & 255) / 255f, (p & 255) / 255f, (p >> 24 & 255) / 255f);
                }
        }

        Bitmap ToBitmap()
        {
            var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var argb = new int[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    argb[(height - 1 - y) * width + x] = Byte(c.a) << 24 | Byte(c.r) << 16 | Byte(c.g) << 8 | Byte(c.b);
                }
            BitmapData d = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++) Marshal.Copy(argb, y * width, d.Scan0 + y * d.Stride, width);
            bmp.UnlockBits(d);
            return bmp;
        }

        static int Byte(float f) => (int)Math.Round(Mathf.Clamp01(f) * 255);

        /// <summary>A short checksum of the pixels, so `show` tells pictures apart.</summary>
        internal string Digest()
        {
            uint h = 2166136261;
            foreach (Color c in pixels) h = (h ^ (uint)(Byte(c.r) << 24 | Byte(c.g) << 16 | Byte(c.b) << 8 | Byte(c.a))) * 16777619;
            return h.ToString("x8");
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is ignored; Unity stores it as the sprite's pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = texture.name };
    }

    public class Material : Object
    {
        public Color color = Color.white;
        internal Material() { }
        public Material(Material source) { color = source.color; }
    }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public class AudioClip : Object
    {
        internal float[] data = new float[0];
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
        internal AudioClip() { }
        public int samples => data.Length / channels;
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, data = new float[lengthSamples * channels], channels = channels, frequency = frequency };

        /// <summary>Reads a PCM WAV file (8 or 16 bit); anything else gives a clip whose load failed.</summary>
        internal static AudioClip FromWav(string name, byte[] bytes)
        {
            var clip = new AudioClip { name = name, loadState = AudioDataLoadState.Failed };
            if (bytes == null || bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE") return clip;
            int bits = 0;
            for (int pos = 12; pos + 8 <= bytes.Length;)
            {
                string id = Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4), body = pos + 8;
                if (id == "fmt " && BitConverter.ToInt16(bytes, body) == 1)
                {
                    clip.channels = BitConverter.ToInt16(bytes, body + 2);
                    clip.frequency = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToInt16(bytes, body + 14);
                }
                else if (id == "data" && (bits == 8 || bits == 16))
                {
                    size = Math.Min(size, bytes.Length - body);
                    clip.data = new float[size / (bits / 8)];
                    for (int i = 0; i < clip.data.Length; i++)
                        clip.data[i] = bits == 16 ? BitConverter.ToInt16(bytes, body + 2 * i) / 32768f : (bytes[body + i] - 128) / 128f;
                    clip.loadState = AudioDataLoadState.Loaded;
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            return clip;
        }
    }

    /// <summary>Keeps its clip and state; the audio thread mixes what it plays (there is no sound device).</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        /// <summary>
        /// Any value is kept and scales the mix; Unity clamps AudioSource.volume to the range 0 to
        /// 1.
        /// </summary>
        public float volume = 1;
        public bool loop;
        public bool playOnAwake = true;
        bool playing;
        float startedAt;
        string lastOneShot;
        readonly List<KeyValuePair<AudioClip, float>> shots = new List<KeyValuePair<AudioClip, float>>();

        public bool isPlaying => playing && clip != null && (loop || Time.time - startedAt < clip.length);
        public void Play() { playing = clip != null; startedAt = Time.time; }
        public void Stop() => playing = false;
        public void PlayOneShot(AudioClip shot)
        {
            if (shot == null) return;
            lastOneShot = shot.name;
            lock (shots) shots.Add(new KeyValuePair<AudioClip, float>(shot, Time.time));
        }

        /// <summary>Adds what plays from time t on to a block of stereo frames at 44.1 kHz.</summary>
        internal void MixInto(float[] block, float t)
        {
            if (isPlaying) Mix(block, clip, t - startedAt, loop);
            lock (shots)
            {
                shots.RemoveAll(s => t - s.Value > s.Key.length);
                foreach (var s in shots) Mix(block, s.Key, t - s.Value, false);
            }
        }

        void Mix(float[] block, AudioClip c, float since, bool looped)
        {
            for (int i = 0; i < block.Length / 2; i++)
            {
                long frame = (long)((since + i / 44100f) * c.frequency);
                if (looped && c.samples > 0) frame %= c.samples;
                if (frame < 0 || frame >= c.samples) continue;
                for (int ch = 0; ch < 2; ch++) block[2 * i + ch] += volume * c.data[frame * c.channels + ch % c.channels];
            }
        }

        internal override string Describe() =>
            "AudioSource clip=" + (clip == null ? "None" : clip.name) + " isPlaying=" + isPlaying + (lastOneShot == null ? "" : " lastOneShot=" + lastOneShot);
    }

    /// <summary>An orthographic camera at its own position, looking along +z.</summary>
    public class Camera : Behaviour
    {
        public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;
        public RenderTexture targetTexture;
        /// <summary>
        /// Always the screen size, even with targetTexture set; in Unity these follow the target
        /// texture and the camera's viewport rect.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        /// <summary>
        /// Draws nothing; Unity renders the camera's view at this call.
        /// </summary>
        public void Render() { }

        public static Camera main => Player.LiveComponents().OfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

        float UnitsPerPixel => 2 * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 cam = transform.position;
            return new Vector3(cam.x + (p.x - Screen.width / 2f) * UnitsPerPixel, cam.y + (p.y - Screen.height / 2f) * UnitsPerPixel, cam.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 cam = transform.position;
            return new Vector3((p.x - cam.x) / UnitsPerPixel + Screen.width / 2f, (p.y - cam.y) / UnitsPerPixel + Screen.height / 2f, p.z - cam.z);
        }

        internal override string Describe() => "Camera backgroundColor=" + backgroundColor;
    }

    public class ParticleSystem : Component
    {
        bool playing = true;
        public void Play() => playing = true;
        internal override string Describe() => "ParticleSystem isPlaying=" + playing;
    }

    public class Collider2D : Behaviour { }
    public class BoxCollider2D : Collider2D { }
    public class CircleCollider2D : Collider2D { }

    public class Renderer : Behaviour { }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { }
    public class TrailRenderer : Renderer
    {
        public float time = 5;
        internal override string Describe() => "TrailRenderer time=" + time;
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }

    /// <summary>Fetches http(s) through HttpClient, and plain or file:// paths from disk.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        readonly string url;
        volatile bool done;
        byte[] data;
        string errorText;

        public WWW(string url) : this(url, null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                try { data = File.ReadAllBytes(url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url); }
                catch (Exception e) { errorText = e.Message; }
                done = true;
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage r = form == null ? await http.GetAsync(url) : await http.PostAsync(url, new FormUrlEncodedContent(form.fields));
                    if (r.IsSuccessStatusCode) data = await r.Content.ReadAsByteArrayAsync();
                    else errorText = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
                catch (Exception e) { errorText = (e.InnerException ?? e).Message; }
                done = true;
            });
        }

        public override bool keepWaiting => !done;
        public bool isDone => done;
        public string error => done ? errorText : null;
        public byte[] bytes => data;
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
        /// <summary>
        /// Both flags are ignored and only PCM WAV data is decoded; Unity also decodes other audio
        /// types such as Ogg Vorbis.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream) => AudioClip.FromWav(Path.GetFileNameWithoutExtension(url.Replace('\\', '/')), data);
        /// <summary>
        /// Does nothing here; Unity's Dispose aborts a download still under way.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps the exposed values set on it.</summary>
    public class AudioMixer : Object
    {
        readonly SortedDictionary<string, float> values = new SortedDictionary<string, float>();
        /// <summary>
        /// Accepts any name and always returns true; Unity returns false when the name is not an
        /// exposed parameter of the mixer.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        internal string Describe() => "AudioMixer " + string.Join(" ", values.Select(v => v.Key + "=" + v.Value.ToString("F2")));
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Named by a using directive in AutoGen_IPAdress; nothing in it is called.</summary>
    public class UnityWebRequest { }
}

namespace UnityEngine.PlayerLoop
{
    /// <summary>Named by a using directive in AutoGen_IPAdress; nothing in it is called.</summary>
    public struct Initialization { }
}
