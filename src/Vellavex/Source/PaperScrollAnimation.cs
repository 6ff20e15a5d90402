/*
 * Loads a 31-frame scroll rotation animation and picks a frame from a vertical position, so moving
 * the scroll up or down makes it appear to roll. Draw centres the chosen frame horizontally on
 * screen at that height.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using Heartblood.Source;
using Heartblood.Source.Menu;

namespace Vellavex.Source
{
    class PaperScrollAnimation
    {
        public const float c_f_durchmesser = 210;

        private static Texture2D[] s_T_textures;

        public static void LoadTextures(ContentManager p_content)
        {
            s_T_textures = new Texture2D[31];

            for (int i = 0; i < 31; i++)
            {
                String t_filename = i.ToString();
                // Zero-pads to two digits, so frames load as ScrollRotate_00 through
                // ScrollRotate_30.
                if (t_filename.Length == 1)
                {
                    t_filename = "0" + t_filename;
                }

                s_T_textures[i] = p_content.Load<Texture2D>("Textures\\Scroll\\ScrollRotate_" + t_filename);
            }
        }

        public int GetIndexForHeight(float p_height, int p_offset)
        {
            // Dividing by π·c_f_durchmesser (about 660) gives the number of 30-frame cycles. For
            // example, height 330 gives 0.5, then 30 − (15 % 30) = frame 15.
            float t_length = p_height / c_f_durchmesser / (float)Math.PI;

            if (t_length >= 0)
            {
                // Height 0 with offset 0 gives 30 − 0 = 30, which is why 31 frames are loaded.
                // Results stay within 0..30; negative heights take the other branch and yield
                // 0..29.
                return (int)(30 - (Math.Abs(t_length * 30 + p_offset) % 30));
            }
            else
            {
                return (int)(Math.Abs(t_length * 30 + p_offset) % 30);
            }
        }

        public void Draw(SpriteBatch p_spriteBatch, float p_height, int p_offset, float p_scale)
        {
            int t_index = GetIndexForHeight(p_height, p_offset);

            p_spriteBatch.Draw(s_T_textures[t_index], new Vector2(ScreenManager.s_SM_screenManager.ScreenWidthOver2, p_height), null, Util.ColorWhite, 0, new Vector2(s_T_textures[t_index].Width * 0.5f, s_T_textures[t_index].Height * 0.5f), p_scale, SpriteEffects.None, 0);
        }
    }
}
