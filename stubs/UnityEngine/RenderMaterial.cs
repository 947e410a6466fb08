// Engine stand-in: shaders, materials (named properties), textures (real PNG load/save), sprites, movie textures.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444, RGB24, RGBA32, ARGB32, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        // Non-Unity: the properties a material with this shader reports through HasProperty.
        public List<string> properties = new List<string> { "_Color", "_MainTex" };
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            if (!known.TryGetValue(name, out s)) known[name] = s = new Shader { name = name };
            return s;
        }
        /// <summary>
        /// Unity hands out IDs from its own table of property names, but here the ID is the
        /// string's .NET hash code, and null gives 0.
        /// </summary>
        public static int PropertyToID(string name) { return name == null ? 0 : name.GetHashCode(); }
        public static void SetGlobalColor(string n, Color v) { globals[n] = v; }
        public static void SetGlobalFloat(string n, float v) { globals[n] = v; }
        public static void SetGlobalVector(string n, Vector4 v) { globals[n] = v; }
        public static void SetGlobalTexture(string n, Texture v) { globals[n] = v; }
    }

    public class Material : Object
    {
        Shader _shader;
        // Named properties: Color, float, Texture (null allowed), Vector4; texture tiling as "<name>_ST" (scale xy, offset zw).
        SortedDictionary<string, object> props = new SortedDictionary<string, object>(StringComparer.Ordinal);
        public List<string> keywords = new List<string>();
        internal Renderer owner;
        int queue = -1;

        public Material(Shader shader) { _shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); _shader = source._shader; queue = source.queue; }
        internal override Object CloneAsset() { var m = (Material)base.CloneAsset(); m.owner = null; m.CopyPropertiesFromMaterial(this); return m; }

        public Shader shader { get { return _shader; } set { _shader = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        /// <summary>
        /// A queue that was never set reads as 2000 whatever the shader, where Unity reports the
        /// shader's own queue.
        /// </summary>
        public int renderQueue { get { return queue < 0 ? 2000 : queue; } set { queue = value; } }

        T Get<T>(string n, T def) { object v; return props.TryGetValue(n, out v) && v is T ? (T)v : def; }
        public bool HasProperty(string n) { return props.ContainsKey(n) || (_shader != null && _shader.properties.Contains(n)); }
        public void SetColor(string n, Color v) { props[n] = v; }
        public Color GetColor(string n) { return Get(n, n == "_Color" ? Color.white : new Color(0, 0, 0, 0)); }
        public void SetFloat(string n, float v) { props[n] = v; }
        public float GetFloat(string n) { return Get(n, 0f); }
        public void SetInt(string n, int v) { props[n] = (float)v; }
        public void SetVector(string n, Vector4 v) { props[n] = v; }
        public Vector4 GetVector(string n) { object v; if (props.TryGetValue(n, out v)) { if (v is Color) return (Color)v; if (v is Vector4) return (Vector4)v; } return Vector4.zero; }
        public void SetTexture(string n, Texture v) { props[n] = v; }
        public Texture GetTexture(string n) { object v; return props.TryGetValue(n, out v) ? v as Texture : null; }
        Vector4 ST(string n) { object v; return props.TryGetValue(n + "_ST", out v) ? (Vector4)v : new Vector4(1, 1, 0, 0); }
        public void SetTextureOffset(string n, Vector2 o) { var s = ST(n); props[n + "_ST"] = new Vector4(s.x, s.y, o.x, o.y); }
        public Vector2 GetTextureOffset(string n) { var s = ST(n); return new Vector2(s.z, s.w); }
        public void SetTextureScale(string n, Vector2 c) { var s = ST(n); props[n + "_ST"] = new Vector4(c.x, c.y, s.z, s.w); }
        public Vector2 GetTextureScale(string n) { var s = ST(n); return new Vector2(s.x, s.y); }
        public void EnableKeyword(string k) { if (!keywords.Contains(k)) keywords.Add(k); }
        public void DisableKeyword(string k) { keywords.Remove(k); }
        /// <summary>
        /// Always returns true and binds nothing for drawing, while Unity activates the pass for
        /// immediate drawing.
        /// </summary>
        public bool SetPass(int pass) { return true; }
        public void CopyPropertiesFromMaterial(Material m) { props = new SortedDictionary<string, object>(m.props, StringComparer.Ordinal); keywords = new List<string>(m.keywords); }
        public void Lerp(Material a, Material b, float t)
        {
            foreach (var k in a.props.Keys.Union(b.props.Keys).ToList())
            {
                object x, y; a.props.TryGetValue(k, out x); b.props.TryGetValue(k, out y);
                if (x is Color && y is Color) props[k] = Color.Lerp((Color)x, (Color)y, t);
                else if (x is float && y is float) props[k] = Mathf.Lerp((float)x, (float)y, t);
                else if (x is Vector4 && y is Vector4) props[k] = Vector4.Lerp((Vector4)x, (Vector4)y, t);
                else props[k] = t < 0.5f && x != null ? x : y ?? x;
            }
        }

        // Non-Unity: one line with the shader, colour and every named property, in name order.
        public string Describe()
        {
            var sb = new StringBuilder(name).Append(" [").Append(_shader != null ? _shader.name : "no shader").Append("]");
            if (!props.ContainsKey("_Color")) sb.Append(" _Color=").Append(color);
            foreach (var p in props)
            {
                sb.Append(' ').Append(p.Key).Append('=');
                var v = p.Value;
                if (v is Texture) sb.Append(((Texture)v).name); else if (v == null) sb.Append("none");
                else if (v is float) sb.Append(((float)v).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
                else sb.Append(v);
            }
            return sb.ToString();
        }
    }

    public class Texture : Object
    {
        protected int w, h;
        public virtual int width { get { return w; } set { w = value; } }
        public virtual int height { get { return h; } set { h = value; } }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] pix;
        public TextureFormat format = TextureFormat.RGBA32;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Alloc(width, height); this.format = format; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height, format, mipmap) { }
        void Alloc(int x, int y) { w = Math.Max(0, x); h = Math.Max(0, y); pix = new Color[w * h]; }

        int Idx(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp) { x = Mathf.Clamp(x, 0, w - 1); y = Mathf.Clamp(y, 0, h - 1); }
            else { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
            return y * w + x;
        }
        public Color GetPixel(int x, int y) { return w == 0 || h == 0 ? Color.clear : pix[Idx(x, y)]; }
        /// <summary>
        /// Coordinates outside the texture are dropped here, while Unity clamps or repeats them by
        /// wrapMode, as GetPixel does here.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < w && y < h) pix[y * w + x] = c; }
        public Color[] GetPixels() { return (Color[])pix.Clone(); }
        /// <summary>
        /// No mipmap levels are kept, so any level gives the full-size pixels rather than Unity's
        /// smaller levels; SetPixels with a level likewise writes the full-size pixels.
        /// </summary>
        public Color[] GetPixels(int mip) { return GetPixels(); }
        public Color[] GetPixels(int x, int y, int bw, int bh) { var r = new Color[bw * bh]; for (int j = 0; j < bh; j++) for (int i = 0; i < bw; i++) r[j * bw + i] = GetPixel(x + i, y + j); return r; }
        public void SetPixels(Color[] c) { Array.Copy(c, pix, Math.Min(c.Length, pix.Length)); }
        public void SetPixels(Color[] c, int mip) { SetPixels(c); }
        public void SetPixels(int x, int y, int bw, int bh, Color[] c) { for (int j = 0; j < bh; j++) for (int i = 0; i < bw; i++) SetPixel(x + i, y + j, c[j * bw + i]); }
        /// <summary>
        /// Pixels are read and written in place, so changes count without Apply, and the texture
        /// stays readable even when makeNoLongerReadable is true. In Unity, Apply uploads the
        /// changes and can make the pixels unreadable.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { Alloc(width, height); return true; }
        public bool Resize(int width, int height, TextureFormat f, bool mip) { format = f; return Resize(width, height); }
        /// <summary>
        /// Only PNG decodes here, and not interlaced PNG, while Unity's LoadImage also reads JPG.
        /// On failure the texture keeps its size and pixels, because Decode returns before SetAll.
        /// </summary>
        public bool LoadImage(byte[] data) { return Png.Decode(data, this); }
        public byte[] EncodeToPNG() { return Png.Encode(this); }
        internal void SetAll(int width, int height, Color[] c) { w = width; h = height; pix = c; }
        internal override Object CloneAsset() { var t = (Texture2D)base.CloneAsset(); t.pix = (Color[])pix.Clone(); return t; }

        // Minimal PNG codec: 8/16-bit and low bit-depth grey, RGB, palette, grey+alpha, RGBA; non-interlaced.
        static class Png
        {
            static readonly byte[] Sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            static uint Be(byte[] b, int o) { return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]); }

            public static bool Decode(byte[] d, Texture2D tex)
            {
                if (d == null || d.Length < 33 || !d.Take(8).SequenceEqual(Sig)) return false;
                int width = 0, height = 0, depth = 0, ctype = 0, inter = 0; byte[] pal = null, trns = null;
                var idat = new MemoryStream();
                for (int o = 8; o + 8 <= d.Length;)
                {
                    int len = (int)Be(d, o); string type = Encoding.ASCII.GetString(d, o + 4, 4); int p = o + 8;
                    if (p + len > d.Length) return false;
                    if (type == "IHDR") { width = (int)Be(d, p); height = (int)Be(d, p + 4); depth = d[p + 8]; ctype = d[p + 9]; inter = d[p + 12]; }
                    else if (type == "PLTE") pal = d.Skip(p).Take(len).ToArray();
                    else if (type == "tRNS") trns = d.Skip(p).Take(len).ToArray();
                    else if (type == "IDAT") idat.Write(d, p, len);
                    else if (type == "IEND") break;
                    o = p + len + 4;
                }
                if (width <= 0 || height <= 0 || inter != 0 || idat.Length < 2) return false;
                int chans = ctype == 2 ? 3 : ctype == 4 ? 2 : ctype == 6 ? 4 : 1;
                int bitsPx = chans * depth, bpp = Math.Max(1, bitsPx / 8), stride = (width * bitsPx + 7) / 8;
                var raw = new byte[(stride + 1) * height];
                try
                {
                    idat.Position = 2;
                    using (var z = new DeflateStream(idat, CompressionMode.Decompress))
                        for (int n = 0, r; n < raw.Length; n += r) if ((r = z.Read(raw, n, raw.Length - n)) == 0) return false;
                }
                catch (InvalidDataException) { return false; }
                var prev = new byte[stride]; var cur = new byte[stride]; var c = new Color[width * height];
                int max = (1 << Math.Min(depth, 8)) - 1;
                for (int y = 0; y < height; y++)
                {
                    int f = raw[y * (stride + 1)];
                    for (int i = 0; i < stride; i++)
                    {
                        int x = raw[y * (stride + 1) + 1 + i], a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], cc = i >= bpp ? prev[i - bpp] : 0;
                        if (f == 1) x += a; else if (f == 2) x += b; else if (f == 3) x += (a + b) / 2;
                        else if (f == 4) { int pp = a + b - cc, pa = Math.Abs(pp - a), pb = Math.Abs(pp - b), pc = Math.Abs(pp - cc); x += pa <= pb && pa <= pc ? a : pb <= pc ? b : cc; }
                        cur[i] = (byte)x;
                    }
                    for (int x = 0; x < width; x++)
                    {
                        Func<int, int> s = k =>
                        {
                            if (depth == 8) return cur[x * chans + k];
                            if (depth == 16) return cur[(x * chans + k) * 2];
                            int bit = x * depth; return (cur[bit / 8] >> (8 - depth - bit % 8)) & max;
                        };
                        float m = depth == 16 ? 255f : max; Color col;
                        if (ctype == 3) { int i = s(0); col = pal != null && i * 3 + 2 < pal.Length ? new Color(pal[i * 3] / 255f, pal[i * 3 + 1] / 255f, pal[i * 3 + 2] / 255f, trns != null && i < trns.Length ? trns[i] / 255f : 1f) : Color.black; }
                        else if (ctype == 0) { float g = s(0) / m; col = new Color(g, g, g, 1); }
                        else if (ctype == 4) { float g = s(0) / m; col = new Color(g, g, g, s(1) / m); }
                        else col = new Color(s(0) / m, s(1) / m, s(2) / m, ctype == 6 ? s(3) / m : 1f);
                        c[(height - 1 - y) * width + x] = col;
                    }
                    var t = prev; prev = cur; cur = t;
                }
                tex.SetAll(width, height, c);
                return true;
            }

            static uint[] crcTable;
            static uint Crc(byte[] b, int o, int n)
            {
                if (crcTable == null) { crcTable = new uint[256]; for (uint i = 0; i < 256; i++) { uint c = i; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; crcTable[i] = c; } }
                uint r = 0xFFFFFFFF; for (int i = o; i < o + n; i++) r = crcTable[(r ^ b[i]) & 0xFF] ^ (r >> 8); return r ^ 0xFFFFFFFF;
            }
            static void Chunk(Stream s, string type, byte[] data)
            {
                var b = new byte[data.Length + 12];
                b[0] = (byte)(data.Length >> 24); b[1] = (byte)(data.Length >> 16); b[2] = (byte)(data.Length >> 8); b[3] = (byte)data.Length;
                Encoding.ASCII.GetBytes(type, 0, 4, b, 4); Array.Copy(data, 0, b, 8, data.Length);
                uint c = Crc(b, 4, data.Length + 4); b[b.Length - 4] = (byte)(c >> 24); b[b.Length - 3] = (byte)(c >> 16); b[b.Length - 2] = (byte)(c >> 8); b[b.Length - 1] = (byte)c;
                s.Write(b, 0, b.Length);
            }
            public static byte[] Encode(Texture2D t)
            {
                int w = t.width, h = t.height; var raw = new byte[(w * 4 + 1) * h];
                for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
                    {
                        Color32 c = t.pix[(h - 1 - y) * w + x]; int o = y * (w * 4 + 1) + 1 + x * 4;
                        raw[o] = c.r; raw[o + 1] = c.g; raw[o + 2] = c.b; raw[o + 3] = c.a;
                    }
                uint a1 = 1, a2 = 0; foreach (var b in raw) { a1 = (a1 + b) % 65521; a2 = (a2 + a1) % 65521; }
                var z = new MemoryStream(); z.WriteByte(0x78); z.WriteByte(0x01);
                using (var ds = new DeflateStream(z, CompressionMode.Compress, true)) ds.Write(raw, 0, raw.Length);
                uint ad = a2 << 16 | a1; z.WriteByte((byte)(ad >> 24)); z.WriteByte((byte)(ad >> 16)); z.WriteByte((byte)(ad >> 8)); z.WriteByte((byte)ad);
                var s = new MemoryStream(); s.Write(Sig, 0, 8);
                Chunk(s, "IHDR", new byte[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w, (byte)(h >> 24), (byte)(h >> 16), (byte)(h >> 8), (byte)h, 8, 6, 0, 0, 0 });
                Chunk(s, "IDAT", z.ToArray()); Chunk(s, "IEND", new byte[0]);
                return s.ToArray();
            }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { w = width; h = height; }
    }

    public sealed class MovieTexture : Texture
    {
        // Nothing is decoded: a movie "plays" for `duration` seconds of game time (looping if `loop`).
        public float duration = 1f;
        public bool loop;
        /// <summary>
        /// An empty clip with no samples, so its length is 0 whatever duration says, whereas Unity
        /// gives the movie's own sound track.
        /// </summary>
        public AudioClip audioClip = new AudioClip();
        float start = -1, paused = -1;
        public bool isReadyToPlay { get { return true; } }
        public bool isPlaying { get { return start >= 0 && paused < 0 && (loop || Time.time - start < duration); } }
        public void Play() { if (paused >= 0) { start += Time.time - paused; paused = -1; } else if (!isPlaying) start = Time.time; }
        public void Pause() { if (isPlaying) paused = Time.time; }
        public void Stop() { start = -1; paused = -1; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" }; }
    }
}
