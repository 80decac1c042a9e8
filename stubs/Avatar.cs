// Stand-in for the console's avatar descriptions, expressions and avatar enums. A description is
// fixed-length random bytes that carry a body type and a height.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarDescription
    {
        /// <summary>
        /// Byte 0 is the body type, byte 1 the height, byte 2-4 the clothing colour; the rest
        /// stand for the other features. Network packets rely on the length being constant.
        /// </summary>
        private const int cLength = 128;

        private readonly byte[] mDescription;

        public AvatarDescription(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (data.Length != cLength)
            {
                throw new ArgumentException("An avatar description is " + cLength + " bytes long.", nameof(data));
            }
            mDescription = (byte[])data.Clone();
        }

        public static AvatarDescription CreateRandom()
        {
            return CreateRandom((AvatarBodyType)Random.Shared.Next(2));
        }

        public static AvatarDescription CreateRandom(AvatarBodyType bodyType)
        {
            byte[] lData = new byte[cLength];
            Random.Shared.NextBytes(lData);
            lData[0] = (byte)bodyType;
            return new AvatarDescription(lData);
        }

        public byte[] Description
        {
            get { return (byte[])mDescription.Clone(); }
        }

        public AvatarBodyType BodyType
        {
            get { return (AvatarBodyType)(mDescription[0] & 1); }
        }

        /// <summary>
        /// In metres, 1.5 to 1.9.
        /// </summary>
        public float Height
        {
            get { return 1.5f + mDescription[1] / 255.0f * 0.4f; }
        }

        internal Vector3 ClothingColor
        {
            get { return new Vector3(mDescription[2], mDescription[3], mDescription[4]) / 255.0f * 0.7f + new Vector3(0.3f); }
        }
    }

    public struct AvatarExpression
    {
        public AvatarEye LeftEye { get; set; }

        public AvatarEye RightEye { get; set; }

        public AvatarEyebrow LeftEyebrow { get; set; }

        public AvatarEyebrow RightEyebrow { get; set; }

        public AvatarMouth Mouth { get; set; }
    }

    // The enums keep XNA's documented names; Neutral comes first so a default expression is
    // neutral, the rest follow the documented order.
    public enum AvatarBodyType
    {
        Female,
        Male
    }

    public enum AvatarEye
    {
        Neutral, Angry, Blink, Confused, Happy, Laughing, LookDown, LookLeft, LookRight, LookUp,
        Sad, Shocked, Sleeping, Yawning
    }

    public enum AvatarEyebrow
    {
        Neutral, Angry, Confused, Raised, Sad
    }

    public enum AvatarMouth
    {
        Neutral, Angry, Confused, Happy, Laughing, PhoneticAi, PhoneticDth, PhoneticEe, PhoneticFv,
        PhoneticL, PhoneticO, PhoneticW, Sad, Shocked
    }

    public enum AvatarAnimationPreset
    {
        Celebrate, Clap, FemaleAngry, FemaleConfused, FemaleCry, FemaleIdleCheckNails,
        FemaleIdleFixShoe, FemaleIdleLookAround, FemaleIdleShiftWeight, FemaleLaugh, FemaleShocked,
        FemaleYawn, MaleAngry, MaleConfused, MaleCry, MaleIdleCheckHand, MaleIdleLookAround,
        MaleIdleShiftWeight, MaleIdleStretch, MaleLaugh, MaleSurprised, MaleYawn, Stand0, Stand1,
        Stand2, Stand3, Stand4, Stand5, Stand6, Stand7, Wave
    }

    /// <summary>
    /// The 71 bones, each after its parent. Values documented for XNA are kept (BackLower 1,
    /// BackUpper 5, ankles 11/15, collars 12/16, lower arms (elbows) 25/28, index and middle
    /// finger joints); the lower arms carry the names this code uses.
    /// </summary>
    public enum AvatarBone
    {
        Root, BackLower, HipLeft, HipRight, BackLowerSpecial, BackUpper, KneeLeft, ThighTwistLeft,
        KneeRight, ThighTwistRight, Neck, AnkleLeft, CollarLeft, Head, Jaw, AnkleRight, CollarRight,
        ToeLeft, ShoulderLeft, ToeRight, ShoulderRight, EyeLeft, EyeRight, EyebrowLeft, EyebrowRight,
        LeftLowerarm, UpperarmTwistLeft, UpperarmTwistRight, RightLowerarm, WristLeft,
        LowerarmTwistLeft, WristRight, LowerarmTwistRight, LipLower, LipUpper,
        SpecialLeft, FingerThumbLeft, FingerIndexLeft, FingerMiddleLeft, FingerRingLeft,
        FingerLittleLeft, PropLeft,
        SpecialRight, FingerThumbRight, FingerIndexRight, FingerMiddleRight, FingerRingRight,
        FingerLittleRight, PropRight, HeadSpecial,
        FingerThumb2Left, FingerIndex2Left, FingerMiddle2Left, FingerRing2Left, FingerLittle2Left,
        FingerThumb2Right, FingerIndex2Right, FingerMiddle2Right, FingerRing2Right, FingerLittle2Right,
        FingerThumb3Left, FingerIndex3Left, FingerMiddle3Left, FingerRing3Left, FingerLittle3Left,
        FingerThumb3Right, FingerIndex3Right, FingerMiddle3Right, FingerRing3Right, FingerLittle3Right,
        Tongue
    }
}
