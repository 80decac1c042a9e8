using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SnowWar.Game;

namespace SnowWar
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {            
#if !DEBUG
            try
            {
#endif
            using (MainGame game = new MainGame("SnowWar"))
            {
                game.Run();
            }
#if !DEBUG
            }
            catch (Exception e)
            {
                using (Burst.DebugGame game = new Burst.DebugGame(e))
                {
                    game.Run();
                }
            }
#endif
        }
    }
}
