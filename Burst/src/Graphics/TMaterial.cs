/*
 * Builds one mesh part's material from its BasicEffect colours and picks a type. On each draw,
 * Apply writes the matrices, the colours and the render manager's shared sun, ambient and emissive
 * settings into one custom effect, then chooses a technique and the device's blend and depth
 * states. Clone gives a copy that shares the same Effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    /// <summary>
    /// Colours and type of one mesh part, applied to a material effect whose technique is named
    /// after the type.
    /// </summary>
    public class TMaterial
    {
        #region Fields

        /// <summary>
        /// Apply indexes this array by the integer value of the material type, so its order must
        /// follow the enum's values; a value past the end throws.
        /// </summary>
        private static readonly string[] sTechniqueNames =
        {
            "Opaque", "Alpha", "Emissive", "Normal", "Specular", "Tinted"
        };

        private Effect mEffect;
        private TMaterialType mMaterialType;
        private Vector3 mDiffuseColor;
        private Vector3 mSpecularColor;
        private float mSpecularPower;
        private Vector3 mEmissiveColor;
        private float mAlpha;

        #endregion

        #region Constructors

        /// <summary>
        /// Takes the colours of the part's BasicEffect (white and opaque without one). The type
        /// is Emissive when the part glows, Alpha when it is see-through, else Opaque.
        /// </summary>
        public TMaterial(Effect effect, BasicEffect source)
        {
            mEffect = effect;
            // These defaults hold when source is null; the specular and emissive colours stay
            // zero, so such a material is always Opaque.
            mDiffuseColor = Vector3.One;
            mSpecularPower = 16.0f;
            mAlpha = 1.0f;
            if (source != null)
            {
                mDiffuseColor = source.DiffuseColor;
                mSpecularColor = source.SpecularColor;
                mSpecularPower = source.SpecularPower;
                mEmissiveColor = source.EmissiveColor;
                mAlpha = source.Alpha;
            }

            // The emissive test comes first, so a glowing part with alpha 0.5 is typed Emissive,
            // though Apply still blends it because it also checks alpha.
            if (mEmissiveColor != Vector3.Zero)
            {
                mMaterialType = TMaterialType.Emissive;
            }
            else if (mAlpha < 1.0f)
            {
                mMaterialType = TMaterialType.Alpha;
            }
            else
            {
                mMaterialType = TMaterialType.Opaque;
            }
        }

        #endregion

        #region Methods

        public TMaterial Clone()
        {
            // Shallow copy: the clone shares the Effect object, while the colours are value types,
            // so changing them on the clone leaves the original as it was.
            return (TMaterial)MemberwiseClone();
        }

        /// <summary>
        /// Sets the effect's parameters, technique and the blend and depth states for this
        /// material, and returns the effect to draw with.
        /// </summary>
        public Effect Apply(ref Matrix world, ref Matrix view, ref Matrix projection)
        {
            EffectParameterCollection parameters = mEffect.Parameters;
            parameters["World"].SetValue(world);
            parameters["View"].SetValue(view);
            parameters["Projection"].SetValue(projection);
            parameters["DiffuseColor"].SetValue(mDiffuseColor);
            parameters["Alpha"].SetValue(mAlpha);
            parameters["SpecularColor"].SetValue(mSpecularColor);
            parameters["SpecularPower"].SetValue(mSpecularPower);
            parameters["EmissiveColor"].SetValue(mEmissiveColor);
            parameters["LightDirection"].SetValue(TRenderManager.sSunDirection);
            parameters["LightColor"].SetValue(TRenderManager.sSunColor.ToVector3());
            parameters["AmbientColor"].SetValue(TRenderManager.AmbientColor);
            // The camera position is the translation of the inverted view matrix.
            parameters["EyePosition"].SetValue(Matrix.Invert(view).Translation);

            TMaterialType type = mMaterialType;
            // Only the chosen technique falls back to Opaque while emissive is switched off;
            // mMaterialType stays Emissive.
            if (type == TMaterialType.Emissive && !TRenderManager.sIsEmissiveEnabled)
            {
                type = TMaterialType.Opaque;
            }
            mEffect.CurrentTechnique = mEffect.Techniques[sTechniqueNames[(int)type]];

            GraphicsDevice device = mEffect.GraphicsDevice;
            // Alpha is checked as well as the type, so a part whose Alpha was lowered after
            // construction still blends. DepthRead tests depth without writing it, so see-through
            // parts do not hide what is drawn behind them later.
            if (mAlpha < 1.0f || mMaterialType == TMaterialType.Alpha)
            {
                device.BlendState = BlendState.NonPremultiplied;
                device.DepthStencilState = DepthStencilState.DepthRead;
            }
            else
            {
                device.BlendState = BlendState.Opaque;
                device.DepthStencilState = DepthStencilState.Default;
            }
            return mEffect;
        }

        #endregion

        #region Properties

        public TMaterialType MaterialType
        {
            get { return mMaterialType; }
            set { mMaterialType = value; }
        }

        public Color DiffuseColor
        {
            // Building a Color clamps each channel to 0 to 1, so values above 1 set through
            // VDiffuseColor read back clamped here.
            get { return new Color(mDiffuseColor); }
            set { mDiffuseColor = value.ToVector3(); }
        }

        /// <summary>
        /// The diffuse colour unclamped, so it can go above 1 to glow with HDR.
        /// </summary>
        public Vector3 VDiffuseColor
        {
            get { return mDiffuseColor; }
            set { mDiffuseColor = value; }
        }

        public Color SpecularColor
        {
            get { return new Color(mSpecularColor); }
            set { mSpecularColor = value.ToVector3(); }
        }

        public float Alpha
        {
            get { return mAlpha; }
            // Setting Alpha leaves MaterialType unchanged; Apply's alpha test decides the
            // blending.
            set { mAlpha = value; }
        }

        #endregion
    }
}
