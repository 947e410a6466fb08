// Replacement asset server: media (skins, gradients, thumbnails, digital-state textures, tour scripts) as small
// PNGs drawn from the site data, with a plain PNG encoder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Server
{
    public static class Media
    {
        public static Reply Serve(Data D, Request R)
        {
            string Path = R.Path;
            string Name = System.IO.Path.GetFileNameWithoutExtension(Path);
            int Id;
            int.TryParse(Name, out Id);
            if (Path.StartsWith("/media/models/skins/diffuse/") || Path.StartsWith("/media/models/skins/surface/"))
            {
                Skin S = D.FindSkin(Id);
                if (S == null) return Reply.NotFound();
                bool Diffuse = Path.Contains("/diffuse/");
                uint C = Rgb(Diffuse ? S.Diffuse : S.Surface);
                // Diffuse skins get a darker grid every 8 pixels, surface maps are flat.
                return Reply.Png(Png(16, 16, (x, y) => Diffuse && (x % 8 == 0 || y % 8 == 0) ? Shade(C, 0.8) : C));
            }
            if (Path.StartsWith("/media/display/responses/gradient_"))
            {
                List<uint> Stops = new List<uint>();
                foreach (string S in Name.Substring(9).Split('-')) Stops.Add(Rgb(S));
                return Reply.Png(Png(64, 4, (x, y) => Blend(Stops, x / 63.0)));
            }
            if (Path == "/media/thumb.php")
            {
                Asset A = R.Site.Find(R.Int("asset"));
                if (A == null) return Reply.NotFound();
                uint C = Rgb(A.Colour);
                return Reply.Png(Png(32, 32, (x, y) => x < 2 || y < 2 || x > 29 || y > 29 ? Shade(C, 0.5) : C));
            }
            if (Path.StartsWith("/media/scripts/") && R.Site.Scripts.ContainsKey(Name))
            {
                return Reply.Xml(R.Site.Scripts[Name].OuterXml);
            }
            return Reply.NotFound();
        }

        /// <summary>The colour a status property shows in state 0 or 1.</summary>
        public static byte[] Digital(Prop P, string Value)
        {
            if (P == null) return null;
            uint C = Rgb(Value == "1" ? P.OnColour : P.OffColour);
            return Png(8, 8, (x, y) => C);
        }

        static uint Rgb(string Hex)
        {
            return 0xFF000000 | uint.Parse(Hex.TrimStart('#'), NumberStyles.HexNumber);
        }

        static uint Shade(uint C, double F)
        {
            uint R = (uint)(((C >> 16) & 255) * F), G = (uint)(((C >> 8) & 255) * F), B = (uint)((C & 255) * F);
            return 0xFF000000 | R << 16 | G << 8 | B;
        }

        static uint Blend(List<uint> Stops, double T)
        {
            if (Stops.Count == 1) return Stops[0];
            double X = T * (Stops.Count - 1);
            int I = Math.Min((int)X, Stops.Count - 2);
            double F = X - I;
            uint A = Stops[I], B = Stops[I + 1], C = 0xFF000000;
            for (int S = 0; S < 24; S += 8)
            {
                C |= (uint)Math.Round(((A >> S) & 255) * (1 - F) + ((B >> S) & 255) * F) << S;
            }
            return C;
        }

        /// <summary>An RGBA PNG: IHDR, one zlib-wrapped IDAT (filter 0 rows), IEND.</summary>
        public static byte[] Png(int W, int H, Func<int, int, uint> Pixel)
        {
            MemoryStream Raw = new MemoryStream();
            for (int y = 0; y < H; y++)
            {
                Raw.WriteByte(0);
                for (int x = 0; x < W; x++)
                {
                    uint C = Pixel(x, y);
                    Raw.WriteByte((byte)(C >> 16)); Raw.WriteByte((byte)(C >> 8)); Raw.WriteByte((byte)C); Raw.WriteByte((byte)(C >> 24));
                }
            }
            byte[] Data = Raw.ToArray();
            MemoryStream Z = new MemoryStream();
            Z.WriteByte(0x78); Z.WriteByte(0x9C);
            using (DeflateStream DS = new DeflateStream(Z, CompressionMode.Compress, true)) DS.Write(Data, 0, Data.Length);
            uint A = 1, B = 0;
            foreach (byte b in Data) { A = (A + b) % 65521; B = (B + A) % 65521; }
            Z.Write(BE(B << 16 | A), 0, 4);

            MemoryStream O = new MemoryStream();
            O.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            MemoryStream Hd = new MemoryStream();
            Hd.Write(BE((uint)W), 0, 4); Hd.Write(BE((uint)H), 0, 4);
            Hd.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(O, "IHDR", Hd.ToArray());
            Chunk(O, "IDAT", Z.ToArray());
            Chunk(O, "IEND", new byte[0]);
            return O.ToArray();
        }

        static byte[] BE(uint V) { return new[] { (byte)(V >> 24), (byte)(V >> 16), (byte)(V >> 8), (byte)V }; }

        static void Chunk(Stream O, string Type, byte[] Body)
        {
            byte[] T = Encoding.ASCII.GetBytes(Type);
            O.Write(BE((uint)Body.Length), 0, 4);
            O.Write(T, 0, 4);
            O.Write(Body, 0, Body.Length);
            uint C = 0xFFFFFFFF;
            foreach (byte[] Part in new[] { T, Body })
            {
                foreach (byte b in Part)
                {
                    C ^= b;
                    for (int k = 0; k < 8; k++) C = (C & 1) != 0 ? 0xEDB88320 ^ (C >> 1) : C >> 1;
                }
            }
            O.Write(BE(~C), 0, 4);
        }
    }
}
