/*
 * Loads content assets without using the content manager's cache of loaded assets.
 */
using Microsoft.Xna.Framework.Content;
using System;
using Microsoft.Xna.Framework.Graphics;


namespace Burst
{
    namespace Game
    {
        public class TCloneContentManager : ContentManager
        {
            public TCloneContentManager(IServiceProvider serviceProvider)
                : base(serviceProvider)
            {
            }

            public TCloneContentManager(IServiceProvider serviceProvider, string rootDir)
                : base(serviceProvider, rootDir)
            {
            }

            /// <summary>
            /// ReadAsset reads the asset anew instead of checking the cache that base.Load keeps,
            /// so two loads of one name give separate instances.
            /// </summary>
            public override T Load<T>(string assetName)
            {

                return base.ReadAsset<T>(assetName, null);
            }
        }
    }
}
