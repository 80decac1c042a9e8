/*
 * Runs an options menu, used either while a game is paused or from the title screen. It lays out a
 * vertical button group, sends each button press to a handler that edits saved options, and draws
 * each option's current value beside its button. Activate gives the GUI manager exclusive control
 * to one controller, and Deactivate releases it only for that same controller. While a volume row
 * is being edited, Update changes that volume each frame from the GUI manager's left/right
 * actions. A How To Play mode slides instruction images in and out with two image showers: the
 * shoulder buttons page through them and B closes them.
 */
using System;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Burst.Audio;
using Burst.GUI;
using Burst.Game;
using Burst.System;

namespace SnowWar.Game
{
	class TPauseMenu
	{
		/// <summary>
		/// Instruction pages in display order; UpdateHowToPlay wraps its index over this array's
		/// length.
		/// </summary>
		private static string[]		sInstructionTextureFileIDs		=
													new string[]{
																	"Texture/HowToPlay/ASW_HowToPlay_1",
																	"Texture/HowToPlay/ASW_HowToPlay_2",
																	"Texture/HowToPlay/ASW_HowToPlay_3",
																	"Texture/HowToPlay/ASW_HowToPlay_4",
																	"Texture/HowToPlay/ASW_HowToPlay_5",
																	"Texture/HowToPlay/ASW_HowToPlay_6",
																	"Texture/HowToPlay/ASW_HowToPlay_7",
																	"Texture/HowToPlay/ASW_HowToPlay_8",
																};
		/// <summary>
		/// Labels in the title-menu order; the pause menu uses entries 1 onward, so it has no COM
		/// Level row and one fewer button.
		/// </summary>
		private static string[]		sButtonNames			= new string[]{"COM Level",
																			"Music",
																			"Music Volume",
																			"Sound Effect Volume",
																			"Vibration",
																			"How To Play",
																			"Back To Title"};
		private static string[]		sValueTypeNames			= new string[]{"Low", "Medium", "High"};
		private static string[]		sCOMLevelNames			= new string[]{"Easy", "Normal", "Hard"};

		/// <summary>
		/// Shared style for every value text; the three fields are static because DrawTextCentered
		/// takes the colour by ref.
		/// </summary>
		private static Color		sValueColor				= Color.White;
		private static float		sOutline				= 1.0f;
		private static float		sScale					= 0.7f;

		private TBaseGame			mBaseGame				= null;
		private TGUIManager			mGUIManager				= null;
		private TGameState			mGameState				= null;

		private SpriteFont			mFont					= null;
		private Texture2D			mSkin					= null;
		private bool				mIsActive				= false;
		private TGUILayout			mLayout					= null;
		private TBlendButtonGroup	mButtonGroup			= null;

		/// <summary>
		/// True while a volume row is captured. mEditType then says which volume Update changes and
		/// which value shows the &lt;&lt; &gt;&gt; arrows.
		/// </summary>
		private bool				mIsEditing				= false;
		private TEditType			mEditType;

		/// <summary>
		/// Selects the seven-button title layout with COM Level, and turns Back To Title into a
		/// no-op.
		/// </summary>
		private bool				mIsTitleMenu			= false;

		// === How To Play ===
		Texture2D[]					mInstructionTextures	= null;
		private bool				mIsShowingHowToPlay		= false;
		/// <summary>
		/// mEnterShower carries the page being shown, and mLeaveShower carries the page being
		/// replaced.
		/// </summary>
		private TImageShower		mEnterShower			= null;
		private TImageShower		mLeaveShower			= null;
		/// <summary>
		/// Three slide positions at one height: off to the right, centred, and off to the left.
		/// </summary>
		private Vector2				mEnterImageLeftTop;
		private Vector2				mEnterImageTargetLeftTop;
		private Vector2				mLeaveImageTargetLeftTop;
		/// <summary>
		/// Index into mInstructionTextures of the page currently shown; it keeps its value between
		/// openings of How To Play.
		/// </summary>
		private int					mCurrentShowImage		= 0;
		// ===================

		// For exclusive operation ...
		private PlayerIndex			mPlayerIndex;

		private delegate void TDrawFunction(SpriteBatch sb, int left, int top);
		/// <summary>
		/// One entry per button, indexed like the button group; null entries (How To Play, Back To
		/// Title) get no value bar.
		/// </summary>
		private TDrawFunction[]		mDrawValueFunctions;

		/// <summary>
		/// Advances only while the controller is disconnected and drives the blinking alpha of the
		/// warning text.
		/// </summary>
		private float				mDisconnectTextTimer	= 0.0f;

		/// <summary>
		/// Builds the in-game pause variant; the other constructor can also build the title
		/// variant.
		/// </summary>
		public TPauseMenu(
			TBaseGame		baseGame,
			TGUIManager		guiManager,
			TGameState		gameState,
			SpriteFont		font)
		{
			mBaseGame		= baseGame;
			mGUIManager		= guiManager;
			mGameState		= gameState;

			mFont			= font;

			mIsTitleMenu	= false;

			Init();
			SetupImageShowers();
		}

		public TPauseMenu(
			TBaseGame		baseGame,
			TGUIManager		guiManager,
			TGameState		gameState,
			SpriteFont		font,
			bool			isTitleMenu)
		{
			mBaseGame		= baseGame;
			mGUIManager		= guiManager;
			mGameState		= gameState;
			mIsTitleMenu	= isTitleMenu;

			mFont			= font;

			Init();
			SetupImageShowers();
		}

		/// <summary>
		/// Resets any pending volume edit and makes the GUI manager accept input only from
		/// playerIndex, which Draw and the vibration value also use.
		/// </summary>
		public void Activate(PlayerIndex playerIndex)
		{
			mIsActive		= true;

			mLayout.Focus();
			mButtonGroup.Activate();
			mButtonGroup.IsVisible	= true;

			mIsEditing									= false;
			mGUIManager.mIsDisableVerticalFocusMove		= false;

			mGUIManager.IsInExclusiveControllerMode		= true;
			mGUIManager.ExclusiveController				= playerIndex;

			mPlayerIndex								= playerIndex;
		}

		/// <summary>
		/// Calls from any controller other than the one that activated the menu are ignored, so
		/// another player cannot close it.
		/// </summary>
		public void Deactivate(PlayerIndex playerIndex)
		{
			if(playerIndex == mPlayerIndex)
			{
				mIsActive										= false;
				mButtonGroup.Deactivate();

				mIsEditing										= false;
				mGUIManager.mIsDisableVerticalFocusMove			= false;
			
				mGUIManager.IsInExclusiveControllerMode			= false;
			}
		}

		/// <summary>
		/// Must be called every frame; the volume handlers only set mIsEditing, and this method
		/// applies the change.
		/// </summary>
		public void Update(float dt)
		{
			if(mIsEditing)
			{
				// Volume moves 2 units per second of held input; at dt = 0.016 that is 0.032 per
				// frame.
				float		addValue	= dt * 2.0f;

				if(mEditType == TEditType.MusicVolume)
				{
					float		musicVol	= mBaseGame.MusicVolume;

					if(mGUIManager.mHasLeftAction)			musicVol -= addValue;
					else if(mGUIManager.mHasRightAction)	musicVol += addValue;

					mBaseGame.SetMusicVolume(musicVol);

					// Saves the value read back from the game rather than the local one, so the
					// option matches what SetMusicVolume kept.
					TSaveData.OptionData.MusicVolume		= mBaseGame.MusicVolume;
				}
				else if(mEditType == TEditType.SEVolume)
				{
					float		soundVol	= TAudioManager.Volume;

					if(mGUIManager.mHasLeftAction)			soundVol -= addValue;
					else if(mGUIManager.mHasRightAction)	soundVol += addValue;

					TAudioManager.SetSoundVolume(soundVol);

					TSaveData.OptionData.SEVolume			= TAudioManager.Volume;
				}
			}

			if(mIsShowingHowToPlay)
			{
				UpdateHowToPlay(dt);
			}
		}

		/// <summary>
		/// Loads every instruction texture and fixes the slide positions. The positions come from
		/// the size of the first texture, within a 1280x720 area.
		/// </summary>
		private void SetupImageShowers()
		{
			mInstructionTextures				= new Texture2D[sInstructionTextureFileIDs.Length];

			for(int i = 0; i < mInstructionTextures.Length; i++)
			{
				mInstructionTextures[i]		= mBaseGame.ContentManager.Load<Texture2D>(sInstructionTextureFileIDs[i]);
			}

			// Centres the page vertically; for example, a height of 520 gives a top of 100.
			float		enterImageTop		= (720 - mInstructionTextures[0].Height) / 2.0f;

			mEnterImageLeftTop				= new Vector2(1380.0f, enterImageTop);
			mEnterImageTargetLeftTop		= new Vector2((1280 - mInstructionTextures[0].Width) / 2.0f, enterImageTop);
			mLeaveImageTargetLeftTop		= new Vector2(-1200.0f, enterImageTop);
			mEnterShower					= new TImageShower(mInstructionTextures[0], mEnterImageLeftTop, mEnterImageTargetLeftTop);
			// The leave shower starts with no skin; UpdateHowToPlay gives it one before its first
			// Show.
			mLeaveShower					= new TImageShower(null, mEnterImageTargetLeftTop, mLeaveImageTargetLeftTop);
		}

		/// <summary>
		/// Pages with the shoulder buttons from any controller, restarts both showers when the page
		/// changes, and closes on B.
		/// </summary>
		private void UpdateHowToPlay(float dt)
		{
			TInputManager		im		= mBaseGame.InputManager;

			{
				int		currentShowImg	= mCurrentShowImage;

				// If both shoulders are pressed in the same frame, the changes cancel and no slide
				// starts.
				if(im.HasButtonPressedForAll(Buttons.LeftShoulder))
				{
					mCurrentShowImage--;
				}
				if(im.HasButtonPressedForAll(Buttons.RightShoulder))
				{
					mCurrentShowImage++;
				}

				// Wraps in both directions; with 8 pages, 0 minus 1 becomes 7 and 7 plus 1 becomes
				// 0.
				int		lastImgIndex	= sInstructionTextureFileIDs.Length - 1;
				if(mCurrentShowImage < 0)						mCurrentShowImage = lastImgIndex;
				else if(mCurrentShowImage > lastImgIndex)		mCurrentShowImage = 0;

				if(mCurrentShowImage != currentShowImg)
				{
					mEnterShower.Skin		= mInstructionTextures[mCurrentShowImage];

					mLeaveShower.Skin		= mInstructionTextures[currentShowImg];

					// Setup enter / leave shower
					int		texCount		= mInstructionTextures.Length - 1;

					// Forward, meaning a higher index or a wrap from the last page to 0, makes the
					// new page enter from the right while the old one leaves to the left.
					if(mCurrentShowImage > currentShowImg || (currentShowImg == texCount && mCurrentShowImage == 0))
					{
						// The backward wrap from 0 to the last page also passes the greater-than
						// test, so it is sent here to the backward slide.
						if(currentShowImg == 0 && mCurrentShowImage == texCount)
						{
							mEnterShower.SetLeftTops(mLeaveImageTargetLeftTop, mEnterImageTargetLeftTop);
							mLeaveShower.SetLeftTops(mEnterImageTargetLeftTop, mEnterImageLeftTop);
						}
						else
						{
							mEnterShower.SetLeftTops(mEnterImageLeftTop, mEnterImageTargetLeftTop);
							mLeaveShower.SetLeftTops(mEnterImageTargetLeftTop, mLeaveImageTargetLeftTop);
						}
					}
					else
					{
						// Backward: the new page enters from the left, and the old one slides out
						// to the right.
						mEnterShower.SetLeftTops(mLeaveImageTargetLeftTop, mEnterImageTargetLeftTop);
						mLeaveShower.SetLeftTops(mEnterImageTargetLeftTop, mEnterImageLeftTop);
					}

					mEnterShower.Show();
					mLeaveShower.Show();

					TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.FocusMove);
				}
			}

			mEnterShower.Update(dt, im);
			mLeaveShower.Update(dt, im);

			// Closing clears the pressed state of the focused button so it does not stay drawn as
			// pressed.
			if(im.HasButtonPressedForAll(Buttons.B))
			{
				mIsShowingHowToPlay		= false;

				TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Cancel);

				if(mLayout.CurrentFocusButton != null)
				{
					mLayout.CurrentFocusButton.IsPressed		= false;
				}
			}
		}

		/// <summary>
		/// Builds the button group and the parallel value-drawer array. The two must have the same
		/// length and order, because Draw and the press wiring index both by button position.
		/// </summary>
		private void Init()
		{
			mSkin				= mGUIManager.GetSkin(0);

			if(mIsTitleMenu)
			{
				mDrawValueFunctions		= new TDrawFunction[]{
																new TDrawFunction(DrawCOMLevel),
																new TDrawFunction(DrawMusicOnOff),
																new TDrawFunction(DrawMusicVolume),
																new TDrawFunction(DrawSEVolume),
																new TDrawFunction(DrawVibrationOnOff),
																null,
																null,
																};
			}
			else
			{
				mDrawValueFunctions		= new TDrawFunction[]{
																new TDrawFunction(DrawMusicOnOff),
																new TDrawFunction(DrawMusicVolume),
																new TDrawFunction(DrawSEVolume),
																new TDrawFunction(DrawVibrationOnOff),
																null,
																null,
																};
			}

			mLayout					= new TGUILayout(mGUIManager);

			// The group starts at y 800 and blends toward EndPoint y 200, fading alpha from 0 to
			// 1.
			Point	pos				= new Point(365, 800);
			mButtonGroup			= new TBlendButtonGroup(mGUIManager, pos);

			mLayout.AddButtonGroup(mButtonGroup);

			int		buttonCount		= sButtonNames.Length;

			// The panel height counts one extra row in the title variant: 8 * 40 + 20 = 340
			// against 7 * 40 + 20 = 300 otherwise.
			if(mIsTitleMenu)				++buttonCount;

			int		width			= 550;
			int		height			= buttonCount * 40 + 20;

			mButtonGroup.AddBackgroundImage(new TBackgroundImage(
																TRects.sRect[(int)TRects.TRectType.MenuPanelBlack],
																new Rectangle(
																				pos.X - 20, pos.Y - 49,
																				width, height
																			),
																Color.Black));

			mButtonGroup.EndPoint		= new Point(365, 200);
			mButtonGroup.SetSrcRect(TRects.TRectType.LargeButton.ToString());
			mButtonGroup.SetFocusedSrcRect(TRects.TRectType.FocusedLargeButton.ToString());
			mButtonGroup.ButtonMargin	= new Point(0, 5);
			mButtonGroup.StartAlpha		= 0.0f;
			mButtonGroup.EndAlpha		= 1.0f;
			mButtonGroup.CanMoveToNextGroupByOppoDirection		= false;

			int		i				= 0;
			string[]	buttonNames	= null;
			int		j				= 0;
			// The pause variant copies names 1 to 6 into slots 0 to 5, leaving out COM Level.
			if(mIsTitleMenu)
			{
				buttonNames			= new string[sButtonNames.Length];
			}
			else
			{
				buttonNames			= new string[sButtonNames.Length - 1];
				j					= 1;
			}

			for(int n = j; n < sButtonNames.Length; ++n)
			{
				if(mIsTitleMenu)		buttonNames[n]			= sButtonNames[n];
				else					buttonNames[n - 1]		= sButtonNames[n];
			}

			mButtonGroup.CreateButtons(buttonNames);
			mButtonGroup.IsVisible		= false;
			mButtonGroup.PositionBlendSpeed		= 2000.0f;

			i					= 0;

			// i counts buttons in creation order, so the handlers line up with the names whichever
			// variant was built.
			if(mIsTitleMenu)
			{
				mButtonGroup.GetButton(i++).PressEvent		+= OnCOMLevelPressed;
			}
			
			mButtonGroup.GetButton(i++).PressEvent		+= OnMusicPressed;
			mButtonGroup.GetButton(i++).PressEvent		+= OnMusicVolumePressed;
			mButtonGroup.GetButton(i++).PressEvent		+= OnSoundEffectVolumePressed;
			mButtonGroup.GetButton(i++).PressEvent		+= OnVibrationPressed;
			mButtonGroup.GetButton(i++).PressEvent		+= OnHowToPlayPressed;
			mButtonGroup.GetButton(i++).PressEvent		+= OnBackToTitlePressed;
		}

		/// <summary>
		/// Each handler returns early while the menu is inactive, so presses routed to an inactive
		/// menu do nothing.
		/// </summary>
		private void OnCOMLevelPressed(TButton button, PlayerIndex playIndex)
		{
			if(IsActive == false)		return;

			int		aiLevel		= (int)TSaveData.OptionData.AILevel;
			++aiLevel;
			// Cycles the level upward and wraps back to Low after High.
			if(aiLevel > (int)TAIValue.High)			aiLevel		= (int)TAIValue.Low;

			TSaveData.OptionData.AILevel			= (TAIValue)aiLevel;
		}

		private void OnMusicPressed(TButton button, PlayerIndex playIndex)
		{
			if(IsActive == false)		return;

			bool		isEnabled	= mBaseGame.IsMusicEnabled;
			isEnabled		= !isEnabled;
			mBaseGame.IsMusicEnabled		= isEnabled;

			TSaveData.OptionData.IsMusicEnabled		= mBaseGame.IsMusicEnabled;

			// Restarts the current track only when music has just been switched on.
			if(mBaseGame.IsMusicEnabled)
			{
				TStatics.PlayMusic(TStatics.sMusicIndex, mBaseGame);
			}
		}

		/// <summary>
		/// The first press captures the row for left/right editing and locks vertical focus
		/// movement; a second press releases both.
		/// </summary>
		private void OnMusicVolumePressed(TButton button, PlayerIndex playIndex)
		{
			if(IsActive == false)		return;

			if(mIsEditing == false)
			{
				mIsEditing					= true;
				mEditType					= TEditType.MusicVolume;
				mGUIManager.mIsDisableVerticalFocusMove		= true;
			}
			else
			{
				mIsEditing					= false;
				mGUIManager.mIsDisableVerticalFocusMove		= false;
			}
		}

		private void OnSoundEffectVolumePressed(TButton button, PlayerIndex playIndex)
		{
			if(IsActive == false)		return;

			if(mIsEditing == false)
			{
				mIsEditing					= true;
				mEditType					= TEditType.SEVolume;
				mGUIManager.mIsDisableVerticalFocusMove		= true;
			}
			else
			{
				mIsEditing					= false;
				mGUIManager.mIsDisableVerticalFocusMove		= false;
			}
		}

		/// <summary>
		/// Toggles the vibration flag of the controller that pressed the button.
		/// </summary>
		private void OnVibrationPressed(TButton button, PlayerIndex playIndex)
		{
			if(IsActive == false)		return;

			TSaveData.OptionData.IsVibrate[(int)playIndex]		= !TSaveData.OptionData.IsVibrate[(int)playIndex];
		}

		private void OnHowToPlayPressed(TButton button, PlayerIndex playIndex)
		{
			if(IsActive == false)		return;

			mIsShowingHowToPlay		= true;
			// Shows the enter shower with whatever page and positions it last had; on first use
			// that is page 0 sliding in from the right.
			mEnterShower.Show();
		}

		private void OnBackToTitlePressed(TButton button, PlayerIndex playIndex)
		{
			if(IsActive == false)		return;

			// In the title variant, this button has no effect here.
			if(mIsTitleMenu == false)
			{
				mGameState.SetActiveGameState(new SnowWar.GameState.TTitleState());
			}
		}

		/// <summary>
		/// Draws the header, the value column, a blinking disconnect warning, and, on top of them,
		/// any How To Play pages.
		/// </summary>
		public void Draw(SpriteBatch sb, float dt)
		{
			int		top				= mButtonGroup.LeftTop.Y;

			Rectangle		rect	= new Rectangle(
													mButtonGroup.LeftTop.X - 20,
													top - 45,
													550, 35);
			sb.Draw(mSkin,
					rect,
					TRects.sRect[(int)TRects.TRectType.MenuHeader],
					Color.White);

			StringBuilder	sbWork		= new StringBuilder();
			// Player label is 1-based, so PlayerIndex.One shows as 1P.
			sbWork.Append(((int)mPlayerIndex) + 1);
			sbWork.Append("P");
			TGUIHelper.DrawTextCentered(sb, mFont, sbWork.ToString(), new Vector2(640, top - 46), ref TStatics.sPlayerColors[(int)mPlayerIndex], 1.5f, 1.0f);

			// Value bars sit 360 pixels right of the group and are 150 wide, so text is centred
			// 435 pixels right of the group.
			int		left			= mButtonGroup.LeftTop.X + 360;
			int		width			= 150;

			int		centerX			= left + width / 2;

			for(int i = 0; i < mButtonGroup.ButtonCount; ++i)
			{
				if(mDrawValueFunctions[i] != null)
				{
					top				= mButtonGroup.GetButton(i).Top + 3;

					TGUIHelper.DrawBar(sb, mSkin, left, top, width, TRects.TRectsType.BlackFrame);

					mDrawValueFunctions[i](sb, centerX, top + 4);
				}
			}

			// Warns only for the controller that owns the menu.
			if(mBaseGame.InputManager.IsGamePadConnected(mPlayerIndex) == false)
			{
				mDisconnectTextTimer		+= dt;
				// Alpha follows the absolute sine of 3t, so the text pulses about once every 1.05
				// seconds.
				Color	col		= new Color(Color.White, Math.Abs((float)Math.Sin(mDisconnectTextTimer * 3.0f)));

				// Places the warning just below the last button, using the 40-pixel row pitch.
				top				= mButtonGroup.LeftTop.Y + mButtonGroup.ButtonCount * 40 + 20;
				THelper.ClearStringBuilder(sbWork);
				sbWork.Append("Controller ");
				sbWork.Append((int)(mPlayerIndex + 1));
				sbWork.Append(" Disconnected");
				TGUIHelper.DrawTextCentered(sb, mFont, sbWork.ToString(), new Vector2(640, top), ref col, 1.0f, 0.8f);
			}

			if(mIsShowingHowToPlay)
			{
				mEnterShower.Draw(sb);
				mLeaveShower.Draw(sb);
			}
		}

		private void DrawMusicOnOff(SpriteBatch sb, int left, int top)
		{
			Vector2			pos			= new Vector2(left, top);
			TGUIHelper.DrawTextCentered(sb, mFont, TSaveData.OptionData.IsMusicEnabled ? "ON" : "OFF",
										pos, ref sValueColor, sOutline, sScale);
		}

		private void DrawMusicVolume(SpriteBatch sb, int left, int top)
		{
			Vector2			pos			= new Vector2(left, top);

			StringBuilder	sbWork		= new StringBuilder();

			// The arrows mark the row that left/right is currently changing.
			if(mIsEditing && mEditType == TEditType.MusicVolume)			sbWork.Append("<< ");

			// Shown as a truncated percent, so a volume of 0.755 reads as 75%.
			sbWork.Append((int)(TSaveData.OptionData.MusicVolume * 100.0f));
			sbWork.Append("%");

			if(mIsEditing && mEditType == TEditType.MusicVolume)			sbWork.Append(" >>");

			TGUIHelper.DrawTextCentered(sb, mFont, sbWork.ToString(), pos, ref sValueColor, sOutline, sScale);
		}

		private void DrawSEVolume(SpriteBatch sb, int left, int top)
		{
			Vector2			pos			= new Vector2(left, top);

			StringBuilder	sbWork		= new StringBuilder();

			if(mIsEditing && mEditType == TEditType.SEVolume)			sbWork.Append("<< ");

			sbWork.Append((int)(TSaveData.OptionData.SEVolume * 100.0f));
			sbWork.Append("%");

			if(mIsEditing && mEditType == TEditType.SEVolume)			sbWork.Append(" >>");

			TGUIHelper.DrawTextCentered(sb, mFont, sbWork.ToString(), pos, ref sValueColor, sOutline, sScale);
		}

		private void DrawVibrationOnOff(SpriteBatch sb, int left, int top)
		{
			Vector2			pos			= new Vector2(left, top);
			TGUIHelper.DrawTextCentered(sb, mFont, TSaveData.OptionData.IsVibrate[(int)mPlayerIndex] ? "ON" : "OFF",
										pos, ref sValueColor, sOutline, sScale);
		}

		/// <summary>
		/// Indexes the names by the numeric value of AILevel.
		/// </summary>
		private void DrawCOMLevel(SpriteBatch sb, int left, int top)
		{
			Vector2			pos			= new Vector2(left, top);
			TGUIHelper.DrawTextCentered(sb, mFont, sCOMLevelNames[(int)TSaveData.OptionData.AILevel],
										pos, ref sValueColor, sOutline, sScale);
		}

		/// <summary>
		/// Back To Title is always created last, so it is the final button in both variants.
		/// </summary>
		public TButton GetBackToTitleButton()
		{
			return		mButtonGroup.GetButton(mButtonGroup.ButtonCount - 1);
		}
		/// <summary>
		/// プロパティ
		/// </summary>
		public TGUILayout Layout
		{
			get
			{
				return		mLayout;
			}
		}

		public bool IsActive
		{
			get
			{
				return		mIsActive;
			}
		}

		public bool IsBlendEnded
		{
			get
			{
				return		mButtonGroup.IsBlendEnded;
			}
		}

		public bool IsShowingHowToPlay
		{
			get
			{
				return		mIsShowingHowToPlay;
			}
		}

		public PlayerIndex PlayerIndex
		{
			get
			{
				return		mPlayerIndex;
			}
		}
	}
}
