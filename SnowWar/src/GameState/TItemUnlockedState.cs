/*
 * Runs a screen that shows unlockable items as a carousel of five cards centred on mShowIndex.
 * OnEnter loads the textures and creates the snow and ring effects. Each Update blends every card
 * position back toward its resting place in sPositions, and only takes shoulder input once all
 * cards have settled. ToLeft and ToRight change mShowIndex and move the cards to their neighbours'
 * positions, so the following blends animate the slide. DrawItems renders each card through the
 * static DrawUnlockedItem, dimming it by height, and DrawInterface adds the background, the
 * collected score and the button hints.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Burst.Game;
using Burst.System;
using Burst.GUI;
using SnowWar.Game;

namespace SnowWar.GameState
{
    class TItemUnlockedState : TGameState
	{
		private SpriteFont mFont;
		private Texture2D mSkin;
		private Texture2D mIconSkin;
		private Texture2D mTitleSkin;
		private Texture2D mBackground;
		private Texture2D mPathBackground;
		private TSnowEffector mSnowEffector;
		private TRingEffector mRingEffector;

		/// <summary>
		/// Index into TStatics.sItemUnlocked of the card in the centre slot. DrawItems shows
		/// mShowIndex - 2 through mShowIndex + 2.
		/// </summary>
		private int mShowIndex = 0;

		/// <summary>
		/// True only when every card has reached its resting position. It gates the shoulder input.
		/// </summary>
		private bool mIsBlendEnded = true;
		/// <summary>
		/// Current animated card positions, one per slot. Each frame they are moved toward the
		/// matching entry in sPositions.
		/// </summary>
		private Vector2[] mBlendPositions;
		/// <summary>
		/// Resting positions of the five slots. The centre slot is the highest on screen, at Y 200,
		/// and the outer slots sit at the screen edges.
		/// </summary>
		private static Vector2[] sPositions =
		{
			new Vector2(-325, 600),
			new Vector2(82, 400),
			new Vector2(489, 200),
			new Vector2(896, 400),
			new Vector2(1303, 600)
		};

		public TItemUnlockedState()
		{
            mBlendPositions = new Vector2[5];
            for( int i =0; i < mBlendPositions.Length; i++)
            {
                // Vector2 is a struct, so this copies the values, and later edits to
                // mBlendPositions leave sPositions unchanged.
                mBlendPositions[i] = sPositions[i];
            }

		}

		//////////////////////////////////////////////////////////////
		// Initializations
		//////////////////////////////////////////////////////////////

		public override void OnEnter(TGameStateManager gameStateManager)
		{
            base.OnEnter(gameStateManager);

			TBaseGame baseGame = BaseGame;
			ContentManager content = baseGame.Content;

			mFont = content.Load<SpriteFont>("Arial");
			mSkin = content.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
			mIconSkin = content.Load<Texture2D>("Texture/ASW_icons_export");
			mTitleSkin = content.Load<Texture2D>("Texture/ASW_GUI_titles");
			mBackground = content.Load<Texture2D>("Texture/ASW_GUI_Bkgd");
			mPathBackground = content.Load<Texture2D>("Texture/ASW_arcade_route");

			mSnowEffector = new TSnowEffector(baseGame);
			mSnowEffector.SetRandomSnowType();
			mSnowEffector.PromptSnow();

			mRingEffector = new TRingEffector(
				content.Load<Texture2D>("Texture/ring"));

		}

		public override void OnExit()
		{
			base.OnExit();
		}

		private static Vector3 sVWhiteColor = Color.White.ToVector3();
		private static Vector3 sVOrangeColor = Color.Orange.ToVector3();

        public static void DrawUnlockedItem(SpriteBatch sb, 
			Texture2D skin,
			Texture2D iconSkin,
            SpriteFont font, 
			ref Vector2 leftTop, 
            float scale, 
            float colorFactor,
			float alpha,
			int itemIndex)
        {
            Vector3 v;

			// Both text colours are white or orange scaled toward black by colorFactor, with the
			// given alpha. A factor of 0.3 keeps 30% of each channel.
			v = TItemUnlockedState.sVWhiteColor;
			v.X *= colorFactor;
			v.Y *= colorFactor;
			v.Z *= colorFactor;
			Color headerTextColor = new Color(new Vector4(v, alpha));

			v = TItemUnlockedState.sVOrangeColor;
			v.X *= colorFactor;
			v.Y *= colorFactor;
			v.Z *= colorFactor;
			Color itemTextColor = new Color(new Vector4(v, alpha));

			// Clones
            TItemType itemType = TStatics.sItemUnlocked[itemIndex].ItemType;
            int subType = TStatics.sItemUnlocked[itemIndex].SubType;
			int miscType = TStatics.sItemUnlocked[itemIndex].MiscType;

			// A not-yet unlocked item shows the lock image and text.
			if (itemIndex > TSaveData.OptionData.UnlockIndex)
			{
                itemType = TItemType.Misc;
                subType = (int)TMiscItemType.Unknown; // Lock for ???
			}

            // Frame
			// width: 200
			// default height: 200
			TGUIHelper.DrawVerticalMenu(
				sb, 
				skin,
				leftTop, 
                (int)(scale * 200), 
				TRects.TRectsType.MiddleFrame, 
				ref headerTextColor,
				scale);

            // Card width comes from the first rect of the MiddleFrame set times scale, and the
            // centred texts use its midpoint.
            float width = scale *TRects.sRects[(int)TRects.TRectsType.MiddleFrame][0].Width;
            float centerX = leftTop.X + width / 2;

			// Item type
			Vector2 pos = Vector2.Zero;
			pos.X = centerX;
			pos.Y = leftTop.Y + 5;
			string name = TStatics.sItemTypeName[(int)itemType];
			if (itemType == TItemType.Misc)
			{
                // For misc items the header shows the misc type name chosen by subType.
                name = TStatics.sMiscItemTypeName[subType];
			}
            TGUIHelper.DrawTextCentered(
                sb,
                font,
                name,
                pos,
                ref itemTextColor,
                1 * scale,
                0.6f * scale);

			// Order
			StringBuilder sbText = new StringBuilder();
			// Shows the item's 1-based unlock order against the total count, for example "3/20".
			sbText.Append(TStatics.sItemUnlocked[itemIndex].UnlockIndex + 1);
			sbText.Append("/");
			sbText.Append(TStatics.sItemUnlocked.Length);
			// Drawn at the same Y as the type name, 50 px in from the card's right edge at scale
			// 1.
			pos.X = leftTop.X + width - 50 * scale;
            
			TGUIManager.DrawStringWithOutline(
				sb, 
				font, 
				sbText.ToString(),
				ref pos,
				headerTextColor,
				1 * scale,
				0.5f * scale);

			// Icon
			Vector2 offsetPos = new Vector2(50, 50);
			offsetPos.X *= scale;
			offsetPos.Y *= scale;
			Rectangle srcRect = TItemManager.GetItemSrcRect(
				itemType, 
				subType, 
				iconSkin.Width, 
				iconSkin.Height);
			sb.Draw(iconSkin,
				new Vector2(leftTop.X + offsetPos.X, leftTop.Y + offsetPos.Y),
				srcRect,
				headerTextColor,
			0,				// rotation
			Vector2.Zero,	// origin
				scale,			// scale
			SpriteEffects.None,
			0);				// layer depth

			// Score
			int needPoint = TStatics.GetPointsToUnlock(itemIndex);

			// Y position for the required points: 50 px at scale 1 below the card top, plus a
			// fixed 25.
			int top = (int)leftTop.Y + (int)(50 * scale) + 25;

			TGUIHelper.DrawNumber(sb, skin, needPoint,
				(int)centerX,
				top,
				Color.Aquamarine);

			int numDigit = THelper.GetDigitCount(needPoint);
			// The "Pts" label is placed after the number at 17 px per digit. Example: 1500 has 4
			// digits, so the label sits 68 px right of centerX.
			sb.Draw(
				skin,
				new Vector2(centerX  + numDigit * 17, top),
				TRects.sRect[(int)TRects.TRectType.Pts],
				headerTextColor);

			offsetPos = new Vector2(1, 127);
			// A green band 50 units tall, starting 127 units down the card and inset 1 px on each
			// side, with the item name drawn over it.
			Rectangle dest = new Rectangle(
				(int)(leftTop.X + 1),
				(int)(leftTop.Y + scale * 127), 
				(int)(width - 2), 
				(int)(scale * 50));
			sb.Draw(skin,
				dest,
				TRects.sRect[(int)TRects.TRectType.green],
				new Color(91, 177, 40));

			// Item name
			offsetPos = new Vector2(30 * scale, 140 * scale);
            pos.X = centerX;
            pos.Y = leftTop.Y + offsetPos.Y;
            // The name table depends on the item type. Misc items use the miscType entry of the
            // snow or music tables, and any other misc subtype shows "???".
            if (itemType == TItemType.Food)
            {
                name = TStatics.sFoodNames[subType];
            }
            else if (itemType == TItemType.Score)
            {
                name = TStatics.sScoreNames[subType];
            }
            else if (itemType == TItemType.Skill)
            {
                name = TStatics.sSkillNames[subType];
            }
			else if (subType == (int)TMiscItemType.Snow)
			{
				name = TStatics.sSnowNames[miscType];
			}
			else if (subType == (int)TMiscItemType.Music)
			{
				name = TStatics.sMusicNames[miscType];
			}
			else
			{
				name = "???";
			}
            TGUIHelper.DrawTextCentered(
                sb,
                font,
                name,
                pos,
                ref headerTextColor,
                1 * scale,
                0.5f * scale);
		}

		//////////////////////////////////////////////////////////////
		// Input and Update
		//////////////////////////////////////////////////////////////
		public override void Update(float dt)
		{
			base.Update(dt);

			mSnowEffector.Update(dt);
			mRingEffector.Update(dt);

			// Positions are blended before the input check, so a slide started by input is only
			// finished on later frames.
			UpdatePositions(dt);

			if (!CanInput())
			{
				return;
			}

			ProcessInput(dt);
		}

		private void ProcessInput(float dt)
		{
			TInputManager inputManager = BaseGame.InputManager;

			ProcessGamepadInput(inputManager, dt);
		}

		private void ProcessGamepadInput(
			TInputManager inputManager, 
			float dt)
		{
			// B returns to the title state whether or not a slide is running.
			if (inputManager.HasButtonPressedForAll(Buttons.B))
			{
				SetActiveGameState(new TTitleState());
			}

			// Shoulder input is read only while no slide is running, so each step finishes its
			// animation before the next one starts.
			if (mIsBlendEnded)
			{
				if (inputManager.IsButtonDownForAll(Buttons.LeftShoulder))
				{
					ToLeft();
				}

				if (inputManager.IsButtonDownForAll(Buttons.RightShoulder))
				{
					ToRight();
				}
			}
		}

		private void UpdatePositions(float dt)
		{
			float speedX = 1000 * dt;
			float speedY = 500 * dt;
			// Starts true and is ANDed with all ten BlendFloat results, so a single unfinished
			// axis keeps it false.
			mIsBlendEnded = true;
			for( int i = 0; i < mBlendPositions.Length; i++ )
			{
				mIsBlendEnded &= TBlendButtonGroup.BlendFloat(
					ref mBlendPositions[i].X, 
					mBlendPositions[i].X, 
					sPositions[i].X, 
					speedX);

				mIsBlendEnded &= TBlendButtonGroup.BlendFloat(
					ref mBlendPositions[i].Y, 
					mBlendPositions[i].Y, 
					sPositions[i].Y, 
					speedY);
			}
		}
		/// <summary>
		/// Moves one item right. Each card starts at the slot it held before the shift, and the new
		/// rightmost card starts below the screen at Y 800, so the blends slide the row left and
		/// raise the new card.
		/// </summary>
		private void ToRight()
		{
			// Stops at the last item, so mShowIndex stays within the item table.
			if (mShowIndex < TStatics.sItemUnlocked.Length - 1)
			{
				mShowIndex++;

				for (int i=0; i < mBlendPositions.Length-1; i++)
				{
					mBlendPositions[i] = sPositions[i+1];
				}
				mBlendPositions[mBlendPositions.Length-1] = 
					sPositions[mBlendPositions.Length-1];
				mBlendPositions[mBlendPositions.Length-1].Y = 800;
			}
		}
		/// <summary>
		/// Mirror of ToRight: each card starts one slot to the right, and the new leftmost card
		/// rises from Y 800.
		/// </summary>
		private void ToLeft()
		{
			if (mShowIndex > 0)
			{
				mShowIndex--;

				for (int i=1; i < mBlendPositions.Length; i++)
				{
					mBlendPositions[i] = sPositions[i-1];
				}
				mBlendPositions[0] = sPositions[0];
				mBlendPositions[0].Y = 800;
			}
		}
		//////////////////////////////////////////////////////////////
		// Drawings
		//////////////////////////////////////////////////////////////
		public override void Draw(float dt)
		{
			base.Draw(dt);
		}

		public override void DrawInterface(float dt)
		{
			base.DrawInterface(dt);

			TBaseGame baseGame = BaseGame;

			SpriteBatch sb = baseGame.SpriteBatch;

			sb.Begin();

			// background
			sb.Draw(mBackground, Vector2.Zero, Color.White);
            // The batch is ended before the snow effect draws and begun again after it, so the
            // snow sits between the background and the cards.
            sb.End();

			// snow
			mSnowEffector.Draw();
            sb.Begin();

			// ring
			mRingEffector.Draw(sb);

			DrawItems(sb);


			// Points
			Vector2 pos = Vector2.Zero;
			pos.X = 480;
			pos.Y = 500;
            TGUIManager.DrawStringWithOutline(
                sb,
				mFont, 
				"Collected", 
                ref pos,
				Color.SpringGreen, 
				1, 
				0.7f);

			pos.X += 98;
            sb.Draw(
                mSkin,
                pos,
                TRects.sRect[(int)TRects.TRectType.Pts],
                Color.White);

            // The score is drawn 79 px right of the "Pts" label.
            TGUIHelper.DrawNumber(
                sb, 
                mSkin, 
                (int)TSaveData.OptionData.TotalScore, 
				(int)(pos.X +79), (int)pos.Y, 
                Color.Yellow);

			TGUIHelper.DrawTextCentered(
				sb,
				mFont,
				"Points can be collected in Arcade Mode",
				535,
				1,
				0.5f);


			pos.X = 128;
			pos.Y = 590;
			sb.Draw(
				mSkin, 
				pos,
				TRects.sRect[(int)TRects.TRectType.home],
				Color.White);

			sb.End();
		}

		private void DrawItems(SpriteBatch sb)
		{
			TGUIHelper.DrawImageCentered(
				sb,
				mTitleSkin,
				72,
				ref TRects.sRect[(int)TRects.TRectType.ItemUnlocked],
				Color.White);


			// Slot i shows item mShowIndex - 2 + i, and slots that fall outside the item table are
			// skipped.
			int start = mShowIndex - 2;
			int index;
			float colorFactor;
			float alpha;
			for (int i = 0; i < mBlendPositions.Length; i++)
			{
				index = start + i;

				if (index >= 0 && index < TStatics.sItemUnlocked.Length)
				{
					// Brightness rises from 0.3 as a card moves above Y 400. Y 300 gives 0.5, and
					// the centre slot at Y 200 gives full 1.0.
					colorFactor = 0.3f;
					if (mBlendPositions[i].Y < 400)
					{
						colorFactor = Math.Max(colorFactor, 
							1 - (mBlendPositions[i].Y - 200)	// 200 ~ 400
							/ 200.0f);
					}
					alpha = 1.0f;
                    DrawUnlockedItem(
						sb, 
						mSkin,
						mIconSkin,
						mFont,
						ref mBlendPositions[i],
						1,	// scale
						colorFactor,
						alpha,
						index);
				}
			}

			// Buttons
			Vector2 pos = Vector2.Zero;
			pos.X = 800;
			pos.Y = 595;
			TGUIHelper.DrawButtonInstruction(
				sb,
				mSkin,
				mFont,
				ref pos,
				TRects.TButtonRectType.B,
				"Exit");

			pos.X = 430;
			pos.Y = 595;
			TGUIHelper.DrawButtonInstruction(
				sb,
				mSkin,
				mFont,
				ref pos,
				TRects.TButtonRectType.RB,
				"Toggle");

			// The LB icon is drawn 50 px left of the RB instruction so both shoulders share the
			// "Toggle" hint.
			pos.X -= 50;
			sb.Draw(
				mSkin,
				pos,
				TRects.sButtonRect[(int)TRects.TButtonRectType.LB],
				Color.White);
			

		}
    }
}
