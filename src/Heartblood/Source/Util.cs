using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Heartblood.Source
{
    public static class Util
    {
        #region Constants

        public static readonly Color ColorWhite = Color.White;
        public const double TwoPi = Math.PI * 2.0;

        #endregion

        #region Math

        /// <summary>Interpolates from p_from to p_to; p_amount (0..1) is raised to p_exponent first.</summary>
        public static float Interpolate(float p_from, float p_to, float p_amount, float p_exponent)
        {
            float t_amount = (float)Math.Pow(MathHelper.Clamp(p_amount, 0.0f, 1.0f), p_exponent);
            return p_from + (p_to - p_from) * t_amount;
        }

        public static float SquaredLengthXY(float p_x, float p_y)
        {
            return p_x * p_x + p_y * p_y;
        }

        /// <summary>Hue in degrees, saturation and lightness from 0 to 1.</summary>
        public static Color CalculateHSLColor(float p_hue, float p_saturation, float p_lightness)
        {
            float t_hue = ((p_hue % 360.0f) + 360.0f) % 360.0f / 360.0f;
            float t_q = p_lightness < 0.5f ? p_lightness * (1.0f + p_saturation) : p_lightness + p_saturation - p_lightness * p_saturation;
            float t_p = 2.0f * p_lightness - t_q;
            return new Color(HueToChannel(t_p, t_q, t_hue + 1.0f / 3.0f), HueToChannel(t_p, t_q, t_hue), HueToChannel(t_p, t_q, t_hue - 1.0f / 3.0f));
        }

        private static float HueToChannel(float p_p, float p_q, float p_t)
        {
            if (p_t < 0.0f) p_t += 1.0f;
            if (p_t > 1.0f) p_t -= 1.0f;
            if (p_t < 1.0f / 6.0f) return p_p + (p_q - p_p) * 6.0f * p_t;
            if (p_t < 0.5f) return p_q;
            if (p_t < 2.0f / 3.0f) return p_p + (p_q - p_p) * (2.0f / 3.0f - p_t) * 6.0f;
            return p_p;
        }

        #endregion

        #region Input

        /// <summary>True when the button was down in the last frame and is up now.</summary>
        public static bool ButtonFlagUp(Buttons p_button, GamePadState p_current, GamePadState p_old)
        {
            return p_current.IsButtonUp(p_button) && p_old.IsButtonDown(p_button);
        }

        /// <summary>True when the key was down in the last frame and is up now.</summary>
        public static bool KeyFlagUp(Keys p_key, KeyboardState p_current, KeyboardState p_old)
        {
            return p_current.IsKeyUp(p_key) && p_old.IsKeyDown(p_key);
        }

        /// <summary>True when the key was up in the last frame and is down now.</summary>
        public static bool KeyFlagDown(Keys p_key, KeyboardState p_current, KeyboardState p_old)
        {
            return p_current.IsKeyDown(p_key) && p_old.IsKeyUp(p_key);
        }

        #endregion

        #region Gamer

        /// <summary>Only a signed-in gamer of a trial can buy the game.</summary>
        public static bool CanPlayerBuyGame(PlayerIndex p_playerIndex)
        {
            return Guide.IsTrialMode && Gamer.SignedInGamers[p_playerIndex] != null;
        }

        /// <summary>Replaces every character the font cannot draw by its default character or '?'.</summary>
        public static string GamerTagToSupportedCharacters(string p_gamerTag, SpriteFont p_font)
        {
            char t_replacement = p_font.DefaultCharacter ?? '?';
            StringBuilder t_builder = new StringBuilder(p_gamerTag.Length);
            foreach (char t_char in p_gamerTag)
            {
                t_builder.Append(p_font.Characters.Contains(t_char) ? t_char : t_replacement);
            }
            return t_builder.ToString();
        }

        #endregion

        #region Textures

        /// <summary>A copy of the texture in which every pixel within p_tolerance (per channel) of p_from becomes p_to.</summary>
        public static Texture2D GetTextureWithReplacedColor(Texture2D p_texture, Color p_from, Color p_to, GraphicsDevice p_graphics, int p_tolerance)
        {
            Color[] t_data = new Color[p_texture.Width * p_texture.Height];
            p_texture.GetData(t_data);
            for (int i = 0; i < t_data.Length; i++)
            {
                Color t_c = t_data[i];
                if (Math.Abs(t_c.R - p_from.R) <= p_tolerance && Math.Abs(t_c.G - p_from.G) <= p_tolerance && Math.Abs(t_c.B - p_from.B) <= p_tolerance)
                {
                    t_data[i] = new Color(p_to.R, p_to.G, p_to.B, t_c.A);
                }
            }
            Texture2D t_result = new Texture2D(p_graphics, p_texture.Width, p_texture.Height);
            t_result.SetData(t_data);
            return t_result;
        }

        #endregion
    }

    public static class VectorMath
    {
        /// <summary>Rotates the vector by p_angle radians.</summary>
        public static Vector2 vektorDrehen2D(Vector2 p_vector, float p_angle)
        {
            float t_cos = (float)Math.Cos(p_angle);
            float t_sin = (float)Math.Sin(p_angle);
            return new Vector2(p_vector.X * t_cos - p_vector.Y * t_sin, p_vector.X * t_sin + p_vector.Y * t_cos);
        }
    }
}
