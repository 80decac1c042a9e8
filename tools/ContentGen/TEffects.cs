/*
 * Builds the game's effect files: each effect is a list of GLSL shaders plus a parameter spec,
 * encoded as MonoGame's MGFX binary and saved through TContentGenerator.WriteXnb. WriteAll
 * describes every effect. Write parses the spec into an ordered parameter list, emits constant
 * buffers, shaders, parameters and techniques, then adds a header carrying a hash of that body.
 * Glsl produces each shader's source, and its register counting must stay in step with the buffer
 * offsets Write emits, since both walk a shader's uniforms in the same order. Parameters are
 * referred to by their position in the spec, so the spec order fixes every index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentGen
{
    /// <summary>
    /// The game's effects as MonoGame MGFX (version 10, OpenGL) with GLSL 1.10 shaders. Parameters
    /// are "Name:Kind[=defaults]" with Kind M (matrix), 1..4 (floats), B (bool), T (Texture2D) or
    /// C (TextureCube). In GLSL each parameter is a macro over the stage's uniform array (matrices
    /// arrive transposed, so "v * World" is XNA's v * World); vertex inputs are a_Usage0 etc.
    /// Passes with no vertex shader (-1) run behind SpriteBatch's vertex shader.
    /// </summary>
    internal static class TEffects
    {
        /// <summary>
        /// Uniforms, samplers and attributes are parameter or input names; their order sets the
        /// register, sampler slot and attribute order.
        /// </summary>
        private sealed record TShader(bool IsVertex, string[] Uniforms, string[] Samplers, string[] Attributes, string Body);

        /// <summary>
        /// Vertex shaders take no samplers.
        /// </summary>
        private static TShader Vs(string uniforms, string attributes, string body) =>
            new TShader(true, Split(uniforms), Array.Empty<string>(), Split(attributes), body);

        /// <summary>
        /// Pixel shaders take no vertex attributes.
        /// </summary>
        private static TShader Ps(string uniforms, string samplers, string body) =>
            new TShader(false, Split(uniforms), Split(samplers), Array.Empty<string>(), body);

        /// <summary>
        /// Space-separated list; repeated spaces and an empty string yield no entries.
        /// </summary>
        private static string[] Split(string s) => s.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        #region Shaders

        /// <summary>
        /// Defaults apply where given; matrices without one become identity and other values zero.
        /// </summary>
        private const string sMaterialParameters = "World:M View:M Projection:M DiffuseColor:3=1,1,1 Alpha:1=1 SpecularColor:3 " +
            "SpecularPower:1=16 EmissiveColor:3 LightDirection:3=0,-1,0 LightColor:3=1,1,1 AmbientColor:3=0.3,0.3,0.3 EyePosition:3";

        /// <summary>
        /// The normal is extended with w = 0 so World's translation does not move it; FIXUP must
        /// run after gl_Position is set.
        /// </summary>
        private const string sMaterialVs = @"
varying vec3 vWorld;
varying vec3 vNormal;
void main()
{
    vec4 world = a_Position0 * World;
    vWorld = world.xyz;
    vNormal = (vec4(a_Normal0.xyz, 0.0) * World).xyz;
    gl_Position = world * View * Projection;
    FIXUP
}";

        /// <summary>Lambert + Blinn specular; COLOUR is replaced per technique.</summary>
        private const string sMaterialPs = @"
varying vec3 vWorld;
varying vec3 vNormal;
void main()
{
    vec3 n = normalize(vNormal);
    vec3 l = -normalize(LightDirection);
    float d = max(dot(n, l), 0.0);
    vec3 h = normalize(l + normalize(EyePosition - vWorld));
    float s = d > 0.0 ? pow(max(dot(n, h), 0.0), max(SpecularPower, 1.0)) : 0.0;
    vec3 c = DiffuseColor * (AmbientColor + LightColor * d) + SpecularColor * LightColor * s;
    COLOUR
    gl_FragColor = vec4(c, Alpha);
}";

        /// <summary>
        /// After FIXUP the depth is forced to 0.9999 of w, so after the divide the sky sits just
        /// inside the far plane, behind all scene geometry.
        /// </summary>
        private const string sSkyVs = @"
varying vec3 vDirection;
void main()
{
    vec4 world = a_Position0 * World;
    vDirection = world.xyz - EyePosition;
    gl_Position = world * View * Projection;
    FIXUP
    gl_Position.z = gl_Position.w * 0.9999;
}";

        /// <summary>
        /// Samples the cube map along the eye-to-vertex direction, so the sky depends only on the
        /// viewing direction.
        /// </summary>
        private const string sSkyPs = @"
varying vec3 vDirection;
void main()
{
    gl_FragColor = textureCube(surfaceTexture, vDirection);
}";

        /// <summary>
        /// Six vertices per billboard share position and size; the corner comes from the texture
        /// coordinate (0..1, v down). Rotated by Normal.w, spanned by the camera axes or (normal
        /// aligned) by two axes across the normal; trail mode stretches it from the position back
        /// to the last position. TextureCoordinate1 picks a cell of a TextureCount grid.
        /// </summary>
        private const string sBillboardVs = @"
varying vec4 vColor;
varying vec2 vUV;
void main()
{
    vec2 corner = a_TextureCoordinate0.xy;
    vec2 offset = (corner - 0.5) * vec2(1.0, -1.0) * a_TextureCoordinate0.zw;
    float c = cos(a_Normal0.w);
    float s = sin(a_Normal0.w);
    offset = vec2(offset.x * c - offset.y * s, offset.x * s + offset.y * c);
    vec3 right = View[0].xyz;
    vec3 up = View[1].xyz;
    vec3 light = vec3(1.0);
#ifdef NORMAL_ALIGNED
    vec3 n = dot(a_Normal0.xyz, a_Normal0.xyz) > 1e-6 ? normalize(a_Normal0.xyz) : vec3(0.0, 1.0, 0.0);
    right = normalize(cross(abs(n.y) < 0.99 ? vec3(0.0, 1.0, 0.0) : vec3(0.0, 0.0, -1.0), n));
    up = cross(n, right);
    light = LightColor * (0.4 + 0.6 * max(dot(n, -normalize(LightDirection)), 0.0));
#endif
    vec3 position = a_Position0.xyz + right * offset.x + up * offset.y;
    vec3 trail = a_Position0.xyz - a_Position1.xyz;
    if (IsTrailMode > 0.5 && dot(trail, trail) > 1e-8)
    {
        vec3 side = normalize(cross(trail, View[2].xyz));
        position = a_Position0.xyz - trail * TrailLength * corner.y + side * (corner.x - 0.5) * a_TextureCoordinate0.z;
    }
    vec2 count = max(TextureCount, vec2(1.0));
    float index = floor(a_TextureCoordinate1.x + 0.5);
    vUV = (vec2(mod(index, count.x), mod(floor(index / count.x), count.y)) + corner) / count;
    vColor = a_Color0 * vec4(light, 1.0);
    gl_Position = vec4(position, 1.0) * View * Projection;
    FIXUP
}";

        /// <summary>
        /// The sampled cell is tinted by the vertex colour, which the normal-aligned variant has
        /// already lit.
        /// </summary>
        private const string sBillboardPs = @"
varying vec4 vColor;
varying vec2 vUV;
void main()
{
    gl_FragColor = texture2D(Texture, vUV) * vColor;
}";

        /// <summary>
        /// Grey from the BT.601 luma weights, keeping the original alpha.
        /// </summary>
        private const string sGrayScalePs = @"
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
    vec4 c = texture2D(SourceTexture, vTexCoord0.xy) * vFrontColor;
    gl_FragColor = vec4(vec3(dot(c.rgb, vec3(0.299, 0.587, 0.114))), c.a);
}";

        /// <summary>
        /// Divides by the average luminance (the 0.001 keeps black finite), scales by Exposure and
        /// subtracts Threshold: colour 2 with average 0.5 and the defaults gives 2*0.5/0.501-1,
        /// about 1.0.
        /// </summary>
        private const string sBrightPassPs = @"
varying vec4 vTexCoord0;
void main()
{
    vec3 c = texture2D(SourceTexture, vTexCoord0.xy).rgb;
    float average = texture2D(LuminanceTexture, vec2(0.5)).r;
    gl_FragColor = vec4(max(c * Exposure / (average + 0.001) - Threshold, 0.0), 1.0);
}";

        /// <summary>
        /// Averages a 3 x 3 footprint (each target texel covers a third of the source side per
        /// step): luminance of the colour for ShaderIndex 0, the stored value for 1.
        /// </summary>
        private const string sLuminanceAverage = @"
varying vec4 vTexCoord0;
float Average()
{
    vec2 texel = 1.0 / (3.0 * TargetDimensions);
    float sum = 0.0;
    for (int i = -1; i <= 1; i++)
    {
        for (int j = -1; j <= 1; j++)
        {
            vec3 c = texture2D(SourceTexture, vTexCoord0.xy + vec2(float(i), float(j)) * texel).rgb;
            sum += ShaderIndex < 0.5 ? dot(c, vec3(0.2126, 0.7152, 0.0722)) : c.r;
        }
    }
    return sum / 9.0;
}";

        /// <summary>
        /// Taps lie a third of a target texel apart: for a 64-wide target the step is 1/192 of the
        /// texture. The first pass takes BT.709 luminance (ShaderIndex 0) and later passes average
        /// the stored red channel (ShaderIndex 1).
        /// </summary>
        private const string sLuminancePs = sLuminanceAverage + @"
void main()
{
    gl_FragColor = vec4(vec3(Average()), 1.0);
}";

        /// <summary>
        /// Blends the last value toward the new average by 1 - exp(-2 dt): dt 0.016 gives about
        /// 0.031, and a dt of zero or less falls back to 0.016.
        /// </summary>
        private const string sAdaptLuminancePs = sLuminanceAverage + @"
void main()
{
    float last = texture2D(LastLuminanceTexture, vec2(0.5)).r;
    float rate = 1.0 - exp(-(DeltaTime > 0.0 ? DeltaTime : 0.016) * 2.0);
    gl_FragColor = vec4(vec3(mix(last, Average(), rate)), 1.0);
}";

        #endregion

        public static void WriteAll()
        {
            // Shared by the three material pixel shaders, which differ only in their COLOUR line.
            const string materialPsUniforms = "DiffuseColor Alpha SpecularColor SpecularPower EmissiveColor LightDirection LightColor AmbientColor EyePosition";
            // Index 0 is the vertex shader; 1 lights plainly, 2 adds EmissiveColor, 3 replaces the
            // result with DiffuseColor carrying a quarter of the lighting.
            TShader[] material =
            {
                Vs("World View Projection", "Position0 Normal0", sMaterialVs),
                Ps(materialPsUniforms, "", sMaterialPs.Replace("COLOUR", "")),
                Ps(materialPsUniforms, "", sMaterialPs.Replace("COLOUR", "c += EmissiveColor;")),
                Ps(materialPsUniforms, "", sMaterialPs.Replace("COLOUR", "c = DiffuseColor * (0.75 + 0.25 * d);")),
            };
            // The four effects share parameters and shaders; each technique pairs vertex shader 0
            // with a pixel shader, e.g. Emissive uses 2 and Tinted 3.
            foreach (string name in new[] { "SnowWarScene", "SnowWarGround", "SnowBall", "Bound" })
                Write("Effect/" + name, sMaterialParameters, material, "Opaque=0,1 Alpha=0,1 Emissive=0,2 Normal=0,1 Specular=0,1 Tinted=0,3");

            Write("Effect/Skybox_Effect", "World:M View:M Projection:M EyePosition:3 surfaceTexture:C ColorRampTexture:T",
                new[] { Vs("World View Projection EyePosition", "Position0", sSkyVs), Ps("", "surfaceTexture", sSkyPs) }, "Skybox=0,1");

            // Both billboard vertex shaders use the same uniforms and attributes, so their
            // constant buffer layouts are identical.
            const string billboardVsUniforms = "View Projection LightDirection LightColor IsTrailMode TrailLength TextureCount";
            const string billboardAttributes = "Position0 Position1 Color0 TextureCoordinate0 Normal0 TextureCoordinate1";
            // Corner (1,0) with size (2,2) gives offset (1,1), up and right of the centre. With
            // TextureCount (4,2) and cell index 5 the cell is column 1, row 1, so UV =
            // ((1,1)+corner)/(4,2).
            Write("Effect/Billboard", "View:M Projection:M LightDirection:3=0,-1,0 LightColor:3=1,1,1 Texture:T IsTrailMode:B TrailLength:1=1 TextureCount:2=1,1",
                new[]
                {
                    Vs(billboardVsUniforms, billboardAttributes, sBillboardVs),
                    Vs(billboardVsUniforms, billboardAttributes, "#define NORMAL_ALIGNED\n" + sBillboardVs),
                    Ps("", "Texture", sBillboardPs),
                },
                "Billboard=0,2 NormalAlignedBillboard=1,2");

            // A vertex shader index of -1 means the pass has none of its own; its varyings must
            // match those of the vertex stage it runs behind.
            Write("Effect/GrayScalePass", "SourceTexture:T TargetDimensions:2=1,1 SourceDimensions:2=1,1",
                new[] { Ps("", "SourceTexture", sGrayScalePs) }, "GrayScale=-1,0");

            Write("Effect/HDR/BrightPass", "TargetDimensions:2=1,1 SourceDimensions:2=1,1 SourceTexture:T LuminanceTexture:T Exposure:1=0.5 Threshold:1=1",
                new[] { Ps("Exposure Threshold", "SourceTexture LuminanceTexture", sBrightPassPs) }, "BrightPass=-1,0");

            Write("Effect/HDR/Luminance", "TargetDimensions:2=1,1 SourceDimensions:2=1,1 SourceTexture:T ShaderIndex:1 LastLuminanceTexture:T DeltaTime:1",
                new[]
                {
                    Ps("TargetDimensions ShaderIndex", "SourceTexture", sLuminancePs),
                    Ps("TargetDimensions ShaderIndex DeltaTime", "SourceTexture LastLuminanceTexture", sAdaptLuminancePs),
                },
                "Luminance=-1,0 AdaptLuminance=-1,1");
        }

        #region MGFX writer

        /// <summary>
        /// Every uniform and sampler a shader names must appear in the spec, or Index throws
        /// ArgumentException.
        /// </summary>
        private static void Write(string name, string parameterSpec, TShader[] shaders, string techniques)
        {
            var parameters = Split(parameterSpec).Select(p =>
            {
                string[] nameAndRest = p.Split(':');
                string[] kindAndValue = nameAndRest[1].Split('=');
                // Defaults are parsed with the invariant culture, so "0.3" reads the same under
                // any locale.
                float[] value = kindAndValue.Length > 1 ? kindAndValue[1].Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray() : null;
                return (Name: nameAndRest[0], Kind: kindAndValue[0], Value: value);
            }).ToList();
            // Resolves a name to its position in the spec, throwing for unknown names instead of
            // yielding -1.
            int Index(string parameter) => parameters.FindIndex(p => p.Name == parameter) is int i and >= 0 ? i : throw new ArgumentException(parameter);
            string Kind(string parameter) => parameters[Index(parameter)].Kind;

            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);

            // One constant buffer per shader that has uniforms: one vec4 register per value, four
            // per matrix.
            w.Write(shaders.Count(s => s.Uniforms.Length > 0));
            foreach (TShader s in shaders.Where(s => s.Uniforms.Length > 0))
            {
                w.Write(s.IsVertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4");
                // The size is registers x 16 bytes: World, View and Projection take 12 registers,
                // which is 192 bytes.
                w.Write((short)(s.Uniforms.Sum(u => Kind(u) == "M" ? 4 : 1) * 16));
                w.Write(s.Uniforms.Length);
                int register = 0;
                foreach (string u in s.Uniforms)
                {
                    // Each entry pairs the parameter's index with its byte offset in the buffer.
                    w.Write(Index(u));
                    w.Write((ushort)(register * 16));
                    register += Kind(u) == "M" ? 4 : 1;
                }
            }

            // Shaders follow in array order, and techniques refer to them by this position.
            w.Write(shaders.Length);
            // Numbers only the shaders that have uniforms, in the same order as the buffers above,
            // so each shader is given its own buffer.
            int buffer = 0;
            foreach (TShader s in shaders)
            {
                string stage = s.IsVertex ? "vs" : "ps";
                byte[] glsl = Encoding.ASCII.GetBytes(Glsl(s, stage, Kind));
                w.Write(s.IsVertex);
                w.Write(glsl.Length);
                w.Write(glsl);
                w.Write((byte)s.Samplers.Length);
                for (int i = 0; i < s.Samplers.Length; i++)
                {
                    // Sampler type 1 for cube maps and 0 for 2D; both the texture and the sampler
                    // slot are the sampler's position.
                    w.Write((byte)(Kind(s.Samplers[i]) == "C" ? 1 : 0));
                    w.Write((byte)i);
                    w.Write((byte)i);
                    w.Write(false);
                    // Must match the name Glsl declares for the same slot.
                    w.Write(stage + "_s" + i);
                    w.Write((byte)Index(s.Samplers[i]));
                }
                w.Write((byte)(s.Uniforms.Length > 0 ? 1 : 0));
                if (s.Uniforms.Length > 0)
                    w.Write((byte)buffer++);
                w.Write((byte)s.Attributes.Length);
                foreach (string a in s.Attributes)
                {
                    w.Write("a_" + a);
                    // The usage comes from the name without its last character and the usage index
                    // from that digit: TextureCoordinate1 gives 2 and 1. Names must end in a
                    // single digit.
                    w.Write((byte)Array.IndexOf(new[] { "Position", "Color", "TextureCoordinate", "Normal" }, a[..^1]));
                    w.Write((byte)(a[^1] - '0'));
                    w.Write((short)0);
                }
            }

            w.Write(parameters.Count);
            foreach (var p in parameters)
            {
                bool texture = p.Kind == "T" || p.Kind == "C";
                // Matrices are 4 x 4, vectors one row of N columns, bools one column, and textures
                // hold no values.
                int columns = p.Kind == "M" ? 4 : texture ? 0 : p.Kind == "B" ? 1 : p.Kind[0] - '0';
                int rows = p.Kind == "M" ? 4 : texture ? 0 : 1;
                w.Write((byte)(texture ? 3 : p.Kind == "M" ? 2 : columns > 1 ? 1 : 0));
                w.Write((byte)(p.Kind == "T" ? 7 : p.Kind == "C" ? 9 : p.Kind == "B" ? 1 : 3));
                w.Write(p.Name);
                // Empty semantic and no annotations.
                w.Write("");
                w.Write(0);
                w.Write((byte)rows);
                w.Write((byte)columns);
                w.Write(0);
                w.Write(0);
                // A default list must supply rows x columns values. Without one, matrices get
                // identity via every fifth element and everything else zero.
                for (int i = 0; i < rows * columns; i++)
                    w.Write(p.Value != null ? p.Value[i] : p.Kind == "M" && i % 5 == 0 ? 1.0f : 0.0f);
            }

            string[] techniqueList = Split(techniques);
            w.Write(techniqueList.Length);
            foreach (string t in techniqueList)
            {
                // "Name=vs,ps" gives vertex and pixel shader indices into the shader list, with -1
                // for none.
                string[] nameAndShaders = t.Split('=');
                string[] pair = nameAndShaders[1].Split(',');
                w.Write(nameAndShaders[0]);
                // No annotations, then one pass named P0, also without annotations.
                w.Write(0);
                w.Write(1);
                w.Write("P0");
                w.Write(0);
                w.Write(int.Parse(pair[0]));
                w.Write(int.Parse(pair[1]));
                // No blend, depth-stencil or rasterizer state, so the pass leaves whatever state
                // is already set.
                w.Write(false);
                w.Write(false);
                w.Write(false);
            }
            // A trailing marker closes the body.
            w.Write("MGFX"u8);
            w.Flush();

            byte[] body = stream.ToArray();
            // The key is a 32-bit hash of the body: it starts from a fixed seed, XORs in each byte
            // and multiplies, wrapping on overflow under unchecked.
            int key = unchecked((int)2166136261);
            foreach (byte b in body)
                key = unchecked((key ^ b) * 16777619);
            TContentGenerator.WriteXnb("Effect", name, new[] { "EffectReader" }, 0, x =>
            {
                x.Write7BitEncodedInt(1);
                // The length counts 10 header bytes: four magic, one version, one profile and four
                // key.
                x.Write(body.Length + 10);
                x.Write("MGFX"u8);
                // Profile 0 follows version 10.
                x.Write((byte)10);
                x.Write((byte)0);
                x.Write(key);
                x.Write(body);
            });
        }

        /// <summary>Declarations (uniform array, parameter macros, samplers, attributes) + body.</summary>
        private static string Glsl(TShader s, string stage, Func<string, string> kind)
        {
            StringBuilder sb = new StringBuilder();
            // Stage-specific array name, matching the buffer names Write emits.
            string array = stage + "_uniforms_vec4";
            int register = 0;
            foreach (string u in s.Uniforms)
            {
                string r = array + "[" + register + "]";
                // A matrix is built from four consecutive registers, which become the mat4's
                // columns; smaller kinds take a swizzle of one register.
                sb.Append("#define ").Append(u).Append(' ').Append(kind(u) switch
                {
                    "M" => $"mat4({r}, {array}[{register + 1}], {array}[{register + 2}], {array}[{register + 3}])",
                    "2" => r + ".xy",
                    "3" => r + ".xyz",
                    "4" => r,
                    _ => r + ".x",
                }).Append('\n');
                // Advances exactly as Write does, so the macro registers line up with the buffer
                // offsets.
                register += kind(u) == "M" ? 4 : 1;
            }
            // Inserted at the front after the loop because its size is the final register count;
            // shaders without uniforms get no array.
            if (register > 0)
                sb.Insert(0, $"uniform vec4 {array}[{register}];\n");
            // Each sampler is declared as the stage prefix plus _s and its slot, and its parameter
            // name becomes a macro for that uniform.
            for (int i = 0; i < s.Samplers.Length; i++)
                sb.Append($"uniform {(kind(s.Samplers[i]) == "C" ? "samplerCube" : "sampler2D")} {stage}_s{i};\n#define {s.Samplers[i]} {stage}_s{i}\n");
            if (s.IsVertex)
            {
                // FIXUP scales y by posFixup.y, shifts xy by posFixup.zw times w, and maps depth
                // from 0..w to -w..w for OpenGL.
                sb.Append("uniform vec4 posFixup;\n#define FIXUP gl_Position.y = gl_Position.y * posFixup.y; " +
                    "gl_Position.xy += posFixup.zw * gl_Position.ww; gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n");
                // Attributes are declared as vec4 whatever their actual size, and named a_ plus
                // the input name.
                foreach (string a in s.Attributes)
                    sb.Append("attribute vec4 a_").Append(a).Append(";\n");
            }
            // The body comes after the declarations so that its macros and attributes are in
            // scope.
            return sb.Append(s.Body).Append('\n').ToString();
        }

        #endregion
    }
}
