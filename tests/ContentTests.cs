/*
 * Loads every asset listed in assets.txt in the output Content folder through the game's
 * ContentManager, using each line to choose the load type. It then loads one effect through a path
 * with a doubled separator. Finally it checks that every TAnimationState name except TypeCount has
 * an entry under Animation in that list.
 */
using System;
using System.IO;
using System.Linq;
using Burst.Avatar;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using SnowWar.Game;
using Xunit;

namespace SnowWar.Tests
{
    /// <summary>
    /// The placeholder content written by tools/ContentGen into the output Content folder, loaded
    /// through the program's own ContentManager.
    /// </summary>
    [Collection("Game")]
    public class ContentTests
    {
        private readonly TGameFixture mFixture;

        public ContentTests(TGameFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void EveryGeneratedAssetLoads()
        {
            string root = Path.Combine(AppContext.BaseDirectory, "Content");
            // Each line is split on spaces: the first word names the type and the second gives the
            // asset path.
            string[][] assets = File.ReadAllLines(Path.Combine(root, "assets.txt")).Select(l => l.Split(' ')).ToArray();
            // The list is read before the switch to the game's thread, and the loads run there.
            mFixture.Invoke(game =>
            {
                ContentManager content = game.Content;
                foreach (string[] asset in assets)
                {
                    // A type word the switch does not know gives null, so the assertion below
                    // fails for that line instead of skipping it.
                    object loaded = asset[0] switch
                    {
                        "Texture2D" => content.Load<Texture2D>(asset[1]),
                        "TextureCube" => content.Load<TextureCube>(asset[1]),
                        "SpriteFont" => content.Load<SpriteFont>(asset[1]),
                        "Model" => content.Load<Model>(asset[1]),
                        "Effect" => content.Load<Effect>(asset[1]),
                        "SoundEffect" => content.Load<SoundEffect>(asset[1]),
                        "Song" => content.Load<Song>(asset[1]),
                        "AvatarAnimationEx" => content.Load<AvatarAnimationEx>(asset[1]),
                        _ => null,
                    };
                    // The message names the type and path of the asset that failed.
                    Assert.True(loaded != null, asset[0] + " " + asset[1]);
                }

                // The engine loads two effects with a doubled separator.
                Assert.NotNull(content.Load<Effect>("Effect//Billboard"));
            });
            // Every clip TCharacter can ask for by TAnimationState name is generated.
            foreach (string state in Enum.GetNames(typeof(TAnimationState)).Where(s => s != "TypeCount"))
                Assert.Contains(assets, a => a[1] == "Animation/" + state);
        }
    }
}
