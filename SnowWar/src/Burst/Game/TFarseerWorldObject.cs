/*
 * Links a scene node to a 2D physics body: the body's X and Y map to the node's X and Z.
 * UpdateFromBody pulls the node toward the body on each call and copies the body's rotation as a
 * yaw. The SetPosition overloads move body and node together, while the velocity and impulse
 * methods act on the body alone.
 */
using Microsoft.Xna.Framework;
using Burst.Scene;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using Burst.Game;

namespace Burst.Game
{
  public class TFarseerWorldObject : TWorldObject
  {
    public Body Body
    {
      get{ return mBody; }
      set{ mBody = value; }
    }

    public Geom Geom
    {
      get{ return mGeom; }
      set{ mGeom = value; }
    }

    public int UserIndex
    {
      get{ return mUserIndex; }
      set{ mUserIndex = value; }
    }

    public bool IsUpdateRotationFromBody
    {
      get{ return mIsUpdateRotationFromBody; }
      set{ mIsUpdateRotationFromBody = value; }
    }

    public TFarseerWorldObject( uint worldID, TSceneNode sceneNode, Body body )
      : base( worldID, sceneNode )
    {
      mBody = body;
      // Starting from the body's rotation means UpdateFromBody touches the node's rotation only
      // after the body has turned.
      mLastRotation = body.Rotation;
    }

    public TFarseerWorldObject( uint worldID, TSceneNode sceneNode, Body body, Geom geom )
      : base( worldID, sceneNode )
    {
      mBody = body;
      mGeom = geom;
      mLastRotation = body.Rotation;
    }

    public override void UpdateFromBody( float dt )
    {
      if ( mSceneNode != null )
      {
        if ( mIsUpdateRotationFromBody && mBody.Rotation != mLastRotation )
        {
          // The body's angle is negated and used as yaw, so the node turns only about the vertical
          // axis.
          mSceneNode.Rotation = Matrix.CreateFromYawPitchRoll( -mBody.Rotation, 0.0f, 0.0f );
          mLastRotation = mBody.Rotation;
        }
        
        Vector3 position = mSceneNode.Position;
        
        Vector3 smoothedPosition = Vector3.Zero;
        // Each call moves the node halfway to the body: with the node at X = 0 and the body at X =
        // 2, successive calls give 1, 1.5, 1.75; the node's height is left as it is.
        smoothedPosition.X = position.X * 0.5f + mBody.Position.X * 0.5f;
        smoothedPosition.Y = position.Y;
        smoothedPosition.Z = position.Z * 0.5f + mBody.Position.Y * 0.5f;

        mSceneNode.Position = smoothedPosition;
      }
    }

    public override void AddForce( Vector3 force )
    {
    }

    public override void AddImpulse( Vector3 impulse )
    {
    }

    public override void Turn( Vector3 force )
    {
    }

    public override void Reset()
    {
    }

    public void SetPosition( float x, float z )
    {
      // Both are set together so the halfway smoothing in UpdateFromBody does not lag behind after
      // a jump.
      mBody.Position = new Vector2( x, z );
      mSceneNode.Position = new Vector3( x, 0.0f, z );
    }

    public void SetPosition( ref Vector3 position )
    {
      mBody.Position = new Vector2( position.X, position.Z );
      mSceneNode.Position = position;
    }

    public void ApplyImpulse( float x, float z )
    {
      mBody.ApplyImpulse( new Vector2( x, z ) );
    }

    public void SetVelocity( float x, float z )
    {
      mBody.LinearVelocity.X = x;
      mBody.LinearVelocity.Y = z;
    }

    public void StopMovement()
    {
      mBody.LinearVelocity.X = 0.0f;
      mBody.LinearVelocity.Y = 0.0f;
    }

    private int mUserIndex;

    private Body mBody;
    private Geom mGeom;

    public object Tag;
    private float mLastRotation;
    private bool mIsUpdateRotationFromBody = true;
  }
}
