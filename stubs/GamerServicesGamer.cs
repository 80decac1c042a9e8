// Stand-in for the console's gamer profiles (Gamer, SignedInGamer, SignedInGamerCollection,
// GamerProfile): local profiles signed in by Guide.ShowSignIn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Profiles exist only once Guide.ShowSignIn adds them to the single static collection, which
    /// keeps them sorted by pad so the PlayerIndex indexer finds each one by a linear scan.
    /// GetProfile builds one GamerProfile per gamer and caches it. Its picture is not the gamer's
    /// own picture, unlike XNA, but a solid square in a colour hashed from the gamertag, made on
    /// the game's graphics device.
    /// </summary>
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection sSignedInGamers = new SignedInGamerCollection();

        private GamerProfile mProfile;

        protected Gamer()
        {
        }

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public virtual string Gamertag { get; protected set; }

        /// <summary>
        /// Nobody is signed in until Guide.ShowSignIn.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return sSignedInGamers; }
        }

        public GamerProfile GetProfile()
        {
            if (mProfile == null)
            {
                mProfile = new GamerProfile(Gamertag);
            }
            return mProfile;
        }

        public override string ToString()
        {
            return Gamertag;
        }
    }

    public class SignedInGamer : Gamer
    {
        private readonly PlayerIndex mPlayerIndex;

        private readonly AvatarDescription mAvatar;

        internal SignedInGamer(PlayerIndex playerIndex, string gamertag, AvatarDescription avatar)
            : base(gamertag)
        {
            mPlayerIndex = playerIndex;
            mAvatar = avatar;
        }

        public PlayerIndex PlayerIndex
        {
            get { return mPlayerIndex; }
        }

        public AvatarDescription Avatar
        {
            get { return mAvatar; }
        }
    }

    /// <summary>
    /// The signed-in gamers in pad order.
    /// </summary>
    public sealed class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection()
            : base(new List<SignedInGamer>())
        {
        }

        /// <summary>
        /// Null when nobody is signed in on that pad.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer lGamer in Items)
                {
                    if (lGamer.PlayerIndex == index)
                    {
                        return lGamer;
                    }
                }
                return null;
            }
        }

        internal void Add(SignedInGamer gamer)
        {
            int i = 0;
            while (i < Items.Count && Items[i].PlayerIndex < gamer.PlayerIndex)
            {
                ++i;
            }
            Items.Insert(i, gamer);
        }
    }

    public class GamerProfile
    {
        private const int cPictureSize = 64;

        private readonly string mGamertag;

        private Texture2D mGamerPicture;

        internal GamerProfile(string gamertag)
        {
            mGamertag = gamertag ?? string.Empty;
        }

        /// <summary>
        /// A plain 64x64 picture in a colour taken from the gamertag, made on the game's device
        /// when first asked for.
        /// </summary>
        public Texture2D GamerPicture
        {
            get
            {
                if (mGamerPicture == null)
                {
                    int lHash = 17;
                    foreach (char lChar in mGamertag)
                    {
                        lHash = lHash * 31 + lChar;
                    }
                    Color lColor = new Color(96 + (lHash & 0x7f), 96 + ((lHash >> 7) & 0x7f), 96 + ((lHash >> 14) & 0x7f));

                    Color[] lPixels = new Color[cPictureSize * cPictureSize];
                    Array.Fill(lPixels, lColor);
                    mGamerPicture = new Texture2D(GamerServicesComponent.GraphicsDevice, cPictureSize, cPictureSize);
                    mGamerPicture.SetData(lPixels);
                }
                return mGamerPicture;
            }
        }

        /// <summary>
        /// Local profiles live in this machine's region.
        /// </summary>
        public RegionInfo Region
        {
            get { return RegionInfo.CurrentRegion; }
        }
    }
}
