/*
 * Shows a paged, scrollable list of available network sessions and tracks which one the player has
 * picked. Update reads the GUI manager's direction flags to move a focus row within a fixed window
 * of ten rows and to slide that window over the session collection; SelectedIndex combines the
 * two. Draw and DrawFocus both lay rows out from the same top offset and row height, so the focus
 * frame lines up with the row drawn at mFocusIndex. Activate resets the view to the top, and
 * Deactivate is called from Update on the B button.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Burst.Network;
using Burst.Game;
using Burst.GUI;
using Burst.System;

namespace SnowWar.Game
{
    class TSessionSelector
    {
		/// <summary>
		/// Number of session rows visible at once; the scroll logic keeps mFocusIndex within 0 to
		/// sDisplayCount - 1.
		/// </summary>
		private readonly static int sDisplayCount = 10;

		/// <summary>
		/// X positions of the five row columns in order: row number, flag, player count, host
		/// gamertag, win rate. The headers index the last two from the end.
		/// </summary>
		private readonly static int[] sLeft = {
			450,
			490,
			570,
			650,
			1050
		};

        /// <summary>
        /// Position in this array plus one is the value GetRegionIndex returns, leaving 0 free for
        /// unknown codes.
        /// </summary>
        private static string[] sRegionNames = {

            "US",
            "GB",
            "DE",
            "JP",
            "CA",
            "ES",
            "FR",
            "IT",
            "SG",
            "SE",
            "AU",
            "NZ",
            "DK",
            "IE",
            "NO",
            "NL"
        };

		// Factory
		private TNetworkManager mNetworkManager;
		private ContentManager mContentManager;
		private TGUIManager mGUIManager;

		// Graphics
		private SpriteFont mFont;
		private Texture2D mSkin;
		private Texture2D mNationSkin;

		/// <summary>
		/// Row within the visible window, not an index into the session collection.
		/// </summary>
		private int mFocusIndex;

		/// <summary>
		/// Index of the session shown in the first visible row.
		/// </summary>
		private int mViewTopIndex;

        private bool mIsActive;

        // callers player index
        PlayerIndex mPlayerIndex;

        public TSessionSelector(TNetworkManager networkManager,
            ContentManager contentManager,
			PlayerIndex playerIndex,
			TGUIManager guiManager)
        {
			mNetworkManager = networkManager;
			mContentManager = contentManager;
			mPlayerIndex = playerIndex;
			mGUIManager = guiManager;
			

			mFont = contentManager.Load<SpriteFont>("Arial");
			mSkin = contentManager.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
			mNationSkin = contentManager.Load<Texture2D>("Texture/ASW_flag");
			
        }

		//////////////////////////////////////////////////////////////
		// Property
		//////////////////////////////////////////////////////////////
		public bool IsActive
		{
			get
			{
				return mIsActive;
			}
		}

		public int SelectedIndex
		{
			get
			{
				// Example: window scrolled to 12 with focus on row 3 gives session 15.
				return mViewTopIndex + mFocusIndex;
			}
		}
		
		//////////////////////////////////////////////////////////////
		// External interface
		//////////////////////////////////////////////////////////////
		public void Update(TInputManager inputManager, float dt)
		{
			// While any popup is open the list ignores all input.
			if (mGUIManager.PopupLayoutCount>0)
			{
				return;
			}
			// Deactivating does not return early, so navigation below still runs this frame.
			if (inputManager.HasButtonPressed(mPlayerIndex, Buttons.B))
			{
				Deactivate();
			}
			
			AvailableNetworkSessionCollection sessions = mNetworkManager.AvailableSessions;

			if (sessions == null)
			{
				return;
			}
            int sessionCount = sessions.Count;
            // Multi input 
			if (mGUIManager.mHasUpAction)
			{
				// list scrolling
				if (mFocusIndex == 0 && mViewTopIndex > 0)
				{
					mViewTopIndex--;
					return;
				}
				// normal case
				if (mFocusIndex > 0)
				{
					mFocusIndex--;
					return;
				}
			}
			// Multi input 
			else if (mGUIManager.mHasDownAction)
			{
				// list scrolling
				if (mFocusIndex == sDisplayCount - 1
					&& mViewTopIndex < sessionCount - sDisplayCount)
				{
					mViewTopIndex++;
					return;
				}

				// normal case
				if (mFocusIndex < sDisplayCount - 1)
				{
					mFocusIndex++;
					return;
				}
			}
			else
			{
				// Left and right page by a whole window. At the first or last page they move the
				// focus to the top or bottom row instead.
				if (mGUIManager.mHasLeftAction)
				{
					// List is scrollable.
					if (mViewTopIndex > 0)
					{
						// Example: a top of 4 minus 10 gives -6, which is clamped to 0.
						mViewTopIndex -= sDisplayCount;
						if (mViewTopIndex < 0)
						{
							mViewTopIndex = 0;
						}
					}
					else
					{
						mFocusIndex = 0;
					}
				}
				if (mGUIManager.mHasRightAction) // Multi input 
				{
					// List is scrollable.
					int bottomViewIndex = sessionCount - sDisplayCount;
					if (mViewTopIndex < bottomViewIndex)
					{
						// Example: 25 sessions give a bottom index of 15, so a top of 10 becomes
						// 20 and is clamped back to 15.
						mViewTopIndex += sDisplayCount;
						if (mViewTopIndex > bottomViewIndex)
						{
							mViewTopIndex = bottomViewIndex;
						}
					}
					else
					{
						mFocusIndex = sDisplayCount -1;
					}
				}
			}
			
		}
         
		public void Draw(SpriteBatch sb)
		{

            sb.Draw(
                mSkin,
                new Rectangle(
                    400,
                    160,
                    702,
                    490),
                TRects.sRect[(int)TRects.TRectType.border],
                Color.Black);

			// Rows start at this height and are spaced by interval, the same values DrawFocus
			// uses.
			int top = THelper.ToScreenPixelHD(180);
			int interval = THelper.ToScreenPixelHD(45);

			StringBuilder sbText = new StringBuilder();

			Vector2 pos = Vector2.Zero;
			Color headerTextColor = Color.White;
            sb.Draw(
                mSkin, 
                new Rectangle(
                    0,
                    THelper.ToScreenPixelHDTopBaseY(120),
                    THelper.ToScreenPixelHD(1280),
                    THelper.ToScreenPixelHD(30)),
                TRects.sRect[(int)TRects.TRectType.sessionItem],
                Color.Black);

            Color winRateHeaderColor = Color.Goldenrod;
            // The header text sits over the gamertag column, sLeft[3].
            mGUIManager.mDTextLine.DrawLoop(0,
                            sb,
                            mFont,
                            TGUIManager.popupText["Host Gamertag"],
                            sLeft[sLeft.Length - 2],
                            THelper.ToScreenPixelHDTopBaseY(120),
                            Color.Goldenrod,
                            1.0f,
                            0.8f
                            );
			pos.X = sLeft[sLeft.Length-1];
			pos.Y = THelper.ToScreenPixelHDTopBaseY(120);
            TGUIHelper.DrawTextCentered(
                sb, 
                mFont, 
				TGUIManager.popupText["Win Rate"],
                pos,
                ref winRateHeaderColor,
				1.0f,
				0.8f);

			AvailableNetworkSessionCollection sessions = mNetworkManager.AvailableSessions;

			if (sessions == null)
			{
				return;
			}
            int sessionCount = sessions.Count;
            // Only rows that map to an existing session are drawn, so a short list leaves the
            // lower rows empty.
            for (int i = 0; i < sDisplayCount; i++)
            {
                int itemIndex = i + mViewTopIndex;
                if (itemIndex < sessionCount)
                {
                    int top_temp = top + interval * i;
                    int headIndex = 0;

                    int left = sLeft[headIndex++];
                    AvailableNetworkSession session = sessions[itemIndex];

                    sbText.Length = 0;
                    // Row numbers are shown 1-based.
                    sbText.Append(itemIndex + 1);
                    pos.X = left;
                    pos.Y = top_temp;
                    TGUIHelper.DrawTextCentered(sb, mFont, sbText.ToString(), ref pos, ref headerTextColor);

                    left = sLeft[headIndex++];

                    // Session property 0 selects the flag. A missing or out-of-range value falls
                    // back to flag 0.
                    int nation = 0;
					if (session.SessionProperties[0]!=null)
					{
						nation = (int)session.SessionProperties[0];
					}
					if (nation < 0 || nation >= TRects.sNationFlags.Length)
					{
						nation = 0;
					}

                    sb.Draw(
                        mNationSkin,
                        new Vector2(left, top_temp),
                        TRects.sNationFlags[nation],
                        Color.White);

                    left = sLeft[headIndex++];
                    sbText.Length = 0;
                    sbText.Append(session.CurrentGamerCount);
                    sbText.Append("/");
                    // Capacity is current gamers plus open public and private slots. Example: 3
                    // gamers, 4 public and 1 private open slots show "3/8".
                    sbText.Append(session.CurrentGamerCount
                        + session.OpenPublicGamerSlots +
                        session.OpenPrivateGamerSlots);

                    pos.X = left;
                    pos.Y = top_temp;
                    TGUIManager.DrawStringWithOutline(sb, mFont, sbText.ToString(), ref pos, headerTextColor);

                    left = sLeft[headIndex++];
                    pos.X = left;
                    pos.Y = top_temp;
                    TGUIManager.DrawStringWithOutline(sb, mFont, session.HostGamertag, ref pos, headerTextColor);

                    left = sLeft[headIndex++];
                    sbText.Length = 0;
                    // Session property 1 is shown as a percentage and is 0 when absent.
                    int winRate = 0;
					if (session.SessionProperties[1]!=null)
					{
						winRate = (int)session.SessionProperties[1];
					}
					
                    sbText.Append(winRate);
                    sbText.Append("%");
                    pos.X = left;
                    pos.Y = top_temp;
                    TGUIHelper.DrawTextCentered(sb, mFont, sbText.ToString(), ref pos, ref headerTextColor);


				}
			}

		}

		public void DrawFocus(SpriteBatch sb)
		{
			// Margin that grows the focus frame 7 px left, 14 px up and 21 px taller than a row,
			// so it surrounds the row text.
			int focusX_addValue = 7;
			// Same row geometry as Draw: first row at 180, each next one 45 further down.
			int top = THelper.ToScreenPixelHD(180) + THelper.ToScreenPixelHD(45) * mFocusIndex;
			int left = sLeft[0] - THelper.ToScreenPixelHD(50);
			Rectangle targetRect = new Rectangle(
				left - focusX_addValue,
				top - focusX_addValue * 2,
				THelper.ToScreenPixelHD(720),
				THelper.ToScreenPixelHD(45) + focusX_addValue * 3);
			TGUIManager.DrawNinePartsImage(sb,
				mSkin,
				TRects.sFocusFrame,
				ref targetRect);
		}
		//////////////////////////////////////////////////////////////
		// Implementations
		//////////////////////////////////////////////////////////////
		
		public void Activate()
		{
			mIsActive = true;
			// Both indices are reset, so each activation starts at the first session with focus on
			// the top row.
			mFocusIndex = 0;
			mViewTopIndex = 0;
		}

		public void Deactivate()
		{
			mIsActive = false;
			// The vertical-focus lock on the GUI manager is released on exit.
			mGUIManager.mIsDisableVerticalFocusMove = false;
		}

		/// <summary>
		/// Maps a region code to a 1-based position in sRegionNames, for example "US" to 1 and "NL"
		/// to 16. The comparison is the ordinal, case-sensitive String.Equals, so "us" or null
		/// returns 0.
		/// </summary>
		public static int GetRegionIndex(string regionCode)
		{
			// 0: error or Unknown
			int errorValue = 0;

			// Returns index 1~16 for a known region code, otherwise the error value.
			for (int i = 0; i < sRegionNames.Length; i++)
			{
				if (String.Equals(regionCode, sRegionNames[i]))
				{
					return i + 1;
				}
			}

			return errorValue;
		}
    }
}
