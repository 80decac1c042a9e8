// Stands in for Farseer Physics 2.x (FarseerGames.FarseerPhysics), which NuGet does not serve: a
// small working 2D simulator with only the members the game calls. Nothing in the game turns a body,
// so bodies do not spin and rectangles stay axis-aligned; circle geoms are exact circles.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics
{
    /// <summary>
    /// Steps every added body: gravity and drag change velocity, velocity moves position, then each
    /// overlapping pair of geoms (at least one body not static) is separated and bounced.
    /// </summary>
    public class PhysicsSimulator
    {
        public Vector2 Gravity;

        private List<Body> mBodies = new List<Body>();
        private List<Geom> mGeoms = new List<Geom>();

        internal void Add(Body body) { mBodies.Add(body); }
        internal void Add(Geom geom) { mGeoms.Add(geom); }

        public void Remove(Body body) { mBodies.Remove(body); }
        public void Remove(Geom geom) { mGeoms.Remove(geom); }

        public void Update(float dt)
        {
            if (dt <= 0.0f)
            {
                return;
            }

            for (int i = 0; i < mBodies.Count; i++)
            {
                mBodies[i].Integrate(ref Gravity, dt);
            }

            for (int i = 0; i < mGeoms.Count; i++)
            {
                for (int j = i + 1; j < mGeoms.Count; j++)
                {
                    Geom geomA = mGeoms[i];
                    Geom geomB = mGeoms[j];
                    if (geomA.mBody == geomB.mBody || (geomA.mBody.IsStatic && geomB.mBody.IsStatic))
                    {
                        continue;
                    }

                    ContactList contacts = new ContactList();
                    if (!Geom.Collide(geomA, geomB, contacts))
                    {
                        continue;
                    }

                    // A handler returning false vetoes the contact, so the geoms pass through.
                    bool accept = geomA.OnCollision == null || geomA.OnCollision(geomA, geomB, contacts);
                    accept &= geomB.OnCollision == null || geomB.OnCollision(geomB, geomA, contacts);
                    if (accept)
                    {
                        Resolve(geomA, geomB, contacts[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the bodies apart along the contact normal in proportion to their inverse masses and
        /// applies a bounce (mean restitution) and a friction impulse (mean friction).
        /// </summary>
        private static void Resolve(Geom geomA, Geom geomB, Contact contact)
        {
            Body bodyA = geomA.mBody;
            Body bodyB = geomB.mBody;
            float inverseA = bodyA.InverseMass;
            float inverseB = bodyB.InverseMass;
            float inverseSum = inverseA + inverseB;
            if (inverseSum <= 0.0f)
            {
                return;
            }

            Vector2 normal = contact.Normal;
            float penetration = -contact.Separation;
            bodyA.Position -= normal * (penetration * inverseA / inverseSum);
            bodyB.Position += normal * (penetration * inverseB / inverseSum);

            Vector2 relative = bodyB.LinearVelocity - bodyA.LinearVelocity;
            float normalSpeed = Vector2.Dot(relative, normal);
            if (normalSpeed >= 0.0f)
            {
                return;
            }

            float restitution = (geomA.RestitutionCoefficient + geomB.RestitutionCoefficient) * 0.5f;
            float normalImpulse = -(1.0f + restitution) * normalSpeed / inverseSum;
            Vector2 impulse = normal * normalImpulse;

            Vector2 tangent = relative - normal * normalSpeed;
            float tangentSpeed = tangent.Length();
            if (tangentSpeed > 1e-6f)
            {
                float friction = (geomA.FrictionCoefficient + geomB.FrictionCoefficient) * 0.5f;
                float tangentImpulse = Math.Min(tangentSpeed / inverseSum, friction * normalImpulse);
                impulse -= tangent * (tangentImpulse / tangentSpeed);
            }

            bodyA.LinearVelocity -= impulse * inverseA;
            bodyB.LinearVelocity += impulse * inverseB;
        }
    }
}

namespace FarseerGames.FarseerPhysics.Dynamics
{
    public class Body
    {
        /// <summary>
        /// A field, as in Farseer, so callers can write its components in place.
        /// </summary>
        public Vector2 LinearVelocity;

        public Vector2 Position { get; set; }

        /// <summary>
        /// Always the value last set: bodies do not spin in this stand-in.
        /// </summary>
        public float Rotation { get; set; }

        /// <summary>
        /// A mass of 0 or less makes the body immovable, like a static one.
        /// </summary>
        public float Mass { get; set; } = 1.0f;

        /// <summary>
        /// A static body neither moves nor responds to impulses and collisions.
        /// </summary>
        public bool IsStatic { get; set; }

        /// <summary>
        /// Slows the body by this coefficient times its speed squared, divided by its mass.
        /// </summary>
        public float QuadraticDragCoefficient { get; set; } = 0.001f;

        /// <summary>
        /// Kept for the callers; it has nothing to slow, as bodies do not spin.
        /// </summary>
        public float RotationalDragCoefficient { get; set; } = 0.001f;

        internal float InverseMass
        {
            get { return (IsStatic || Mass <= 0.0f) ? 0.0f : 1.0f / Mass; }
        }

        public void ApplyImpulse(Vector2 impulse)
        {
            ApplyImpulse(ref impulse);
        }

        public void ApplyImpulse(ref Vector2 impulse)
        {
            LinearVelocity += impulse * InverseMass;
        }

        internal void Integrate(ref Vector2 gravity, float dt)
        {
            float inverseMass = InverseMass;
            if (inverseMass == 0.0f)
            {
                return;
            }

            LinearVelocity += gravity * dt;
            // Drag scales the velocity down and never reverses it.
            float speed = LinearVelocity.Length();
            LinearVelocity *= Math.Max(0.0f, 1.0f - QuadraticDragCoefficient * speed * inverseMass * dt);
            Position += LinearVelocity * dt;
        }
    }
}

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// Called for each geom of an overlapping pair, with the geom itself first; false vetoes the
    /// contact.
    /// </summary>
    public delegate bool CollisionEventHandler(Geom geometry1, Geom geometry2, ContactList contactList);

    /// <summary>
    /// A contact point; Normal points from the first geom to the second, Separation is negative
    /// while they overlap.
    /// </summary>
    public struct Contact
    {
        public Vector2 Position;
        public Vector2 Normal;
        public float Separation;
    }

    public class ContactList : List<Contact>
    {
    }

    /// <summary>
    /// A circle (radius) or an axis-aligned rectangle (half size) centred on its body.
    /// </summary>
    public class Geom
    {
        public object Tag;
        public float RestitutionCoefficient;
        public float FrictionCoefficient;
        public CollisionEventHandler OnCollision;

        internal Body mBody;
        internal float mRadius;
        internal Vector2 mHalfSize;

        internal Geom(Body body, float radius, Vector2 halfSize)
        {
            mBody = body;
            mRadius = radius;
            mHalfSize = halfSize;
        }

        /// <summary>
        /// Adds the contact of two overlapping geoms to the list and returns true.
        /// </summary>
        internal static bool Collide(Geom geomA, Geom geomB, ContactList contacts)
        {
            Vector2 positionA = geomA.mBody.Position;
            Vector2 positionB = geomB.mBody.Position;
            Contact contact = new Contact();
            bool overlap;

            if (geomA.mRadius > 0.0f && geomB.mRadius > 0.0f)
            {
                Vector2 delta = positionB - positionA;
                float distance = delta.Length();
                contact.Separation = distance - geomA.mRadius - geomB.mRadius;
                contact.Normal = (distance > 0.0f) ? delta / distance : Vector2.UnitX;
                contact.Position = positionA + contact.Normal * (geomA.mRadius + contact.Separation * 0.5f);
                overlap = contact.Separation < 0.0f;
            }
            else if (geomA.mRadius > 0.0f)
            {
                overlap = CircleRectangle(positionA, geomA.mRadius, positionB, geomB.mHalfSize, ref contact);
                contact.Normal = -contact.Normal;
            }
            else if (geomB.mRadius > 0.0f)
            {
                overlap = CircleRectangle(positionB, geomB.mRadius, positionA, geomA.mHalfSize, ref contact);
            }
            else
            {
                Vector2 delta = positionB - positionA;
                float overlapX = geomA.mHalfSize.X + geomB.mHalfSize.X - Math.Abs(delta.X);
                float overlapY = geomA.mHalfSize.Y + geomB.mHalfSize.Y - Math.Abs(delta.Y);
                overlap = overlapX > 0.0f && overlapY > 0.0f;
                Vector2 min = Vector2.Max(positionA - geomA.mHalfSize, positionB - geomB.mHalfSize);
                Vector2 max = Vector2.Min(positionA + geomA.mHalfSize, positionB + geomB.mHalfSize);
                contact.Position = (min + max) * 0.5f;
                if (overlapX < overlapY)
                {
                    contact.Normal = new Vector2(delta.X < 0.0f ? -1.0f : 1.0f, 0.0f);
                    contact.Separation = -overlapX;
                }
                else
                {
                    contact.Normal = new Vector2(0.0f, delta.Y < 0.0f ? -1.0f : 1.0f);
                    contact.Separation = -overlapY;
                }
            }

            if (overlap)
            {
                contacts.Add(contact);
            }
            return overlap;
        }

        /// <summary>
        /// Circle against axis-aligned rectangle; the normal points from the rectangle to the circle.
        /// </summary>
        private static bool CircleRectangle(Vector2 center, float radius, Vector2 rectangleCenter,
            Vector2 halfSize, ref Contact contact)
        {
            Vector2 delta = center - rectangleCenter;
            Vector2 closest = Vector2.Clamp(delta, -halfSize, halfSize);

            if (closest != delta)
            {
                Vector2 outside = delta - closest;
                float distance = outside.Length();
                contact.Normal = outside / distance;
                contact.Separation = distance - radius;
            }
            else
            {
                // The centre is inside: push out through the nearer side.
                float depthX = halfSize.X - Math.Abs(delta.X);
                float depthY = halfSize.Y - Math.Abs(delta.Y);
                if (depthX < depthY)
                {
                    closest.X = (delta.X < 0.0f) ? -halfSize.X : halfSize.X;
                    contact.Normal = new Vector2(delta.X < 0.0f ? -1.0f : 1.0f, 0.0f);
                    contact.Separation = -depthX - radius;
                }
                else
                {
                    closest.Y = (delta.Y < 0.0f) ? -halfSize.Y : halfSize.Y;
                    contact.Normal = new Vector2(0.0f, delta.Y < 0.0f ? -1.0f : 1.0f);
                    contact.Separation = -depthY - radius;
                }
            }

            contact.Position = rectangleCenter + closest;
            return contact.Separation < 0.0f;
        }
    }
}

namespace FarseerGames.FarseerPhysics.Factories
{
    public class BodyFactory
    {
        private static BodyFactory sInstance = new BodyFactory();

        public static BodyFactory Instance
        {
            get { return sInstance; }
        }

        public Body CreateCircleBody(PhysicsSimulator physicsSimulator, float radius, float mass)
        {
            return CreateBody(physicsSimulator, mass);
        }

        public Body CreateRectangleBody(PhysicsSimulator physicsSimulator, float width, float height, float mass)
        {
            return CreateBody(physicsSimulator, mass);
        }

        private static Body CreateBody(PhysicsSimulator physicsSimulator, float mass)
        {
            Body body = new Body();
            body.Mass = mass;
            physicsSimulator.Add(body);
            return body;
        }
    }

    public class GeomFactory
    {
        private static GeomFactory sInstance = new GeomFactory();

        public static GeomFactory Instance
        {
            get { return sInstance; }
        }

        /// <summary>
        /// The edge count of Farseer's polygon circle is ignored: the geom is an exact circle.
        /// </summary>
        public Geom CreateCircleGeom(PhysicsSimulator physicsSimulator, Body body, float radius, int numberOfEdges)
        {
            Geom geom = new Geom(body, radius, Vector2.Zero);
            physicsSimulator.Add(geom);
            return geom;
        }

        public Geom CreateRectangleGeom(PhysicsSimulator physicsSimulator, Body body, float width, float height)
        {
            Geom geom = new Geom(body, 0.0f, new Vector2(width, height) * 0.5f);
            physicsSimulator.Add(geom);
            return geom;
        }
    }
}
