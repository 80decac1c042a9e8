/*
 * Two groups of tests. The Farseer tests step a bare PhysicsSimulator at 1/60 s. The
 * TNetworkManager tests run a real network session between two managers in the same process.
 * AddCircle and AddWall build the bodies. Connect hosts a session, finds that marked session and
 * joins it. Each network test then calls Update on the managers to move packets and raise session
 * events.
 */
using System.Collections.Generic;
using Burst.Network;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace SnowWar.Tests
{
    public class PhysicsAndNetworkTests
    {
        #region Physics

        static Body AddCircle(PhysicsSimulator simulator, float x, float velocityX, out Geom geom)
        {
            // Radius 0.5 and mass 1, with an 8-edge circle geom. The position is set on y = 0
            // after the geom is made.
            Body body = BodyFactory.Instance.CreateCircleBody(simulator, 0.5f, 1.0f);
            geom = GeomFactory.Instance.CreateCircleGeom(simulator, body, 0.5f, 8);
            body.Position = new Vector2(x, 0.0f);
            body.LinearVelocity.X = velocityX;
            return body;
        }

        /// <summary>
        /// A static 2 by 10 wall centred at x = 3, made as TFarseerWorldManager makes it.
        /// </summary>
        static Geom AddWall(PhysicsSimulator simulator)
        {
            Body body = BodyFactory.Instance.CreateRectangleBody(simulator, 2.0f, 10.0f, 1.0f);
            Geom geom = GeomFactory.Instance.CreateRectangleGeom(simulator, body, 2.0f, 10.0f);
            body.IsStatic = true;
            body.Position = new Vector2(3.0f, 0.0f);
            return geom;
        }

        [Fact]
        public void CirclesMovingAtEachOtherBounceApart()
        {
            PhysicsSimulator simulator = new PhysicsSimulator();
            Geom geomA, geomB;
            // The circles start 4 apart, with a 3-unit gap between their surfaces, and close at 10
            // per second, so they meet after about 0.3 s.
            Body a = AddCircle(simulator, -2.0f, 5.0f, out geomA);
            Body b = AddCircle(simulator, 2.0f, -5.0f, out geomB);
            geomA.RestitutionCoefficient = geomB.RestitutionCoefficient = 1.0f;

            for (int i = 0; i < 60; i++)
            {
                simulator.Update(1.0f / 60.0f);
                // On no step may their centres come closer than the summed radii of 1, apart from
                // 1e-4 of slack.
                Assert.True(Vector2.Distance(a.Position, b.Position) >= 1.0f - 1e-4f);
            }

            // With restitution 1, each circle must leave at close to its incoming speed of 5.
            Assert.True(a.LinearVelocity.X < -4.5f && b.LinearVelocity.X > 4.5f);
        }

        [Fact]
        public void StaticRectangleStopsCircle()
        {
            PhysicsSimulator simulator = new PhysicsSimulator();
            AddWall(simulator);
            Geom geom;
            // The wall spans x = 2 to 4, so a circle of radius 0.5 resting against it has its
            // centre at 1.5.
            Body circle = AddCircle(simulator, 0.0f, 5.0f, out geom);

            for (int i = 0; i < 120; i++)
            {
                simulator.Update(1.0f / 60.0f);
            }

            // After 2 s at 5 per second, the circle must sit against the wall with no rebound.
            Assert.Equal(1.5f, circle.Position.X, 3);
            Assert.Equal(0.0f, circle.LinearVelocity.X, 3);
        }

        [Fact]
        public void CollisionHandlerReturningFalseLetsCirclePass()
        {
            PhysicsSimulator simulator = new PhysicsSimulator();
            Geom wall = AddWall(simulator);
            int calls = 0;
            // Returning false makes the simulator skip the contact, and calls shows the handler
            // ran.
            wall.OnCollision += (geom1, geom2, contacts) => { calls++; return false; };
            Geom geom;
            Body circle = AddCircle(simulator, 0.0f, 5.0f, out geom);

            for (int i = 0; i < 120; i++)
            {
                simulator.Update(1.0f / 60.0f);
            }

            // With the contact skipped the circle keeps going; 2 s at 5 per second would carry it
            // to about 10.
            Assert.True(circle.Position.X > 5.0f);
            Assert.True(calls > 0);
        }

        #endregion

        #region Network

        /// <summary>
        /// Hosts a session with the first signed-in gamer and joins it with the second from a second
        /// manager; both managers then pump their local gamer.
        /// </summary>
        static void Connect(out TNetworkManager host, out TNetworkManager guest)
        {
            // Two gamers are signed in first, and the host uses the one on PlayerIndex.One.
            Guide.ShowSignIn(2, false);
            host = new TNetworkManager();
            host.HostGame(NetworkSessionType.PlayerMatch, new SignedInGamer[] { Gamer.SignedInGamers[PlayerIndex.One] });
            host.Update();
            // Marks this session among any others that tests running alongside have created.
            int mark = host.GetHashCode();
            // The guest matches on this same property slot, 7.
            host.Session.SessionProperties[7] = mark;

            guest = new TNetworkManager();
            guest.FindGame(NetworkSessionType.PlayerMatch);
            guest.Update();
            int index = 0;
            // Steps to the first available session that carries this host's mark.
            while (guest.AvailableSessions[index].SessionProperties[7] != mark)
            {
                index++;
            }
            guest.JoinGame(index);
            guest.Update();

            // Each manager's local gamer is taken from its own session, after the join.
            host.LocalNetworkGamer = host.Session.LocalGamers[0];
            guest.LocalNetworkGamer = guest.Session.LocalGamers[0];
        }

        [Fact]
        public void PacketsSentByHostArriveAtGuestInOrder()
        {
            TNetworkManager host, guest;
            Connect(out host, out guest);
            // Host and guest must both be counted in the host's session.
            Assert.Equal(2, host.Session.AllGamers.Count);

            // Writes two packets, each starting with an int type that the guest's handler branches
            // on. Type 5 carries a Vector3 and is sent in order; type 6 carries a string and is
            // sent reliably.
            host.OutcomingPacketEvent += () =>
            {
                PacketWriter writer = host.PacketWriter;
                writer.Write(5);
                writer.Write(new Vector3(1.0f, 2.0f, 3.0f));
                host.LocalNetworkGamer.SendData(writer, SendDataOptions.InOrder);
                writer.Write(6);
                writer.Write("snow");
                host.LocalNetworkGamer.SendData(writer, SendDataOptions.Reliable);
            };
            List<string> received = new List<string>();
            guest.IncomingPacketEvent += (packetType, sender, reader) =>
                received.Add(packetType + ":" + (packetType == 5 ? reader.ReadVector3().ToString() : reader.ReadString()) + ":" + sender.IsHost);

            // One host update sends and one guest update receives. Both packets must arrive in the
            // order sent, each from a sender marked as host.
            host.Update();
            guest.Update();

            Assert.Equal(new[] { "5:" + new Vector3(1.0f, 2.0f, 3.0f) + ":True", "6:snow:True" }, received);
            guest.LeaveGame();
            host.LeaveGame();
        }

        [Fact]
        public void HostLeavingEndsGuestSession()
        {
            TNetworkManager host, guest;
            Connect(out host, out guest);
            List<string> events = new List<string>();
            // Both handlers go on the guest's session before the host leaves.
            guest.Session.GamerLeft += (sender, e) => events.Add("left");
            guest.Session.SessionEnded += (sender, e) => events.Add("ended");

            host.LeaveGame();
            // The guest learns of the departure on its next Update: GamerLeft fires first, then
            // SessionEnded, and the session ends up Ended.
            guest.Update();

            Assert.Equal(new[] { "left", "ended" }, events);
            Assert.Equal(NetworkSessionState.Ended, guest.Session.SessionState);
            guest.LeaveGame();
        }

        #endregion
    }
}
