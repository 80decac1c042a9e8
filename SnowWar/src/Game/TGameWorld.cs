/*
 * Runs one match between two teams of characters and owns the managers that simulate and draw it.
 * Characters are kept in two lists: team ID 0 goes to team A and every other ID goes to team B.
 * Each character gets a circular physics object from the world manager, is ticked before the
 * bullet, particle, item, scene, messenger and effect managers, and is queried for targeting, HP
 * sums and defeat. Hurt events are counted per team to spawn items, and the character credited
 * with the last hit is kept for the end of the match. The usual call order is construction,
 * SetupScene, character creation, AssignCharacterTargets, OnGetReady, then Update and Draw each
 * frame, then OnGameEnded or OnGameStop, and finally OnGameExit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;

using Burst.Game;
using Burst.Scene;
using Burst.Avatar;

namespace SnowWar.Game
{
    /// <summary>
    /// Throughout this class a team ID of 0 means team A and any other value means team B, except
    /// in FindNearestCharacter, which tests for 1 instead.
    /// </summary>
    class TGameWorld
    {
        TBaseGame mBaseGame;
        TFarseerWorldManager mWorldManager;
        TGameSceneManager mGameSceneManager;
        TBulletManager mBulletManager;
        TItemManager mItemManager;
        TParticleEffectManager mParticleEffectManager;
        TSnowEffector mSnowEffector;
        TFootprintEffector mLeftFootprintEffector;
        TFootprintEffector mRightFootprintEffector;

        /// <summary>
        /// Lists keep creation order, so GetCharacter indices and the index pairing in
        /// AssignCharacterTargets follow the order in which characters were created.
        /// </summary>
        List<TCharacter> mTeamACharacters = new List<TCharacter>();
        List<TCharacter> mTeamBCharacters = new List<TCharacter>();
        /// <summary>
        /// Only stored and returned through SceneID in this class.
        /// </summary>
        int mSceneID;
        /// <summary>
        /// Per-team counters handed to each new TCharacter. They rise on every creation and are not
        /// lowered by RemoveCharacter, so after single removals they can exceed the list count.
        /// Only RemoveAllCharacters resets them.
        /// </summary>
        int mTeamAIndex = 0;
        int mTeamBIndex = 0;
        /// <summary>
        /// Counts across both teams, unlike the two per-team counters above.
        /// </summary>
        int mCharacterIndex = 0;

        /// <summary>
        /// Passed unchanged to TItemManager.CreateItem on every item spawn.
        /// </summary>
        bool mIsBiasedItemGeneration = false;

        /// <summary>
        /// Hurts counted toward the next item for each team. They are reset when an item spawns and
        /// by RemoveAllCharacters.
        /// </summary>
        int mTeamAItemIndex = 0;
        int mTeamBItemIndex = 0;
        /// <summary>
        /// Threshold compared with the hurt counters. With 2, every second hurt of one team spawns
        /// an item for the other, and any value of 1 or less spawns one on every hurt.
        /// </summary>
        int mItemIndexToAddItem = 2;

        Model mSnowMesh;

        TMessenger mMessenger;
        /// <summary>
        /// Attacker credited by OnCharacterDefeated. It is cleared when that character is removed,
        /// so it never refers to a character taken out through RemoveCharacter or
        /// RemoveAllCharacters.
        /// </summary>
        TCharacter mLastHitCharacter;

        /// <summary>
        /// Switches OnCharacterDefeated between overwriting and only filling an empty slot.
        /// </summary>
        bool mIsGameEnded = false;
        /// <summary>
        /// Set by the first SetupScene and never cleared here, so the scene is set up once per
        /// world.
        /// </summary>
        bool mHasLoaded = false;

        /// <summary>
        /// Together with mIsHost, decides whether this instance processes hurt events for item
        /// spawning.
        /// </summary>
        bool mIsNetworkGame;
        bool mIsHost;

        TNetworkGameMessageHandler mNetworkGameMessageHandler;

        public TGameWorld(TBaseGame baseGame)
        {
            // Stored before Init because every manager created there is built from mBaseGame or
            // from this world.
            mBaseGame = baseGame;
            Init();
        }

        /// <summary>
        /// The scene, bullet and item managers receive this world before mSnowMesh, mMessenger and
        /// the effectors are assigned, so those fields are still null while these managers are
        /// being constructed.
        /// </summary>
        private void Init()
        {
            mWorldManager = new TFarseerWorldManager(mBaseGame);
            mParticleEffectManager = new TParticleEffectManager(mBaseGame);
            mGameSceneManager = new TGameSceneManager(this);
            mBulletManager = new TBulletManager(this);
            mItemManager = new TItemManager(this);

            // Loaded once and handed to every character in SetupSnowMesh.
            mSnowMesh = mBaseGame.Content.Load<Model>("Primitive/Sphere");

            mMessenger = new TMessenger(mBaseGame.SpriteBatch);
            mMessenger.AddSkin(mBaseGame.Content.Load<Texture2D>("Texture/AvatarSnowWar_inGame_export"));
            // A static field, so this speed applies to every TMessenger instance, not only this
            // one.
            TMessenger.sScaleBlendSpeed = 5.0f;

            mSnowEffector = new TSnowEffector(mBaseGame);

            // The two footprint effectors differ only in the boolean passed to their constructor.
            mLeftFootprintEffector = new TFootprintEffector(mBaseGame, true);
            mRightFootprintEffector = new TFootprintEffector(mBaseGame, false);
        }

        #region Update / Draw
        /// <summary>
        /// Team A characters update before team B characters, and all characters update before the
        /// managers. Every part receives the same dt.
        /// </summary>
        public void Update(float dt)
        {
            for (int i = 0; i < mTeamACharacters.Count; i++)
            {
                mTeamACharacters[i].Update(dt);
            }

            for (int i = 0; i < mTeamBCharacters.Count; i++)
            {
                mTeamBCharacters[i].Update(dt);
            }

            mBulletManager.Update(dt);
            mParticleEffectManager.Update(dt);
            mItemManager.Update(dt);
            mGameSceneManager.Update(dt);
            mMessenger.Update(dt);
            mSnowEffector.Update(dt);

            mLeftFootprintEffector.Update(dt);
            mRightFootprintEffector.Update(dt);
        }

        /// <summary>
        /// View and projection are read once from the active camera and passed by reference to each
        /// effect. Characters are not drawn here, and dt is not used.
        /// </summary>
        public void Draw(float dt)
        {
            TCamera camera = mBaseGame.ActiveCamera;
            Matrix view = camera.View;
            Matrix projection = camera.Projection;

            mParticleEffectManager.Draw(ref view, ref projection);
            mSnowEffector.Draw(ref view, ref projection);

            mLeftFootprintEffector.Draw(ref view, ref projection);
            mRightFootprintEffector.Draw(ref view, ref projection);
        }

        public void DrawInterface(SpriteBatch sb)
        {
            // The messenger draws with the SpriteBatch it was given in Init, so the sb argument is
            // not used.
            mMessenger.Draw();
        }

        public void DrawAdditiveInterface(SpriteBatch sb)
        {
            // SpriteBatch.Begin cannot be called again before End, so sb must not already be
            // inside a Begin/End pair when this method is called.
            sb.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            mMessenger.DrawAdditive();
            sb.End();
        }
        #endregion

        #region SetupScene / Reset

        public void SetupScene()
        {
            if (!mHasLoaded)
            {
                // Later calls do nothing because mHasLoaded is never reset.
                mGameSceneManager.SetupScene();
                mHasLoaded = true;
            }
        }
        #endregion

        #region Character
        // Create character initially
        public TCharacter CreateCharacter(Vector2 position, int teamID, int playerIndex)
        {
            // Uses a randomly generated avatar description.
            return CreateCharacter(position, teamID, playerIndex, AvatarDescription.CreateRandom());
        }

        /// <summary>
        /// Builds the physics circle, wraps it in a TCharacter, files the character by team and
        /// attaches the shared snow mesh. On a fresh world, creating A, B, A gives per-team indices
        /// 0, 0, 1 and CharacterIndex values 0, 1, 2.
        /// </summary>
        public TCharacter CreateCharacter(Vector2 position, int teamID, int playerIndex, AvatarDescription avatarDescription)
        {
            TFarseerWorldObject worldObject = mWorldManager.CreateCircleWorldObject(TStatics.sCharacterRadius, 100.0f);
            // Rotation is not copied from the physics body, so the body's spin does not turn the
            // character's scene node.
            worldObject.IsUpdateRotationFromBody = false;
            worldObject.SceneNode.SetScale(1.0f);
            worldObject.SceneNode.Visible = true;
            TCharacter character = new TCharacter(this, worldObject, avatarDescription, teamID, (teamID == 0) ? mTeamAIndex++ : mTeamBIndex++);
            worldObject.SetPosition(position.X, position.Y);

            // Tagging the geometry lets code that holds only a physics geom reach the character
            // that owns it.
            worldObject.Geom.Tag = character;

            if (teamID == 0)
            {
                mTeamACharacters.Add(character);
            }
            else
            {
                mTeamBCharacters.Add(character);
            }

            character.SetupSnowMesh(mBaseGame.SceneManager, mSnowMesh);

            character.CharacterIndex = mCharacterIndex++;
            character.PlayerIndex = playerIndex;
            return character;
        }

        /// <summary>
        /// Same steps as the overload above, but it reuses an existing avatar entity. If the entity
        /// already hangs under a parent node, that node is first removed from the scene manager.
        /// </summary>
        public TCharacter CreateCharacter(Vector2 position, int teamID, int playerIndex, TAvatarEntity avatarEntity)
        {
            if (avatarEntity.ParentNode != null)
            {
                mBaseGame.SceneManager.RemoveSceneNode(avatarEntity.ParentNode);
            }

            TFarseerWorldObject worldObject = mWorldManager.CreateCircleWorldObject(TStatics.sCharacterRadius, 100.0f);
            worldObject.IsUpdateRotationFromBody = false;
            worldObject.SceneNode.SetScale(1.0f);
            worldObject.SceneNode.Visible = true;
            TCharacter character = new TCharacter(this, worldObject, avatarEntity, teamID, (teamID == 0) ? mTeamAIndex++ : mTeamBIndex++);
            worldObject.SetPosition(position.X, position.Y);

            worldObject.Geom.Tag = character;

            if (teamID == 0)
            {
                mTeamACharacters.Add(character);
            }
            else
            {
                mTeamBCharacters.Add(character);
            }

            character.SetupSnowMesh(mBaseGame.SceneManager, mSnowMesh);

            character.CharacterIndex = mCharacterIndex++;
            character.PlayerIndex = playerIndex;
            return character;
        }


        /// <summary>
        /// Clears the last-hit reference before OnRemove, then drops the character from its team
        /// list and removes its physics object. Per-team and global index counters are left
        /// unchanged.
        /// </summary>
        public void RemoveCharacter(TCharacter character)
        {
            if (mLastHitCharacter == character)
            {
                mLastHitCharacter = null;
            }

            character.OnRemove();

            if (character.TeamID == 0)
            {
                mTeamACharacters.Remove(character);
            }
            else
            {
                mTeamBCharacters.Remove(character);
            }

            mWorldManager.RemoveWorldObject(character.WorldObject);
        }

        /// <summary>
        /// Team A is searched before team B, and only the first character with a matching GamerID
        /// is removed. If nothing matches, the method does nothing.
        /// </summary>
        public void RemoveCharacterByGamerID(int gamerID)
        {
            for (int i = 0; i < mTeamACharacters.Count; i++)
            {
                if (mTeamACharacters[i].GamerID == gamerID)
                {
                    RemoveCharacter(mTeamACharacters[i]);
                    return;
                }
            }

            for (int i = 0; i < mTeamBCharacters.Count; i++)
            {
                if (mTeamBCharacters[i].GamerID == gamerID)
                {
                    RemoveCharacter(mTeamBCharacters[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// The lists are cleared only after both loops, so the loops can index safely while
        /// OnRemove and physics removal run. The threshold and the biased-generation flag are kept.
        /// </summary>
        public void RemoveAllCharacters()
        {
            for (int i = 0; i < mTeamACharacters.Count; i++)
            {
                mTeamACharacters[i].OnRemove();
                mWorldManager.RemoveWorldObject(mTeamACharacters[i].WorldObject);
            }

            for (int i = 0; i < mTeamBCharacters.Count; i++)
            {
                mTeamBCharacters[i].OnRemove();
                mWorldManager.RemoveWorldObject(mTeamBCharacters[i].WorldObject);
            }

            mTeamACharacters.Clear();
            mTeamBCharacters.Clear();
            mLastHitCharacter = null;

            mTeamAIndex = 0;
            mTeamBIndex = 0;
            mCharacterIndex = 0;

            mTeamAItemIndex = 0;
            mTeamBItemIndex = 0;
        }

        /// <summary>
        /// Any non-zero teamID reads team B. An index outside the list makes the List indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public TCharacter GetCharacter(int teamID, int index)
        {
            if (teamID == 0)
            {
                return mTeamACharacters[index];
            }
            else
            {
                return mTeamBCharacters[index];
            }
        }

        public int GetCharacterCount(int teamID)
        {
            if (teamID == 0)
            {
                return mTeamACharacters.Count;
            }
            else
            {
                return mTeamBCharacters.Count;
            }
        }

        /// <summary>
        /// Returns the first match, searching team A before team B, or null when no character has
        /// that GamerID.
        /// </summary>
        public TCharacter GetCharacterByGamerID(int gamerID)
        {
            for (int i = 0; i < mTeamACharacters.Count; i++)
            {
                if (mTeamACharacters[i].GamerID == gamerID)
                {
                    return mTeamACharacters[i];
                }
            }

            for (int i = 0; i < mTeamBCharacters.Count; i++)
            {
                if (mTeamBCharacters[i].GamerID == gamerID)
                {
                    return mTeamBCharacters[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the largest absolute Z of any character plus a margin of 0.5. For Z values -3
        /// and 2 it returns 3.5, and with no characters it returns 0.5.
        /// </summary>
        public float GetCharacterMaxZ()
        {
            float maxZ = 0.0f;
            for (int i = 0; i < mTeamACharacters.Count; i++)
            {
                Vector3 position = mTeamACharacters[i].WorldObject.Position;
                float posZ = Math.Abs(position.Z);
                if (posZ > maxZ)
                {
                    maxZ = posZ;
                }
            }

            for (int i = 0; i < mTeamBCharacters.Count; i++)
            {
                Vector3 position = mTeamBCharacters[i].WorldObject.Position;
                float posZ = Math.Abs(position.Z);
                if (posZ > maxZ)
                {
                    maxZ = posZ;
                }
            }

            return maxZ + 0.5f;
        }

        /// <summary>
        /// Averages X and Z over both teams and forces Y to 0. For (0,0,2) and (4,0,6) it returns
        /// (2,0,4). With no characters countInv becomes infinity, and the zero sums multiplied by
        /// it give NaN coordinates.
        /// </summary>
        public Vector3 GetCharacterCenterPoint()
        {
            Vector3 centerPoint = Vector3.Zero;
            for (int i = 0; i < mTeamACharacters.Count; i++)
            {
                Vector3 position = mTeamACharacters[i].WorldObject.Position;
                centerPoint.X += position.X;
                centerPoint.Z += position.Z;
            }

            for (int i = 0; i < mTeamBCharacters.Count; i++)
            {
                Vector3 position = mTeamBCharacters[i].WorldObject.Position;
                centerPoint.X += position.X;
                centerPoint.Z += position.Z;
            }

            int count = mTeamACharacters.Count + mTeamBCharacters.Count;
            float countInv = 1.0f / count;

            centerPoint.X *= countInv;
            centerPoint.Y = 0.0f;
            centerPoint.Z *= countInv;

            return centerPoint;
        }

        /// <summary>
        /// Pairs characters by list index. A character without a partner at the same index targets
        /// the first character of the other team. With three A characters and two B: A0 targets B0,
        /// A1 targets B1, A2 targets B0, B0 targets A0 and B1 targets A1. If one team is empty and
        /// the other is not, the [0] access throws.
        /// </summary>
        public void AssignCharacterTargets()
        {
            for (int i = 0; i < mTeamACharacters.Count; i++)
            {
                if (i < mTeamBCharacters.Count)
                {
                    mTeamACharacters[i].TargetCharacter = mTeamBCharacters[i];
                }
                else
                {
                    mTeamACharacters[i].TargetCharacter = mTeamBCharacters[0];
                }
            }

            for (int i = 0; i < mTeamBCharacters.Count; i++)
            {
                if (i < mTeamACharacters.Count)
                {
                    mTeamBCharacters[i].TargetCharacter = mTeamACharacters[i];
                }
                else
                {
                    mTeamBCharacters[i].TargetCharacter = mTeamACharacters[0];
                }
            }
        }

        public void AssignNearestTarget(TCharacter character)
        {
            Vector3 position = character.WorldObject.Position;
            // A team-0 character searches team 1, and any other team searches team 0.
            character.TargetCharacter = FindNearestCharacter(ref position, (character.TeamID != 0) ? 0 : 1);            
        }

        /// <summary>
        /// A targetTeamID of 1 searches team B and any other value searches team A. Frozen
        /// characters are skipped. The comparison uses the full 3D squared distance, and the
        /// starting value of 999999 means a character about 1000 units or more away is never
        /// chosen. Returns null when no unfrozen character is closer than that.
        /// </summary>
        public TCharacter FindNearestCharacter(ref Vector3 position, int targetTeamID)
        {
            float minDistance = 999999.0f;
            TCharacter minCharacter = null;

            if (targetTeamID == 1)
            {
                for (int i = 0; i < mTeamBCharacters.Count; i++)
                {
                    TCharacter character = mTeamBCharacters[i];
                    if (character.State != TCharacterState.Freezed)
                    {
                        Vector3 targetPosition = character.WorldObject.Position;
                        Vector3 delta = position - targetPosition;
                        if (delta.LengthSquared() < minDistance)
                        {
                            minCharacter = character;
                            minDistance = delta.LengthSquared();
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < mTeamACharacters.Count; i++)
                {
                    TCharacter character = mTeamACharacters[i];
                    if (character.State != TCharacterState.Freezed)
                    {
                        Vector3 targetPosition = character.WorldObject.Position;
                        Vector3 delta = position - targetPosition;
                        if (delta.LengthSquared() < minDistance)
                        {
                            minCharacter = character;
                            minDistance = delta.LengthSquared();
                        }
                    }
                }
            }

            return minCharacter;
        }

        /// <summary>
        /// True when both values are negative, both are positive, or both are exactly zero. Zero
        /// with five, or any comparison with NaN, gives false.
        /// </summary>
        private bool IsSameSign(float a, float b)
        {
            if (a < 0 && b < 0)
            {
                return true;
            }
            if (a > 0 && b > 0)
            {
                return true;
            }
            if (a == 0 && b == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks in the given character's own team for the nearest other unfrozen character that
        /// lies in the direction of delta, whose Y component is compared against world Z. A
        /// candidate qualifies when its X offset shares delta.X's sign or its Z offset shares
        /// delta.Y's sign, and it must be within squared distance 10000, that is 100 units. If no
        /// candidate qualifies, the original character is returned.
        /// </summary>
        public TCharacter FindNextTarget(TCharacter targetCharacter, ref Vector2 delta)
        {
            TCharacter minCharacter = targetCharacter;
            Vector3 position = targetCharacter.WorldObject.Position;

            if (targetCharacter.TeamID == 0)
            {
                // With only one member, the team holds nothing but the current target, so the
                // search is skipped.
                if (mTeamACharacters.Count > 1)
                {
                    TCharacter minTarget = null;
                    float minDistance = 10000.0f;
                    for (int i = 0; i < mTeamACharacters.Count; i++)
                    {
                        // The current target itself is left out.
                        if (mTeamACharacters[i] == targetCharacter)
                        {
                            continue;
                        }

                        TCharacter character = mTeamACharacters[i];
                        if (character.State == TCharacterState.Freezed)
                        {
                            continue;
                        }

                        Vector3 targetPosition = character.WorldObject.Position;
                        Vector3 deltaPosition = targetPosition - position;

                        // For a target at the origin and delta (1,0), a candidate at (3,0,-1)
                        // passes on X. A candidate at (-2,0,5) fails on X and also on Z, because a
                        // delta.Y of 0 only matches a Z offset of exactly 0.
                        if (IsSameSign(deltaPosition.X, delta.X) || 
                            IsSameSign(deltaPosition.Z, delta.Y))
                        {
                            float lengthSquared = deltaPosition.LengthSquared();
                            if (lengthSquared < minDistance)
                            {
                                minDistance = lengthSquared;
                                minTarget = character;
                            }
                        }
                    }

                    if (minTarget != null)
                    {
                        minCharacter = minTarget;
                    }
                }
            }
            else
            {
                // Mirrors the team A search above, over team B.
                if (mTeamBCharacters.Count > 1)
                {
                    TCharacter minTarget = null;
                    float minDistance = 10000.0f;
                    for (int i = 0; i < mTeamBCharacters.Count; i++)
                    {
                        if (mTeamBCharacters[i] == targetCharacter)
                        {
                            continue;
                        }

                        TCharacter character = mTeamBCharacters[i];
                        if (character.State == TCharacterState.Freezed)
                        {
                            continue;
                        }

                        Vector3 targetPosition = character.WorldObject.Position;
                        Vector3 deltaPosition = targetPosition - position;

                        if (IsSameSign(deltaPosition.X, delta.X) ||
                            IsSameSign(deltaPosition.Z, delta.Y))
                        {
                            float lengthSquared = deltaPosition.LengthSquared();
                            if (lengthSquared < minDistance)
                            {
                                minDistance = lengthSquared;
                                minTarget = character;
                            }
                        }
                    }

                    if (minTarget != null)
                    {
                        minCharacter = minTarget;
                    }
                }
            }

            return minCharacter;
        }

        /// <summary>
        /// A team of 0 sums team A, and any other value sums team B. An empty team gives 0.
        /// </summary>
        public float GetHPSum(int team)
        {
            float hpSum = 0.0f;

            if (team == 0)
            {
                for (int i = 0; i < mTeamACharacters.Count; i++)
                {
                    hpSum += mTeamACharacters[i].HP;
                }
            }
            else
            {
                for (int i = 0; i < mTeamBCharacters.Count; i++)
                {
                    hpSum += mTeamBCharacters[i].HP;
                }
            }

            return hpSum;
        }

        /// <summary>
        /// In a network game only the host counts hurts, so clients never spawn items from this
        /// path. Offline games always count.
        /// </summary>
        public void OnCharacterHurt(int hurtTeamID)
        {
            if (mIsNetworkGame)
            {
                // Send only from host
                if (mIsHost)
                {
                    ProcessCharacterHurt(hurtTeamID);
                }
            }
            else
            {
                ProcessCharacterHurt(hurtTeamID);
            }
        }

        /// <summary>
        /// A hurt on one team advances the other team's counter and spawns the item for that other
        /// team. With a threshold of 2, the second hurt of team A creates an item for team 1 and
        /// resets its counter to 0.
        /// </summary>
        private void ProcessCharacterHurt(int hurtTeamID)
        {
            if (hurtTeamID == 0)
            {
                mTeamBItemIndex++;
                if (mTeamBItemIndex >= mItemIndexToAddItem)
                {
                    mItemManager.CreateItem(1, mIsBiasedItemGeneration);
                    mTeamBItemIndex = 0;
                }
            }
            else
            {
                mTeamAItemIndex++;
                if (mTeamAItemIndex >= mItemIndexToAddItem)
                {
                    mItemManager.CreateItem(0, mIsBiasedItemGeneration);
                    mTeamAItemIndex = 0;
                }
            }
        }

        /// <summary>
        /// A team is defeated when none of its characters is unfrozen, so an empty team counts as
        /// defeated.
        /// </summary>
        public bool IsTeamDefeated(int teamID)
        {
            if (teamID == 0)
            {
                for (int i = 0; i < mTeamACharacters.Count; i++)
                {
                    if (mTeamACharacters[i].State != TCharacterState.Freezed)
                    {
                        return false;
                    }
                }

                return true;
            }
            else
            {
                for (int i = 0; i < mTeamBCharacters.Count; i++)
                {
                    if (mTeamBCharacters[i].State != TCharacterState.Freezed)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// While the game runs, each defeat overwrites the credited attacker. Once the game has
        /// ended, an attacker is recorded only if none is stored yet.
        /// </summary>
        public void OnCharacterDefeated(TCharacter attacker)
        {
            if (!mIsGameEnded)
            {
                mLastHitCharacter = attacker;
            }
            else if (mLastHitCharacter == null)
            {
                mLastHitCharacter = attacker;
            }
        }

        #endregion

        #region Game Event

        /// <summary>
        /// Marks the game ended and calls Win or Lose for every character. Team A is compared as 0
        /// and team B as 1, so a winTeam other than 0 or 1 makes everyone lose.
        /// </summary>
        public void OnGameEnded(int winTeam)
        {
            mIsGameEnded = true;

            int teamID = 0;
            for (int i = 0; i < mTeamACharacters.Count; i++)
            {
                if (teamID == winTeam)
                {
                    mTeamACharacters[i].Win();
                }
                else
                {
                    mTeamACharacters[i].Lose();
                }
            }

            teamID++;
            for (int i = 0; i < mTeamBCharacters.Count; i++)
            {
                if (teamID == winTeam)
                {
                    mTeamBCharacters[i].Win();
                }
                else
                {
                    mTeamBCharacters[i].Lose();
                }
            }

            // Makes the credited character belong to the winning team, falling back to its first
            // character. GetCharacter throws if the winning team's list is empty.
            if (mLastHitCharacter == null)
            {
                mLastHitCharacter = GetCharacter(winTeam, 0);
            }

            if (mLastHitCharacter != null &&
                mLastHitCharacter.TeamID != winTeam)
            {
                mLastHitCharacter = GetCharacter(winTeam, 0);
            }
        }

        /// <summary>
        /// Clears the ended flag so OnCharacterDefeated overwrites again, then warms up every
        /// character.
        /// </summary>
        public void OnGetReady()
        {
            mIsGameEnded = false;

            for (int i = 0; i < mTeamACharacters.Count; i++)
            {
                mTeamACharacters[i].WarmUp();
            }

            for (int i = 0; i < mTeamBCharacters.Count; i++)
            {
                mTeamBCharacters[i].WarmUp();
            }
        }

        

        /// <summary>
        /// Characters that are hurt, flying from a hurt or frozen keep their state, and every other
        /// character goes idle. Unlike OnGameEnded, no Win or Lose is called and the credited
        /// attacker is untouched.
        /// </summary>
        public void OnGameStop()
        {
            for (int i = 0; i < mTeamACharacters.Count; i++)
            {
                TCharacterState state = mTeamACharacters[i].State;

                if (state != TCharacterState.Hurt &&
                    state != TCharacterState.HurtFly &&
                    state != TCharacterState.Freezed)
                {
                    mTeamACharacters[i].Idle();
                }
            }

            for (int i = 0; i < mTeamBCharacters.Count; i++)
            {
                TCharacterState state = mTeamBCharacters[i].State;

                if (state != TCharacterState.Hurt &&
                    state != TCharacterState.HurtFly &&
                    state != TCharacterState.Freezed)
                {
                    mTeamBCharacters[i].Idle();
                }
            }

            mIsGameEnded = true;
        }

        /// <summary>
        /// Removes all items and resets the lighting of every non-null shared avatar entity to the
        /// defaults below. Characters are not removed here.
        /// </summary>
        public void OnGameExit()
        {
            mItemManager.RemoveAllItems();

            for (int i = 0; i < TStatics.sAvatarEntities.Length; i++)
            {
                if (TStatics.sAvatarEntities[i] != null)
                {
                    TStatics.sAvatarEntities[i].Renderer.AmbientLightColor = sDefaultAmbientLightColor;
                    TStatics.sAvatarEntities[i].Renderer.LightColor = sDefaultLightColor;
                }
            }

            mIsGameEnded = false;
        }
        #endregion

        #region Battle Result
        /// <summary>
        /// Records are added for team A before team B, each in list order.
        /// </summary>
        public TBattleResult GetBattleResult()
        {
            TBattleResult battleResult = new TBattleResult();

            for (int i = 0; i < mTeamACharacters.Count; i++)
            {
                battleResult.AddBattleRecord(mTeamACharacters[i].BattleRecord);
            }

            for (int i = 0; i < mTeamBCharacters.Count; i++)
            {
                battleResult.AddBattleRecord(mTeamBCharacters[i].BattleRecord);
            }

            return battleResult;
        }

        #endregion

        #region Properties
        public TBaseGame BaseGame
        {
            get { return mBaseGame; }
            set { mBaseGame = value; }
        }

        public TFarseerWorldManager WorldManager
        {
            get { return mWorldManager; }
            set { mWorldManager = value; }
        }

        public TGameSceneManager GameSceneManager
        {
            get { return mGameSceneManager; }
        }

        public TBulletManager BulletManager
        {
            get { return mBulletManager; }
            set { mBulletManager = value; }
        }

        public TItemManager ItemManager
        {
            get { return mItemManager; }
        }

        public TParticleEffectManager ParticleEffectManager
        {
            get { return mParticleEffectManager; }
        }

        public TSnowEffector SnowEffector
        {
            get { return mSnowEffector; }
        }

        public TFootprintEffector LeftFootprintEffector
        {
            get { return mLeftFootprintEffector; }
        }

        public TFootprintEffector RightFootprintEffector
        {
            get { return mRightFootprintEffector; }
        }

        public int SceneID
        {
            get { return mSceneID; }
            set { mSceneID = value; }
        }

        /// <summary>
        /// The next per-team index, which equals the team's count only if no character was removed
        /// singly since the last RemoveAllCharacters.
        /// </summary>
        public int TeamAIndex
        {
            get { return mTeamAIndex; }
        }

        public int TeamBIndex
        {
            get { return mTeamBIndex; }
        }

        public TMessenger Messenger
        {
            get { return mMessenger; }
            set { mMessenger = value; }
        }

        public TCharacter LastHitCharacter
        {
            get { return mLastHitCharacter; }
            set { mLastHitCharacter = value; }
        }

        public bool IsGameEnded
        {
            get { return mIsGameEnded; }
            set { mIsGameEnded = value; }
        }

        public int ItemIndexToAddItem
        {
            get { return mItemIndexToAddItem; }
            set { mItemIndexToAddItem = value; }
        }

        public bool IsBiasedItemGeneration
        {
            get { return mIsBiasedItemGeneration; }
            set { mIsBiasedItemGeneration = value; }
        }

        public Model SnowMesh
        {
            get { return mSnowMesh; }
            set { mSnowMesh = value; }
        }

        public bool IsHost
        {
            get { return mIsHost; }
            set { mIsHost = value; }
        }

        public bool IsNetworkGame
        {
            get { return mIsNetworkGame; }
            set { mIsNetworkGame = value; }
        }

        public TNetworkGameMessageHandler NetworkGameMessageHandler
        {
            get { return mNetworkGameMessageHandler; }
            set { mNetworkGameMessageHandler = value; }
        }

        /// <summary>
        /// Default lighting that OnGameExit restores on the shared avatar entities, one value for
        /// all three channels.
        /// </summary>
        private static Vector3 sDefaultAmbientLightColor = new Vector3(0.55f);
        private static Vector3 sDefaultLightColor = new Vector3(0.40f);
        #endregion
    }
}
