/*
 * Tests of TParticleEmitter and TParticle3D, driven with explicit time steps and a particle list
 * the caller owns. SphereEmitter builds the shared emitter. It emits 5 particles every 0.25 s,
 * between 1 and 2 units from (1, 2, 3), each living 0.5 to 1 s and fading out.
 */
using System.Collections.Generic;
using Burst.Graphics;
using Microsoft.Xna.Framework;
using Xunit;

namespace SnowWar.Tests
{
    public class ParticleTests
    {
        static TParticleEmitter SphereEmitter()
        {
            TParticleEmitter emitter = new TParticleEmitter(new Vector3(1.0f, 2.0f, 3.0f));
            emitter.EmitMode = TEmitMode.SphereMode;
            emitter.EmitCount = 5;
            emitter.EmitInterval = 0.25f;
            emitter.Radius1 = 1.0f;
            emitter.Radius2 = 2.0f;
            emitter.Life1 = 0.5f;
            emitter.Life2 = 1.0f;
            emitter.IsFadeOut = true;
            return emitter;
        }

        [Fact]
        public void AnEmitterEmitsEmitCountPerIntervalWithinItsRadiusAndLife()
        {
            TParticleEmitter emitter = SphereEmitter();
            List<TParticle3D> particles = new List<TParticle3D>();

            // One full interval gives one batch of 5.
            emitter.Update(0.25f, particles, 100);
            Assert.Equal(5, particles.Count);
            // 0.5 s covers two intervals and adds 10, for 15 in total.
            emitter.Update(0.5f, particles, 100);
            Assert.Equal(15, particles.Count);
            // 0.1 s is less than one interval, so nothing is added.
            emitter.Update(0.1f, particles, 100);
            Assert.Equal(15, particles.Count);

            foreach (TParticle3D particle in particles)
            {
                float distance = Vector3.Distance(particle.mPosition, emitter.Position);
                // A little slack around radii 1 and 2 for float rounding.
                Assert.InRange(distance, 0.999f, 2.001f);
                Assert.InRange(particle.mLife, 0.5f, 1.0f);
            }
        }

        [Fact]
        public void ParticlesFadeAndDieAfterTheirLife()
        {
            TParticleEmitter emitter = SphereEmitter();
            // Both colours are white, so only the fade changes alpha.
            emitter.Color1 = emitter.Color2 = Color.White;
            List<TParticle3D> particles = new List<TParticle3D>();
            emitter.Update(0.25f, particles, 100);

            TParticle3D particle = particles[0];
            // With half the life gone, alpha is near 0.5. At 0.9 of the life it is near 0.1, so
            // alpha falls with the share of life remaining.
            Assert.True(particle.Update(particle.mLife * 0.5f));
            Assert.InRange(particle.mColor.W, 0.4f, 0.6f);
            Assert.True(particle.Update(particle.mLife * 0.4f));
            Assert.InRange(particle.mColor.W, 0.05f, 0.15f);
            // This brings the total to 1.1 times the life, and Update must return false, meaning
            // the particle is dead.
            Assert.False(particle.Update(particle.mLife * 0.2f));
        }

        [Fact]
        public void ADisabledEmitterEmitsNothing()
        {
            TParticleEmitter emitter = SphereEmitter();
            emitter.IsEnabled = false;
            List<TParticle3D> particles = new List<TParticle3D>();

            // A full second, which would give 20 particles if the emitter were enabled.
            emitter.Update(1.0f, particles, 100);
            Assert.Empty(particles);
        }
    }
}
