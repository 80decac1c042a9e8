using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    /// <summary>
    /// Builds the materials of a mesh for a material effect once and shares them among all
    /// entities that ask for the same mesh and effect.
    /// </summary>
    public class TMaterialManager
    {
        private ContentManager mContentManager;
        private Dictionary<string, TMaterial[]> mMaterials = new Dictionary<string, TMaterial[]>();

        public TMaterialManager(ContentManager contentManager)
        {
            mContentManager = contentManager;
        }

        /// <summary>
        /// One material per mesh part of the model, in mesh then part order.
        /// </summary>
        public TMaterial[] GetMaterials(Model model, string meshID, string effectID)
        {
            string key = meshID + "|" + effectID;
            TMaterial[] materials;
            if (!mMaterials.TryGetValue(key, out materials))
            {
                Effect effect = mContentManager.Load<Effect>(effectID);
                List<TMaterial> list = new List<TMaterial>();
                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        list.Add(new TMaterial(effect, part.Effect as BasicEffect));
                    }
                }
                materials = list.ToArray();
                mMaterials.Add(key, materials);
            }
            return materials;
        }

        /// <summary>
        /// Forgets the shared materials, so colours a finished game changed in place (the arena's
        /// blinking lights) start fresh in the next one.
        /// </summary>
        public void Clear()
        {
            mMaterials.Clear();
        }
    }
}
