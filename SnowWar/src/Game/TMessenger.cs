/*
 * Keeps a list of short-lived sprite messages that glide from a start point toward an end point
 * while their scale and alpha ease toward targets, and draws them from registered textures. Each
 * message names a source rectangle in TRects.sRect and a texture added through AddSkin; the
 * rectangle also sets its size on screen before scaling. AddMessage overloads put messages
 * straight into the live list, or, with a delay, into a pending list that Update promotes once the
 * delay runs out. Update must run each frame to age, blend and drop messages. Draw and
 * DrawAdditive each render one subset, split by IsAdditive, and rely on the caller to open and
 * close the SpriteBatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SnowWar.Game
{
    public class TMessenger
    {
        /// <summary>
        /// Blend speeds shared by every messenger and message: position in pixels per second on
        /// each axis, scale and alpha in units per second.
        /// </summary>
        public static float sPositionBlendSpeed = 1500.0f;
        public static float sScaleBlendSpeed = 1.0f;
        public static float sAlphaBlendSpeed = 1.0f;

        //--------------------------------------------------------------
        public class TMessage
        {
            /// <summary>
            /// Index into TRects.sRect; that rectangle is both the source region in the skin and,
            /// multiplied by Scale, the drawn size.
            /// </summary>
            public int BoundIndex;
            /// <summary>
            /// Index into the messenger's mSkins list. The constructor without a skin argument sets
            /// 0, so at least one skin must be added before such a message is drawn.
            /// </summary>
            public int SkinIndex;
            /// <summary>
            /// Seconds left to live; Update subtracts dt and drops the message once this reaches
            /// zero or below.
            /// </summary>
            public float LifeTime;
            /// <summary>
            /// Screen-space centre of the drawn sprite, moved toward TargetPosition on each Update.
            /// </summary>
            public Vector2 Position;
            public Vector2 TargetPosition;
            public float Scale;
            public float TargetScale;
            /// <summary>
            /// Used as the alpha of a white tint when drawing, eased toward TargetAlpha.
            /// </summary>
            public float Alpha;
            public float TargetAlpha;
            /// <summary>
            /// Picks which pass draws the message: Draw takes the false ones, DrawAdditive the
            /// true ones.
            /// </summary>
            public bool IsAdditive;

            //----------------------------------------------------------
            public TMessage(   int boundIndex,
                                float lifeTime, 
                                Vector2 startPosition, 
                                Vector2 endPosition,
                                float scale,
                                float targetScale,
                                float alpha,
                                float targetAlpha, 
                                bool isAdditive)
            {
                this.BoundIndex = boundIndex;
                this.SkinIndex = 0;
                this.LifeTime = lifeTime;
                this.Position = startPosition;
                this.TargetPosition = endPosition;
                this.Scale = scale;
                this.TargetScale = targetScale;
                this.Alpha = alpha;
                this.TargetAlpha = targetAlpha;
                this.IsAdditive = isAdditive;
            }

            //----------------------------------------------------------
            public TMessage(int boundIndex,
                                int skinIndex, 
                                float lifeTime, 
                                Vector2 startPosition, 
                                Vector2 endPosition,
                                float scale,
                                float targetScale,
                                float alpha,
                                float targetAlpha, 
                                bool isAdditive)
            {
                this.BoundIndex = boundIndex;
                this.SkinIndex = skinIndex;
                this.LifeTime = lifeTime;
                this.Position = startPosition;
                this.TargetPosition = endPosition;
                this.Scale = scale;
                this.TargetScale = targetScale;
                this.Alpha = alpha;
                this.TargetAlpha = targetAlpha;
                this.IsAdditive = isAdditive;
            }
        };

        private SpriteBatch mSpriteBatch;
        private List<Texture2D> mSkins = new List<Texture2D>();
        private List<TMessage> mMessages = new List<TMessage>();
        /// <summary>
        /// Parallel to mDelayTime: entry i waits mDelayTime[i] seconds. Both lists are always added
        /// to and removed from together, so their indices stay aligned.
        /// </summary>
        private List<TMessage> mDelayedMessages = new List<TMessage>();
        private List<float> mDelayTime = new List<float>();

        //------------------------------------------------------------------
        public TMessenger(SpriteBatch spriteBatch)
        {
            mSpriteBatch = spriteBatch;
        }

        //------------------------------------------------------------------
        public void AddSkin(Texture2D skin)
        {
            mSkins.Add(skin);
        }

        //------------------------------------------------------------------
        public void Update(float dt) 
        {
            // Ages live messages first. A message whose LifeTime drops to zero or below is removed
            // in the same pass and is not blended that frame.
            for (int i = 0; i < mMessages.Count; i++)
            {
                mMessages[i].LifeTime -= dt;
                if (mMessages[i].LifeTime > 0)
                {
                    BlendPosition(ref mMessages[i].Position, ref mMessages[i].TargetPosition, dt);
                    BlendValue(ref mMessages[i].Scale, ref mMessages[i].TargetScale, sScaleBlendSpeed * dt);
                    BlendValue(ref mMessages[i].Alpha, ref mMessages[i].TargetAlpha, sAlphaBlendSpeed * dt);
                }
                else
                {
                    mMessages.RemoveAt(i);
                    // Step back so the element that slid into slot i after RemoveAt is not
                    // skipped.
                    i--;
                }
            }

            // Counts down pending messages. Those promoted here are appended after the loop above,
            // so their lifetime and blending start on the next Update. A delay of 0 or less is
            // promoted on the first Update after the message is added.
            for (int i = 0; i < mDelayTime.Count; i++)
            {
                mDelayTime[i] -= dt;

                if (mDelayTime[i] <= 0)
                {
                    mMessages.Add(mDelayedMessages[i]);
                    // Remove from both parallel lists at the same index to keep them aligned.
                    mDelayedMessages.RemoveAt(i);
                    mDelayTime.RemoveAt(i);
                    i--;
                }
            }
        }

        //------------------------------------------------------------------
        public void BlendPosition(ref Vector2 position, ref Vector2 targetPosition, float dt)
        {
            // Both axes step by the same amount, so the shorter axis arrives first and the path
            // bends. For example, from (0,0) to (100,300) with a step of 75 (dt 0.05), the point
            // goes to (75,75), then (100,150), and then moves only along Y.
            float delta = sPositionBlendSpeed * dt;
            BlendValue(ref position.X, ref targetPosition.X, delta);
            BlendValue(ref position.Y, ref targetPosition.Y, delta);
        }

        //------------------------------------------------------------------
        public void BlendValue(ref float value, ref float targetValue, float delta)
        {
            // Moves value toward targetValue by delta and clamps it so it never overshoots; equal
            // values are left alone. For example, value 0.2 with target 1 and delta 0.5 gives 0.7,
            // then 1.2, which is clamped to 1.
            if (value < targetValue)
            {
                value += delta;
                value = Math.Min(value, targetValue);
            }
            else if (value > targetValue)
            {
                value -= delta;
                value = Math.Max(value, targetValue);
            }
        }

        //------------------------------------------------------------------
        public int GetMessageCount()
        {
            // Counts only live messages; pending delayed ones are not included.
            return mMessages.Count;
        }

        //------------------------------------------------------------------
        public void Draw() 
        {
            // Draws only the non-additive messages; the caller owns SpriteBatch Begin/End around
            // each pass, and DrawAdditive covers the other subset.
            for (int i = 0; i < mMessages.Count; i++)
            {
                if (mMessages[i].IsAdditive == false)
                {
                    Rectangle rect = TRects.sRect[mMessages[i].BoundIndex];
                    // Scaled size, truncated to whole pixels: a 100x40 rect at Scale 1.5 gives
                    // 150x60.
                    Point dim = new Point((int)(rect.Width * mMessages[i].Scale),
                        (int)(rect.Height * mMessages[i].Scale));

                    // Offset by half the size so that Position is the centre. At 150x60 the
                    // top-left is Position minus (75, 30); with odd sizes, integer division drops
                    // the half pixel.
                    Rectangle dest = new Rectangle((int)(mMessages[i].Position.X - dim.X / 2),
                                                    (int)(mMessages[i].Position.Y - dim.Y / 2),
                                                    dim.X,
                                                    dim.Y);

                    // The source is the unscaled rect, so the sprite is stretched into dest. The
                    // white tint keeps the texture's colours and only applies Alpha.
                    mSpriteBatch.Draw(mSkins[mMessages[i].SkinIndex],
                                        dest,
                                        rect,
                                        new Color(Color.White, mMessages[i].Alpha));
                }
            }
        }

        //------------------------------------------------------------------
        public void DrawAdditive()
        {
            for (int i = 0; i < mMessages.Count; i++)
            {
                // Same layout as Draw, but for messages with IsAdditive set.
                if (mMessages[i].IsAdditive == true)
                {
                    Rectangle rect = TRects.sRect[mMessages[i].BoundIndex];
                    Point dim = new Point((int)(rect.Width * mMessages[i].Scale),
                        (int)(rect.Height * mMessages[i].Scale));

                    Rectangle dest = new Rectangle((int)(mMessages[i].Position.X - dim.X / 2),
                                                    (int)(mMessages[i].Position.Y - dim.Y / 2),
                                                    dim.X,
                                                    dim.Y);

                    mSpriteBatch.Draw(mSkins[mMessages[i].SkinIndex],
                                        dest,
                                        rect,
                                        new Color(Color.White, mMessages[i].Alpha));
                }
            }
        }

        //------------------------------------------------------------------
        public void ClearMessages()
        {
            // Drops live and pending messages; registered skins are kept.
            mMessages.Clear();
            mDelayedMessages.Clear();
            mDelayTime.Clear();
        }

        //------------------------------------------------------------------
        public void AddMessage( TRects.TRectType iconType,
                                float lifeTime,
                                Vector2 startPosition,
                                Vector2 endPosition)
        {
            // Scale and alpha fixed at 1 with skin 0, so only position and lifetime change.
            mMessages.Add(new TMessage((int)iconType,
                lifeTime, startPosition, endPosition, 1.0f, 1.0f, 1.0f, 1.0f, false));
        }

        //------------------------------------------------------------------
        public void AddMessage( TRects.TRectType iconType,
                                float lifeTime,
                                Vector2 startPosition,
                                Vector2 endPosition,
                                float scale,
                                float targetScale)
        {
            // Alpha is held at 1; only scale and position ease.
            mMessages.Add(new TMessage((int)iconType,
                lifeTime, startPosition, endPosition, scale, targetScale, 1, 1, false));
        }

        //------------------------------------------------------------------
        public void AddMessage( TRects.TRectType iconType,
                                float lifeTime,
                                Vector2 startPosition,
                                Vector2 endPosition,
                                float scale,
                                float targetScale,
                                float alpha,
                                float targetAlpha)
        {
            mMessages.Add(new TMessage((int)iconType,
                lifeTime, startPosition, endPosition, scale, targetScale, alpha, targetAlpha, false));
        }

        //------------------------------------------------------------------
        public void AddMessage( TRects.TRectType iconType,
                                float lifeTime,
                                Vector2 startPosition,
                                Vector2 endPosition,
                                float scale,
                                float targetScale,
                                float alpha,
                                float targetAlpha, 
                                bool isAdditive)
        {
            mMessages.Add(new TMessage((int)iconType,
                lifeTime, startPosition, endPosition, scale, targetScale, alpha, targetAlpha, isAdditive));
        }

        //------------------------------------------------------------------
        public void AddMessage(int rectType,
                                int skinType,
                                float lifeTime,
                                Vector2 startPosition,
                                Vector2 endPosition,
                                float scale,
                                float targetScale,
                                float alpha,
                                float targetAlpha, 
                                bool isAdditive)
        {
            // The only overload that chooses a skin. rectType and skinType are raw indices into
            // TRects.sRect and mSkins and are not checked here.
            mMessages.Add(new TMessage(rectType, skinType, lifeTime, startPosition, endPosition, scale, targetScale, alpha, targetAlpha, isAdditive));
        }

        //------------------------------------------------------------------
        public void AddMessage( float delayTime,
                                TRects.TRectType iconType,
                                float lifeTime,
                                Vector2 startPosition,
                                Vector2 endPosition,
                                float scale,
                                float targetScale,
                                float alpha,
                                float targetAlpha, 
                                bool isAdditive)
        {
            // Queued rather than shown: Update moves it to the live list after delayTime seconds,
            // and its lifeTime only starts counting from then.
            mDelayedMessages.Add(new TMessage((int)iconType,
                lifeTime, startPosition, endPosition, scale, targetScale, alpha, targetAlpha, isAdditive));
            mDelayTime.Add(delayTime);
        }
    }
}
