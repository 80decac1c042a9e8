// Stand-in for the console's gamer services (Guide, GamerServicesComponent): local sign-in, a
// billing stand-in that answers unpaid, and a storage-device selector with one device.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Keeps the Game so the stand-ins can reach its GraphicsDevice, and attaches the virtual pad.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        private static Game sGame;

        public GamerServicesComponent(Game game)
            : base(game)
        {
            sGame = game;
            TVirtualGamePad.Attach();
        }

        internal static GraphicsDevice GraphicsDevice
        {
            get
            {
                if (sGame == null || sGame.GraphicsDevice == null)
                {
                    throw new InvalidOperationException("GamerServicesComponent has no game with a graphics device yet.");
                }
                return sGame.GraphicsDevice;
            }
        }
    }

    /// <summary>
    /// There is no overlay, so the Guide is never visible and every dialog completes at once.
    /// </summary>
    public static class Guide
    {
        private static volatile bool sSimulateTrialMode = true;

        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// No licence is ever bought here, so the game runs as a trial unless a test switches the
        /// simulation off.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return sSimulateTrialMode; }
        }

        public static bool SimulateTrialMode
        {
            get { return sSimulateTrialMode; }
            set { sSimulateTrialMode = value; }
        }

        /// <summary>
        /// Signs in local profiles "Player1".."PlayerN" on the first paneCount pads that have
        /// nobody signed in; a local profile also serves where onlineOnly asks for a LIVE one.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (paneCount != 1 && paneCount != 2 && paneCount != 4)
            {
                throw new ArgumentOutOfRangeException(nameof(paneCount));
            }

            for (int i = 0; i < paneCount; ++i)
            {
                PlayerIndex lIndex = (PlayerIndex)i;
                if (Gamer.SignedInGamers[lIndex] == null)
                {
                    Gamer.SignedInGamers.Add(new SignedInGamer(lIndex, "Player" + (i + 1), AvatarDescription.CreateRandom()));
                }
            }
        }

        /// <summary>
        /// There is no friends list to pick recipients from, so no invitation is sent.
        /// </summary>
        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
        }

        /// <summary>
        /// The billing stand-in answers unpaid: the offer is declined and the game stays in trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// The selector offers the single folder-backed device and picks it; the callback runs on
        /// a worker thread, as the console's did.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            Task<StorageDevice> lTask = Task.Factory.StartNew(lState => new StorageDevice(), state);
            if (callback != null)
            {
                lTask.ContinueWith(lDone => callback(lDone));
            }
            return lTask;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }
    }
}
