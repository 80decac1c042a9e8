using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace Burst.Game
{
    /// <summary>
    /// Holds the storage device the player chose. Nothing is chosen until PromptForDevice, and the
    /// choice arrives asynchronously, so callers check Device and save again later.
    /// </summary>
    public class TStorageDeviceManager
    {
        private volatile StorageDevice mDevice;

        private volatile bool mIsPrompting;

        /// <summary>
        /// Shows the device selector unless it is already up; the device it returns is kept.
        /// </summary>
        public void PromptForDevice()
        {
            if (mIsPrompting)
            {
                return;
            }

            mIsPrompting = true;
            Guide.BeginShowStorageDeviceSelector(OnDeviceSelected, null);
        }

        private void OnDeviceSelected(IAsyncResult result)
        {
            StorageDevice lDevice = Guide.EndShowStorageDeviceSelector(result);
            if (lDevice != null)
            {
                mDevice = lDevice;
            }
            mIsPrompting = false;
        }

        /// <summary>
        /// Null until a device has been chosen.
        /// </summary>
        public StorageDevice Device
        {
            get { return mDevice; }
        }
    }
}
