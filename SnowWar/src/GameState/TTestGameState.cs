/*
 * Sets up a test match. On entry it loads a font and three GUI textures, then builds the camera,
 * the game world and four characters, two on each team, with the first driven by player one's
 * controller. Each update runs the base state, a keyboard toggle, the player controllers, the AI
 * team controller and then the world, in that order. The interface pass draws debug text about the
 * player's character and the character info panel.
 */
using System.Collections.Generic;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Burst.Graphics;
using Burst.Scene;
using Burst.Game;

namespace SnowWar.GameState
{
  using SnowWar.Game;


  class TTestGameState : TGameState
  {
    public override void OnEnter( TGameStateManager gameStateManager )
    {
      base.OnEnter( gameStateManager );

      // Resources load before the scene because SetupScene hands the font and textures to the
      // character info renderer.
      LoadResources();

      SetupScene();

      base.IsGameStarted = true;
    }

    public override void OnExit()
    {
      base.OnExit();
    }

    public override void Update( float dt )
    {
      base.Update( dt );

      ProcessInput( dt );

      TInputManager inputManager = base.BaseGame.InputManager;
      for ( int i =0; i < mPlayerControllers.Count; ++i )
      {
        mPlayerControllers[i].ProcessInput( inputManager, dt );
      }

      mAITeamController.Update( dt );

      mGameWorld.Update( dt );
    }

    public override void Draw( float dt )
    {
      base.Draw( dt );
      
      mGameWorld.Draw( dt );

    }

    public override void DrawInterface( float dt )
    {
      base.DrawInterface( dt );

      SpriteBatch spriteBatch = base.BaseGame.SpriteBatch;
      spriteBatch.Begin();

      if ( dt != 0.0f )
      {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append( "\nTarget Yaw: " ).Append( mCharacter.TargetYaw );
        stringBuilder.Append( "\nState: " ).Append( mCharacter.State );

        spriteBatch.DrawString( mFont, stringBuilder, new Vector2( 10.0f, 10.0f ), Color.Orange );
      }

      // The info panel draws inside the same sprite batch, after the debug text.
      mCharacterInfoRenderer.Draw( spriteBatch, dt );

      spriteBatch.End();
    }

    private void LoadResources()
    {
      TBaseGame game = base.BaseGame;

      ContentManager contentManager = game.ContentManager;
      mFont = contentManager.Load<SpriteFont>( "Arial" );
      mSkin = contentManager.Load<Texture2D>( "Texture/AvatarSnowWar_GUI_export" );
      mInGameSkin = contentManager.Load<Texture2D>( "Texture/AvatarSnowWar_inGame_export" );
      mItemSkin = contentManager.Load<Texture2D>( "Texture/ASW_icons_export" );

    }
    private void SetupScene()
    {
      TBaseGame game = base.BaseGame;
      
      // カメラの設定 
      // mCamera 
      {
        mCamera = new TTargetCamera( new Vector3( 0.0f, 9.24f, 16.0f ), new Vector3( 0.0f, -0.3f, 1.3f ) );

        base.BaseGame.SetCamera( mCamera );

        Viewport viewport = game.Viewport;
        // A 45 degree field of view at the viewport's aspect ratio.
        mCamera.SetFOV( MathHelper.PiOver4, viewport.AspectRatio, TStatics.sNearPlaneDistance, TStatics.sFarPlaneDistance );
      }

      mGameWorld = new TGameWorld( game );
      mGameWorld.SetupScene();

      mGameWorld.ItemIndexToAddItem = 1;
      mAITeamController = new TAITeamController( mGameWorld );

      mCharacterInfoRenderer = new TCharacterInfoRenderer( mGameWorld, mFont, mSkin, mInGameSkin, mItemSkin );

      // Team 0 starts at z = 3 and team 1 at z = -3; characterIndex increases with each character,
      // giving indices 0 to 3.
      int teamNumber = 0;
      int characterIndex = 0;
      mCharacter = mGameWorld.CreateCharacter( new Vector2( 0.0f, 3.0f ), teamNumber, characterIndex++ );
      // Only this first character gets a player controller; the other three get none from this
      // state.
      mPlayerControllers.Add( new TPlayerController( mCharacter, PlayerIndex.One ) );
      mCharacter.Name = "ABCDEFGHKKKLMNOP";


      TCharacter character = mGameWorld.CreateCharacter( new Vector2( 3.0f, 3.0f ), teamNumber, characterIndex++ );
      character.Name = "Character 2";

      character = mGameWorld.CreateCharacter( new Vector2( 3.0f, -3.0f ), 1, characterIndex++ );
      character.Name = "Character 3";

      character = mGameWorld.CreateCharacter( new Vector2( -3.0f, -3.0f ), 1, characterIndex++ );
      character.Name = "Character 4";
      // Called after all four characters exist, so it runs with the full roster in the world.
      mGameWorld.AssignCharacterTargets();

    }

    private void ProcessInput( float dt )
    {
      TInputManager inputManager = base.BaseGame.InputManager;

      ProcessKeyboardInput( inputManager, dt );

    }

    private void ProcessKeyboardInput( TInputManager inputManager, float dt )
    {
      TRenderManager renderManager = base.BaseGame.RenderManager;

      // Each H press flips HDR rendering on or off.
      if ( inputManager.HasKeyPressed( Keys.H ) )
      {
        renderManager.IsHDREnabled = !renderManager.IsHDREnabled;
      }
    }

    /// <summary>
    /// Run each frame before the AI and the world, so player input reaches the characters before
    /// the world update.
    /// </summary>
    private List<TPlayerController> mPlayerControllers = new List<TPlayerController>();

    private TTargetCamera mCamera;

    private SpriteFont mFont;
    private Texture2D mSkin;
    private Texture2D mInGameSkin;
    private Texture2D mItemSkin;

    private TGameWorld mGameWorld;
    private TCharacter mCharacter;

    private TCharacterInfoRenderer mCharacterInfoRenderer;

    private TAITeamController mAITeamController;
  }
}
