/*
 * Pools particles for effects. Initialize calls the subclass's InitializeConstants and fills a
 * free stack with maxNumParticles objects. LoadContent then loads the texture named there, so it
 * must come after Initialize. AddParticles moves objects from the stack to the active list and
 * sets them up through overridable hooks. Update moves and ages them per second and hands expired
 * ones back to the stack, and DrawParticle fades each one in and out and grows it over its life.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Heartblood.Source
{
    /// <summary>
    /// Plain state of one particle: times are in seconds, because Update adds
    /// ElapsedGameTime.TotalSeconds, and Rotation is in radians, as SpriteBatch.Draw takes it.
    /// </summary>
    public class Particle
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public Vector2 Acceleration;
        public float Lifetime;
        public float TimeSinceStart;
        public float Scale;
        public float Rotation;
        public float RotationSpeed;
        public string m_s_tag;
    }

    /// <summary>
    /// A pool of particles: AddParticles spawns them (at most maxNumParticles alive at once),
    /// Update ages and moves them and retires those whose lifetime is over, Draw draws the living ones
    /// into the SpriteBatch the caller has begun.
    /// </summary>
    public abstract class ParticleSystem
    {
        #region Fields

        /// <summary>
        /// One generator created once and shared by every system.
        /// </summary>
        protected static Random s_R_random = new Random();

        /// <summary>
        /// Each min and max pair is a range for RandomBetween; equal ends fix the value.
        /// </summary>
        public float minInitialSpeed, maxInitialSpeed;
        public float minLifetime, maxLifetime;
        public float minScale, maxScale;
        public float minRotationSpeed, maxRotationSpeed;
        public int maxNumParticles;

        protected string textureFilename;
        protected float m_f_accelerationVarianceX, m_f_accelerationVarianceY;
        protected float minToken, maxToken;
        protected BlendState blendState;
        protected Texture2D texture;
        protected Vector2 origin;

        /// <summary>
        /// A particle is in exactly one of these: the active list, or the free stack waiting for
        /// reuse.
        /// </summary>
        private List<Particle> m_LP_active = new List<Particle>();
        private Stack<Particle> m_SP_free = new Stack<Particle>();

        #endregion

        #region Methods

        public void Initialize()
        {
            InitializeConstants();
            // Clearing first keeps a second Initialize from growing the pool; active particles are
            // dropped, not recycled.
            m_LP_active.Clear();
            m_SP_free.Clear();
            for (int i = 0; i < maxNumParticles; i++)
            {
                m_SP_free.Push(new Particle());
            }
        }

        public void LoadContent(ContentManager p_content)
        {
            texture = p_content.Load<Texture2D>(textureFilename);
            origin = new Vector2(texture.Width * 0.5f, texture.Height * 0.5f);
        }

        protected abstract void InitializeConstants();

        public void AddParticles(Vector2 p_where, int p_count)
        {
            // The cap counts live particles, so extra requests are dropped without notice: with a
            // cap of 4 and 3 alive, AddParticles(p, 5) adds one.
            for (int i = 0; i < p_count && m_LP_active.Count < maxNumParticles; i++)
            {
                // A new object is created when the stack is empty, which can happen if
                // maxNumParticles was raised after Initialize.
                Particle t_particle = m_SP_free.Count > 0 ? m_SP_free.Pop() : new Particle();
                InitializeParticle(t_particle, p_where);
                m_LP_active.Add(t_particle);
            }
        }

        protected virtual void InitializeParticle(Particle p_particle, Vector2 p_where)
        {
            p_particle.Position = p_where;
            p_particle.Velocity = PickRandomDirection() * RandomBetween(minInitialSpeed, maxInitialSpeed);
            // Each axis gets an acceleration drawn from plus to minus its variance; a variance of
            // zero gives straight-line motion.
            p_particle.Acceleration = new Vector2(RandomBetween(-m_f_accelerationVarianceX, m_f_accelerationVarianceX), RandomBetween(-m_f_accelerationVarianceY, m_f_accelerationVarianceY));
            p_particle.Lifetime = RandomBetween(minLifetime, maxLifetime);
            p_particle.TimeSinceStart = 0.0f;
            p_particle.Scale = RandomBetween(minScale, maxScale);
            p_particle.Rotation = 0.0f;
            p_particle.RotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);
            // Particle objects are reused, so the tag from an earlier life is cleared.
            p_particle.m_s_tag = null;
        }

        protected virtual Vector2 PickRandomDirection()
        {
            float t_angle = RandomBetween(0.0f, MathHelper.TwoPi);
            return new Vector2((float)Math.Cos(t_angle), (float)Math.Sin(t_angle));
        }

        protected virtual Color CalculateColor(Particle p_particle)
        {
            return Color.White;
        }

        public virtual void Update(GameTime p_gameTime)
        {
            float t_dt = (float)p_gameTime.ElapsedGameTime.TotalSeconds;
            // Walking backwards lets RemoveAt drop a particle without shifting those not yet
            // visited. Velocity is updated before position, so the new velocity moves the particle
            // this frame.
            for (int i = m_LP_active.Count - 1; i >= 0; i--)
            {
                Particle t_particle = m_LP_active[i];
                t_particle.Velocity += t_particle.Acceleration * t_dt;
                t_particle.Position += t_particle.Velocity * t_dt;
                t_particle.Rotation += t_particle.RotationSpeed * t_dt;
                t_particle.TimeSinceStart += t_dt;
                // A lifetime of zero or less ends the particle on its first Update.
                if (t_particle.TimeSinceStart >= t_particle.Lifetime)
                {
                    m_LP_active.RemoveAt(i);
                    m_SP_free.Push(t_particle);
                }
            }
        }

        public void Draw(SpriteBatch p_spriteBatch)
        {
            for (int i = 0; i < m_LP_active.Count; i++)
            {
                DrawParticle(p_spriteBatch, m_LP_active[i]);
            }
        }

        protected virtual void DrawParticle(SpriteBatch p_spriteBatch, Particle p_particle)
        {
            // The alpha 4t(1 - t) is 0 at birth and at death and peaks at 1 halfway: t = 0.25
            // gives 0.75. Scale grows from 75% to 100% of Scale, so t = 0.5 draws at 0.875 times
            // Scale.
            float t_lifetimePercent = p_particle.TimeSinceStart / p_particle.Lifetime;
            float t_alpha = 4.0f * t_lifetimePercent * (1.0f - t_lifetimePercent);
            float t_scale = p_particle.Scale * (0.75f + 0.25f * t_lifetimePercent);
            // Multiplying the Color scales all four channels, which suits premultiplied-alpha
            // drawing. Rotation turns the sprite around the texture centre set in LoadContent.
            p_spriteBatch.Draw(texture, p_particle.Position, null, CalculateColor(p_particle) * t_alpha, p_particle.Rotation, origin, t_scale, SpriteEffects.None, 0.0f);
        }

        protected static float RandomBetween(float p_min, float p_max)
        {
            // NextDouble lies in [0, 1), so the result lies in [p_min, p_max).
            return p_min + (float)s_R_random.NextDouble() * (p_max - p_min);
        }

        #endregion
    }
}
