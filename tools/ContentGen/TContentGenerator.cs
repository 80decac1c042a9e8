/*
 * Generates a full set of minimal content files: for each asset the game loads it writes a
 * readable .xnb (flat-colour textures, rasterised fonts, box and sphere models, effects via
 * TEffects, identity animations, silent sounds and songs) under the output directory, then a
 * manifest. Main sets the shared output root first, then calls one writer per asset kind. Each
 * writer builds its body and hands it to WriteXnb, which wraps the body in the container, saves
 * the file and appends a "Type Name" line to the shared manifest buffer. The manifest reaches disk
 * only at the very end, so it lists exactly the files written before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using StbTrueTypeSharp;

namespace ContentGen
{
    /// <summary>
    /// Writes a blank placeholder .xnb (MonoGame 3.8 DesktopGL layouts) for every asset the game
    /// loads, and Content/assets.txt with one "Type Name" line per asset, which the tests load.
    /// Usage: ContentGen OUTPUT_CONTENT_DIR PATH_TO_TEnumTypes.cs
    /// </summary>
    public static class TContentGenerator
    {
        #region Asset tables

        /// <summary>
        /// Read whole by Main and rasterised for both fonts; if the file is absent Main throws
        /// before any font, model or later asset is written.
        /// </summary>
        private const string sFontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        /// <summary>
        /// Name, width, height, RGB. Atlases are 1024 square, enough for every rectangle TRects
        /// cuts (the largest reaches 671 x 806); pictures drawn whole get their screen size.
        /// </summary>
        private static readonly (string Name, int Width, int Height, uint Rgb)[] sTextures =
        {
            ("Texture/ASW_GUI_Bkgd", 1280, 720, 0x203A60),
            ("Texture/ASW_GUI_titles", 1024, 1024, 0x6FA8DC),
            ("Texture/ASW_arcade_route", 970, 450, 0x3D5A80),
            ("Texture/ASW_flag", 1024, 1024, 0xC0504D),
            ("Texture/ASW_icons_export", 1024, 1024, 0xF2C14E),
            ("Texture/AvatarSnowWar_GUI_export", 1024, 1024, 0xC9D6E8),
            ("Texture/AvatarSnowWar_inGame_export", 1024, 1024, 0xDDE3C8),
            ("Texture/AvatarSnowWar_logo", 1024, 1024, 0xF4F8FF),
            ("Texture/jalrevel_logo", 270, 90, 0x3060A0),
            ("Texture/ring", 128, 128, 0xFFFFFF),
            ("Texture/Ring", 128, 128, 0xFFFFFF),
            ("Texture/Shadow", 64, 64, 0x404050),
            ("Texture/Target", 32, 32, 0xFF4040),
            ("Texture/TargetInSight", 32, 32, 0x40FF40),
        };

        /// <summary>
        /// Each particle is written as a 64 x 64 texture under Texture/Particle; names starting
        /// with Footprint get a lighter grey than the rest.
        /// </summary>
        private static readonly string[] sParticles =
        {
            "Ball", "Dust", "Flower", "Footprint_L", "Footprint_R", "Heart", "PointStar", "SnowFlake",
            "SnowFlake2", "Star", "Triangle",
        };

        /// <summary>
        /// WriteModel picks the geometry from the name alone: a name containing "Sphere" becomes a
        /// sphere, a SkyBox path an inward box, an sGrounds key a slab, and anything else a cube of
        /// side 1.
        /// </summary>
        private static readonly string[] sModels =
        {
            "Model/Bound", "Model/BallSnowman", "Model/BarrelCrate", "Model/GroundHuge", "Model/GroundOutside",
            "Model/HandrailShelfBench", "Model/HouseGroup", "Model/LampFlag", "Model/SnowGround", "Model/TreeGroup",
            "Model/BigStar1", "Model/BigStar2", "Model/GreenLight1", "Model/GreenLight2", "Model/HollowStar1",
            "Model/HollowStar2", "Model/RedLight1", "Model/RedLight2", "Model/SmallStar1", "Model/SmallStar2",
            "Model/WhiteLight1", "Model/WhiteLight2", "Model/Test/Arcade_barrel", "Model/Test/Arcade_chair",
            "Model/Test/Arcade_crate", "Model/Test/Arcade_house", "Model/Test/Arcade_Lamp",
            "Model/Test/Arcade_Snowman", "Model/Test/Arcade_Tree", "Primitive/Box", "Primitive/Sphere",
            "SkyBox/SkyBox",
        };

        /// <summary>
        /// Ground slabs (half sizes and top height) so a scene has a floor; tops differ so they
        /// never fight in the depth buffer.
        /// </summary>
        private static readonly Dictionary<string, (float Half, float Top)> sGrounds = new()
        {
            { "Model/SnowGround", (12, 0) }, { "Model/GroundOutside", (60, -0.02f) }, { "Model/GroundHuge", (300, -0.04f) },
        };

        /// <summary>
        /// Animation clips are named after TAnimationState (parsed from its source); these are
        /// generated even before the enum lists them.
        /// </summary>
        private static readonly string[] sExtraAnimations =
        {
            "Idle_SnowBall", "Run_SnowBall", "Lose_A", "Lose_B", "Lose_C", "Lose_D", "Lose_E", "Lose_F", "Lose_G", "Lose_H",
        };

        #endregion

        /// <summary>
        /// Absolute output directory, assigned first in Main and read by WriteXnb for every file,
        /// so no writer may run before Main sets it.
        /// </summary>
        private static string sRoot;
        /// <summary>
        /// Gathers one line per .xnb in the order the files are written; saved as assets.txt at the
        /// end of Main.
        /// </summary>
        private static readonly StringBuilder sManifest = new StringBuilder();

        /// <summary>
        /// args[0] is the output content directory and args[1] the source file holding enum
        /// TAnimationState; both are required and neither is checked.
        /// </summary>
        public static void Main(string[] args)
        {
            sRoot = Path.GetFullPath(args[0]);

            foreach (var t in sTextures)
                WriteTexture(t.Name, t.Width, t.Height, t.Rgb);
            // Eight how-to-play pages, ASW_HowToPlay_1 to ASW_HowToPlay_8, all 800 x 450.
            for (int i = 1; i <= 8; i++)
                WriteTexture("Texture/HowToPlay/ASW_HowToPlay_" + i, 800, 450, 0x2E4A70);
            foreach (string p in sParticles)
                WriteTexture("Texture/Particle/" + p, 64, 64, p.StartsWith("Footprint") ? 0x8090A0u : 0x505868u);
            // A 16-pixel cube map for the sky, with one flat colour on all six faces.
            WriteTextureCube("SkyBox/night1", 16, 0x0A1030);

            byte[] ttf = File.ReadAllBytes(sFontFile);
            // The same TrueType data at two pixel heights gives two fonts with separate atlases.
            WriteFont("Arial", ttf, 20);
            WriteFont("GUI", ttf, 24);

            foreach (string m in sModels)
                WriteModel(m);

            // TEffects builds each MGFX body and calls back into WriteXnb, so effects share the
            // same root and manifest.
            TEffects.WriteAll();

            // Union keeps the enum's order, appends only the extra names not already present and
            // drops duplicates, so each clip file is written once.
            foreach (string a in ReadAnimationStates(args[1]).Union(sExtraAnimations))
                WriteAnimation("Animation/" + a);

            // The "000" format pads the number to three digits, giving SE_001 to SE_029.
            for (int i = 1; i <= 29; i++)
                WriteSound("Audio/SE/SE_" + i.ToString("000"));

            string oggName = "Silence.ogg";
            Directory.CreateDirectory(Path.Combine(sRoot, "Audio/BGM"));
            // Songs name the .ogg relative to their own .xnb, so one silent file is copied from
            // beside the executable into Audio/BGM, overwriting any earlier copy, before the
            // eleven songs that share it are written.
            File.Copy(Path.Combine(AppContext.BaseDirectory, oggName), Path.Combine(sRoot, "Audio/BGM", oggName), true);
            for (int i = 1; i <= 11; i++)
                WriteSong("Audio/BGM/BGM_" + i.ToString("000"), oggName, 1000);

            // Runs last so the manifest covers every asset above; an exception earlier leaves no
            // manifest.
            File.WriteAllText(Path.Combine(sRoot, "assets.txt"), sManifest.ToString());
        }

        #region XNB container

        /// <summary>
        /// Writes one .xnb: header, reader table (short names get the MonoGame content namespace),
        /// then the body, which starts with the root object's reader index.
        /// </summary>
        public static void WriteXnb(string type, string name, string[] readers, int sharedCount, Action<BinaryWriter> body)
        {
            // The body is built in memory because the header holds the total file size, known only
            // once everything is written.
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            // Magic with the platform letter, then format version 5 and flags 0, so the content is
            // not compressed.
            w.Write("XNBd"u8);
            w.Write((byte)5);
            w.Write((byte)0);
            // Size slot at bytes 6 to 9 (four magic bytes plus two single bytes), filled in after
            // the body.
            w.Write(0);
            // Reader table: count, then each reader's type name and version 0. The body refers to
            // readers by 1-based position in this table, with 0 meaning null.
            w.Write7BitEncodedInt(readers.Length);
            foreach (string r in readers)
            {
                // Names starting with "Burst." are already fully qualified and pass through
                // unchanged; all others get the content namespace prepended.
                w.Write(r.StartsWith("Burst.") ? r : "Microsoft.Xna.Framework.Content." + r);
                w.Write(0);
            }
            // Number of shared resources appended after the root object; only models use any.
            w.Write7BitEncodedInt(sharedCount);
            body(w);
            w.Flush();

            byte[] bytes = stream.ToArray();
            // Writes the final length, header included, into the size slot.
            BitConverter.TryWriteBytes(bytes.AsSpan(6), bytes.Length);
            string path = Path.Combine(sRoot, name + ".xnb");
            // Creates nested folders such as Audio/SE on demand.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            // The manifest line uses the content type passed in, not the reader name, e.g.
            // "Texture2D Texture/Ring".
            sManifest.Append(type).Append(' ').Append(name).Append('\n');
        }

        /// <summary>
        /// Three floats in X, Y, Z order, the layout the Vector3 readers expect.
        /// </summary>
        private static void WriteVector(BinaryWriter w, Vector3 v)
        {
            w.Write(v.X);
            w.Write(v.Y);
            w.Write(v.Z);
        }

        /// <summary>
        /// Row-major 4 x 4 identity: indices 0, 5, 10 and 15 (every fifth) form the diagonal and
        /// get 1.
        /// </summary>
        private static void WriteIdentity(BinaryWriter w)
        {
            for (int i = 0; i < 16; i++)
                w.Write(i % 5 == 0 ? 1.0f : 0.0f);
        }

        #endregion

        #region Textures

        private static byte[] FlatPixels(int width, int height, uint rgb)
        {
            byte[] pixels = new byte[width * height * 4];
            // Moves red into the lowest byte and sets alpha 0xFF in the highest, so on a
            // little-endian machine each pixel's bytes read R, G, B, A. Example: 0x203A60 gives
            // 0xFF603A20, stored as 20 3A 60 FF.
            uint rgba = ((rgb >> 16) & 0xFF) | (rgb & 0xFF00) | ((rgb & 0xFF) << 16) | 0xFF000000;
            // Views the byte array as 32-bit words so a single Fill writes every pixel.
            MemoryMarshal.Cast<byte, uint>(pixels.AsSpan()).Fill(rgba);
            return pixels;
        }

        /// <summary>Texture2D body: SurfaceFormat.Color, size, one level.</summary>
        private static void WriteTextureBody(BinaryWriter w, int width, int height, byte[] pixels)
        {
            // Surface format 0, the four-byte colour layout that FlatPixels produces.
            w.Write(0);
            w.Write(width);
            w.Write(height);
            // One mip level, so the data is exactly width*height*4 bytes.
            w.Write(1);
            w.Write(pixels.Length);
            w.Write(pixels);
        }

        private static void WriteTexture(string name, int width, int height, uint rgb)
        {
            byte[] pixels = FlatPixels(width, height, rgb);
            WriteXnb("Texture2D", name, new[] { "Texture2DReader" }, 0, w =>
            {
                // Root object reader index 1, the only entry in the reader table.
                w.Write7BitEncodedInt(1);
                WriteTextureBody(w, width, height, pixels);
            });
        }

        private static void WriteTextureCube(string name, int size, uint rgb)
        {
            byte[] face = FlatPixels(size, size, rgb);
            WriteXnb("TextureCube", name, new[] { "TextureCubeReader" }, 0, w =>
            {
                w.Write7BitEncodedInt(1);
                // Same surface format and single level as the 2D textures, but one size for square
                // faces and six face blocks.
                w.Write(0);
                w.Write(size);
                w.Write(1);
                // The same flat face data is written for each of the six faces.
                for (int i = 0; i < 6; i++)
                {
                    w.Write(face.Length);
                    w.Write(face);
                }
            });
        }

        #endregion

        #region Fonts

        /// <summary>
        /// Rasterises printable ASCII from the TrueType file at the given pixel height into a
        /// premultiplied white atlas; '?' is the default character.
        /// </summary>
        private static unsafe void WriteFont(string name, byte[] ttf, float pixelHeight)
        {
            StbTrueType.stbtt_fontinfo font = StbTrueType.CreateFont(ttf, 0);
            float scale = StbTrueType.stbtt_ScaleForPixelHeight(font, pixelHeight);
            int ascent, descent, lineGap;
            StbTrueType.stbtt_GetFontVMetrics(font, &ascent, &descent, &lineGap);
            // The ascent in pixels, rounded up, is the baseline's distance from the top of a glyph
            // row. Line spacing adds the descent (negative, hence subtracted) and the line gap.
            int baseline = (int)Math.Ceiling(ascent * scale);
            int lineSpacing = (int)Math.Ceiling((ascent - descent + lineGap) * scale);

            // Glyphs are packed left to right in rows of a fixed 512-pixel width; the height grows
            // with the number of rows used.
            const int atlasWidth = 512;
            int atlasHeight = 0;
            var glyphs = new List<(char C, int X, int Y, int W, int H, int Top, float Lsb, float Advance)>();
            // Starting at 1,1 and leaving a pixel after each glyph keeps a blank border, so
            // filtering does not bleed between glyphs.
            int penX = 1, penY = 1;
            // All 95 characters from space to tilde, in code order, which is also the order of
            // every list written below.
            for (char c = ' '; c <= '~'; c++)
            {
                int advance, lsb, x0, y0, x1, y1;
                StbTrueType.stbtt_GetCodepointHMetrics(font, c, &advance, &lsb);
                // The box is relative to the pen on the baseline; y0 is negative for the parts
                // above it.
                StbTrueType.stbtt_GetCodepointBitmapBox(font, c, scale, scale, &x0, &y0, &x1, &y1);
                int gw = x1 - x0, gh = y1 - y0;
                // Wraps to a new row when the glyph plus its gap would pass the atlas edge; each
                // row is lineSpacing+1 pixels tall.
                if (penX + gw + 1 > atlasWidth)
                {
                    penX = 1;
                    penY += lineSpacing + 1;
                }
                // Top is where the bitmap starts below the top of the line: with baseline 19 and
                // y0 = -14, Top is 5.
                glyphs.Add((c, penX, penY, gw, gh, baseline + y0, x0, advance * scale));
                penX += gw + 1;
                // Recomputed for each glyph so the height always covers the current row.
                atlasHeight = penY + lineSpacing + 1;
            }

            byte[] alpha = new byte[atlasWidth * atlasHeight];
            fixed (byte* a = alpha)
            {
                // Glyphs with an empty box, such as space, keep their metrics but draw nothing.
                foreach (var g in glyphs.Where(g => g.W > 0 && g.H > 0))
                    StbTrueType.stbtt_MakeCodepointBitmap(font, a + g.Y * atlasWidth + g.X, g.W, g.H, atlasWidth, scale, scale, g.C);
            }
            byte[] pixels = new byte[alpha.Length * 4];
            for (int i = 0; i < alpha.Length; i++)
                pixels[i * 4] = pixels[i * 4 + 1] = pixels[i * 4 + 2] = pixels[i * 4 + 3] = alpha[i];

            // Table positions: 1 font, 2 texture, 3 rectangle list, 5 char list, 7 Vector3 list,
            // each list followed by its element reader.
            string[] readers =
            {
                "SpriteFontReader", "Texture2DReader",
                "ListReader`1[[Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework]]", "RectangleReader",
                "ListReader`1[[System.Char, mscorlib]]", "CharReader",
                "ListReader`1[[Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework]]", "Vector3Reader",
            };
            WriteXnb("SpriteFont", name, readers, 0, w =>
            {
                // The root is the sprite font (reader 1); its texture is a nested object with
                // reader index 2.
                w.Write7BitEncodedInt(1);
                w.Write7BitEncodedInt(2);
                WriteTextureBody(w, atlasWidth, atlasHeight, pixels);
                // Glyph bounds in the atlas, then cropping (offset from the pen position).
                w.Write7BitEncodedInt(3);
                w.Write(glyphs.Count);
                foreach (var g in glyphs)
                {
                    w.Write(g.X); w.Write(g.Y); w.Write(g.W); w.Write(g.H);
                }
                w.Write7BitEncodedInt(3);
                w.Write(glyphs.Count);
                foreach (var g in glyphs)
                {
                    // Cropping rectangle: X offset 0, Top as Y, the rounded-up advance as width
                    // and the line spacing as height.
                    w.Write(0); w.Write(g.Top); w.Write((int)Math.Ceiling(g.Advance)); w.Write(lineSpacing);
                }
                // The character list (reader 5) pairs with the glyph and cropping lists by
                // position.
                w.Write7BitEncodedInt(5);
                w.Write(glyphs.Count);
                foreach (var g in glyphs)
                    w.Write(g.C);
                // Line spacing, then a spacing of 0 between characters.
                w.Write(lineSpacing);
                w.Write(0.0f);
                // Kerning: left bearing, glyph width, right bearing.
                w.Write7BitEncodedInt(7);
                w.Write(glyphs.Count);
                foreach (var g in glyphs)
                    WriteVector(w, new Vector3(g.Lsb, g.W, g.Advance - g.Lsb - g.W));
                // A default character follows, so characters missing from the font draw as '?'.
                w.Write(true);
                w.Write('?');
            });
        }

        #endregion

        #region Models

        /// <summary>
        /// A model of one bone and one mesh part (VertexPositionNormalTexture, 16-bit indices,
        /// BasicEffect): a unit sphere for "Sphere" names, a ground slab, an inward box for the sky,
        /// else a box of side 1. "Light"/"Star" names get an emissive colour.
        /// </summary>
        private static void WriteModel(string name)
        {
            var vertices = new List<(Vector3 P, Vector3 N, Vector2 T)>();
            var indices = new List<ushort>();
            // Sky boxes are seen from inside, so they get side 2 and flipped normals; other boxes
            // have side 1.
            bool inward = name.StartsWith("SkyBox");
            Vector3 half = new Vector3(inward ? 1 : 0.5f), centre = Vector3.Zero;
            if (sGrounds.TryGetValue(name, out var ground))
            {
                // Slabs are 0.1 thick, and lowering the centre by half that puts the top face
                // exactly at Top: SnowGround's centre is at y -0.05 and its top at 0.
                half = new Vector3(ground.Half, 0.05f, ground.Half);
                centre = new Vector3(0, ground.Top - 0.05f, 0);
            }

            if (name.Contains("Sphere"))
            {
                // 17 x 25 = 425 vertices, well inside the 16-bit index range.
                const int slices = 24, stacks = 16;
                for (int i = 0; i <= stacks; i++)
                {
                    // Columns j = 0 and j = slices repeat positions at the seam, so texture u can
                    // run from 0 to 1 without wrapping.
                    for (int j = 0; j <= slices; j++)
                    {
                        float theta = MathF.PI * i / stacks, phi = 2 * MathF.PI * j / slices;
                        Vector3 n = new Vector3(MathF.Sin(theta) * MathF.Cos(phi), MathF.Cos(theta), MathF.Sin(theta) * MathF.Sin(phi));
                        vertices.Add((n, n, new Vector2((float)j / slices, (float)i / stacks)));
                    }
                }
                for (int i = 0; i < stacks; i++)
                {
                    for (int j = 0; j < slices; j++)
                    {
                        int a = i * (slices + 1) + j, b = a + slices + 1;
                        // At the poles two corners of each quad coincide, and AddQuad drops the
                        // resulting zero-area triangle.
                        AddQuad(vertices, indices, a, a + 1, b + 1, b);
                    }
                }
            }
            else
            {
                Vector3[] normals = { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ };
                foreach (Vector3 n in normals)
                {
                    // Picks an axis not parallel to the face normal (X for the top and bottom
                    // faces, Y for the rest); v completes the face's in-plane pair.
                    Vector3 u = MathF.Abs(n.Y) > 0.5f ? Vector3.UnitX : Vector3.UnitY;
                    Vector3 v = Vector3.Cross(n, u);
                    int first = vertices.Count;
                    for (int k = 0; k < 4; k++)
                    {
                        // k = 0 to 3 walks the corners (-1,-1), (1,-1), (1,1), (-1,1) in u,v, a
                        // loop round the face. Texture v runs opposite to sv so the image is
                        // upright.
                        float su = k == 1 || k == 2 ? 1 : -1, sv = k >= 2 ? 1 : -1;
                        // Multiplying component-wise by half scales the unit cube to the slab or
                        // box size.
                        Vector3 p = centre + (n + su * u + sv * v) * half;
                        vertices.Add((p, inward ? -n : n, new Vector2((su + 1) / 2, (1 - sv) / 2)));
                    }
                    AddQuad(vertices, indices, first, first + 1, first + 2, first + 3);
                }
            }

            Vector3 emissive = Vector3.Zero;
            if (name.Contains("Light") || name.Contains("Star"))
                emissive = name.Contains("Red") ? new Vector3(1, 0.2f, 0.2f) : name.Contains("Green") ? new Vector3(0.2f, 1, 0.2f) : new Vector3(1, 1, 0.8f);
            // The bounding radius is the farthest vertex from the centre, about 0.866 for the cube
            // of side 1.
            float radius = vertices.Max(x => (x.P - centre).Length());

            string[] readers = { "ModelReader", "StringReader", "VertexBufferReader", "VertexDeclarationReader", "IndexBufferReader", "BasicEffectReader" };
            // Three shared resources (vertex buffer, index buffer, effect), referenced later by
            // 1-based index.
            WriteXnb("Model", name, readers, 3, w =>
            {
                w.Write7BitEncodedInt(1);
                // One bone, no parent, no children.
                w.Write(1u);
                // The bone name is a string object read by reader 2.
                w.Write7BitEncodedInt(2);
                w.Write("Root");
                WriteIdentity(w);
                // With fewer than 255 bones, bone references are single bytes; 0 means no parent.
                w.Write((byte)0);
                w.Write(0u);
                // One mesh on bone 0, its bounding sphere, no tag, one part.
                w.Write(1);
                // The mesh name is the last path segment, e.g. "Box" for Primitive/Box.
                w.Write7BitEncodedInt(2);
                w.Write(Path.GetFileName(name));
                // Parent bone reference 1, meaning bone 0, since references are 1-based.
                w.Write((byte)1);
                WriteVector(w, centre);
                w.Write(radius);
                w.Write7BitEncodedInt(0);
                w.Write(1);
                w.Write(0);
                w.Write(vertices.Count);
                w.Write(0);
                // Primitive count is the number of triangles left after AddQuad has dropped
                // degenerate ones.
                w.Write(indices.Count / 3);
                w.Write7BitEncodedInt(0);
                // Shared resource references 1, 2 and 3, in the order the resources are appended
                // below.
                w.Write7BitEncodedInt(1);
                w.Write7BitEncodedInt(2);
                w.Write7BitEncodedInt(3);
                // Root bone, no model tag.
                w.Write((byte)1);
                w.Write7BitEncodedInt(0);

                // Shared resources: vertex buffer (with its raw declaration), index buffer, effect.
                w.Write7BitEncodedInt(3);
                // The 32-byte stride is position and normal at 12 bytes each plus an 8-byte
                // texture coordinate. The three elements below sit at offsets 0, 12 and 24, each
                // with XNA's format and usage codes and usage index 0.
                w.Write(32);
                w.Write(3);
                foreach (var (offset, format, usage) in new[] { (0, 2, 0), (12, 2, 3), (24, 1, 2) })
                {
                    w.Write(offset); w.Write(format); w.Write(usage); w.Write(0);
                }
                // Vertex data follows in exactly the element order declared above.
                w.Write((uint)vertices.Count);
                foreach (var x in vertices)
                {
                    WriteVector(w, x.P);
                    WriteVector(w, x.N);
                    w.Write(x.T.X); w.Write(x.T.Y);
                }
                w.Write7BitEncodedInt(5);
                // true marks 16-bit indices, and the size that follows is in bytes.
                w.Write(true);
                w.Write(indices.Count * 2);
                foreach (ushort i in indices)
                    w.Write(i);
                w.Write7BitEncodedInt(6);
                // Effect settings: no texture, diffuse 0.9 grey, the emissive colour, specular
                // 0.2, power 16, alpha 1, vertex colours off.
                w.Write("");
                WriteVector(w, new Vector3(0.9f));
                WriteVector(w, emissive);
                WriteVector(w, new Vector3(0.2f));
                w.Write(16.0f);
                w.Write(1.0f);
                w.Write(false);
            });
        }

        /// <summary>
        /// Adds quad a-b-c-d as two triangles, clockwise seen from the side the normals face (XNA
        /// culls counter-clockwise faces), or from the inside for an inward model.
        /// </summary>
        private static void AddQuad(List<(Vector3 P, Vector3 N, Vector2 T)> v, List<ushort> indices, int a, int b, int c, int d)
        {
            // Splits the quad along the a-c diagonal.
            foreach (var (i, j, k) in new[] { (a, b, c), (a, c, d) })
            {
                // Cross product of two edges; a squared length below 1e-12 means coincident or
                // collinear corners, as at the sphere's poles, and that triangle is skipped.
                Vector3 face = Vector3.Cross(v[j].P - v[i].P, v[k].P - v[i].P);
                if (face.LengthSquared() < 1e-12f)
                    continue;
                // The cross product points towards the side from which i, j, k appear
                // counter-clockwise. If it opposes the summed vertex normals, the order is already
                // clockwise from the normals' side and is kept; otherwise j and k are swapped.
                // Flipped inward normals therefore give faces that are visible from inside.
                bool clockwise = Vector3.Dot(face, v[i].N + v[j].N + v[k].N) < 0;
                indices.AddRange(clockwise ? new[] { (ushort)i, (ushort)j, (ushort)k } : new[] { (ushort)i, (ushort)k, (ushort)j });
            }
        }

        #endregion

        #region Animations and sounds

        /// <summary>The member names of enum TAnimationState, up to TypeCount.</summary>
        private static IEnumerable<string> ReadAnimationStates(string enumFile)
        {
            // Captures the text between the enum's braces; if the enum is absent the group is
            // empty and no names come back.
            string body = Regex.Match(File.ReadAllText(enumFile), @"enum\s+TAnimationState\s*\{([^}]*)\}").Groups[1].Value;
            // Strips line and block comments so their words don't become names; Singleline lets
            // block comments span lines.
            body = Regex.Replace(body, @"//[^\n]*|/\*.*?\*/", "", RegexOptions.Singleline);
            // Drops any "= value", trims, skips the empty piece after a trailing comma and stops
            // before TypeCount: "Idle, Run = 3, TypeCount, X" gives Idle and Run.
            return body.Split(',').Select(s => s.Split('=')[0].Trim()).Where(s => s.Length > 0).TakeWhile(s => s != "TypeCount");
        }

        /// <summary>
        /// AvatarAnimationReader layout: frame count, stored frame count, then per bone (71) a
        /// track of one identity matrix; the reader fills the remaining frames with identity.
        /// </summary>
        private static void WriteAnimation(string name)
        {
            // The reader is named together with its assembly, and the "Burst." prefix keeps
            // WriteXnb from adding the content namespace.
            WriteXnb("AvatarAnimationEx", name, new[] { "Burst.Avatar.AvatarAnimationReader, SnowWar" }, 0, w =>
            {
                w.Write7BitEncodedInt(1);
                // The clip length and the number of stored frames are both 30.
                w.Write(30);
                w.Write(30);
                for (int bone = 0; bone < 71; bone++)
                {
                    w.Write(1);
                    WriteIdentity(w);
                }
            });
        }

        /// <summary>0.1 s of silence: 16-bit mono PCM at 22050 Hz (WAVEFORMATEX, data, loop, duration).</summary>
        private static void WriteSound(string name)
        {
            // 2205 samples, which is 0.1 s at 22050 Hz.
            const int rate = 22050, samples = rate / 10;
            WriteXnb("SoundEffect", name, new[] { "SoundEffectReader" }, 0, w =>
            {
                w.Write7BitEncodedInt(1);
                // 18-byte format block: PCM tag 1, one channel, the sample rate, bytes per second
                // (rate x 2), block align 2, 16 bits, no extra bytes.
                w.Write(18);
                w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16); w.Write((short)0);
                w.Write(samples * 2);
                // 4410 zero bytes of silent data.
                w.Write(new byte[samples * 2]);
                // Loop start 0 and a loop length covering all samples, then a duration of 100 ms.
                w.Write(0);
                w.Write(samples);
                w.Write(100);
            });
        }

        /// <summary>A song: the .ogg file name relative to the .xnb, then the duration (typed Int32).</summary>
        private static void WriteSong(string name, string oggFile, int durationMs)
        {
            WriteXnb("Song", name, new[] { "SongReader", "Int32Reader" }, 0, w =>
            {
                w.Write7BitEncodedInt(1);
                // The file name is written inline as a string, not as a typed object.
                w.Write(oggFile);
                // The duration is a typed object, so the Int32 reader's index comes first.
                w.Write7BitEncodedInt(2);
                w.Write(durationMs);
            });
        }

        #endregion
    }
}
