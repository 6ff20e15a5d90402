/*
 * Floating-text particles. AddParticle stores the string and then emits one particle, and
 * InitializeParticle copies that stored string into the new particle's tag, so the string has to
 * be set before emission. DrawParticle draws the tag with the sprite font instead of a texture,
 * fading it in and out while its scale grows. Particles live 1.5 seconds, and the system holds at
 * most four.
 */
using System;
using Heartblood.Source;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Vellavex.Source.Particles
{
    class StringParticleSystem : ParticleSystem
    {
        private SpriteFont m_SF_font;
        private Vector2 m_v2_direction;
        private Color m_C_color;
        private String m_s_currentString;

        public StringParticleSystem(SpriteFont p_font, Color p_color)
        {
            m_SF_font = p_font;
            m_C_color = p_color;
        }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 100;
            maxInitialSpeed = 100;

            m_f_accelerationVarianceX = 0;
            m_f_accelerationVarianceY = 0;

            minLifetime = 1.5f;
            maxLifetime = 1.5f;

            minScale = 1;
            maxScale = 1;

            minToken = 0;
            maxToken = 0;

            maxNumParticles = 4;

            minRotationSpeed = 0.0f;
            maxRotationSpeed = 0.0f;

            blendState = BlendState.AlphaBlend;

            m_v2_direction = -Vector2.UnitY;
        }

        public void AddParticle(Vector2 p_position, String p_string)
        {
            m_s_currentString = p_string;
            AddParticles(p_position, 1);
        }

        protected override void InitializeParticle(Particle p, Vector2 p_position)
        {
            base.InitializeParticle(p, p_position);
            p.m_s_tag = m_s_currentString;
        }

        protected override Vector2 PickRandomDirection()
        {
            return m_v2_direction;
        }

        protected override Color CalculateColor(Particle p_particle)
        {
            return m_C_color;
        }

        protected override void DrawParticle(SpriteBatch p_spriteBatch, Particle p)
        {
            float lifetimePercent = p.TimeSinceStart / p.Lifetime;
            // A parabola that is 0 at spawn and at death and peaks at 1 halfway: at t=0.25 it is
            // 4*0.25*0.75 = 0.75.
            float fades = 4 * lifetimePercent * (1 - lifetimePercent);
            Color color = CalculateColor(p) * fades;

            // Scale grows linearly from 0.75 to 1.0 times the particle's scale; halfway through it
            // is 0.875.
            float scale = p.Scale * (0.75f + 0.25f * lifetimePercent);

            p_spriteBatch.DrawString(m_SF_font, p.m_s_tag, p.Position, color, p.Rotation, origin, scale, SpriteEffects.None, 0);
        }
    }
}
