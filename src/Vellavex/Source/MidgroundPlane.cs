/*
 * Draws a vertical column of midground tiles that never ends, with a 0.9 parallax factor.
 * LoadTextures must run first: it loads the textures and starts a row-to-texture list with index 0
 * followed by 20 random picks. Draw works out which rows the camera sees. It grows that list on
 * demand through GetID, so each row keeps the texture it was first given. All state is static and
 * shared.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Heartblood.Source;

namespace Vellavex.Source
{
    static class MidgroundPlane
    {
        private const float c_f_height = 680;
        private static List<Texture2D> s_T_textures;
        private static List<int> s_i_ids;
        private static int s_i_lowerBound;
        private static Vector2 s_v2_position;
        private static Random s_R_rand;

        public static void LoadTextures(ContentManager p_content)
        {
            s_R_rand = new Random();
            // X stays fixed at 323; Draw only changes Y per row.
            s_v2_position = new Vector2(323, 0);
            s_T_textures = new List<Texture2D>();
            s_T_textures.Add(p_content.Load<Texture2D>(@"Textures\Backgrounds\Midgrounds\mid_01"));
            s_T_textures.Add(p_content.Load<Texture2D>(@"Textures\Backgrounds\Midgrounds\mid_02_01"));
            s_T_textures.Add(p_content.Load<Texture2D>(@"Textures\Backgrounds\Midgrounds\mid_02_02"));
            s_T_textures.Add(p_content.Load<Texture2D>(@"Textures\Backgrounds\Midgrounds\mid_02_03"));
            s_T_textures.Add(p_content.Load<Texture2D>(@"Textures\Backgrounds\Midgrounds\mid_02_04"));

            s_T_textures.Add(p_content.Load<Texture2D>(@"Textures\Backgrounds\Midgrounds\mid_03_01"));
            s_T_textures.Add(p_content.Load<Texture2D>(@"Textures\Backgrounds\Midgrounds\mid_03_02"));
            s_T_textures.Add(p_content.Load<Texture2D>(@"Textures\Backgrounds\Midgrounds\mid_03_03"));
            s_T_textures.Add(p_content.Load<Texture2D>(@"Textures\Backgrounds\Midgrounds\mid_03_04"));
            s_T_textures.Add(p_content.Load<Texture2D>(@"Textures\Backgrounds\Midgrounds\mid_03_05"));
            s_T_textures.Add(p_content.Load<Texture2D>(@"Textures\Backgrounds\Midgrounds\mid_03_05"));

            s_i_ids = new List<int>();
            // Row 0 always uses the first texture; rows 1 to 20 use indices 1 to 4, since Next
            // excludes its upper bound.
            s_i_ids.Add(0);
            for (int i = 0; i < 20; i++)
                s_i_ids.Add(s_R_rand.Next(1, 5));
            // Rows added later by GetID draw from index 6 up to the last texture.
            s_i_lowerBound = 6;
        }

        public static void Draw(SpriteBatch p_spriteBatch, float p_cameraPositionY, float p_cameraZoom)
        {
            float l_f_parallaxClose = 0.9f; // parallax.
            p_cameraPositionY *= l_f_parallaxClose;
            // Rows come every half tile height, hence the doubling. Example: camera Y 1000 becomes
            // 900, ceil(900/680) = 2, upper row 4.
            int l_i_upper = (int)Math.Ceiling(p_cameraPositionY / c_f_height) * 2;
            // Same example at zoom 1: (900 - 680)/680 = 0.32 truncates to 0, so rows 0 to 5 are
            // visited.
            int l_i_lower = (int)((p_cameraPositionY - c_f_height / p_cameraZoom) / c_f_height) * 2;
            for (int i = l_i_lower; i <= l_i_upper + 1; i++)
            {
                // Each row sits 340 px above the previous one. Dividing by 0.9 gets back the raw
                // camera Y, and 0.1 of it shifts the column: camera 1000 gives -i*340 - 100.
                s_v2_position.Y = i * -c_f_height / 2 - p_cameraPositionY / l_f_parallaxClose * (1 - l_f_parallaxClose);
                while (i >= s_i_ids.Count)
                {
                    s_i_ids.Add(GetID());
                }
                // Negative rows are skipped but still count in the depth span. Depth rises from
                // 0.9 toward 1.0 across the visible rows, e.g. (i - lower)/6 tenths above 0.9 for
                // six rows.
                if (i >= 0)
                    p_spriteBatch.Draw(s_T_textures[s_i_ids[i]], s_v2_position, null, Util.ColorWhite,
                        0f, Vector2.Zero, 1, SpriteEffects.None, 0.9f + 0.1f * 1 / (l_i_upper - l_i_lower + 1) * (i - l_i_lower));
            }
            
        }

        /// <summary>
        /// Draws again recursively until the pick differs from the last listed id, so two rows
        /// added here in a row never share a texture.
        /// </summary>
        private static int GetID()
        {
            int l_i_returnValue = s_R_rand.Next(s_i_lowerBound, s_T_textures.Count);
            if (l_i_returnValue != s_i_ids[s_i_ids.Count - 1])
            {
                return l_i_returnValue;
            }
            else
            {
                return GetID();
            }
        }
    }
}
