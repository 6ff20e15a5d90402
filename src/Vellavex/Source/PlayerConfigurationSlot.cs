/*
 * Manages one player's slot on the setup screen, where the player joins and picks a colour. Each
 * frame, HandleInput compares the current gamepad state, and the keyboard state when enabled, with
 * the previous frame's to move the slot between NotPlaying, Playing and Ready. Draw then renders
 * the slot according to its state. All slots share the static colour table and the s_b_colorTaken
 * flags, so a colour held by one slot is skipped by the others. LoadTextures must run once before
 * any Draw because it builds the recoloured sprites that slots index by colour, and Initialize
 * sets the starting state and clears the remembered input.
 */
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Heartblood.Source;

namespace Vellavex.Source
{
    class PlayerConfigurationSlot
    {
        /// <summary>
        /// Seven player colours; the same index is used in s_b_colorTaken, the recoloured sprites
        /// built by LoadTextures, and ColorID.
        /// </summary>
        private static Color[] s_C_colors = new Color[]{ new Color(233, 16, 0, 255),
                                                        new Color(255, 77, 0, 255),
                                                        new Color(255, 229, 0, 255),
                                                        new Color(24, 255, 0, 255),
                                                        new Color(0, 255, 255, 255),
                                                        new Color(127, 0, 255, 255),
                                                        new Color(255, 1, 76, 255)};
        /// <summary>
        /// Shared by every slot; an entry is true while some slot holds that colour index.
        /// </summary>
        public static bool[] s_b_colorTaken = new bool[s_C_colors.Length];
        private const float c_f_width = 150;
        private const float c_f_height = 150;

        /// <summary>
        /// After LoadTextures, indices 0 to 6 hold the player sprite recoloured for each palette
        /// entry, and the extra last index holds the arrow drawn in the Playing state.
        /// </summary>
        private static Texture2D[] s_T_textures;
        private static Texture2D s_T_colorPanel;
        private static Vector2 s_v2_offsetButtonA;
        private static Vector2 s_v2_offsetPanel;
        private static Vector2 s_v2_offsetPlayer;
        public static Texture2D[] s_T_interfaceTextures;

        public enum State
        {
            NotPlaying,
            Playing,
            Ready,
            OnlyInFullGame
        }

        private State m_S_state;
        private int m_i_selectedColor;
        private bool m_b_holdsColor;
        private PlayerIndex m_PI_playerIndex;
        private bool m_b_readKeyboard;

        private Vector2 m_v2_Position;
        private GamePadState m_G_oldGamePad;
        private KeyboardState m_K_oldKeyboard;

        public static void LoadTextures(ContentManager p_content, GraphicsDevice p_graphics)
        {
            s_T_textures = new Texture2D[s_C_colors.Length + 1];
            s_T_textures[0] = p_content.Load<Texture2D>("Textures\\players_vellavex");

            s_T_textures[s_C_colors.Length] = p_content.Load<Texture2D>(@"Textures\GameModes\arrowHorizontal");

            Color l_C_colorToReplace = new Color(255, 0, 255, 255); //build textures with different colors into the texturearray.
            // Runs from the last index down so that index 0, which still holds the unrecoloured
            // source sprite, is overwritten last; counting upward would build every later sprite
            // from the already recoloured index 0.
            for (int i = s_C_colors.Length - 1; i >= 0; i--)
            {
                // Pixels matching the key colour are replaced by palette colour i.
                s_T_textures[i] = Heartblood.Source.Util.GetTextureWithReplacedColor(s_T_textures[0], l_C_colorToReplace, s_C_colors[i], p_graphics, 60);
            }
            s_v2_offsetButtonA = new Vector2(27, 43);
            // Centre of the sprite, used as the draw origin so the sprite is centred on the slot
            // position.
            s_v2_offsetPlayer = new Vector2(s_T_textures[0].Width * 0.5f, s_T_textures[0].Height * 0.5f);

            // The first seven bars follow the palette order, so a ColorID can index them directly;
            // index 7 is the plain bar.
            s_T_interfaceTextures = new Texture2D[8];
            s_T_interfaceTextures[0] = p_content.Load<Texture2D>("Textures\\Interface\\InterfaceBarRed");
            s_T_interfaceTextures[1] = p_content.Load<Texture2D>("Textures\\Interface\\InterfaceBarOrange");
            s_T_interfaceTextures[2] = p_content.Load<Texture2D>("Textures\\Interface\\InterfaceBarYellow");
            s_T_interfaceTextures[3] = p_content.Load<Texture2D>("Textures\\Interface\\InterfaceBarGreen");
            s_T_interfaceTextures[4] = p_content.Load<Texture2D>("Textures\\Interface\\InterfaceBarTurquoise");
            s_T_interfaceTextures[5] = p_content.Load<Texture2D>("Textures\\Interface\\InterfaceBarViolet");
            s_T_interfaceTextures[6] = p_content.Load<Texture2D>("Textures\\Interface\\InterfaceBarMagenta");
            s_T_interfaceTextures[7] = p_content.Load<Texture2D>("Textures\\Interface\\InterfaceBar");
        }

        public PlayerConfigurationSlot(Vector2 p_positionCentered, bool p_readKeyboard)
        {
            m_v2_Position = p_positionCentered;
            m_b_readKeyboard = p_readKeyboard;
        }

        public Color Color
        {
            get
            {
                return s_C_colors[m_i_selectedColor];
            }
        }

        public int ColorID
        {
            get
            {
                return m_i_selectedColor;
            }
        }

        public PlayerIndex PlayerIndex
        {
            get
            {
                return m_PI_playerIndex;
            }
            set
            {
                m_PI_playerIndex = value;
            }
        }

        public float PositionX
        {
            get
            {
                return m_v2_Position.X;
            }
            set
            {
                m_v2_Position.X = value;
            }
        }

        /// <summary>
        /// Zeroed previous states mean nothing counts as held, so the first HandleInput cannot see
        /// a release edge left over from stale input.
        /// </summary>
        public void Initialize(State p_state)
        {
            m_S_state = p_state;
            m_G_oldGamePad = new GamePadState();
            m_K_oldKeyboard = new KeyboardState();
        }

        /// <summary>
        /// Steps one index from p_current, upward or downward when p_down is set, wrapping within
        /// 0..6, and recurses past taken entries; the index it lands on is marked taken and this
        /// slot is flagged as holding a colour. Example: current 6 stepping up gives 7, which wraps
        /// to 0; if 0 is taken, the recursive call tries 1. Because the search starts after
        /// p_current, a join that passes 0 tries index 1 first.
        /// </summary>
        public int GetUnusedColor(int p_current, bool p_down)
        {
            int l_i_step = 1;
            if (p_down)
            {
                l_i_step = -1;
            }
            int l_i_new = p_current + l_i_step;
            if (l_i_new < 0)
            {
                l_i_new = s_C_colors.Length - 1;
            }
            else if (l_i_new >= s_C_colors.Length)
            {
                l_i_new = 0;
            }
            if (s_b_colorTaken[l_i_new])
            {
                return GetUnusedColor(l_i_new, p_down);
            }
            else
            {
                s_b_colorTaken[l_i_new] = true;
                m_b_holdsColor = true;
                return l_i_new;
            }
        }

        /// <summary>
        /// Clears the flag only when this slot holds a colour, so a slot that never picked one
        /// cannot free index 0 on behalf of another slot.
        /// </summary>
        public void UnuseColor()
        {
            if (m_b_holdsColor)
            {
                s_b_colorTaken[m_i_selectedColor] = false;
            }
            m_b_holdsColor = false;
        }

        /// <summary>
        /// Returns true only on the frame the slot joins; every other path returns false.
        /// </summary>
        public bool HandleInput()
        {
            GamePadState l_G_gamepad = GamePad.GetState(m_PI_playerIndex);
            KeyboardState l_K_keyboard = Keyboard.GetState();
            switch (m_S_state)
            {
                case State.NotPlaying:
                    if (ButtonPressed(Buttons.A, Keys.Enter, l_G_gamepad, l_K_keyboard))
                    {
                        m_S_state = State.Playing;
                        // Frees any colour still held from an earlier join, since backing out with
                        // B does not release it.
                        UnuseColor();
                        m_i_selectedColor = GetUnusedColor(0, false);

                        // Stores the states before the early return, as the end of the method
                        // would, so the same press is not seen again next frame.
                        m_G_oldGamePad = l_G_gamepad;
                        m_K_oldKeyboard = l_K_keyboard;
                        return true;
                    }
                    break;
                case State.Playing:
                    if (Up(l_G_gamepad, l_K_keyboard))
                    {
                        // Freeing first lets the search wrap back to this same colour when every
                        // other colour is taken.
                        UnuseColor();
                        m_i_selectedColor = GetUnusedColor(m_i_selectedColor, false);
                    }
                    else if (Down(l_G_gamepad, l_K_keyboard))
                    {
                        UnuseColor();
                        m_i_selectedColor = GetUnusedColor(m_i_selectedColor, true);
                    }
                    if (ButtonPressed(Buttons.A, Keys.Enter, l_G_gamepad, l_K_keyboard))
                    {
                        m_S_state = State.Ready;
                    }
                    else if (ButtonPressed(Buttons.B, Keys.Back, l_G_gamepad, l_K_keyboard))
                    {
                        m_S_state = State.NotPlaying;
                    }
                    break;
                case State.Ready:
                    if (ButtonPressed(Buttons.B, Keys.Back, l_G_gamepad, l_K_keyboard))
                    {
                        m_S_state = State.Playing;
                    }
                    break;
            }
            // Kept for the edge checks in the next frame.
            m_G_oldGamePad = l_G_gamepad;
            m_K_oldKeyboard = l_K_keyboard;
            return false;
        }

        /// <summary>
        /// Reports a release edge: the button or key was down in the previous frame and is up now.
        /// The alternative key is only read when m_b_readKeyboard is set.
        /// </summary>
        private bool ButtonPressed(Buttons p_button, Keys p_alternativeKey, GamePadState p_gamePad, KeyboardState p_keyboard) 
        {
            if (m_b_readKeyboard)
            {
                if (p_keyboard.IsKeyUp(p_alternativeKey) && m_K_oldKeyboard.IsKeyDown(p_alternativeKey))
                {
                    return true;
                }
            }
            return p_gamePad.IsButtonUp(p_button) &&
                m_G_oldGamePad.IsButtonDown(p_button); 
        }

        private bool Left(GamePadState p_gamePad, KeyboardState p_keyboard) 
        { 
            if (m_b_readKeyboard)
            {
                if (p_keyboard.IsKeyUp(Keys.Left) && m_K_oldKeyboard.IsKeyDown(Keys.Left))
                {
                    return true;
                }
            }
            // The stick counts only when it reaches -0.99 this frame after being above -0.9 the
            // frame before, so holding it past the threshold fires once.
            return ((p_gamePad.DPad.Left == ButtonState.Pressed &&
                m_G_oldGamePad.DPad.Left == ButtonState.Released) ||
                ((p_gamePad.ThumbSticks.Left.X <= -0.99f) &&
                m_G_oldGamePad.ThumbSticks.Left.X > -0.9f)); 
        }

        private bool Right(GamePadState p_gamePad, KeyboardState p_keyboard) 
        { 
            if (m_b_readKeyboard)
            {
                if (p_keyboard.IsKeyDown(Keys.Right) && m_K_oldKeyboard.IsKeyUp(Keys.Right))
                {
                    return true;
                }
            }
            return ((p_gamePad.DPad.Right == ButtonState.Pressed &&
                m_G_oldGamePad.DPad.Right == ButtonState.Released) ||
                ((p_gamePad.ThumbSticks.Left.X >= 0.99f) &&
                m_G_oldGamePad.ThumbSticks.Left.X < 0.9f)); 
        }
        
        private bool Up(GamePadState p_gamePad, KeyboardState p_keyboard) 
        {
            if (m_b_readKeyboard)
            {
                if (p_keyboard.IsKeyUp(Keys.Up) && m_K_oldKeyboard.IsKeyDown(Keys.Up))
                {
                    return true;
                }
            }
            // Fires on an Up key release, a D-pad press, or the stick rising through 0.9 since the
            // last frame.
            return ((p_gamePad.DPad.Up == ButtonState.Pressed &&
                m_G_oldGamePad.DPad.Up == ButtonState.Released) ||
                ((p_gamePad.ThumbSticks.Left.Y >= 0.9f) &&
                m_G_oldGamePad.ThumbSticks.Left.Y < 0.9f));
        }

        private bool Down(GamePadState p_gamePad, KeyboardState p_keyboard) 
        { 
            if (m_b_readKeyboard)
            {
                if (p_keyboard.IsKeyDown(Keys.Down) && m_K_oldKeyboard.IsKeyUp(Keys.Down))
                {
                    return true;
                }
            }
            // Fires on a Down key press, a D-pad press, or the stick falling through -0.9 since
            // the last frame.
            return ((p_gamePad.DPad.Down == ButtonState.Pressed &&
                m_G_oldGamePad.DPad.Down == ButtonState.Released) ||
                ((p_gamePad.ThumbSticks.Left.Y <= -0.9f) &&
                m_G_oldGamePad.ThumbSticks.Left.Y > -0.9f)); }

        public State SlotState
        {
            get
            {
                return m_S_state;
            }
            set
            {
                m_S_state = value;
            }
        }

        /// <summary>
        /// When p_drawAsLocked is set, this draws the full-game notice and hides the join hint; the
        /// slot state still chooses everything else.
        /// </summary>
        public void Draw(SpriteBatch p_spriteBatch, bool p_drawAsLocked)
        {
            if (p_drawAsLocked)
            {
                p_spriteBatch.DrawString(Game1.s_SF_vellavexFont25, "   Only in\n Full Game", m_v2_Position + new Vector2(-68, 34), Color.Black);
            }
            switch (m_S_state)
            {
                case State.NotPlaying:
                    // The character "1" in the button-image font is drawn around
                    // s_v2_offsetButtonA as the origin.
                    p_spriteBatch.DrawString(Game1.s_SF_buttonImages, "1", m_v2_Position, Color.White, 0, s_v2_offsetButtonA, 1, SpriteEffects.None, 0);
                    if (!p_drawAsLocked)
                    {
                        p_spriteBatch.DrawString(Game1.s_SF_vellavexFont20, "to Join", m_v2_Position + new Vector2(-42, 53), Color.Black);
                    }
                    break;
                case State.Playing:
                    // Full-brightness sprite at layer depth 0.1, plus the arrow texture at 0.3
                    // scale, rotated a quarter turn each way, above and below it to show that the
                    // colour can be cycled.
                    p_spriteBatch.Draw(s_T_textures[m_i_selectedColor], m_v2_Position + new Vector2(0, 8),
                        null, Util.ColorWhite, 0, s_v2_offsetPlayer, 1, SpriteEffects.None, 0.1f);
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFont20, "Ready?", m_v2_Position + new Vector2(-28, s_v2_offsetPlayer.Y + 24), Color.Black);
                    p_spriteBatch.Draw(s_T_textures[s_C_colors.Length], m_v2_Position + new Vector2(21, -57), null,
                        Util.ColorWhite, MathHelper.PiOver2, Vector2.Zero, 0.3f, SpriteEffects.None, 0f);
                    p_spriteBatch.Draw(s_T_textures[s_C_colors.Length], m_v2_Position + new Vector2(-16, 75), null,
                        Util.ColorWhite, -MathHelper.PiOver2, Vector2.Zero, 0.3f, SpriteEffects.None, 0f);
                    break;
                case State.Ready:
                    // Grey tint with no arrows shows that the colour choice is locked in.
                    p_spriteBatch.Draw(s_T_textures[m_i_selectedColor], m_v2_Position + new Vector2(0, 8),
                        null, Color.Gray, 0, s_v2_offsetPlayer, 1, SpriteEffects.None, 0);
                    p_spriteBatch.DrawString(Game1.s_SF_vellavexFont20, "Ready!", m_v2_Position + new Vector2(-28, s_v2_offsetPlayer.Y + 24), Color.Black);
                    break;
            }
        }
    }
}
