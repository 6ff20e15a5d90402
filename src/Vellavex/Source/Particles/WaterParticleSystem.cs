/*
 * Water particle system on top of the base ParticleSystem: it sets the spawn constants, emits two
 * particles per call and picks each particle's direction. Without random direction, the stored
 * direction's X flips sign on every pick. With it, the direction is rotated by a random angle.
 * Particles are drawn white, fade in and out over their life, grow slightly, and are mirrored
 * according to their horizontal velocity.
 */
using System;
using Heartblood.Source;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Vellavex.Source.Particles
{
    class WaterParticleSystem : ParticleSystem
    {
        private string m_s_pfad;
        private Vector2 m_v2_direction;
        private Random m_R_random;
        private bool m_b_randomDirection;

        /// <summary>
        /// Factor applied to the stored direction's X on every non-random pick.
        /// </summary>
        private float multiplier = -1f;
        private double m_d_time = 0;

        public WaterParticleSystem(string p_path, Vector2 p_direction, bool p_randomDirection)
        {
            m_s_pfad = p_path;
            m_v2_direction = p_direction;
            m_b_randomDirection = p_randomDirection;
            m_R_random = new Random();
        }

        protected override void InitializeConstants()
        {
            textureFilename = m_s_pfad;

            minInitialSpeed = 80;
            maxInitialSpeed = 60;

            m_f_accelerationVarianceX = 0;
            m_f_accelerationVarianceY = 0;

            minLifetime = 0.5f;
            maxLifetime = 0.7f;

            minScale = 0.8f;
            maxScale = 1.2f;

            minToken = 0;
            maxToken = 0;

            maxNumParticles = 100;

            minRotationSpeed = 0.0f;
            maxRotationSpeed = 0.0f;

            blendState = BlendState.AlphaBlend;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public void AddParticles(Vector2 p_position)
        {
            // Always emits two particles at the given position.
            AddParticles(p_position, 2);
        }

        protected override Vector2 PickRandomDirection()
        {
            if (!m_b_randomDirection)
            {
                // This changes the field itself, so with direction (3,-5) successive particles go
                // (-3,-5), then (3,-5), and so on, alternating left and right.
                m_v2_direction.X *= multiplier;
                return m_v2_direction;
            }
            else
            {
                float angle = (float)m_R_random.NextDouble() * MathHelper.Pi;
                // Rotates the direction by an angle in [0, π), then halves Y to flatten the spray
                // vertically.
                return new Vector2((float)(m_v2_direction.X * Math.Cos(angle) + m_v2_direction.Y * -Math.Sin(angle)), (float)(m_v2_direction.X * Math.Sin(angle) + m_v2_direction.Y * Math.Cos(angle)) * 0.5f);
            }
        }

        protected override Color CalculateColor(Particle p_particle)
        {
            return Util.ColorWhite;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            base.InitializeParticle(p, where);
        }

        protected override void DrawParticle(SpriteBatch p_spriteBatch, Particle p)
        {
            float lifetimePercent = p.TimeSinceStart / p.Lifetime;
            // 4t(1-t) is 0 at birth and death and 1 at half life; for example, t=0.25 gives 0.75.
            float fades = 4 * lifetimePercent * (1 - lifetimePercent);
            Color color = CalculateColor(p) * fades;

            // Scale grows from 75% to 100% of the particle's own scale over its lifetime.
            float scale = p.Scale * (0.75f + 0.25f * lifetimePercent);
            // Particles moving left keep the texture as is; all others are mirrored.
            if (p.Velocity.X < 0)
                p_spriteBatch.Draw(texture, p.Position, null, color, p.Rotation, origin, scale, SpriteEffects.None, 0);
            else
                p_spriteBatch.Draw(texture, p.Position, null, color, p.Rotation, origin, scale, SpriteEffects.FlipHorizontally, 0);
        }
    }
}
