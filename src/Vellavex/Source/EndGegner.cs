/*
 * Runs the cloud boss fight. Initialize arms the boss, Update advances three separate state
 * machines each frame, TestCollision registers hits, and Draw and DrawInterface render the boss,
 * its health bar and a hint image. The movement state sets the position and the sound timers. The
 * animation state picks a frame index into the texture array. The hint state slides a help image
 * in after a long stretch without a hit. The laugh sound container links sound and animation: each
 * new laugh switches into a laugh pose, and the pose ends once the cue stops playing. Three hits
 * bring the lives to zero.
 */
using Heartblood.Source;
using Menu = Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Vellavex.Source
{
    class EndGegner
    {
        /// <summary>
        /// Movement phase. Prepared is inert: Update's movement switch has no case for it, and the
        /// hint countdown does not run in it.
        /// </summary>
        enum State
        {
            Prepared,
            FadingIn,
            Flying,
            Hit
        }

        /// <summary>
        /// Laugh pose sequence. Idle loops on its own, while each To* and From* state is a timed
        /// transition into or out of the lower or upper laugh loop.
        /// </summary>
        enum AnimationState
        {
            Idle,
            ToLower,
            Lower,
            FromLower,
            ToUpper,
            Upper,
            FromUpper,
            Hit
        }

        /// <summary>
        /// Lifecycle of the hint image that DrawInterface slides down from above the screen.
        /// </summary>
        enum HintState
        {
            Hiding,
            FadingIn,
            Showing,
            FadingOut
        }

        private const float c_f_bossFightDistance = 20000;
        /// <summary>
        /// In milliseconds, this sets both the length of the Hit phase and the gap between thunder
        /// sounds while flying.
        /// </summary>
        private const double c_d_bossHitTime = 3000;
        /// <summary>
        /// Milliseconds the boss takes to descend into place.
        /// </summary>
        private const double c_d_bossFadeInTime = 5000;
        private const double c_d_hintFadeIn = 1000;
        private const double c_d_hintShow = 10000;
        /// <summary>
        /// Length in milliseconds of every transition between the idle and laugh poses.
        /// </summary>
        private const double c_d_transitionToLaughTime = 200;
        private const int c_i_initialLives = 3;

        /// <summary>
        /// Index 0 is the health bar background and 1 is the bar. From 2 on come the boss frames,
        /// in the order the sprite sheet asset lists them. Draw reads indices 37 and 38 directly,
        /// so that list needs at least 37 entries.
        /// </summary>
        Texture2D[] m_T_texture;
        SpriteSheetRuntime.SpriteSheet m_SS_spriteSheet;
        Vector2 m_v2_position, m_v2_offset;
        float m_f_lastHeight, m_f_totalHeight;
        int m_i_hits;
        /// <summary>
        /// m_d_currentTime times the current movement phase and is reset at each phase change. The
        /// thunder and laugh times count down to the next sound. m_d_timeSinceLastHit is reused by
        /// every hint phase: it counts seconds while hiding and milliseconds in the other phases.
        /// </summary>
        double m_d_currentTime, m_d_thunderSoundTime, m_d_laughSoundTime, m_d_timeSinceLastHit;

        Texture2D m_T_hintTexture;
        Vector2 m_v2_hintPosition;
        float m_f_hintOffset;
        HintState m_HS_hintState;
        State m_S_state;
        
        AnimationState m_AS_state;
        double m_d_animationTime;
        Heartblood.Source.Audio.SoundContainer m_SC_laughing;
        /// <summary>
        /// Chooses the pose for the next laugh. It starts false, so the first laugh while flying
        /// uses the upper pose.
        /// </summary>
        bool m_b_laughType;
        int m_i_currentFrame;

        public EndGegner(ContentManager p_content)
        {
            // Starts centred horizontally; Initialize sets the vertical position.
            m_v2_position = new Vector2(Menu.ScreenManager.s_SM_screenManager.ScreenWidthOver2, 0);

            // The asset is a list of texture asset names, one per animation frame, placed after
            // the two interface textures.
            string[] filenameTextures = p_content.Load<string[]>("SpriteSheets\\Endgegner");
            int numberTexturesInCloud = 2 + filenameTextures.Length;

            m_T_texture = new Texture2D[numberTexturesInCloud];

            m_T_texture[0] = p_content.Load<Texture2D>("Textures\\cloud_boss_interface_background");
            m_T_texture[1] = p_content.Load<Texture2D>("Textures\\cloud_boss_interface_bar");
            for (int i = 0; i < filenameTextures.Length; ++i)
            {
                m_T_texture[i + 2] = p_content.Load<Texture2D>(filenameTextures[i]);
            }

            // Origin at the bottom centre of the first frame. Draw later replaces its Y with 375.
            m_v2_offset = new Vector2(m_T_texture[2].Width * 0.5f, m_T_texture[2].Height);


            m_T_hintTexture = p_content.Load<Texture2D>("Textures\\cloud_boss_hint");
            // Centres the hint on x = 1045. Its Y stays 0, and DrawInterface shifts it by
            // m_f_hintOffset.
            m_v2_hintPosition = new Vector2(1045f - m_T_hintTexture.Width * 0.5f, 0);


            m_i_hits = c_i_initialLives;
        }

        /// <summary>
        /// Resets lives, timers and the hint for a new fight. Passing float.MinValue leaves the
        /// boss Prepared and silent, and out of reach, because TestCollision needs the player's Y
        /// to be below the boss's Y. Any other height starts the fade-in with a laugh, a thunder
        /// clap and the lower laugh pose.
        /// </summary>
        public void Initialize(float p_height)
        {
            m_v2_position.Y = p_height;
            m_f_lastHeight = p_height;

            m_f_totalHeight = 0;
            m_i_hits = c_i_initialLives;
            m_S_state = State.Prepared;
            m_d_currentTime = 0;

            if (p_height != float.MinValue)
            {
                m_S_state = State.FadingIn;

                m_SC_laughing = Game1.PlaySound("Endboss");
                Game1.PlaySound("EndbossThunder");
                // This timer counts down only while Flying, so the next thunder comes 3000 ms
                // after the fade-in ends.
                m_d_thunderSoundTime = c_d_bossHitTime;

                m_AS_state = AnimationState.ToLower;
                // The pose matches the laugh that was just started.
                m_d_animationTime = c_d_transitionToLaughTime;
            }

            m_d_timeSinceLastHit = 0;
            m_HS_hintState = HintState.Hiding;
        }

        /// <summary>
        /// Call once per frame with the current scroll height. In the moving phases the boss's Y is
        /// set relative to it, so the boss keeps its place on screen as the view scrolls.
        /// </summary>
        public void Update(GameTime p_gameTime, float p_scrollHeight)
        {
            switch (m_S_state)
            {
                case State.FadingIn:
                    m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Descends from 2000 to 500 above the scroll height over c_d_bossFadeInTime,
                    // plus a ±40 bob at three times the sway rate. At 2500 ms the base distance is
                    // 1250.
                    m_v2_position.Y = p_scrollHeight - (MathHelper.Lerp(2000,
                        500,
                        (float)(m_d_currentTime / c_d_bossFadeInTime)) + (float)Math.Sin(p_gameTime.TotalGameTime.TotalSeconds * 3) * 40);
                    // Horizontal sway of ±40 around the screen centre, with a period of about 6.3
                    // s.
                    m_v2_position.X = (float)Menu.ScreenManager.s_SM_screenManager.ScreenWidthOver2 + (float)Math.Sin(p_gameTime.TotalGameTime.TotalSeconds) * 40;
                    if (m_d_currentTime >= c_d_bossFadeInTime)
                    {
                        m_S_state = State.Flying;
                        m_d_currentTime = 0;
                    }
                    break;

                case State.Flying:
                    // While flying, thunder repeats every c_d_bossHitTime ms. The timer pauses
                    // during FadingIn and Hit.
                    m_d_thunderSoundTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (m_d_thunderSoundTime <= 0)
                    {
                        Game1.PlaySound("EndbossThunder");
                        m_d_thunderSoundTime = c_d_bossHitTime;
                    }

                    // Initialize does not reset the laugh timer, so on a new instance it is 0 and
                    // a laugh starts on the first flying frame. After that one comes every 6600
                    // ms.
                    m_d_laughSoundTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (m_d_laughSoundTime <= 0)
                    {
                        m_SC_laughing = Game1.PlaySound("Endboss");
                        m_d_laughSoundTime = 6600;

                        // Each laugh switches to the other pose and starts its 200 ms transition
                        // in.
                        if (m_b_laughType)
                        {
                            m_AS_state = AnimationState.ToLower;
                        }
                        else
                        {
                            m_AS_state = AnimationState.ToUpper;
                        }

                        m_d_animationTime = c_d_transitionToLaughTime;
                        m_b_laughType = !m_b_laughType;
                    }

                    // Hovers 500 above the scroll height with the same bob and sway the fade-in
                    // ends on.
                    m_v2_position.Y = p_scrollHeight - (500 + (float)Math.Sin(p_gameTime.TotalGameTime.TotalSeconds * 3) * 40);
                    m_v2_position.X = (float)Menu.ScreenManager.s_SM_screenManager.ScreenWidthOver2 + (float)Math.Sin(p_gameTime.TotalGameTime.TotalSeconds) * 40;
                    break;

                case State.Hit:
                    // Sound timers pause during the hit. After c_d_bossHitTime ms the boss returns
                    // to Flying with its phase timer cleared.
                    m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    m_v2_position.Y = p_scrollHeight - (500 + (float)Math.Sin(p_gameTime.TotalGameTime.TotalSeconds * 3) * 40);
                    m_v2_position.X = MathHelper.Lerp((float)Menu.ScreenManager.s_SM_screenManager.ScreenWidthOver2 + (float)Math.Sin(p_gameTime.TotalGameTime.TotalSeconds - m_d_currentTime) * 40,
                                                        (float)Menu.ScreenManager.s_SM_screenManager.ScreenWidthOver2 + (float)Math.Sin(p_gameTime.TotalGameTime.TotalSeconds) * 40,
                                                        MathHelper.Clamp(0.0f, 1.0f, MathHelper.Lerp(-1.0f, 1.0f, (float)(m_d_currentTime / c_d_bossFadeInTime))));
                    if (m_d_currentTime >= c_d_bossHitTime)
                    {
                        m_S_state = State.Flying;
                        m_d_currentTime = 0;
                    }
                    break;
            }

            // The animation advances in every movement state, Prepared included.
            switch (m_AS_state)
            {
                case AnimationState.Idle:
                    m_d_animationTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Idle loops frames 0–11 at 75 ms each.
                    m_i_currentFrame = (int)((m_d_animationTime / 75) % 12);
                    break;

                case AnimationState.ToLower:
                    m_d_animationTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Counts down from 200 ms: frame 12 at 200, 13 at 100 and 14 near 0. It
                    // reaches 15, the first frame of the lower loop, only at exactly 0.
                    m_i_currentFrame = 12 + (int)((1 - (m_d_animationTime / c_d_transitionToLaughTime)) * 3);

                    if (m_d_animationTime <= 0)
                    {
                        m_AS_state = AnimationState.Lower;
                        m_d_animationTime = 0;
                    }
                    break;

                case AnimationState.Lower:
                    m_d_animationTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    // The lower laugh loops frames 15–22 at 75 ms each until the laugh cue stops.
                    // Stopping the laugh in TestCollision also ends it.
                    m_i_currentFrame = 15 + (int)((m_d_animationTime / 75) % 8);

                    if (!m_SC_laughing.Cue.IsPlaying)
                    {
                        Console.WriteLine("!playing: " + !m_SC_laughing.Cue.IsPlaying + " \t!Preparing: " + !m_SC_laughing.Cue.IsPreparing);
                        m_AS_state = AnimationState.FromLower;
                        m_d_animationTime = c_d_transitionToLaughTime;
                    }
                    break;

                case AnimationState.FromLower:
                    m_d_animationTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Mirrors ToLower: the ratio falls from 1, so the frames run from 15 down to
                    // 12 over 200 ms.
                    m_i_currentFrame = 12 + (int)((m_d_animationTime / c_d_transitionToLaughTime) * 3);

                    if (m_d_animationTime <= 0)
                    {
                        m_AS_state = AnimationState.Idle;
                        m_d_animationTime = 0;
                    }
                    break;

                case AnimationState.ToUpper:
                    m_d_animationTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Transition frames 23–25 into the upper loop, with the same timing as
                    // ToLower.
                    m_i_currentFrame = 23 + (int)((1 - (m_d_animationTime / c_d_transitionToLaughTime)) * 3);

                    if (m_d_animationTime <= 0)
                    {
                        m_AS_state = AnimationState.Upper;
                        m_d_animationTime = 0;
                    }
                    break;

                case AnimationState.Upper:
                    m_d_animationTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    // The upper laugh loops nine frames, 26–34.
                    m_i_currentFrame = 26 + (int)((m_d_animationTime / 75) % 9);

                    if (!m_SC_laughing.Cue.IsPlaying)
                    {
                        Console.WriteLine("!playing: " + !m_SC_laughing.Cue.IsPlaying + " \t!Preparing: " + !m_SC_laughing.Cue.IsPreparing);
                        m_AS_state = AnimationState.FromUpper;
                        m_d_animationTime = c_d_transitionToLaughTime;
                    }
                    break;

                case AnimationState.FromUpper:
                    m_d_animationTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Runs the frames from 26 down to 23 over 200 ms.
                    m_i_currentFrame = 23 + (int)((m_d_animationTime / c_d_transitionToLaughTime) * 3);

                    if (m_d_animationTime <= 0)
                    {
                        m_AS_state = AnimationState.Idle;
                        m_d_animationTime = 0;
                    }
                    break;

                // Only AnimationState.Hit reaches this case; it falls back to idle with frame 2.
                default:
                    m_AS_state = AnimationState.Idle;
                    m_i_currentFrame = 2;
                    break;
            }

            switch (m_HS_hintState)
            {
                case HintState.Hiding:
                    // The 45 s no-hit countdown runs in seconds, and only once the fight has
                    // started.
                    if (m_S_state != State.Prepared)
                    {
                        m_d_timeSinceLastHit += p_gameTime.ElapsedGameTime.TotalSeconds;
                        if (m_d_timeSinceLastHit >= 45)
                        {
                            m_d_timeSinceLastHit = 0;
                            m_HS_hintState = HintState.FadingIn;
                            // The hint starts fully hidden, one texture height above its resting
                            // place.
                            m_f_hintOffset = -m_T_hintTexture.Height;
                        }
                    }
                    break;

                case HintState.FadingIn:
                    m_d_timeSinceLastHit += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Slides down over c_d_hintFadeIn ms. At 500 ms it sits half a texture height
                    // above its resting place.
                    m_f_hintOffset = MathHelper.Lerp(-m_T_hintTexture.Height, 0, (float)(m_d_timeSinceLastHit / c_d_hintFadeIn));

                    if (m_d_timeSinceLastHit > c_d_hintFadeIn)
                    {
                        m_HS_hintState = HintState.Showing;
                        m_d_timeSinceLastHit = 0;
                    }
                    break;

                case HintState.Showing:
                    m_d_timeSinceLastHit += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (m_d_timeSinceLastHit > c_d_hintShow)
                    {
                        m_HS_hintState = HintState.FadingOut;
                        m_d_timeSinceLastHit = 0;
                    }
                    break;

                case HintState.FadingOut:
                    m_d_timeSinceLastHit += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                    // The fade-out reuses the fade-in duration and slides back up by one texture
                    // height.
                    m_f_hintOffset = MathHelper.Lerp(0, -m_T_hintTexture.Height, (float)(m_d_timeSinceLastHit / c_d_hintFadeIn));

                    if (m_d_timeSinceLastHit > c_d_hintFadeIn)
                    {
                        m_HS_hintState = HintState.Hiding;
                        m_d_timeSinceLastHit = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// A hit needs the player above the boss (a smaller Y) while super-jumping. It returns true
        /// only for the contact that starts a new Hit phase. Any contact that meets the test moves
        /// the boss's Y to the player's and restarts the hint countdown. In the moving phases that
        /// Y lasts only until Update recomputes it.
        /// </summary>
        public bool TestCollision(Player p_player)
        {
            if (p_player.Position.Y < m_v2_position.Y && p_player.IsSuperJump)
            {
                m_v2_position.Y = p_player.Position.Y;
                m_d_timeSinceLastHit = 0;
                m_HS_hintState = HintState.Hiding;

                if (m_S_state != State.Hit)
                {
                    // Further contact during the Hit phase costs no more lives.
                    m_i_hits--;
                    m_S_state = State.Hit;

                    if (m_SC_laughing != null)
                    {
                        // Stopping the cue also ends a Lower or Upper pose, because those loops
                        // leave once the cue stops playing.
                        m_SC_laughing.Stop(true);
                    }
                    Game1.PlaySound("EndbossHit");
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        public bool IsDefeated
        {
            get
            {
                // Lives count down from c_i_initialLives, one for each TestCollision call that
                // returns true.
                return m_i_hits == 0;
            }
        }

        public int Lives
        {
            get
            {
                return m_i_hits;
            }
        }

        public float Position
        {
            get
            {
                return m_v2_position.Y;
            }
        }

        public void Draw(SpriteBatch p_spriteBatch)
        {
            // Puts row 375 of each frame at the position, replacing the texture-height origin set
            // in the constructor.
            m_v2_offset.Y = 375;

            if (m_S_state != State.Hit)
            {
                // Animation frame n maps to texture n + 2, skipping the two interface textures.
                p_spriteBatch.Draw(m_T_texture[m_i_currentFrame + 2], m_v2_position, null, Util.ColorWhite, 0f, m_v2_offset, 1f, SpriteEffects.None, 0f);
            }
            else
            {
                // Texture 37 replaces the animation for the whole Hit phase.
                p_spriteBatch.Draw(m_T_texture[37], m_v2_position, null, Util.ColorWhite, 0f, m_v2_offset, 1f, SpriteEffects.None, 0f);
            }

            // Texture 38 is drawn in every state at the same anchor, centred on its own width, at
            // a different layer depth from the body.
            p_spriteBatch.Draw(m_T_texture[38], m_v2_position, null, Util.ColorWhite, 0f, new Vector2(m_T_texture[38].Width * 0.5f, m_v2_offset.Y), 1f, SpriteEffects.None, 0.01f);

        }

        /// <summary>
        /// Draws the health bar and the hint in screen space; p_offset moves the bar vertically.
        /// </summary>
        public void DrawInterface(SpriteBatch p_spriteBatch, float p_offset)
        {
            p_spriteBatch.Draw(m_T_texture[0], new Vector2((float)Menu.ScreenManager.s_SM_screenManager.ScreenWidthOver2, p_offset + (float)Menu.ScreenManager.s_SM_screenManager.ScreenHeight - 70), null, Util.ColorWhite, 0f, new Vector2(m_T_texture[0].Width * 0.5f, m_T_texture[0].Height), 1f, SpriteEffects.None, 0.1f);
            // Bar width scales with lives. A 300 px bar shows 100 px per life, so 200 px at two
            // lives.
            p_spriteBatch.Draw(m_T_texture[1], new Rectangle((int)((float)Menu.ScreenManager.s_SM_screenManager.ScreenWidthOver2 - m_T_texture[1].Width * 0.5f),
                (int)((int)p_offset + Menu.ScreenManager.s_SM_screenManager.ScreenHeight - m_T_texture[0].Height * 0.5f - 40),
                (int)((m_T_texture[1].Width / (float)c_i_initialLives) * m_i_hits),
                m_T_texture[1].Height), Util.ColorWhite);

            // The hint is drawn only in its visible phases. While it fades, m_f_hintOffset lifts
            // it from one texture height above its resting place down to 0.
            switch (m_HS_hintState)
            {
                case HintState.FadingIn:
                case HintState.FadingOut:
                    p_spriteBatch.Draw(m_T_hintTexture, m_v2_hintPosition + new Vector2(0.0f, m_f_hintOffset), Util.ColorWhite);
                    break;

                case HintState.Showing:
                    p_spriteBatch.Draw(m_T_hintTexture, m_v2_hintPosition, Util.ColorWhite);
                    break;
            }
        }
    }
}
