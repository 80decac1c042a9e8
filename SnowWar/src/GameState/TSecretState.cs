/*
 * A hidden mini-game in which six characters walk in a line along a fixed ground path, and the
 * player shoots the talk bubbles they produce. When the front character reaches the end point, it
 * is moved back to the start with a random new avatar. Every character then pauses, faces the
 * camera and dances, and all but one launch a rising bubble projected into screen space. The left
 * stick moves a cursor, and a shoulder or trigger press on a fully grown bubble removes it, spawns
 * an explosion and counts a hit. TTalkBubbleManager owns the bubble list that the walking logic,
 * hit testing and HUD drawing all use, and OnEnter must run before Update or Draw because it
 * creates those objects.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;

using Burst;
using Burst.System;
using Burst.Avatar;
using Burst.Scene;
using Burst.Game;
using Burst.GUI;

using SnowWar.Game;

namespace SnowWar.GameState
{
    /// <summary>
    /// Game state for the secret scene; the hit counter drives the exit prompt, the HUD counter
    /// colour and, in trial mode, the purchase popup.
    /// </summary>
    class TSecretState : TGameState
    {
        #region Member Variables
        protected SpriteFont mFont;
        protected Texture2D mSkin;
        protected Texture2D mTitleSkin;
        protected Texture2D mInGameSkin;

        protected Texture2D mItemSkin;
        protected Texture2D mTargetSkin;
        protected Texture2D mTargetInSightSkin;
        /// <summary>
        /// Walkers in creation order; SetupScene places index 0 nearest the end point, so it is the
        /// first to arrive.
        /// </summary>
        protected List<TCharacter> mCharacters = new List<TCharacter>();
        protected TGameWorld mGameWorld;
        protected TTargetCamera mCamera;
        protected Vector3 mCameraPosition;

        /// <summary>
        /// mStartPosition and mEndPosition are ground points (Y is 0); after SetupScene
        /// mMoveDirection is the unit vector from start to end and mTotalDistance is the distance
        /// between them.
        /// </summary>
        protected Vector3 mStartPosition;
        protected Vector3 mEndPosition;
        protected Vector3 mMoveDirection;
        protected float mTotalDistance;
        protected int mNumberOfCharacters;
        protected TCharacter mLeftMostCharacter;
        /// <summary>
        /// Index of the next character expected to reach the end point; it advances by one on each
        /// arrival and wraps to 0 after the last character.
        /// </summary>
        protected int mLeftMostIndex;
        /// <summary>
        /// Length of the pause, in seconds, after each arrival; dancing and bubbles begin 0.8
        /// seconds into it.
        /// </summary>
        protected float mMaxSleepTime = 5;

        protected TRingEffector mRingEffector;
        protected Vector2 mCursor;
        /// <summary>
        /// True while the cursor is over a bubble that can be hit; it selects which cursor texture
        /// is drawn.
        /// </summary>
        protected bool mIsInSight = false;
        protected TTalkBubbleManager mTalkBubbleManager;

        /// <summary>
        /// Bubble hits so far; once it reaches mSecretHitCountToLeave, B returns to the title
        /// screen and the HUD shows the exit prompt.
        /// </summary>
        protected int mScretHitCount;
        protected int mSecretHitCountToLeave;

        protected TGUIManager mGuiManager;
        protected TPurchaseMenu mPurchaseMenu;

        /// <summary>
        /// mIsSleeping marks the pause phase, with mSleepTime counting down from mMaxSleepTime;
        /// mIsDancing makes the dance-and-bubble burst happen once per pause.
        /// </summary>
        protected bool mIsSleeping;
        protected float mSleepTime;
        protected bool mIsDancing;
        protected int mTalkIndex;

        /// <summary>
        /// Lines chosen at random for the bubbles; the embedded newlines break each one into lines
        /// for centred drawing.
        /// </summary>
        private static string[] sTalkBubbles = 
        {
            "I cannot believe it! \nThis game is just \n240 MS points!",
            "Enjoy the 11 classical \nwinter songs!",
            "I can play snowball \nwithout freezing \nmy hands!",
            "Look at the flashing \nlights! Wonderful!",
            "I will ask my friends \nto come and play \nsnowball fight together.",
            "I just unlocked \na new item!",
            "My rank is the highest \nin survival mode!",
            "I love the snowflakes...\ndropping slowly \nfrom the sky...",
            "Start a match and play \nwith us now!",
            "I just ate a \nchicken in the fight...\ntotally full now.",
            "I think my parents \nwill like this game too.",
            "My sweetheart laughed \nwhen I was knocked \ndown...",
            "3 Vs 1 is exciting \nin multiplayer mode.",
            "I think the title screen \nis a screensaver.",
            "So many powerful \nplayers in arcade mode!",
            "Owe me a meal \nif you lose in \nour snowball fight!",
            "Hey target me! \nLet me show you \nmy dodge skill!",
            "I love the music! \nLet's sing together...\nLaLaLa...",
            "Where are you man? \nWe need you \nin our team!",
            "The heart-shaped snow \nis so romantic!",
            "Have you played the \nsurvival mode? My best \ntime is 15 minutes.",
            "I will hold a competition\nin my birthday party \non next week.",
            "I cannot take a rest... \nuntil you stop shooting.",
            "Thank you for \nsupporting Xbox Live \nIndie Games!",
            "I can throw 10 \nsnowballs in 3 seconds. \nCome and see!",
            "Try the screensaver\nmode! So many settings\nfor customization.",
            "Please rate my pose \nafter leaving the game!",
            "We are going to play\nBowling Game \nnext year!",
            "Frostbyte Studio has \na facebook group!",
            "Frostbyte Studio also \ngot a twitter account!",
            "Your support will make \nour next game better!",
            "Don't shoot my head!",
            "Would you like \nto play tennis?",
        };
        #endregion

        #region State Methods

        /// <summary>
        /// Leaves mGameWorld null, so SetupScene builds and sets up a new world.
        /// </summary>
        public TSecretState()
        {
        }

        /// <summary>
        /// Reuses a world that already exists; SetupScene then skips creating one but still clears
        /// its characters.
        /// </summary>
        public TSecretState(TGameWorld gameWorld)
        {
            mGameWorld = gameWorld;
        }

        public override void OnEnter( TGameStateManager gameStateManager )
        {
            base.OnEnter( gameStateManager );

            // Lowered shadow height for this scene; OnExit sets it back to 0.168.
            TStatics.sShadowHeight = 0.02f;

            // Resources must load first, because SetupGUI registers mSkin and the scene and input
            // code rely on the bubble manager and ring effector.
            LoadResources();

            SetupScene();

            SetupGUI();

            mCursor = TStatics.sVCenter;

            TStatics.PlayRandomMusic( this.BaseGame );

            IsGameStarted = true;
        }

        public override void OnExit()
        {
            base.OnExit();
            TStatics.sShadowHeight = 0.168f;
        }

        /// <summary>
        /// In trial mode the scene ends after ten hits, whatever the exit threshold is.
        /// </summary>
        private bool IsTrialModeEnd()
        {
            return Guide.IsTrialMode && mScretHitCount >= 10;
        }

        public override void Update( float dt )
        {
            base.Update( dt );

            // The whole update is gated on the base class allowing input; while the trial limit is
            // reached, only the GUI updates, so characters, world and bubbles stay frozen.
            if( CanInput() == true )
            {
                if( IsTrialModeEnd() == true )
                {
                    if( mPurchaseMenu.IsActive == false )
                    {
                        // Activates the purchase menu once and pauses the game; later frames only
                        // feed it GUI updates.
                        mPurchaseMenu.Activate();
                        IsGamePaused = true;
                    }
                    mGuiManager.Update( dt );
                }
                else
                {
                    // When the trial condition no longer holds while the menu is still active, the
                    // pause is lifted and play goes on.
                    if( mPurchaseMenu.IsActive == true )
                    {
                        IsGamePaused = false;
                    }

                    ProcessInput( dt );
                    CheckGameEnd();

                    UpdateCharacters( dt );
                    mGameWorld.Update( dt );
                    mRingEffector.Update( dt );
                    mTalkBubbleManager.Update( dt );
                }
            }
        }

        public override void Draw( float dt )
        {
            base.Draw( dt );

            mGameWorld.Draw( dt );
        }

        public override void DrawInterface( float dt )
        {
            base.DrawInterface( dt );

            SpriteBatch spriteBatch = BaseGame.SpriteBatch;

            spriteBatch.Begin();
            
            //--BEGIN INTERFACE

            Vector2 buttonPosition = new Vector2( 1100, 600 );
            // HUD coordinates assume a 1280x720 screen, the same bounds used to clamp the cursor.
            TGUIHelper.DrawButtonInstruction( spriteBatch, mSkin, mFont, ref buttonPosition, TRects.TButtonRectType.RT, "Shoot" );

            buttonPosition.X -= 50;
            spriteBatch.Draw( mSkin, buttonPosition, TRects.sButtonRect[(int)TRects.TButtonRectType.RB], Color.White );

            // Same condition as the B check in ProcessGamepadInput, so the exit prompt shows
            // exactly when B works.
            if( mScretHitCount >= mSecretHitCountToLeave )
            {
                buttonPosition.X -= 120;
                TGUIHelper.DrawButtonInstruction( spriteBatch, mSkin, mFont, ref buttonPosition, TRects.TButtonRectType.B, "Exit" );
            }

            Vector2 levelPos = new Vector2( 308, 600 );
            spriteBatch.Draw( mSkin, levelPos, TRects.sRect[(int)TRects.TRectType.Total], Color.White );

            Color beginColor = Color.SkyBlue;
            Color endColor = Color.Orange;

            // Below the threshold the number blends sky blue to orange by progress; for example,
            // 25 hits against a threshold of 50 gives 0.5.
            float value = (float)mScretHitCount / (float)mSecretHitCountToLeave;
            // From the threshold on the counter blends orange to yellow over the next 100 hits,
            // e.g. 50 hits beyond the threshold gives 0.5, and 100 or more stays at full yellow.
            // With a threshold of 0 this also replaces the fraction's division by zero.
            if( mScretHitCount >= mSecretHitCountToLeave )
            {
                beginColor = endColor;
                endColor = Color.Yellow;
                value = ( mScretHitCount - mSecretHitCountToLeave ) / 100.0f;
                if( value > 1.0f ) value = 1.0f;
            }

            TGUIHelper.DrawNumber( spriteBatch, mSkin, mScretHitCount, 368, 600, Color.Lerp( beginColor, endColor, value ) );

            mTalkBubbleManager.Draw( spriteBatch );

            mRingEffector.Draw( spriteBatch );

            spriteBatch.Draw( mSkin, new Vector2( 128, 590 ), TRects.sRect[(int)TRects.TRectType.Logo], Color.White );

            // The origin (16, 16) is the texture point placed at mCursor, drawn at half size.
            spriteBatch.Draw( mIsInSight == true ? mTargetInSightSkin : mTargetSkin, mCursor, null, Color.White, 0.0f, new Vector2( 16, 16 ), 0.5f, SpriteEffects.None, 0.0f );


            //--END INTERFACE
            spriteBatch.End();

            // The purchase popup is drawn after the sprite batch ends, under the same condition
            // that freezes Update.
            if( IsTrialModeEnd() == true )
            {
                mGuiManager.DrawPopup( dt );
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// Load important items
        /// </summary>
        private void LoadResources()
        {
            TBaseGame baseGame = BaseGame;

            ContentManager contentManager = baseGame.Content;

            // load shared resources
            mFont = contentManager.Load<SpriteFont>( "Arial" );
            mSkin = contentManager.Load<Texture2D>( "Texture/AvatarSnowWar_GUI_export" );
            mTitleSkin = contentManager.Load<Texture2D>( "Texture/ASW_GUI_titles" );
            mInGameSkin = contentManager.Load<Texture2D>( "Texture/AvatarSnowWar_inGame_export" );
            mItemSkin = contentManager.Load<Texture2D>( "Texture/ASW_icons_export" );
            mTargetSkin = contentManager.Load<Texture2D>( "Texture/Target" );
            mTargetInSightSkin = contentManager.Load<Texture2D>( "Texture/TargetInSight" );

            // Ring effect used as shot feedback and tinted aquamarine.
            mRingEffector = new TRingEffector( contentManager.Load<Texture2D>( "Texture/Ring" ), false );
            mRingEffector.DrawColor = Color.Aquamarine;

            // Shows the loading screen with the title texture while the rest of the setup runs.
            TTitleState.DrawLoadingScreen( baseGame, mTitleSkin );


            mTalkBubbleManager = new TTalkBubbleManager( mSkin, mFont );
        }

        private void SetupScene()
        {
            TBaseGame baseGame = BaseGame;

            mCameraPosition = new Vector3( -4.66f, 2.0f, 25.32f );
            // Camera at a fixed position, aimed at (0, 3, 0).
            mCamera = new TTargetCamera( mCameraPosition,
                                         new Vector3( 0.0f, 3.0f, 0.0f ) );
            baseGame.SetCamera( mCamera );
            mCamera.PositionBlendRatio = TStatics.sCameraPositionBlendRatio;

            Viewport viewPort = baseGame.Viewport;
            mCamera.SetFOV( MathHelper.PiOver4, viewPort.AspectRatio,
                                TStatics.sNearPlaneDistance, TStatics.sFarPlaneDistance );

            // create the world
            if( mGameWorld == null )
            {
                mGameWorld = new TGameWorld( baseGame );
                mGameWorld.SetupScene();
            }

            // Clears any characters a reused world already held, so only this scene's six remain.
            mGameWorld.RemoveAllCharacters();

            mStartPosition = new Vector3( 4.1f, 0.0f, 18.6f );
            mEndPosition = new Vector3( -10.69f, 0.0f, 14.8f );
            // The length is taken before normalising: (4.1, 0, 18.6) to (-10.69, 0, 14.8) is
            // (-14.79, 0, -3.8), about 15.27 units, which gives spacing of about 2.55 for six
            // characters.
            mMoveDirection = mEndPosition - mStartPosition;
            mTotalDistance = mMoveDirection.Length();
            mMoveDirection.Normalize();

            mNumberOfCharacters = 6;
            float intervalDistance = mTotalDistance / mNumberOfCharacters;

            Vector2 position = Vector2.Zero;

            for( int i = 0; i < mNumberOfCharacters; i++ )
            {
                // Character i goes (i + 1) spacings back from the end along the path, so i = 0
                // starts about 2.55 units short of the end and i = 5 lands on the start; the
                // Vector2 Y holds the world Z.
                position.X = mEndPosition.X - mMoveDirection.X * (i + 1) * intervalDistance;
                position.Y = mEndPosition.Z - mMoveDirection.Z * (i + 1) * intervalDistance;
                TCharacter character = mGameWorld.CreateCharacter( position, 0, i );

                mCharacters.Add( character );
            }

            mLeftMostIndex = 0;
            // The first arrival will be index 0, the character nearest the end.
            mLeftMostCharacter = mCharacters[ mLeftMostIndex ];
        }

        /// <summary>
        /// Builds an avatar with a random appearance.
        /// </summary>
        private TAvatarEntity CreateAvatar()
        {
            return CreateAvatar( AvatarDescription.CreateRandom() );
        }

        private TAvatarEntity CreateAvatar( AvatarDescription description )
        {
            TBaseGame baseGame = BaseGame;
            // The avatar entity is attached to a new unnamed scene node and then configured
            // through TCharacter.SetupAvatarEntity.
            TAvatarEntity avatarCharacter = new TAvatarEntity( baseGame.Content,
                                                                description, baseGame.LineManager );

            TSceneNode node = new TSceneNode( "" );
            node.AddEntity( avatarCharacter );

            TCharacter.SetupAvatarEntity( avatarCharacter );

            return avatarCharacter;
        }

        private void SetupGUI()
        {
            TBaseGame baseGame = BaseGame;

            // GUI manager with its own font and the main skin; the rects registered below give the
            // button and backdrop images that the purchase menu is built on.
            mGuiManager = new TGUIManager( baseGame );
            mGuiManager.LoadFont( baseGame.Content.Load< SpriteFont >( "GUI" ) );
            mGuiManager.AddSkin( mSkin );

            TGUIHelper.AddRect( mGuiManager, TRects.TRectType.Button );
            TGUIHelper.AddRect( mGuiManager, TRects.TRectType.FocusedButton );
            TGUIHelper.AddRect( mGuiManager, TRects.TRectType.MiddleButton );
            TGUIHelper.AddRect( mGuiManager, TRects.TRectType.FocusedMiddleButton );
            TGUIHelper.AddRect( mGuiManager, TRects.TRectType.LargeButton );
            TGUIHelper.AddRect( mGuiManager, TRects.TRectType.FocusedLargeButton );
            TGUIHelper.AddRect( mGuiManager, TRects.TRectType.SemiWhite );
            TGUIHelper.AddRect( mGuiManager, TRects.TRectType.White );

            mPurchaseMenu = new TPurchaseMenu( mGuiManager, this );
        }

        private void ProcessInput( float dt )
        {
            TInputManager inputManager = BaseGame.InputManager;

            ProcessKeyboardInput( inputManager, dt );
            ProcessGamepadInput( inputManager, dt );
        }

        private void ProcessKeyboardInput( TInputManager inputManager, float dt )
        {
        }

        private void ProcessGamepadInput( TInputManager inputManager, float dt )
        {
            // B leaves only after the threshold is reached, matching the prompt drawn in
            // DrawInterface.
            if( mScretHitCount >= mSecretHitCountToLeave )
            {
                if( inputManager.HasButtonPressed( TStatics.sPlayerIndex, Buttons.B ) )
                {
                    SetActiveGameState( new TTitleState() );
                }
            }

            // At full deflection the cursor moves 10 pixels per frame, not scaled by dt; Y is
            // subtracted because stick-up is positive while screen Y grows downward.
            Vector2 direction = inputManager.GetGamePadState( (int)TStatics.sPlayerIndex ).ThumbSticks.Left;
            float speed = 10.0f;
            mCursor.X += direction.X * speed;
            mCursor.Y -= direction.Y * speed;

            mCursor.X = MathHelper.Clamp( mCursor.X, 0, 1280.0f );
            mCursor.Y = MathHelper.Clamp( mCursor.Y, 0, 720.0f );

            // Hit-tested every frame so the cursor texture can change, and the same result is used
            // if a shot is fired.
            int hitIndex = mTalkBubbleManager.GetHitBubble( ref mCursor );
            
            mIsInSight = hitIndex == -1 ? false : true;

            if( inputManager.HasButtonPressed( TStatics.sPlayerIndex, Buttons.RightShoulder ) ||
                inputManager.HasButtonPressed( TStatics.sPlayerIndex, Buttons.RightTrigger ) )
            {
                // A ring appears at the cursor on every shot, hit or miss.
                mRingEffector.AddRing( (int)mCursor.X, (int)mCursor.Y );

                if( hitIndex != -1 )
                {
                    mTalkBubbleManager.RemoveBubble( hitIndex );

                    // The cursor's screen point, with a Z of -10, is turned into a world point so
                    // the explosion and sound appear where the bubble was seen.
                    Vector3 targetPosition = Vector3.Zero;
                    targetPosition.X = mCursor.X;
                    targetPosition.Y = mCursor.Y;
                    targetPosition.Z = -10;

                    TCamera camera = BaseGame.ActiveCamera;
                    Viewport viewport = BaseGame.Viewport;

                    Matrix worldView = Matrix.Identity;
                    Matrix view = camera.View;
                    Matrix projection = camera.Projection;
                    Vector3 newPosition = Burst.System.THelper.UnprojectEx( ref viewport, ref targetPosition,
                                                                            ref projection, ref view, ref worldView );

                    Vector3 dir = newPosition - camera.Position;

                    // Pushes the point 10 units further along the ray from the camera; the
                    // zero-length check avoids normalising a zero vector.
                    if( dir.LengthSquared() > 0 )
                    {
                        dir.Normalize();

                        float offset = 10.0f;

                        newPosition.X += dir.X * offset;
                        newPosition.Y += dir.Y * offset;
                        newPosition.Z += dir.Z * offset;
                    }

                    mGameWorld.ParticleEffectManager.AddSnowballLargeExplodeEffect( ref newPosition );

                    mScretHitCount++;

                    TAudioHelper.PlayCue3D( TAudioHelper.TCue3DType.SnowballHit,
                                            ref newPosition );

                    // Equality means the win cue plays only on the hit that reaches 100; the same
                    // count switches every bubble to the fixed message.
                    if( mScretHitCount == 100 )
                    {
                        // win
                        TAudioHelper.PlayCue2D( TAudioHelper.TCue2DType.Win );
                    }
                }
            }
        }

        private void CheckGameEnd()
        {
        }

        // additional functions
        private void SetCharacterDance( TCharacter character )
        {
            int offset = 23;
            int numberOfDances = 12;

            // Next's upper bound is exclusive, so this picks animation ids 23 to 34.
            int dance = THelper.sRandom.Next( 0, numberOfDances ) + offset;

            TStatics.SetAvatarAnimation( character.AvatarEntity, dance );
        }

        /// <summary>
        /// Alternates two phases: walking until the front character reaches the end, then a pause
        /// of mMaxSleepTime seconds before walking resumes.
        /// </summary>
        private void UpdateCharacters( float dt )
        {
            if( mIsSleeping == true )
            {
                mSleepTime -= dt;

                // Fires once per pause, after 0.8 seconds, when mSleepTime falls below 4.2 with
                // the default of 5.
                if( mIsDancing == false && mSleepTime < ( mMaxSleepTime - 0.8f ) )
                {
                    mIsDancing = true;

                    // after a short sleep
                    // start the dance

                    int indexToSkip = mLeftMostIndex - 1;
                    int maxn = mNumberOfCharacters - 1;
                    if( indexToSkip < 0 )
                    {
                        indexToSkip = maxn;
                    }
                    else if( indexToSkip > maxn )
                    {
                        indexToSkip = 0;
                    }

                    for( int i = 0; i < mCharacters.Count; i++ )
                    {
                        SetCharacterDance( mCharacters[ i ] );

                        if( i != indexToSkip )
                        {
                            if( mScretHitCount == 100 )
                            {
                                AddBubble( mCharacters[ i ], "Enter PROMO_CODE \nin Gamerbots to get\n500,000GP!" );
                            }
                            else
                            {
                                // Next(0, Length) already yields a valid index.
                                int index = THelper.sRandom.Next( 0, sTalkBubbles.Length );

                                if( index >= sTalkBubbles.Length )
                                {
                                    index = sTalkBubbles.Length - 1;
                                }

                                AddBubble( mCharacters[ i ], sTalkBubbles[ index ] );
                            }

                            if( mTalkIndex > sTalkBubbles.Length - 1 )
                            {
                                mTalkIndex = 0;
                            }
                        }
                    }
                }

                // Once the countdown ends, the next frame takes the walking branch again.
                if( mSleepTime <= 0 )
                {
                    mIsSleeping = false;
                    mIsDancing = false;
                }
            }
            else
            {
                // Only the front character's arrival is checked, because all characters move
                // together; the distance uses X and Z only, and the 0.01 squared threshold means
                // within 0.1 units.
                Vector3 departPosition = mLeftMostCharacter.WorldObject.SceneNode.Position;
                Vector3 diff = departPosition - mEndPosition;
                diff.Y = 0;

                // there is floating point error
                // so a threshold is put here
                if( diff.LengthSquared() < 0.01f )
                {
                    // sleep for 5 seconds

                    mIsSleeping = true;
                    mSleepTime = mMaxSleepTime;

                    // As the line moves as one, the arriving character drops in at the back,
                    // roughly one spacing behind the last walker.
                    mLeftMostCharacter.WorldObject.SetPosition( ref mStartPosition );

                    // change its avatar appearance
                    mLeftMostCharacter.AvatarEntity.Description = AvatarDescription.CreateRandom();

                    mLeftMostIndex++;
                    if( mLeftMostIndex >= mCharacters.Count ) mLeftMostIndex = 0;
                    mLeftMostCharacter = mCharacters[ mLeftMostIndex ];

                    Vector3 viewerPosition = BaseGame.ActiveCamera.Position;

                    // Every character stops and turns toward the camera for the pause; if a
                    // character is at the camera position, no direction exists and it faces yaw
                    // Pi.
                    for( int i = 0; i < mCharacters.Count; i++ )
                    {
                        mCharacters[ i ].Idle();

                        TCharacter target = mCharacters[ i ];

                        Vector3 dir = viewerPosition - target.WorldObject.Position;
                        if( dir.LengthSquared() > 0 )
                        {
                            dir.Normalize();
                            target.TargetYaw = THelper.GetYawFromDirection( ref dir );
                        }
                        else
                        {
                            target.TargetYaw = MathHelper.Pi;
                        }
                    }
                }
                else
                {
                    for( int i = 0; i < mCharacters.Count; i++ )
                    {
                        // Each frame every character is moved along the same ground direction,
                        // keeping the spacing.
                        mCharacters[ i ].Move( mMoveDirection.X, mMoveDirection.Z );
                    }
                }
            }
        }

        /// <summary>
        /// Bubbles are anchored 0.1 above the character's height, which replaces the node's Y
        /// instead of adding to it, and are projected to screen space with an identity world
        /// matrix; the projected depth is dropped.
        /// </summary>
        public void AddBubble( TCharacter character, string text )
        {
            Vector3 position = character.WorldObject.SceneNode.Position;
            position.Y = character.Height + 0.1f;

            TCamera camera = BaseGame.ActiveCamera;

            Vector3 proj = BaseGame.Viewport.Project( position, camera.Projection, camera.View, Matrix.Identity );
            mTalkBubbleManager.AddBubble( new Vector2( proj.X, proj.Y ), text );
        }

        #endregion
    }

    /// <summary>
    /// One bubble in screen space; Extent is its half size for hit tests and the off-screen check,
    /// and Scale grows from 0 to 1 as it appears.
    /// </summary>
    class TTalkBubble
    {
        public Vector2 Position = new Vector2();
        public Vector2 Extent;
        public float RiseSpeed;
        public float Scale;
        public string Text;
    }
    class TTalkBubbleManager
    {
        protected Texture2D mSkin;
        protected SpriteFont mFont;

        /// <summary>
        /// Draw origin and half size of the bubble image; AddBubble copies it into each bubble's
        /// Extent.
        /// </summary>
        protected static Vector2 sBubbleCenter = new Vector2( 96.5f, 54.5f );

        protected List< TTalkBubble > mTalkBubbles = new List<TTalkBubble>();
        protected static Color sTextColor = Color.White;

        public TTalkBubbleManager( Texture2D skin, SpriteFont font )
        {
            mSkin = skin;
            mFont = font;
        }

        /// <summary>
        /// Scale grows 1.8 per second, so a bubble is fully grown in about 0.56 seconds; it rises
        /// RiseSpeed pixels per second and is dropped once its bottom edge passes above the screen.
        /// </summary>
        public void Update( float dt )
        {
            int i = 0;
            while( i < mTalkBubbles.Count )
            {
                if( mTalkBubbles[ i ].Scale < 1 )
                {
                    mTalkBubbles[ i ].Scale += dt * 1.8f;
                    if( mTalkBubbles[ i ].Scale > 1 ) mTalkBubbles[ i ].Scale = 1;
                }

                mTalkBubbles[ i ].Position.Y -= mTalkBubbles[ i ].RiseSpeed * dt;

                if( mTalkBubbles[ i ].Position.Y + mTalkBubbles[ i ].Extent.Y < 0 )
                {
                    // The index is not advanced after a removal, so the element shifted into slot
                    // i is not skipped.
                    mTalkBubbles.RemoveAt( i );
                }
                else
                {
                    i++;
                }
            }
        }

        public void Draw( SpriteBatch sb )
        {
            for( int i = 0; i < mTalkBubbles.Count; i++ )
            {
                // Source rect 18 is the bubble image, centred on Position and scaled while it
                // grows.
                sb.Draw( mSkin, mTalkBubbles[ i ].Position, TRects.sRect[ 18 ],
                         Color.White, 0, sBubbleCenter,
                         mTalkBubbles[ i ].Scale, SpriteEffects.None, 0 );

                // Text appears only at full size, 45 pixels above the bubble centre.
                if( mTalkBubbles[ i ].Scale >= 1 )
                {
                    Vector2 position = mTalkBubbles[ i ].Position;
                    position.Y -= 45;

                    TGUIHelper.DrawTextCentered( sb, mFont, mTalkBubbles[ i ].Text,
                                                 position, ref sTextColor, 1.0f, 0.5f );
                }
            }
        }

        public void AddBubble( Vector2 position, string text )
        {
            TTalkBubble bubble = new TTalkBubble();
            bubble.Position = position;
            // Rise speed is random between 50 and 150 pixels per second.
            bubble.RiseSpeed = (float)THelper.sRandom.NextDouble() * 100.0f + 50.0f;
            bubble.Text = text;
            bubble.Extent = sBubbleCenter;

            mTalkBubbles.Add( bubble );
        }

        /// <summary>
        /// Only fully grown bubbles can be hit, so text is always visible on a target; the bounds
        /// are strict, so edges miss. The first match in list order, the oldest bubble, wins, and
        /// -1 means no hit.
        /// </summary>
        public int GetHitBubble( ref Vector2 cursorPoint )
        {
            int index = -1;

            Vector2 tl = Vector2.Zero;
            Vector2 br = Vector2.Zero;

            for( int i = 0; i < mTalkBubbles.Count; i++ )
            {
                if( mTalkBubbles[ i ].Scale >= 1 )
                {
                    tl.X = mTalkBubbles[ i ].Position.X - mTalkBubbles[ i ].Extent.X;
                    tl.Y = mTalkBubbles[ i ].Position.Y - mTalkBubbles[ i ].Extent.Y;

                    br.X = mTalkBubbles[ i ].Position.X + mTalkBubbles[ i ].Extent.X;
                    br.Y = mTalkBubbles[ i ].Position.Y + mTalkBubbles[ i ].Extent.Y;

                    if( cursorPoint.X > tl.X && cursorPoint.Y > tl.Y &&
                        cursorPoint.X < br.X && cursorPoint.Y < br.Y )
                    {
                        return i;
                    }
                }
            }

            return index;
        }

        public void RemoveBubble( int index )
        {
            // The index must be valid; ProcessInput passes one from GetHitBubble in the same
            // frame, before any Update could remove entries.
            mTalkBubbles.RemoveAt( index );
        }
    }
}
