using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    /// <summary>
    /// Hands out models by content name; the content manager keeps one instance of each.
    /// </summary>
    public class TMeshManager
    {
        private ContentManager mContentManager;

        public TMeshManager(ContentManager contentManager)
        {
            mContentManager = contentManager;
        }

        public Model GetModel(string fileID)
        {
            return mContentManager.Load<Model>(fileID);
        }
    }
}
