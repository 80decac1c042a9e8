using System;
using Microsoft.Xna.Framework.GamerServices;
using Burst.Game;
using SnowWar.GameState;

namespace SnowWar
{
    /// <summary>
    /// SnowWar itself: adds the gamer services and starts at the logo, or at the test state named
    /// as the program's argument.
    /// </summary>
    public class MainGame : TBaseGame
    {
        public MainGame(string title)
        {
            Window.Title = title;
            Components.Add(new GamerServicesComponent(this));

            string[] lArgs = Environment.GetCommandLineArgs();
            GameStateManager.SetActiveGameState(CreateFirstState(lArgs.Length > 1 ? lArgs[1] : null));
        }

        /// <summary>
        /// Only the four test states can be named; anything else starts at the logo.
        /// </summary>
        internal static TGameState CreateFirstState(string name)
        {
            switch (name)
            {
                case "TTestGameState": return new TTestGameState();
                case "TTestModelState": return new TTestModelState();
                case "TestAnimationState": return new TestAnimationState();
                case "TTestPhyscisState": return new TTestPhyscisState();
                default: return new TLogoState();
            }
        }
    }
}
