/*
 * Builds scrolling background planes that each show one texture from a shared, statically loaded
 * set, with separate midground and farground sets. LoadTextures must run before any plane is
 * constructed, because the constructor immediately indexes the static lists. The current-layer
 * indices and per-layer counts are static and shared by every instance, so the order in which
 * planes are created decides which layer each one gets. Draw then renders the chosen texture at
 * the plane's position, with a depth value that separates the two sets.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using Heartblood.Source;
using Heartblood.Source.Menu;

namespace Vellavex.Source
{
    class BackgroundPlane
    {
        public const float c_f_height = 480;
        public const float c_f_midgroundScrollSpeed = 0.5f;
        public const float c_f_fargroundScrollSpeed = 0.01f;

        private static Color s_C_color = Color.White;
        private static Random s_R_random = new Random();

        /// <summary>
        /// The outer list index is the layer; the inner array holds that layer's interchangeable
        /// textures, one of which is picked at random for each plane.
        /// </summary>
        private static List<Texture2D[]> s_T_texturesMidground;
        private static List<Texture2D[]> s_T_texturesFarground;

        /// <summary>
        /// How many more planes to create from the front layer. For the midground the front entry
        /// is removed only when the layer advances, so index 0 belongs to the current layer.
        /// </summary>
        private static List<int> s_i_midgroundLayerCounts;
        private static List<int> s_i_fargroundLayerCounts;

        private static int s_i_currentLayerMidground;
        private static int s_i_currentLayerFarground;

        private Vector2 m_v2_position;

        private int m_i_backgroundID;

        private int m_i_layerID;
        private int m_i_textureID;

        /// <summary>
        /// BackgroundID 0 = Midground
        /// BackgroundID 1 = Farground
        /// </summary>
        public static void LoadTextures(ContentManager p_content)
        {
            // Rebuilding the lists and resetting the current layers means a second call restarts
            // the layer sequence from layer 0.
            s_T_texturesMidground = new List<Texture2D[]>();
            s_i_midgroundLayerCounts = new List<int>();

            s_T_texturesMidground.Add(new Texture2D[] { 
                p_content.Load<Texture2D>("Textures\\Backgrounds\\Midgrounds\\mid_01")
            });
            // The counts are 1 plane from layer 0, then 5 from layer 1, then 15 from layer 2. For
            // example, the first plane drops layer 0's count to 0 and layer 1 starts; five planes
            // later layer 2 starts.
            s_i_midgroundLayerCounts.Add(1);

            s_T_texturesMidground.Add(new Texture2D[] { 
                p_content.Load<Texture2D>("Textures\\Backgrounds\\Midgrounds\\mid_02_01"),
                p_content.Load<Texture2D>("Textures\\Backgrounds\\Midgrounds\\mid_02_02"),
                p_content.Load<Texture2D>("Textures\\Backgrounds\\Midgrounds\\mid_02_03")
            });
            s_i_midgroundLayerCounts.Add(5);

            s_T_texturesMidground.Add(new Texture2D[] { 
                p_content.Load<Texture2D>("Textures\\Backgrounds\\Midgrounds\\mid_03_01"),
                p_content.Load<Texture2D>("Textures\\Backgrounds\\Midgrounds\\mid_03_02"),
                p_content.Load<Texture2D>("Textures\\Backgrounds\\Midgrounds\\mid_03_03")
            });
            s_i_midgroundLayerCounts.Add(15);

            s_i_currentLayerMidground = 0;

            s_T_texturesFarground = new List<Texture2D[]>();
            s_i_fargroundLayerCounts = new List<int>();

            s_T_texturesFarground.Add(new Texture2D[] { 
                p_content.Load<Texture2D>("Textures\\Backgrounds\\Fargrounds\\far_01")
            });
            s_i_fargroundLayerCounts.Add(1);

            s_i_currentLayerFarground = 0;
        }

        public BackgroundPlane(float p_lastPosition, int p_backgroundID)
        {
            // X stays 0, so planes are left-aligned; Y is the start position supplied by the
            // caller and is later moved through the Y property.
            m_v2_position = new Vector2(0, p_lastPosition);
            m_i_backgroundID = p_backgroundID;

            ChooseTexture();
        }

        public void ChooseTexture()
        {
            switch (m_i_backgroundID)
            {
                case 0:
                    {
                        // Random.Next(n) returns 0..n-1, so a one-texture layer always yields
                        // texture 0.
                        m_i_textureID = s_R_random.Next(s_T_texturesMidground[s_i_currentLayerMidground].Length);
                        m_i_layerID = s_i_currentLayerMidground;

                        // Decrement the current layer's count, and at 0 move on only if a further
                        // layer exists. On the last layer the count is not removed and keeps going
                        // negative, so it never equals 0 again and every later plane stays on that
                        // layer.
                        if (--s_i_midgroundLayerCounts[0] == 0)
                        {
                            if (s_i_currentLayerMidground < s_T_texturesMidground.Count - 1)
                            {
                                s_i_midgroundLayerCounts.RemoveAt(0);
                                s_i_currentLayerMidground++;
                            }
                        }

                        break;
                    }
                case 1:
                    {
                        // The farground picks in the same way from its single loaded layer.
                        m_i_textureID = s_R_random.Next(s_T_texturesFarground[s_i_currentLayerFarground].Length);
                        m_i_layerID = s_i_currentLayerFarground;

                        --s_i_fargroundLayerCounts[0];
                        if (s_i_midgroundLayerCounts[0] == 0)
                        {
                            s_i_fargroundLayerCounts.RemoveAt(0);

                            if (s_i_currentLayerFarground < s_T_texturesFarground.Count - 1)
                            {
                                s_i_currentLayerFarground++;
                            }
                        }

                        break;
                    }
            }
        }

        public float Y
        {
            get
            {
                return m_v2_position.Y;
            }
            set
            {
                m_v2_position.Y = value;
            }
        }

        public void Draw(SpriteBatch p_spriteBatch)
        {
            // Planes whose ID is neither 0 nor 1 draw nothing.
            if (m_i_backgroundID == 0)
            {
                // The last argument is the layer depth, 0.5 here versus 0.6 for the farground. It
                // only changes draw order when the caller's SpriteBatch sorts by depth.
                p_spriteBatch.Draw(s_T_texturesMidground[m_i_layerID][m_i_textureID], m_v2_position, null, s_C_color, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            }
            else if (m_i_backgroundID == 1)
            {
                p_spriteBatch.Draw(s_T_texturesFarground[m_i_layerID][m_i_textureID], m_v2_position, null, s_C_color, 0, Vector2.Zero, 1, SpriteEffects.None, 0.6f);
            }
        }
    }
}
