/*
 * Owns every live snowball. It creates each bullet with its own scene node carrying a scaled
 * sphere mesh and a tinted material, keeps the bullet in a list, advances the list each frame and
 * removes bullets that report themselves destroyed. The constructor loads the sphere model and
 * caches the material manager, and CreateSceneNode needs both, so bullets can be made only after
 * construction. RemoveBullet drops a bullet from the list and its node from the scene manager
 * together, keeping the two in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Burst;
using Burst.Graphics;
using Burst.Scene;
using Burst.Game;

namespace SnowWar.Game
{
    /// <summary>
    /// 球管理
    /// </summary>
    class TBulletManager
    {
        /// <summary>
        /// ゲームワールド
        /// </summary>
        TGameWorld mGameWorld;

        /// <summary>
        /// 球のメッシュ
        /// </summary>
        Model mSnowBallModel;

        /// <summary>
        /// 球の配列
        /// </summary>
        List<TBullet> mBullets = new List<TBullet>();

        /// <summary>
        /// Content path of the sphere mesh, also passed as the mesh key when SetMaterial builds
        /// each bullet's material.
        /// </summary>
        static string sMeshFileID = "Primitive/Sphere";
        /// <summary>
        /// Effect used for snowball materials, paired with sMeshFileID in CreateSceneNode.
        /// </summary>
        static string sEffectFileID = "Effect/SnowBall";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TBulletManager(TGameWorld gameWorld)
        {
            mGameWorld = gameWorld;

            // Loaded once and shared by every bullet's TMeshEntity rather than loaded per bullet.
            mSnowBallModel = mGameWorld.BaseGame.Content.Load<Model>(sMeshFileID);
            // Cached because CreateSceneNode runs for every bullet created.
            mMaterialManager = mGameWorld.BaseGame.MaterialManager;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="dt">時間</param>
        public void Update(float dt)
        {
            // Each bullet is updated before its IsDestroyed flag is read, so a bullet destroyed
            // during its own Update is removed in that same frame.
            int index = 0;
            // The index does not advance after RemoveBullet, because the list shifts down.
            while (index < mBullets.Count)
            {
                TBullet bullet = mBullets[index];
                bullet.Update(dt);
                if (bullet.IsDestroyed)
                {
                    RemoveBullet(bullet);
                }
                else
                {
                    index++;
                }
            }
        }

        TMaterialManager mMaterialManager;

        /// <summary>
        /// シーンノードを作る
        /// </summary>
        /// <returns>シーンノード</returns>
        TSceneNode CreateSceneNode()
        {
            // Nodes are created unnamed; a bullet's node is reached through TBullet.SceneNode when
            // it is removed.
            TSceneNode sceneNode = mGameWorld.BaseGame.SceneManager.CreateSceneNode("");
            TMeshEntity entity = new TMeshEntity(mSnowBallModel);
            sceneNode.AddEntity(entity);
            // The sphere is drawn at one tenth of the model's size.
            sceneNode.SetScale(0.1f);

            entity.SetMaterial(mMaterialManager, sMeshFileID, sEffectFileID);
            // The variant switch comes before GetMaterial(0), so the type and colour below are set
            // on the material slot 0 uses after switching.
            entity.SetMaterialToVariant(0);
            TMaterial material = entity.GetMaterial(0);
            material.MaterialType = TMaterialType.Normal;
            material.DiffuseColor = Color.LightGray;

            return sceneNode;
        }

        /// <summary>
        /// 球を作る
        /// </summary>
        /// <param name="creator">球をを作ったキャラクター</param>
        /// <param name="startPosition">球の開始位置</param>
        /// <param name="velocity">球の速度</param>
        /// <param name="bulletType">球タイプ</param>
        /// <param name="bulletSubType">球ののサブタイプ</param>
        /// <param name="powerFactor">パワー係数</param>
        /// <returns>作った球</returns>
        public TBullet CreateBullet(TCharacter creator, ref Vector3 startPosition, ref Vector3 velocity, 
            TBulletType bulletType, int bulletSubType, float powerFactor)
        {
            TSceneNode sceneNode = CreateSceneNode();
            TBullet bullet = new TBullet(this, creator, sceneNode, ref startPosition, ref velocity, powerFactor);
            // Type and subtype are assigned after construction, so the TBullet constructor cannot
            // depend on them.
            bullet.Type = bulletType;
            bullet.SubType = bulletSubType;
            mBullets.Add(bullet);
            return bullet;
        }

        /// <summary>
        /// 球を作る
        /// </summary>
        /// <param name="sourcebullet">複製対象</param>
        /// <param name="startPosition">球の開始位置</param>
        /// <param name="velocity">球の速度</param>
        /// <returns>作った球</returns>
        public TBullet CreateBullet(TBullet sourcebullet, ref Vector3 startPosition, ref Vector3 velocity)
        {
            TSceneNode sceneNode = CreateSceneNode();
            // Only the owner and power factor come from the source; Type and SubType are not
            // assigned here, so the new bullet keeps whatever TBullet's constructor leaves.
            TBullet bullet = new TBullet(this, sourcebullet.Owner, sceneNode, ref startPosition, ref velocity, sourcebullet.PowerFactor);
            mBullets.Add(bullet);
            return bullet;
        }

        /// <summary>
        /// 球を消す
        /// </summary>
        /// <param name="bullet">消す球の参照</param>
        public void RemoveBullet(TBullet bullet)
        {
            // List.Remove changes nothing if the bullet is absent, and the scene node removal
            // still runs.
            mBullets.Remove(bullet);

            // 消す
            mGameWorld.BaseGame.SceneManager.RemoveSceneNode(bullet.SceneNode);
        }

        /// <summary>
        /// 球を取る
        /// </summary>
        /// <param name="index">取る球のインデクス</param>
        /// <returns>指定のインデクスの球の参照</returns>
        public TBullet GetBullet(int index)
        {
            // The index must be 0 to BulletCount - 1, or List throws ArgumentOutOfRangeException;
            // indices shift whenever Update removes a bullet.
            return mBullets[index];
        }

        /// <summary>
        /// ゲームワールド参照
        /// </summary>
        public TGameWorld GameWorld
        {
            get { return mGameWorld; }
        }

        /// <summary>
        /// 球の数
        /// </summary>
        public int BulletCount
        {
            get { return mBullets.Count; }
        }

    }
}
