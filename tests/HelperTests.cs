/*
 * Unit tests of THelper's geometry helpers and TObjectPool. They run directly, without the game
 * fixture.
 */
using System;
using Burst.System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace SnowWar.Tests
{
    /// <summary>
    /// The engine's helpers the characters and scenes rest on.
    /// </summary>
    public class HelperTests
    {
        /// <summary>
        /// Forward turned by yaw about Y, as characters face.
        /// </summary>
        private static Vector3 Facing(float yaw)
        {
            // XNA's Forward is -Z, so yaw 0 faces -Z.
            return Vector3.TransformNormal(Vector3.Forward, Matrix.CreateRotationY(yaw));
        }

        [Fact]
        public void YawFacesTheDirectionAlongXWhicheverZeroItsOtherAxisIs()
        {
            foreach (float x in new[] { 1.0f, -1.0f })
            {
                // Positive zero, negative zero and a tiny positive Z must each still give a yaw
                // facing ±X within 0.01.
                foreach (float z in new[] { 0.0f, -0.0f, 0.0005f })
                {
                    Vector2 flat = new Vector2(x, z);
                    Assert.True(Vector3.Distance(new Vector3(x, 0, 0), Facing(THelper.GetYawFromDirection(x, z))) < 0.01f, x + ", " + z);
                    // The ref Vector2 overload must agree with the two-float one.
                    Assert.True(Vector3.Distance(new Vector3(x, 0, 0), Facing(THelper.GetYawFromDirection(ref flat))) < 0.01f, x + ", " + z);
                }
            }
        }

        [Fact]
        public void RotationByDirectionStraightUpIsARotation()
        {
            Vector3 up = Vector3.Up;
            THelper.GetRotationByDirection(ref up, out Matrix rotation);
            // The result must turn Forward onto Up and have determinant 1, which means a rotation
            // with no scaling or mirroring.
            Assert.Equal(Vector3.Up, rotation.Forward);
            Assert.Equal(1.0f, rotation.Determinant(), 3);
        }

        [Fact]
        public void ScreenCornerMapsToTheEdgeOfTheFieldOfView()
        {
            Viewport viewport = new Viewport(0, 0, 1280, 720);
            // The right edge of the top row, passed with Z = 1, under an identity view and a
            // 90-degree field of view.
            Vector3 position = new Vector3(1280, 0, 1);
            THelper.GetWorldPositionFromScreen(viewport, Matrix.Identity, MathHelper.PiOver2, ref position);
            // tan(45 degrees) is 1: the right edge lies at the aspect ratio, the top at 1.
            Assert.Equal(1280.0f / 720.0f, position.X, 3);
            Assert.Equal(1.0f, position.Y, 3);
        }

        [Fact]
        public void AReusedObjectCountsAsActive()
        {
            TObjectPool<object> pool = new TObjectPool<object>();
            object first = pool.CreateObject();
            pool.RemoveObject(first);
            // Creating after a removal must hand back the removed object and move it from the free
            // count to the active count.
            Assert.Same(first, pool.CreateObject());
            Assert.Equal(1, pool.ActiveObjectCount);
            Assert.Equal(0, pool.FreeObjectCount);
        }
    }
}
