/*
 * Builds a popup with a thank-you message, a dark background and two buttons, Purchase and Back To
 * Title. It stays hidden until Activate adds the layout to the GUI manager's popups and shows and
 * focuses the button group. Purchase hands the pressing player's index to the base game, and the
 * other button switches to the title state. Deactivate removes every popup from the manager, not
 * only this one.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Burst.Game;
using Burst.GUI;
using SnowWar.GameState;

namespace SnowWar.Game
{
  class TPurchaseMenu
  {
    public TGUILayout Layout
    {
      get{ return mLayout; }
    }

    public TBlendButtonGroup ButtonGroup
    {
      get{ return mButtonGroup; }
    }

    public bool IsActive
    {
      get{ return mIsActive; }
    }

    public TPurchaseMenu( TGUIManager guiManager, TGameState gameState )
    {
      mGuiManager = guiManager;
      mGameState = gameState;

      Init();
    }

    private void Init()
    {
      mLayout = new TGUILayout( mGuiManager );

      // Background box size; centred on 640,360, a 400 by 258 box spans x 440 to 840 and y 231 to
      // 489.
      int width = 400;
      int height = 258;
      Point point = new Point( 480, 360 );

      // 選択メニュー情報を初期化
      TBlendButtonGroup group = new TBlendButtonGroup( mGuiManager, point );

      mLayout.AddButtonGroup( group );

      // 確認メッセージ
      string comfirmMessage = "Nice play!\nThank you for your support!\n(Just 240 MS points!)";
      Vector2 size = mGuiManager.Font.MeasureString( comfirmMessage );
      // Centred horizontally on 640 and raised above the middle: height / 3 is 86 in integer
      // division, so the text's centre sits at y = 360 - 86 + 25 = 299.
      mLayout.AddText( comfirmMessage, new Vector2( 640 - size.X / 2, 360 - size.Y / 2 - height / 3 + 25.0f ), Color.White, TGUILayout.TTextEffect.Shadowed ); 

      // 背景
      TBackgroundImage image;
      image = new TBackgroundImage( TRects.sRect[( int )TRects.TRectType.WhiteSnow], new Rectangle( 640 - width / 2, 360 - height / 2, width, height ), Color.Black );
      group.AddBackgroundImage( image );


      group.EndPoint = point;

      group.SetSrcRect( TRects.TRectType.LargeButton.ToString() );
      group.SetFocusedSrcRect( TRects.TRectType.FocusedLargeButton.ToString() );
      group.ButtonMargin = new Point( 0, 3 );

      group.StartAlpha = 0.0f;
      group.EndAlpha = 1.0f;
      group.CanMoveToNextGroupByOppoDirection = false;
      
      // 選択肢ボタンを作成
      group.CreateButtons( sButtonNames );


      mButtonGroup = group;

      group.IsVisible = false;

      // Handlers are bound by button position, in the order of sButtonNames, so reordering that
      // array swaps what the buttons do.
      int index = 0;
      TButton button = group.GetButton( index++ );
      button.PressEvent += OnPurchasePressed;

      button = group.GetButton( index++ );
      button.PressEvent += OnBackToTitlePressed;
    }

    private void OnPurchasePressed( TButton button, PlayerIndex playerIndex )
    {
      mGameState.BaseGame.Purchase( playerIndex );
    }

    private void OnBackToTitlePressed( TButton button, PlayerIndex playerIndex )
    {
      mGameState.SetActiveGameState( new TTitleState() );
    }

    public void Update( float dt )
    {
    }

    public void Draw( SpriteBatch sb )
    {
    }

    public void Activate()
    {
      mIsActive = true;

      mGuiManager.AddPopupLayout( mLayout );
      mButtonGroup.Activate();
      mButtonGroup.IsVisible = true;

      mLayout.Focus();
    }

    public void Deactivate()
    {
      mIsActive = false;

      // Clears every popup layout, so any other popup open at the same time closes too.
      mGuiManager.RemoveAllPopup();
    }

    private bool mIsActive;

    private TGameState mGameState;
    private TGUIManager mGuiManager;
    
    private TGUILayout mLayout;
    private TBlendButtonGroup mButtonGroup;
    
    private static readonly string[] sButtonNames =
    {
      "Purchase",
      "Back To Title"
    };
  }
}
