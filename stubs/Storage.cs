// Stand-in for the console's storage (XNA 3.1 StorageDevice and StorageContainer): one device
// backed by a folder, each container a subfolder named after the title.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private static string sRootDirectory = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SnowWar");

        /// <summary>
        /// Devices are handed out by Guide.EndShowStorageDeviceSelector.
        /// </summary>
        internal StorageDevice()
        {
        }

        /// <summary>
        /// The device's folder, by default SnowWar under the user's local application data; a
        /// test may point it elsewhere. It is created when a container is opened.
        /// </summary>
        public static string RootDirectory
        {
            get { return sRootDirectory; }
            set { sRootDirectory = value; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            if (string.IsNullOrEmpty(titleName))
            {
                throw new ArgumentNullException(nameof(titleName));
            }
            return new StorageContainer(System.IO.Path.Combine(sRootDirectory, titleName));
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string mPath;

        internal StorageContainer(string path)
        {
            mPath = path;
            Directory.CreateDirectory(mPath);
        }

        public string Path
        {
            get { return mPath; }
        }

        /// <summary>
        /// Files are written straight to the folder, so nothing is left to commit.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
