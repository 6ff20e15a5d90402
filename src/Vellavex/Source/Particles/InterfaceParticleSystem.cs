/*
 * Particle system whose particles all move along negative Y at 100 units per second, live exactly
 * one second and keep scale 1 with no rotation. They are alpha-blended in one fixed color. The
 * texture name, color and particle cap come from the constructor, which stores them in fields.
 */
using System;
using Heartblood.Source;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Vellavex.Source.Particles
{
    class InterfaceParticleSystem : ParticleSystem
    {
        private string m_s_textureName;
        private Vector2 m_v2_direction;
        private Color m_C_color;
        private Int32 m_i_maxNumParticles;

        public InterfaceParticleSystem(string p_textureName, Int32 p_maxNumParticles, Color p_color)
        {
            m_s_textureName = p_textureName;
            m_i_maxNumParticles = p_maxNumParticles;
            m_C_color = p_color;
        }

        protected override void InitializeConstants()
        {
            // The stored constructor arguments reach the base settings only here.
            textureFilename = m_s_textureName;

            minInitialSpeed = 100;
            maxInitialSpeed = 100;

            // Zero variance on both axes, so the acceleration gets no random spread.
            m_f_accelerationVarianceX = 0;
            m_f_accelerationVarianceY = 0;

            minLifetime = 1;
            maxLifetime = 1;

            minScale = 1;
            maxScale = 1;

            minToken = 0;
            maxToken = 0;

            maxNumParticles = m_i_maxNumParticles;

            minRotationSpeed = 0.0f;
            maxRotationSpeed = 0.0f;

            blendState = BlendState.AlphaBlend;

            m_v2_direction = -Vector2.UnitY;
        }

        /// <summary>
        /// Every particle gets the same direction, and with equal speeds all particles move
        /// identically.
        /// </summary>
        protected override Vector2 PickRandomDirection()
        {
            return m_v2_direction;
        }

        protected override Color CalculateColor(Particle p_particle)
        {
            return m_C_color;
        }
    }
}
