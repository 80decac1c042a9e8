/*
 * Static math and utility helpers for yaw angles, turning toward a target yaw, rotation matrices
 * from directions, spherical-to-Cartesian positions, screen-to-world conversion, random offsets,
 * digit counts and signed-in gamer lookup. The GetYawFromDirection overloads and BlendYaw return
 * yaw wrapped into [0, 2π), and BlendYaw expects its inputs in that range. The class cannot be
 * instantiated, and sRandom is its only state.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;

namespace Burst
{
    namespace System
    {
        public sealed class THelper
        {

            private THelper()
            {

            }

            /// <summary>
            /// The result is Asin of -2(xz - wy), so it lies in [-π/2, π/2]. q should be unit
            /// length, since a value outside [-1, 1] makes Math.Asin return NaN.
            /// </summary>
            public static float GetYaw(ref Quaternion q)
            {
                float test = -2f * (q.X * q.Z - q.W * q.Y);

                return (float)Math.Asin(test);
            }

            /// <summary>
            /// A slightly lowered copy of direction serves as a temporary up that is not parallel
            /// to it. Right is their cross product, and up is then recomputed from right and
            /// direction. Forward is stored as given, so direction should be unit length.
            /// </summary>
            public static void GetRotationByDirection(ref Vector3 direction, out Matrix rotation)
            {
                rotation = Matrix.Identity;

                Vector3 up = new Vector3(direction.X, direction.Y - 0.01f, direction.Z);
                // Straight up or down that tilt stays parallel, so it tilts along Z as well.
                if (direction.X == 0 && direction.Z == 0)
                    up.Z -= 0.01f;

                up.Normalize();

                Vector3 right = Vector3.Cross(up, direction);
                right.Normalize();

                up = Vector3.Cross(right, direction);
                up.Normalize();

                rotation.Forward = direction;
                rotation.Up = up;
                rotation.Right = right;
            }

            /// <summary>
            /// Atan of x/z covers only half a turn, so π is added when z is not negative, then the
            /// sum is wrapped. Traced: (0,0,-1) gives 0, (-1,0,0) gives π/2, (0,0,1) gives π and
            /// (1,0,0) gives 3π/2. Zero x and z give NaN.
            /// </summary>
            public static float GetYawFromDirection(ref Vector3 direction)
            {
                float yaw = 0;

                yaw = (float)Math.Atan(direction.X / direction.Z);

                if (direction.Z >= 0)
                    yaw += MathHelper.Pi;

                if (yaw < 0)
                    yaw += MathHelper.TwoPi;
                else if (yaw >= MathHelper.TwoPi)
                    yaw -= MathHelper.TwoPi;

                return yaw;
            }

            /// <summary>
            /// Same mapping as the Vector3 overload, with Y in place of z.
            /// </summary>
            public static float GetYawFromDirection(ref Vector2 direction)
            {
                float yaw = 0;

                yaw = (float)Math.Atan(direction.X / direction.Y);

                // Pi is added for Y of +0 too: x / +0 is +infinity, x / -0 is -infinity.
                if (!float.IsNegative(direction.Y))
                    yaw += MathHelper.Pi;

                if (yaw < 0)
                    yaw += MathHelper.TwoPi;
                else if (yaw >= MathHelper.TwoPi)
                    yaw -= MathHelper.TwoPi;

                return yaw;
            }

			/// <summary>
			/// Same mapping again, taking x and z as separate values.
			/// </summary>
			public static float GetYawFromDirection(float x, float z)
			{
				float yaw = 0;

				yaw = (float)Math.Atan(x / z);

				// Pi is added for z of +0 too: x / +0 is +infinity, x / -0 is -infinity.
				if (!float.IsNegative(z))
					yaw += MathHelper.Pi;

				if (yaw < 0)
					yaw += MathHelper.TwoPi;
				else if (yaw >= MathHelper.TwoPi)
					yaw -= MathHelper.TwoPi;

				return yaw;
			}

            /// <summary>
            /// Steps yaw toward targetYaw the short way round, by at most angleDelta. With yaw 0.1
            /// and targetYaw 6.2, deltaYaw 6.1 wraps to about -0.18. An angleDelta of 0.05 then
            /// gives 0.05, while an angleDelta of 1 stops at the target: -0.08, wrapped to 6.2.
            /// </summary>
            public static float BlendYaw(float yaw, float targetYaw, float angleDelta)
            {

                float deltaYaw = targetYaw - yaw;

                if (deltaYaw > MathHelper.Pi)
                    deltaYaw -= MathHelper.TwoPi;
                else if (deltaYaw < -MathHelper.Pi)
                    deltaYaw += MathHelper.TwoPi;

                float newYaw = yaw;

                if (deltaYaw < 0)
                    newYaw = yaw - Math.Min(angleDelta, -deltaYaw);
                else if (deltaYaw > 0)
                    newYaw = yaw + Math.Min(angleDelta, deltaYaw);

                if (newYaw < 0)
                    newYaw += MathHelper.TwoPi;
                else if (newYaw >= MathHelper.TwoPi)
                    newYaw -= MathHelper.TwoPi;

                return newYaw;
            }

            /// <summary>
            /// Moves value by delta toward end, taking the direction from start and end rather than
            /// from value, and clamps at end. It returns true only when value passes end or start
            /// equals end. Landing exactly on end, as 0.5 plus 0.5 with end 1, returns false, and
            /// true comes on the next call.
            /// </summary>
            public static bool BlendFloat(ref float value, float start, float end, float delta)
            {
                bool b = false;

                if (end > start)
                {
                    value += delta;

                    if (value > end)
                    {
                        value = end;
                        b = true;
                    }
                }
                else if (start > end)
                {
                    value -= delta;

                    if (value < end)
                    {
                        value = end;
                        b = true;
                    }
                }
                else
                    b = true;


                return b;
            }

            /// <summary>
            /// sinTheta holds cos(phi), cosTheta sin(phi), sinPhi cos(theta) and cosPhi sin(theta),
            /// with the cosines negated for negative angles. So theta 0 gives (0, r, 0), and phi 0
            /// with theta π/2 gives (0, 0, r).
            /// </summary>
            public static Vector3 GetPositionFromSC(float r, float phi, float theta)
            {
                float sinTheta = (float)Math.Cos(phi);
                if (phi < 0)
                    sinTheta *= -1;

                float cosTheta = (float)Math.Sin(phi);

                float sinPhi = (float)Math.Cos(theta);
                if (theta < 0)
                    sinPhi *= -1;

                float cosPhi = (float)Math.Sin(theta);

                return new Vector3(r * cosPhi * cosTheta, r * sinPhi, r * cosPhi * sinTheta);
            }

            /// <summary>
            /// Shifts point so originPoint sits at zero, rotates it about rotationAxis and shifts
            /// it back; the axis should be unit length for a pure rotation.
            /// </summary>
            public static Vector3 RotateAroundPoint(ref Vector3 point, ref Vector3 originPoint, ref Vector3 rotationAxis, float radiansToRotate)
            {
                Vector3 rotatedPoint = point - originPoint;

                Matrix matrix = Matrix.CreateFromAxisAngle(rotationAxis, radiansToRotate);

                Vector3.Transform(ref rotatedPoint, ref matrix, out rotatedPoint);

                rotatedPoint.X += originPoint.X;
                rotatedPoint.Y += originPoint.Y;
                rotatedPoint.Z += originPoint.Z;

                return rotatedPoint;
            }

            /// <summary>
            /// Copies viewport and view so they can be passed by ref to the overload that does the
            /// work.
            /// </summary>
            public static void GetWorldPositionFromScreen(Viewport viewport, Matrix view, float fov, ref Vector3 position)
            {
                GetWorldPositionFromScreen(ref viewport, ref view, fov, ref position);

            }

            /// <summary>
            /// position enters as pixel X and Y with Z as the view-space depth, and leaves as a
            /// world position. Pixels map to [-1, 1] with Y flipped and X widened by the aspect
            /// ratio, then scale by tan(fov / 2) and by Z, so fov acts as the vertical angle. On
            /// 1280x720, pixel (1280, 360) gives viewX 1.78 and viewY 0 before scaling.
            /// </summary>
            public static void GetWorldPositionFromScreen(ref Viewport viewport, ref Matrix view, float fov, ref Vector3 position)
            {
                
                double viewX = (((position.X / viewport.Width) * 2) - 1) * viewport.AspectRatio;
                double viewY = 1 - ((position.Y / viewport.Height) * 2);

                double tan = Math.Tan(fov / 2);

                viewX *= tan;
                viewY *= tan;

          
                Vector3 viewPosition = new Vector3((float)viewX * position.Z, (float)viewY * position.Z, position.Z);

                Matrix invView = Matrix.Invert(view);

                position = Vector3.Transform(viewPosition, invView);
                
            }

            /// <summary>
            /// Maps the point into [-1, 1] with Y flipped, and depth into [0, 1] between MinDepth
            /// and MaxDepth. It then transforms the point by the inverse of world × view ×
            /// projection and divides by W.
            /// </summary>
            public static Vector3 UnprojectEx(ref Viewport viewport, ref Vector3 screenSpace, ref Matrix projection, ref Matrix view, ref Matrix world)
            {
                Vector4 vector = new Vector4(
                                    ((screenSpace.X - viewport.X) / viewport.Width) * 2f - 1f,
                                    -(((screenSpace.Y - viewport.Y) / viewport.Height) * 2f - 1f),
                                    (screenSpace.Z - viewport.MinDepth) / (viewport.MaxDepth - viewport.MinDepth),
                                    1);

                Vector4 vector2 = Vector4.Transform(vector, Matrix.Invert(Matrix.Multiply(Matrix.Multiply(world, view), projection)));

                Vector3 vector3 = new Vector3(vector2.X, vector2.Y, vector2.Z);

                return (vector3 / vector2.W);
            }

            /// <summary>
            /// Length is zeroed first because setting Capacity below the current Length throws.
            /// </summary>
            public static void ClearStringBuilder(StringBuilder builder)
            {
                builder.Length = 0;
                builder.Capacity = 0;
            }

            public static Random sRandom = new Random();

            /// <summary>
            /// Returns a value in [-0.5, 0.5) from the shared sRandom.
            /// </summary>
            public static float GetRandomHalf()
            {
                return (float)sRandom.NextDouble() - 0.5f;
            }

            /// <summary>
            /// Pushes the random value away from zero by minValue, giving [-0.5 - minValue,
            /// -minValue) or [minValue, 0.5 + minValue); a draw of exactly 0 goes to the positive
            /// side.
            /// </summary>
            public static float GetRandomHalf(float minValue)
            {
                float fRand = GetRandomHalf();

                if (fRand < 0)
                    fRand -= minValue;
                else
                    fRand += minValue;

                return fRand;
            }
            
            /// <summary>
            /// Integer division truncates toward zero, so -5 gives -2.
            /// </summary>
            public static int HalfInt(int value)
            {
                return value / 2;
            }

            /// <summary>
            /// The cast also truncates toward zero: 5.9 gives 2 and -5.9 gives -2.
            /// </summary>
            public static int HalfInt(float value)
            {
                return (int)(value / 2);
            }

            /// <summary>
            /// Screens are laid out in 1280x720 (HD) pixels, which is the back buffer's size, so
            /// an HD value is already a screen pixel.
            /// </summary>
            public static int ToScreenPixelHD(int value)
            {
                return value;
            }

            /// <summary>
            /// An HD y measured from the top of the screen, as a screen y.
            /// </summary>
            public static int ToScreenPixelHDTopBaseY(int value)
            {
                return ToScreenPixelHD(value);
            }

            /// <summary>
            /// Counts the decimal digits of the magnitude, with 0 counting as one: -12345 gives 5.
            /// Working in double lets int.MinValue be negated without overflow, and anything above
            /// 999,999,999 gives 10.
            /// </summary>
            public static int GetDigitCount(int valueInt)
            { 
                double dValue = valueInt;

                int cnt = 0;
                if (dValue < 0.0)
                    dValue = -dValue;

                if (dValue <= 9.0)
                    return cnt + 1;
                if (dValue <= 99.0)
                    return cnt + 2;
                if (dValue <= 999.0)
                    return cnt + 3;
                if (dValue <= 9999.0)
                    return cnt + 4;
                if (dValue <= 99999.0)
                    return cnt + 5;
                if (dValue <= 999999.0)
                    return cnt + 6;
                if (dValue <= 9999999.0)
                    return cnt + 7;
                if (dValue <= 99999999.0)
                    return cnt + 8;
                if (dValue <= 999999999.0)
                    return cnt + 9;

                return cnt + 10;
            }

            #region  Gamer 
            public static bool IsControllerSignedIn(PlayerIndex playerIndex)
            {
                bool ret = false;
                foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                {
                    if (signedInGamer.PlayerIndex == playerIndex)
                    {
                        ret = true;
                        break;
                    }
                }
                return ret;
            }

            /// <summary>
            /// Returns the first signed-in gamer on the given controller, or null if there is none.
            /// </summary>
            public static SignedInGamer GetSignedInGamer(PlayerIndex playerIndex)
            {
                SignedInGamer ret = null;
                foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                {
                    if (signedInGamer.PlayerIndex == playerIndex)
                    {
                        ret = signedInGamer;
                        break;
                    }
                }
                return ret;
            }
            #endregion
        }
    }
}
