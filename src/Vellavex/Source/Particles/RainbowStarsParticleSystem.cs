/*
 * Configures a burst of up to 100 stars that fly in random directions at 40 to 120 units per
 * second, spin up to 3 radians per second either way and live 0.5 to 1 second.
 */
using Heartblood.Source;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Vellavex.Source.Particles
{
    internal class RainbowStarsParticleSystem : ParticleSystem
    {
        public RainbowStarsParticleSystem()
            : base()
        {

        }

        protected override void InitializeConstants()
        {
            this.textureFilename = @"Textures\Particles\rainbowStar";
            this.minInitialSpeed = 40f;
            this.maxInitialSpeed = 120f;
            this.m_f_accelerationVarianceX = 0f;
            this.m_f_accelerationVarianceY = 0f;
            this.minLifetime = 0.5f;
            this.maxLifetime = 1f;
            this.minScale = 0.5f;
            this.maxScale = 1f;
            this.minToken = 0f;
            this.maxToken = 0f;
            this.maxNumParticles = 100;
            this.minRotationSpeed = -3f;
            this.maxRotationSpeed = 3f;
            this.blendState = BlendState.AlphaBlend;
        }

        protected override Color CalculateColor(Particle p_particle)
        {
            // The hue sweeps the whole circle once over each star's life. At half its lifetime the
            // hue is 180 degrees, which with full saturation and lightness 0.5 gives cyan: red 0,
            // green 1, blue 1.
            return Util.CalculateHSLColor(p_particle.TimeSinceStart / p_particle.Lifetime * 360f, 1f, 0.5f);
        }
    }
}
