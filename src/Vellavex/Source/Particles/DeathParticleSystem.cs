/*
 * Sets up a particle effect in which every particle starts moving straight up at speed 10, lives
 * half a second at scale 1 and is drawn white with alpha blending. Callers emit through
 * AddParticles(position), which hands the base system a count of one.
 */
using Heartblood.Source;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Vellavex.Source.Particles
{
    internal class DeathParticleSystem : ParticleSystem
    {
        double m_d_time;
        private Vector2 m_v2_direction;

        public DeathParticleSystem()
            : base()
        {

        }

        protected override void InitializeConstants()
        {
            this.textureFilename = @"Textures\Particles\death_01";
            // Equal minimum and maximum values for speed, lifetime and scale remove any random
            // spread from those values.
            this.minInitialSpeed = 10f;
            this.maxInitialSpeed = 10f;
            this.m_f_accelerationVarianceX = 0f;
            this.m_f_accelerationVarianceY = 0f;
            this.minLifetime = 0.5f;
            this.maxLifetime = 0.5f;
            this.minScale = 1f;
            this.maxScale = 1f;
            this.minToken = 0f;
            this.maxToken = 0f;
            this.maxNumParticles = 4;
            this.minRotationSpeed = 0f;
            this.maxRotationSpeed = 0f;
            this.blendState = BlendState.AlphaBlend;

            // Negative UnitY points up on screen, where Y grows downward; PickRandomDirection
            // returns it unchanged.
            this.m_v2_direction = -Vector2.UnitY;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public void AddParticles(Vector2 p_position)
        {
            AddParticles(p_position, 1);
        }

        protected override Vector2 PickRandomDirection()
        {
            return m_v2_direction;
        }

        protected override Color CalculateColor(Particle p_particle)
        {
            // The particle is ignored, so the color stays constant over its life.
            return Util.ColorWhite;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            base.InitializeParticle(p, where);
        }
    }
}
