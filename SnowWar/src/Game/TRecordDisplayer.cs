/*
 * A panel that slides in to show the multiplayer ranking table, ten rows per page over two pages.
 * Activate places it at the start point, and each Update blends it toward the end point.
 * Deactivate jumps it to the end point and blends it back, and only when it reaches the start
 * again does IsActive turn false. Update also closes the panel on B once the blend has settled and
 * flips pages with the shoulder buttons. Draw reads rows straight from
 * TMultiplayRecord.MultiplayRecord.RankingData.
 */
using System.Text;
using Burst.GUI;
using Burst.System;
using Burst.Avatar;
using Burst.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SnowWar.Game
{
	class TRecordDisplayer
	{
		Texture2D mSkin;
		SpriteFont mFont;
		bool mIsActive;
		bool mIsBlendEnded;
		bool mIsBlendingToEnd;
		Vector2 mStartPoint;
		Vector2 mEndPoint;
		Vector2 mPosition;
		int	mPageIndex;

		/// <summary>
		/// Column x offsets from the panel's left edge, in order: rank, gamertag, match won, win
		/// rate. The gamertag text starts at its offset; the other three columns are centered on
		/// theirs.
		/// </summary>
		static float[] sOffset = new float[] { 30, 90, 550, 700 };

		public TRecordDisplayer(Texture2D skin, SpriteFont font, Vector2 startPoint, Vector2 endPoint)
		{
			mSkin = skin;
			mFont = font;
			mStartPoint = startPoint;
			mEndPoint = endPoint;
		}

		public void Update(float dt, TInputManager inputManager, PlayerIndex playerIndex)
		{
			float blendAmount;

			// At 60 frames per second, dt is about 0.0167, so the step passed to BlendFloat is
			// about 26.7 per frame.
			blendAmount = dt * 400 * 4; // x4 speed
			// Starts true and is ANDed with both axis results, so it stays true only if BlendFloat
			// reports both X and Y as done.
			mIsBlendEnded = true;

			// blend to the end

			if (mIsBlendingToEnd)
			{
				mIsBlendEnded &= TBlendButtonGroup.BlendFloat(
					ref mPosition.X, mPosition.X, mEndPoint.X, blendAmount);
				mIsBlendEnded &= TBlendButtonGroup.BlendFloat(
					ref mPosition.Y, mPosition.Y, mEndPoint.Y, blendAmount);
			}
			else // blend to the start
			{
				mIsBlendEnded &= TBlendButtonGroup.BlendFloat(
					ref mPosition.X, mPosition.X, mStartPoint.X, blendAmount);
				mIsBlendEnded &= TBlendButtonGroup.BlendFloat(
					ref mPosition.Y, mPosition.Y, mStartPoint.Y, blendAmount);
			}

			// if completely blend to start position, set unactive
			if (mIsBlendEnded == true && mIsBlendingToEnd == false)
			{
				// This is the only place that clears mIsActive, so the panel stays active and
				// drawable while it slides back out after Deactivate.
				mIsActive = false;
			}

			// press B to close this dialog.
			if (inputManager.HasButtonPressed(playerIndex, Buttons.B) && 
				mIsBlendEnded == true)
			{
				// Requiring the blend to have ended ignores B while the panel is still sliding in.
				Deactivate();
			}

			// switch page
			if (inputManager.HasButtonPressed(playerIndex, Buttons.LeftShoulder))
			{
				mPageIndex--;
			}

			if (inputManager.HasButtonPressed(playerIndex, Buttons.RightShoulder))
			{
				mPageIndex++;
			}

			// if page index exceeds, reset to beginning
			int pageCount = 1;

			// pageCount is the last valid page index, so paging wraps between 0 and 1. From page
			// 1, RightShoulder gives 2 and resets to 0; from page 0, LeftShoulder gives -1 and
			// becomes 1.
			if (mPageIndex > pageCount)
			{
				mPageIndex = 0;
			} 
			else if (mPageIndex < 0)
			{
				mPageIndex = pageCount;
			}
		}

		public void Activate()
		{
			mIsActive = true;
			mIsBlendingToEnd = true;
			mPosition = mStartPoint;
		}

		public void Deactivate()
		{
			mIsBlendingToEnd = false;
			// The slide back always starts from the end point, even if the entry blend had not
			// finished.
			mPosition = mEndPoint;
		}

		public void Draw(SpriteBatch sb, float dt)
		{
			sb.Draw(mSkin, new Rectangle((int)mPosition.X, (int)mPosition.Y, 752, 500),
				TRects.sRect[(int)TRects.TRectType.SemiWhite], Color.Black);

			Vector2 stringDrawPos = Vector2.Zero;
			Color stringColor = Color.Orange;
			float scale = 1;
			float outlineScale = 0.7f;

			stringDrawPos.X = mPosition.X + sOffset[0];
			stringDrawPos.Y = mPosition.Y + 10;
			TGUIHelper.DrawTextCentered(
				sb, mFont, "Rank", stringDrawPos, ref stringColor, scale, outlineScale);
			stringDrawPos.X = mPosition.X + sOffset[1];
			TGUIManager.DrawStringWithOutline(sb, mFont, "Gamertag",
				ref stringDrawPos, stringColor, scale, outlineScale);
			stringDrawPos.X = mPosition.X + sOffset[2];
			TGUIHelper.DrawTextCentered(sb, mFont, "Match Won",
				stringDrawPos, ref stringColor, scale, outlineScale);
			stringDrawPos.X = mPosition.X + sOffset[3];
			TGUIHelper.DrawTextCentered(sb, mFont, "Win Rate",
				stringDrawPos, ref stringColor, scale, outlineScale);

			Color tempColor = Color.White;
			StringBuilder sbText = new StringBuilder();

			for (int i = 0; i < 10; ++i)
			{
				stringDrawPos.X = mPosition.X + sOffset[0];
				stringDrawPos.Y = mPosition.Y + 50 + i * 40;

				// Page 1, row 3 reads entry 13 and shows it as rank 14.
				int rankIndex = i + (mPageIndex * 10);

				THelper.ClearStringBuilder(sbText);
				sbText.Append(rankIndex + 1);

				TGUIHelper.DrawTextCentered(
					sb, mFont, sbText.ToString(), ref stringDrawPos, ref tempColor);

				// Rows with no matches played show only their rank and "---". This covers the
				// randomly named rows from CreateDefaultData and entries zeroed by
				// EraseDuplicateData.
				if (TMultiplayRecord.MultiplayRecord.RankingData[rankIndex].MatchPlayed <= 0)
				{
					stringDrawPos.X = mPosition.X + sOffset[1];
					TGUIManager.DrawStringWithOutline(sb, mFont, "---",
						ref stringDrawPos, tempColor);
					continue;
				}

				stringDrawPos.X = mPosition.X + sOffset[1];
				TGUIManager.DrawStringWithOutline(sb, mFont, TMultiplayRecord.MultiplayRecord.RankingData[rankIndex].Gamertag,
					ref stringDrawPos, tempColor);

				stringDrawPos.X = mPosition.X + sOffset[2];
				THelper.ClearStringBuilder(sbText);
				sbText.Append(TMultiplayRecord.MultiplayRecord.RankingData[rankIndex].MatchWon);
				TGUIHelper.DrawTextCentered(
					sb, mFont, sbText.ToString(), ref stringDrawPos, ref tempColor);

				stringDrawPos.X = mPosition.X + sOffset[3];
				// The division is safe because the check above ensures MatchPlayed is greater than
				// 0. The cast truncates: 2 wins from 3 matches gives 66.67, shown as 66%.
				int winRateInPercent = (int)((float)TMultiplayRecord.MultiplayRecord.RankingData[rankIndex].MatchWon / 
					(float)TMultiplayRecord.MultiplayRecord.RankingData[rankIndex].MatchPlayed * 100);
				THelper.ClearStringBuilder(sbText);
				sbText.Append(winRateInPercent);
				sbText.Append("%");
				TGUIHelper.DrawTextCentered(
					sb, mFont, sbText.ToString(), ref stringDrawPos, ref tempColor);
			}
		}

		public bool IsActive
		{
			get { return mIsActive; }
		}

		public bool IsBlendEnded
		{
			get { return mIsBlendEnded; }
		}
	}
}
