/*
 * Drives an expanding, fading ring effect. TRingEffector owns a list of TRing objects, ages them
 * each Update, drops any whose life has run out, and draws each one with alpha proportional to its
 * remaining life. Rings can be added at a given point with AddRing, or spawned automatically at
 * random screen positions.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Burst.System;

namespace SnowWar.Game
{
	class TRing
	{
		/// <summary>
		/// static
		/// </summary>
		public static Vector2		sOrigin			= new Vector2(64.0f, 64.0f);
		/// <summary>
		/// Growth of Size per second.
		/// </summary>
		public static float			sExpandSpeed	= 1.0f;

		/// <summary>
		/// メンバ変数
		/// </summary>
		public Point		Position;
		public float		Life;
		public float		MaxLife;
		public float		Size;

		public void Update(float dt)
		{
			Life		-= dt;

			Size		+= sExpandSpeed * dt;
		}

		/// <summary>
		/// Must be called before LifeFactor is read, because MaxLife starts at zero.
		/// </summary>
		public void SetLife(float life)
		{
			Life						= life;
			MaxLife						= life;
		}

		/// <summary>
		/// プロパティ
		/// </summary>
		public float LifeFactor
		{
			// Goes from 1 down to 0 as Life runs out.
			get
			{
				return		Life / MaxLife;
			}
		}
	}

	class TRingEffector
	{
		/// <summary>
		/// static
		/// </summary>
		private static float	sDefaultLife		= 1.0f;
		private static float	sDefaultSize		= 0.1f;

		/// <summary>
		/// メンバ変数
		/// </summary>
		private Texture2D		mRingTexture		= null;
		private float			mRingTimer			= 0.0f;

		/// <summary>
		/// When true, Update spawns rings at random on its own timer.
		/// </summary>
		private bool			mIsAutoAddRings		= true;

		private List<TRing>		mRings				= new List<TRing>();

		Color					mDrawColor			= Color.White;

		public TRingEffector(Texture2D texture)
		{
			mRingTexture			= texture;
		}

		public TRingEffector(Texture2D texture, bool isAutoAddRings)
		{
			mRingTexture			= texture;
			mIsAutoAddRings			= isAutoAddRings;
		}

		public void Update(float dt)
		{
			// The index advances only when nothing was removed, so the ring that shifts into slot
			// i is not skipped.
			for(int i = 0; i < mRings.Count;)
			{
				mRings[i].Update(dt);

				if(mRings[i].Life <= 0.0f)						mRings.RemoveAt(i);
				else											++i;
			}

			if(mIsAutoAddRings)
			{
				mRingTimer								-= dt;

				if(mRingTimer <= 0.0f)
				{
					// Next(1, 3) returns 1 or 2, so automatic rings appear every one or two
					// seconds.
					mRingTimer							= THelper.sRandom.Next(1, 3);

					TRing		ring					= new TRing();

					// Random life between 1.0 and 4.5 seconds, at a random point inside 1280x720.
					ring.SetLife((float)THelper.sRandom.NextDouble() * 3.5f + 1.0f);
					ring.Position.X						= THelper.sRandom.Next(0, 1280);
					ring.Position.Y						= THelper.sRandom.Next(0, 720);
					ring.Size							= sDefaultSize;

					mRings.Add(ring);
				}
			}
		}

		/// <summary>
		/// A manual ring with the default one-second life and starting size.
		/// </summary>
		public void AddRing(int x, int y)
		{
			TRing		ring				= new TRing();

			ring.SetLife(sDefaultLife);
			ring.Size						= sDefaultSize;
			
			ring.Position.X					= x;
			ring.Position.Y					= y;

			mRings.Add(ring);
		}

		public void Draw(SpriteBatch sb)
		{
			Vector2		pos				= Vector2.Zero;
			Color		col				= mDrawColor;

			for(int i = 0; i < mRings.Count; ++i)
			{
				pos.X					= mRings[i].Position.X;
				pos.Y					= mRings[i].Position.Y;

				// Alpha fades from 128 to 0; at half its life a ring is drawn at 64.
				col.A					= (byte)(mRings[i].LifeFactor * 128.0f);

				sb.Draw(mRingTexture,
						pos,
						null,
						col,
						0.0f,
						TRing.sOrigin,
						mRings[i].Size,
						SpriteEffects.None,
						0.0f);
			}
		}

		public Color DrawColor
		{
			get
			{
				return		mDrawColor;
			}
			set
			{
				mDrawColor				= value;
			}
		}
	}
}
