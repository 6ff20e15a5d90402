/*
 * Simulates, controls and draws one player in a vertical scrolling game. Each frame, Update reads
 * the keyboard and gamepad and runs a state machine (water stream, cloud, air, lightning stun,
 * death, super jump). Each state picks an acceleration and passes it to CalculatePhysics, which
 * integrates velocity and position. OnCollision is called from outside with the touched object; it
 * switches state and sets m_b_inWaterfall, which Update consumes and clears, so the player stays
 * in a waterfall or cloud only while collisions keep being reported every frame. Points collect as
 * temporary points that BreakMultiplier banks into the score times the multiplier. Tricks raise
 * the multiplier, and seven combo clouds trigger a super jump.
 */
namespace Vellavex.Source
{
    using Heartblood.Source;
    using Heartblood.Source.Audio;
    using Heartblood.Source.Menu;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Vellavex.Source.Particles;
    using SpriteSheetRuntime;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Holds every piece of per-player state. The static Initialize(ContentManager) must run before
    /// the first constructor call: ConstruktInterface reads the width of
    /// s_T_interfaceBackgroundBottom for interface IDs 1 and 3, and DrawInterface draws from
    /// s_SS_interfaceSpriteSheet.
    /// </summary>
    class Player
    {
        #region Konstanten
        /// <summary>
        /// Upper bound on the velocity vector's length in CalculatePhysics. Position advances by
        /// velocity times elapsed seconds, so this is in pixels per second.
        /// </summary>
        const float c_f_maxVelocity = 10000.0f;
        /// <summary>
        /// Per-frame horizontal damping while any acceleration is applied. It is also reused as the
        /// per-frame rotation decay while stunned.
        /// </summary>
        const float c_f_velocityDumpX = 0.95f;
        public const float c_f_velocityDumpY = 0.985f;
        /// <summary>
        /// Damping applied to both axes in a frame where the acceleration is exactly zero on both
        /// axes.
        /// </summary>
        const float c_f_velocityBreak = 0.93f;

        /// <summary>
        /// Frame counts per animation. A trick shows frame start + (int)(trickValue * count), so a
        /// count of 1 holds the flip on one frame while flipFront steps through 8.
        /// </summary>
        const int c_i_textureFramesIdle = 1;
        const int c_i_textureFramesSwimming = 8;
        const int c_i_textureFramesSuperjump = 1;
        const int c_i_textureFramesFlipRight = 1;
        const int c_i_textureFramesFlipLeft = 1;
        const int c_i_textureFramesFlipFront = 8;

        /// <summary>
        /// Length of one swim cycle in milliseconds. With 8 swim frames, each frame lasts 43.75 ms.
        /// </summary>
        const double c_d_animationDurationSwimming = 350.0;

        /// <summary>
        /// Used as the cap on the acceleration vector's length in CalculatePhysics, and also passed
        /// as a parameter to Rainbow snapshots and as a vertical offset for point particles.
        /// </summary>
        const float c_f_normalAcceleration = 100.0f;
        /// <summary>
        /// Steering scale: full left or right input adds 30 to the horizontal acceleration per
        /// frame, before the 100-length cap.
        /// </summary>
        const float c_f_maxHorizontalAcceleration = 30.0f;
        /// <summary>
        /// Added to vertical velocity once per frame, not scaled by elapsed time, so fall speed
        /// depends on frame rate.
        /// </summary>
        public const float c_f_gravity = 17.0f;
        public const float c_f_waterAcceleration = 10.0f;

        /// <summary>
        /// Stamina budget: a fast stroke costs 20, so a full bar of 200 pays for 10 fast strokes.
        /// Regeneration at 40 per second refills an empty bar in 5 seconds.
        /// </summary>
        const float c_f_maxAusdauer = 200.0f;
        const float c_f_ausdauerUsePerFlossenschlag = 20.0f;
        const float c_f_ausdauerRegenerationPerSecond = 40.0f;

        /// <summary>
        /// Vertical stroke velocities in a waterfall; negative is upward. A slow stroke resets to
        /// -400. Each fast stroke adds -250, giving -650, -900, -1150, -1400 and then clamping at
        /// -1500.
        /// </summary>
        public const float c_f_startAcceleration = -400.0f;
        public const float c_f_accelerationBonus = -250.0f;
        public const float c_f_maxAcceleration = -1500;

        /// <summary>
        /// Trick length in milliseconds. m_f_trickValue runs from 0 to 1 over this span.
        /// </summary>
        const double c_d_trickDuration = 350.0;
        const float c_f_trickAusdauerBonus = 60.0f;
        /// <summary>
        /// Longest stun from a failed trick, scaled by how much of the trick was left. The super
        /// jump's Rotation phase also uses this as its duration.
        /// </summary>
        const double c_d_trickFailStunnedTime = 1000.0;
        /// <summary>
        /// A trick with m_f_trickValue above 0.82 (1 - 0.18) counts as completed when interrupted.
        /// </summary>
        const float c_f_trickCompletionTolerance = 0.18f;

        /// <summary>
        /// How long the lightning stun lasts. After release, the second constant blocks new
        /// lightning hits for the same time.
        /// </summary>
        public const double c_d_lighteningDuration = 250.0;
        const double c_d_lighteningCollisionDelay = 250.0;

        /// <summary>
        /// Milliseconds after leaving a cloud or waterfall during which InAir still routes button
        /// presses to that surface's input handler instead of the double jump.
        /// </summary>
        const double c_d_inputDelayCloud = 100.0;
        const double c_d_inputDelayWaterfall = 250.0;

        const double c_d_starInWaterEmitDelay = 250.0;

        /// <summary>
        /// Also reused as the length of the super jump's Rise phase and in the death-state alpha
        /// formula in Draw.
        /// </summary>
        const double c_d_deathRespawnDelay = 2000.0;

        /// <summary>
        /// HUD element positions, relative to the top-left corner of the player's interface panel.
        /// </summary>
        const float c_f_interfaceLivePositionX = 153.0f;
        const float c_f_interfaceLivePositionY = 80.0f;
        const float c_f_interfaceMultiplierPositionX = 95.0f;
        const float c_f_interfaceMultiplierPositionY = 177.0f;
        const float c_f_interfaceScorePositionX = 203.0f;
        const float c_f_interfaceScorePositionY = 126.0f;
        const float c_f_interfacePointsPositionX = 201.0f;
        const float c_f_interfacePointsPositionY = 157.0f;
        const float c_f_interfaceNamePositionX = 70.0f;
        const float c_f_interfaceNamePositionY = 48.0f;

        /// <summary>
        /// Extra panel offset added when the title safe area is enabled. ConstruktInterface negates
        /// X for right-side panels so they move inward.
        /// </summary>
        const float c_f_interfaceSafeAreaOffsetX = 102.0f;
        const float c_f_interfaceSafeAreaOffsetY = 55.0f;

        static Texture2D s_T_interfaceBackgroundTop;
        /// <summary>
        /// Shared by all players and loaded once by the static Initialize. Every panel uses this
        /// bottom texture.
        /// </summary>
        static Texture2D s_T_interfaceBackgroundBottom;

        /// <summary>
        /// Static scratch vectors that DrawInterface overwrites before each use. They serve as draw
        /// origins so score and points text is right-aligned.
        /// </summary>
        static Vector2 s_v2_interfaceScoreOffset = new Vector2();
        static Vector2 s_v2_interfacePointsOffset = new Vector2();

        /// <summary>
        /// Where the combo cloud icon is drawn inside the panel.
        /// </summary>
        static Vector2 s_v2_interfaceCloudPositions = new Vector2(75.0f, 225.0f);

        static SpriteSheet s_SS_interfaceSpriteSheet;
        #endregion

        #region Initialize
        /// <summary>
        /// Loads the content shared by all players. Call it once before constructing any Player.
        /// </summary>
        public static void Initialize(ContentManager p_content)
        {
            s_T_interfaceBackgroundBottom = p_content.Load<Texture2D>(
                    "Textures\\Interface\\interfaceBackgroundBottom"
            );

            s_SS_interfaceSpriteSheet = p_content.Load<SpriteSheet>(
                "SpriteSheets\\interfaceComboClouds"
            );
        }
        #endregion

        #region Enumerations
        /// <summary>
        /// States with no case in Update (Jumping, DoubleJump, GameOver) fall to the default
        /// branch, which moves the position directly from the arrow keys and left stick without
        /// physics.
        /// </summary>
        enum State
        {
            Swimming,
            InWaterfall,
            Jumping,
            DoubleJump,
            SuperJump,
            InAir,
            InCloud,
            Lightening,
            Dead,
            GameOver,
        }

        /// <summary>
        /// RollLeft and RollRight are shown by rotating the sprite in Draw. RollForward only steps
        /// through the flipFront frames.
        /// </summary>
        enum TrickType
        {
            RollLeft,
            RollRight,
            RollForward,
        }

        /// <summary>
        /// Phases of the super jump, entered in order Rotation, Spawn, Rise, Ending. The
        /// transitions are timed by m_d_currentTime.
        /// </summary>
        enum SuperState
        {
            Rotation,
            Spawn, 
            Rise,
            Ending,
        }

        /// <summary>
        /// Only the waterfall state switches between these. A stroke sets Swimming, and the
        /// animation drops back to Idle when m_d_animationTime runs out.
        /// </summary>
        enum AnimationState
        {
            Idle,
            Swimming,
        }

        /// <summary>
        /// In OneClick, each press queues one timed trick. In Pressed, the trick advances only
        /// while the trick key is held.
        /// </summary>
        enum OptionTrickControl
        {
            OneClick,
            Pressed,
        }
        #endregion

        #region Felder
        #region Körper
        /// <summary>
        /// Stroke rate, in strokes per second, measured at the last waterfall stroke.
        /// WaterFallinput compares it against 1.5 and 1.6.
        /// </summary>
        double m_d_frequenzAktuell;

        /// <summary>
        /// m_S_lastState records which surface the player left, so InAir can keep sending input to
        /// that surface's handler while m_d_inputDelay is non-negative.
        /// </summary>
        State m_S_state,
            m_S_lastState;
        /// <summary>
        /// A lives value of int.MaxValue means lives are never decremented, and the HUD draws a
        /// rotated "8" in place of the count. Bonus lives reset when the multiplier breaks; the
        /// lives ratio resets on death and in Initialize.
        /// </summary>
        int m_i_lives,
            m_i_addedBonusLives,
            m_i_addedLivesRatio;

        SuperState m_SS_superJumpState;

        SpriteSheet m_SS_spriteSheet,
            m_SS_outlineSheet,
            m_SS_superJumpSheet;
        /// <summary>
        /// Half the size of the idle_01 frame, computed once in the constructor.
        /// </summary>
        Vector2 m_v2_offset;
        /// <summary>
        /// A texture frame of -1 makes Draw use the super jump sheet with m_i_currentSuperJumpFrame
        /// instead of the player sheet.
        /// </summary>
        int m_i_currentTextureFrame,
            m_i_currentSuperJumpFrame,
            m_i_currentTrickStartFrame;
        /// <summary>
        /// Remaining swim animation time in milliseconds. Each stroke adds one cycle, and the
        /// waterfall state counts it down.
        /// </summary>
        double m_d_animationTime;
        int m_i_currentTrickFrameCount;
        AnimationState m_AS_animationState;

        /// <summary>
        /// CalculatePhysics copies position into m_v2_positionOld before moving. The difference
        /// between them gives the last frame's movement, used for the air sprite, lightning
        /// deflection and big-waterfall points.
        /// </summary>
        Vector2 m_v2_position,
            m_v2_positionOld,
            m_v2_spawnPosition,
            m_v2_velocity,
            m_v2_acceleration;
        /// <summary>
        /// m_f_ausdauer is stamina, capped at c_f_maxAusdauer by RegenerateAusdauer and EndTrick.
        /// m_f_currtentAcceleration is the vertical velocity the next waterfall stroke builds on.
        /// </summary>
        float m_f_rotation,
            m_f_ausdauer,
            m_f_currtentAcceleration;
        /// <summary>
        /// Number of active combo clouds, from 0 to 7. Reaching 7 in RaiseCombo starts the super
        /// jump.
        /// </summary>
        int m_i_combo;
        List<ComboCloud> m_LCC_comboClouds;
        /// <summary>
        /// Multiplier applied when temporary points are banked. It starts at 1 and each completed
        /// OneClick trick raises it by one.
        /// </summary>
        int m_i_multyplier;
        float m_f_lastJumpPositionY;

        /// <summary>
        /// m_i_score holds banked points; m_i_temporaryPoints holds points still at stake until
        /// BreakMultiplier multiplies and banks them.
        /// </summary>
        int m_i_score,
            m_i_temporaryPoints;
        /// <summary>
        /// Fractional big-waterfall points. Whole multiples of 5 move into m_i_temporaryPoints and
        /// the rest is dropped.
        /// </summary>
        float m_f_smallTemporaryPoints;
        /// <summary>
        /// m_d_currentTime is shared by several states: the last stroke timestamp in
        /// WaterFallinput, the lightning countdown, the time since death, and the super jump phase
        /// timer. Each state writes it on entry.
        /// </summary>
        double m_d_currentTime,
            m_d_superJumpTime;
        double m_d_lighteningCollisionDelay;
        /// <summary>
        /// Unit direction the player is thrown in when the lightning stun ends. Its Y is forced
        /// upward.
        /// </summary>
        Vector2 m_v2_ligtheningDeflectionDirection;
        HighScoreData m_HSD_highScoreData;

        /// <summary>
        /// Allows one jump in the air. Touching a waterfall or cloud and respawning re-enable it,
        /// and DoubleJump consumes it.
        /// </summary>
        public bool m_b_doubleJumpEnabled;
        /// <summary>
        /// Set by OnCollision and cleared at the end of each waterfall or cloud frame in Update. If
        /// it is false when Update starts, the player has left the surface.
        /// </summary>
        bool m_b_inWaterfall;
        /// <summary>
        /// m_f_waterfallMiddle is the X the player is pulled toward in a small waterfall.
        /// m_f_desiredY is the resting height on a cloud.
        /// </summary>
        float m_f_waterfallMiddle,
            m_f_desiredY;
        bool m_b_bigWaterfall;

        bool m_b_drawOutline;

        /// <summary>
        /// Counts down every frame and may go negative. InAir treats any value below zero as
        /// expired.
        /// </summary>
        double m_d_inputDelay;

        /// <summary>
        /// Collision box, centred on the position at the end of Update. It is 20 by 40, widened to
        /// 1280 during the super jump.
        /// </summary>
        Rectangle m_R_rectangle;

        Color m_C_color;
        PlayerIndex m_PI_playerIndex;
        int m_i_playerID;
        #endregion

        #region Eingabe
        /// <summary>
        /// Previous frame's input, used for edge detection. Update stores the current states at its
        /// very end.
        /// </summary>
        KeyboardState m_K_oldKeyboard;
        GamePadState m_G_oldGamePad;

        /// <summary>
        /// The stroke key and the double jump key are both Enter (and both pad A). Which one a
        /// press means depends on the state and on m_d_inputDelay.
        /// </summary>
        Keys m_K_keyAcceleration = Keys.Enter,
            m_K_keyLeft = Keys.A,
            m_K_keyRight = Keys.D,
            m_K_keyDoubleJump = Keys.Enter,
            m_K_keyTrick = Keys.RightShift;

        Buttons m_B_buttonAcceleration = Buttons.A,
            m_B_buttonDoubleJump = Buttons.A,
            m_B_buttonLeft = Buttons.DPadLeft,
            m_B_buttonRight = Buttons.DPadRight,
            m_B_buttonTrick = Buttons.B;
        #endregion

        #region Tricksystem
        OptionTrickControl m_O_trickControl = OptionTrickControl.OneClick;

        /// <summary>
        /// Trick presses queued in OneClick mode. They are cleared each frame in a waterfall or
        /// cloud, and on death.
        /// </summary>
        int m_i_requestedTrickCount;
        bool m_b_doingTrick;
        double m_d_trickStart;
        TrickType m_TT_trickType;
        /// <summary>
        /// Trick progress from 0 to 1. It sets the frame, the Draw rotation and the stun length on
        /// failure.
        /// </summary>
        float m_f_trickValue;
        float m_f_trickValueLast;
        /// <summary>
        /// Remaining stun in milliseconds. IsStunned is true while it is positive.
        /// </summary>
        double m_d_trickStunnedTime;
        /// <summary>
        /// Trail drawn behind tricks and the super jump; null when there is no trail.
        /// </summary>
        Rainbow m_R_rainbow;
        /// <summary>
        /// Tricks started since the player last left a waterfall or cloud. EndTrick uses it to pay
        /// double and triple flip bonuses.
        /// </summary>
        int m_i_trickCount;
        #endregion

        #region Interface
        /// <summary>
        /// Screen position of the interface panel. CheckForPlayerDeath also moves the player here
        /// on death.
        /// </summary>
        Vector2 m_v2_interfacePosition = new Vector2(),
            m_v2_interfaceOffset = new Vector2();
        SpriteEffects m_SE_interfaceSpriteEffect;

        Texture2D m_T_interfaceTextureBackground;
        Vector2 m_v2_interfaceLivesPosition = new Vector2(),
            m_v2_interfaceMultiplierPosition = new Vector2(),
            m_v2_interfaceScorePosition = new Vector2(),
            m_v2_interfacePointsPosition = new Vector2(),
            m_v2_interfaceNamePosition = new Vector2(),
            m_V2_interfaceSafeAreaOffset = new Vector2();
        string m_s_multiplier,
            m_s_score,
            m_s_points,
            m_s_lives,
            m_s_name;
        
        /// <summary>
        /// Index into PlayerConfigurationSlot.s_T_interfaceTextures for the stamina bar texture.
        /// </summary>
        int m_i_interfaceColorID = 0;
        #endregion

        #region Particles
        RainbowStarsParticleSystem m_P_particlesRainbow;
        DeathParticleSystem m_P_particlesDeath_01;
        JumpParticleSystem m_P_particlesJump;
        WaterParticleSystem m_P_particlesWater;
        /// <summary>
        /// Point and flip pop-ups are tinted with the player's colour in the constructor.
        /// </summary>
        InterfaceParticleSystem m_P_particlesPoints100,
            m_P_particlesPoints5;
        StringParticleSystem m_P_particlesMultiplier;
        InterfaceParticleSystem m_P_particlesOneUp,
            m_P_particlesDoubleFlip,
            m_P_particlesTrippleFlip;

        /// <summary>
        /// Milliseconds until the next star particle while in a waterfall.
        /// </summary>
        double m_d_particleStarInWaterEmittDelay;
        #endregion

        #region Flags
        /// <summary>
        /// Request flags that are set in Update and cleared when read through their properties.
        /// </summary>
        bool m_b_pauseRequested;
        /// <summary>
        /// Set during the super jump so that the first waterfall entered afterwards does not break
        /// the multiplier, even if this player visited it before.
        /// </summary>
        bool m_b_didSuperjump;
        /// <summary>
        /// Vertical velocity when the Ending phase starts. It scales the shrinking rainbow trail.
        /// </summary>
        float m_f_initialSuperjumpVelocity;
        bool m_b_toggleSafeAreaRequested;
        #endregion

        #region Sound
        /// <summary>
        /// Handles of looping or long sounds, kept so they can be stopped early.
        /// </summary>
        SoundContainer m_SC_brutzel,
            m_SC_respawnMonk,
            m_SC_stunned;
        #endregion

        #region Joker
        Color replacementColor = new Color(255, 0, 255);
        /// <summary>
        /// Collision box widths for normal play and the super jump.
        /// </summary>
        int c_i_collisionWidthNormal = 20;
        int c_i_collisionWidthSuperJump = 1280;
        #endregion
        #endregion

        #region Konstruktor
        /// <summary>
        /// Builds a player for one of four interface slots. IDs 0 and 2 spawn at the left, IDs 1
        /// and 3 at the right, and other IDs keep a zero spawn position. A colour with zero alpha
        /// gets the default blue with no outline. Call Initialize(int, float) afterwards to set
        /// lives, state and position for a run.
        /// </summary>
        public Player(PlayerIndex p_index, int p_interfaceID, ContentManager p_content, GraphicsDevice p_graphics, Color p_color, int p_textureSet, int p_colorID)
        {
            m_i_interfaceColorID = p_colorID;
            m_PI_playerIndex = p_index;
            switch (p_interfaceID)
            {
                case 0:
                case 2:
                    m_v2_spawnPosition = new Vector2(290.0f, 400.0f);
                    break;

                case 1:
                case 3:
                    m_v2_spawnPosition = new Vector2(990.0f, 400.0f);
                    break;
            }
            m_i_playerID = p_interfaceID;
            // Runs before the colour is set. It depends only on the ID and the static panel
            // texture.
            ConstruktInterface(p_interfaceID);

            // A non-zero alpha marks an assigned player colour, which is also drawn as an outline.
            if (p_color.A != 0)
            {
                m_C_color = p_color;
                m_b_drawOutline = true;
            }
            else
            {
                m_C_color = new Color(34, 182, 244);
                m_b_drawOutline = false;
            }

            #region Körperteile
            m_SS_spriteSheet = p_content.Load<SpriteSheet>(
                "SpriteSheets\\Player"
            );
            m_SS_outlineSheet = p_content.Load<SpriteSheet>(
                "SpriteSheets\\PlayerOutline"
            );
            m_SS_superJumpSheet = p_content.Load<SpriteSheet>(
                "SpriteSheets\\SuperJump"
            );

            // Uses idle_01 because that is the neutral frame the player shows most often.
            m_v2_offset = new Vector2(
                m_SS_spriteSheet.SourceRectangle("idle_01").Width * 0.5f,
                m_SS_spriteSheet.SourceRectangle("idle_01").Height * 0.5f
            );

            m_R_rectangle = new Rectangle(0, 0, c_i_collisionWidthNormal, 40);

            m_K_oldKeyboard = new KeyboardState();
            #endregion

            #region Partikel
            // Seven clouds, one per combo step. Cloud i is activated when the combo reaches i + 1.
            m_LCC_comboClouds = new List<ComboCloud>(7);
            for (int i = 0; i < 7; i++)
            {
                m_LCC_comboClouds.Add(new ComboCloud(i));
            }

            m_P_particlesRainbow = new RainbowStarsParticleSystem();
            m_P_particlesRainbow.Initialize();
            m_P_particlesRainbow.LoadContent(p_content);

            m_P_particlesDeath_01 = new DeathParticleSystem();
            m_P_particlesDeath_01.Initialize();
            m_P_particlesDeath_01.LoadContent(p_content);

            m_P_particlesJump = new JumpParticleSystem();
            m_P_particlesJump.Initialize();
            m_P_particlesJump.LoadContent(p_content);

            m_P_particlesWater = new WaterParticleSystem(
                "Textures\\Particles\\water_01",
                new Vector2(0.5f, 1.0f),
                false
            );
            m_P_particlesWater.Initialize();
            m_P_particlesWater.LoadContent(p_content);

            // These pop-ups get the player's colour, so each player's points are told apart on
            // screen.
            m_P_particlesPoints100 = new InterfaceParticleSystem(
                "Textures\\Particles\\points100",
                10,
                m_C_color
            );
            m_P_particlesPoints100.Initialize();
            m_P_particlesPoints100.LoadContent(p_content);

            m_P_particlesPoints5 = new InterfaceParticleSystem(
                "Textures\\Particles\\points5",
                100,
                m_C_color
            );
            m_P_particlesPoints5.Initialize();
            m_P_particlesPoints5.LoadContent(p_content);

            m_P_particlesMultiplier = new StringParticleSystem(
                Game1.s_SF_brushedOutline,
                m_C_color
            );
            m_P_particlesMultiplier.Initialize();

            m_P_particlesOneUp = new InterfaceParticleSystem(
                "Textures\\Particles\\1Up",
                100,
                m_C_color
            );
            m_P_particlesOneUp.Initialize();
            m_P_particlesOneUp.LoadContent(p_content);

            m_P_particlesDoubleFlip = new InterfaceParticleSystem(
                "Textures\\Particles\\doubleFlip",
                100,
                m_C_color
            );
            m_P_particlesDoubleFlip.Initialize();
            m_P_particlesDoubleFlip.LoadContent(p_content);

            m_P_particlesTrippleFlip = new InterfaceParticleSystem(
                "Textures\\Particles\\trippleFlip",
                100,
                m_C_color
            );
            m_P_particlesTrippleFlip.Initialize();
            m_P_particlesTrippleFlip.LoadContent(p_content);

            #endregion

            m_HSD_highScoreData = new HighScoreData();
        }
        #endregion

        #region Initialisierung
        /// <summary>
        /// Resets the player for a new run. It starts in InAir at height 577 with full stamina,
        /// multiplier 1, no combo, no trick and no score. The name comes from the signed-in gamer
        /// tag for this pad, or falls back to "Player n" (ID 0 gives "Player 1").
        /// </summary>
        public void Initialize(int p_initialLives, float p_posX)
        {
            m_i_lives = p_initialLives;
            m_S_state = State.InAir;
            m_i_addedLivesRatio = 0;

            m_v2_positionOld = m_v2_position = new Vector2(p_posX, 577.0f);
            m_v2_velocity = Vector2.Zero;
            m_v2_acceleration = Vector2.Zero;

            m_f_ausdauer = c_f_maxAusdauer;

            m_i_combo = 0;
            m_i_multyplier = 1;

            m_i_score = 0;
            m_i_temporaryPoints = 0;

            m_d_inputDelay = 0.0;

            // Gamer tags are filtered to characters the 20-point font can draw.
            if (Gamer.SignedInGamers[m_PI_playerIndex] != null)
            {
                m_s_name = Util.GamerTagToSupportedCharacters(Gamer.SignedInGamers[m_PI_playerIndex].Gamertag, Game1.s_SF_vellavexFont20);
            }
            else
            {
                m_s_name = "Player " + (m_i_playerID + 1);
            }
            m_HSD_highScoreData.combo = 0;
            m_HSD_highScoreData.height = 0;
            m_HSD_highScoreData.score = 0;
            m_HSD_highScoreData.time = 0.0;
            m_HSD_highScoreData.name = m_s_name;

            m_b_doingTrick = false;
            m_f_trickValue = 0.0f;
            m_f_rotation = 0.0f;
            m_R_rainbow = null;

            // Hides every combo cloud left over from a previous run.
            for (int i = 0; i < m_LCC_comboClouds.Count; i++)
            {
                m_LCC_comboClouds[i].SetInactive();
            }

            m_b_pauseRequested = false;

            m_b_didSuperjump = false;

            // The player starts in InAir but is drawn with the cloud-sitting frame.
            m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("onCloud");
            m_AS_animationState = AnimationState.Idle;
            m_R_rectangle.Width = c_i_collisionWidthNormal;
        }
        #endregion

        #region Update
        /// <summary>
        /// One simulation step. Order: read input, run the state machine, update the combo clouds
        /// and break the combo if the highest one has expired, add play time, update particles, set
        /// the pause and safe-area flags, wrap X, count down timers, centre the collision box, and
        /// finally store input for edge detection. p_scrollPosition is used only when respawning
        /// from death.
        /// </summary>
        public void Update(GameTime p_gameTime, float p_scrollPosition)
        {
            #region Grundvariablen
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState gamepad = GamePad.GetState(m_PI_playerIndex);
            #endregion

            #region Statemachine
            // Most states finish by calling CalculatePhysics with the acceleration they chose. The
            // default branch moves the position directly.
            switch (m_S_state)
            {
                #region Schwimmen 
                case State.Swimming:
                    {
                        // Uses the fixed arrow keys, not the configurable keys. A diagonal of
                        // (100, 100) has length 141 and is scaled down to 100 in CalculatePhysics.
                        m_v2_acceleration.X = m_v2_acceleration.Y = 0.0f;

                        if (keyboard.IsKeyDown(Keys.Left))
                        {
                            m_v2_acceleration.X -= c_f_normalAcceleration;
                        }
                        if (keyboard.IsKeyDown(Keys.Right))
                        {
                            m_v2_acceleration.X += c_f_normalAcceleration;
                        }
                        if (keyboard.IsKeyDown(Keys.Up))
                        {
                            m_v2_acceleration.Y -= c_f_normalAcceleration;
                        }
                        if (keyboard.IsKeyDown(Keys.Down))
                        {
                            m_v2_acceleration.Y += c_f_normalAcceleration;
                        }

                        CalculatePhysics(p_gameTime);
                    }
                    break;
                #endregion

                #region WasserfallInput
                // Inside a waterfall: the player strokes upward with the acceleration button,
                // drifts down by default and steers sideways.
                case State.InWaterfall:
                    {
                        DetermineRumble();

                        // Clears queued tricks and lightning immunity while in the stream.
                        m_i_requestedTrickCount = 0;
                        m_d_lighteningCollisionDelay = 0.0;
                        // No collision was reported since the last frame, so the player has left
                        // the stream. For the next 250 ms InAir still sends presses to
                        // WaterFallinput. The return skips the rest of Update this frame,
                        // including combo cloud, particle, wrap, timer and input-history updates.
                        if (!m_b_inWaterfall)
                        {
                            m_f_lastJumpPositionY = m_v2_position.Y;
                            m_S_state = State.InAir;
                            m_S_lastState = State.InWaterfall;

                            m_d_inputDelay = c_d_inputDelayWaterfall;

                            Game1.PlaySound("ExitWaterfall");

                            m_i_trickCount = 0;
                            return;
                        }
                        else
                        {
                            #region Particles
                            // The delay is increased by the interval rather than reset, so
                            // leftover time carries over and emission stays at one star per 250
                            // ms.
                            if (m_d_particleStarInWaterEmittDelay <= 0.0)
                            {
                                m_P_particlesRainbow.AddParticles(m_v2_position, 1);

                                m_d_particleStarInWaterEmittDelay += c_d_starInWaterEmitDelay;
                            }
                            double p_d_elapsedTime = p_gameTime.ElapsedGameTime.TotalMilliseconds;
                            m_d_particleStarInWaterEmittDelay -= p_d_elapsedTime;

                            m_P_particlesWater.AddParticles(m_v2_position - new Vector2(0.0f, 40.0f));
                            #endregion

                            // Downward pull of 10 per frame, so the player sinks unless they
                            // stroke.
                            m_v2_acceleration.X = 0.0f;
                            m_v2_acceleration.Y = c_f_waterAcceleration;

                            WaterFallinput(p_gameTime, gamepad, keyboard, true);

                            // Small waterfalls pull X 15% of the way to the centre each frame:
                            // from 300 toward a centre of 340, X becomes 306.
                            if (!m_b_bigWaterfall)
                                m_v2_position.X += (m_f_waterfallMiddle - m_v2_position.X) * 0.15f;
                            else
                            {
                                // Points grow with the distance moved and the upward speed. Moving
                                // 10 px while rising at 650 gives 10/45 * 1 / 70 * 200 ≈ 0.63.
                                // Once the total passes 5, whole multiples of 5 are added (7.3
                                // adds 5) and the remainder is dropped.
                                m_f_smallTemporaryPoints += (m_v2_position - m_v2_positionOld).Length() / 45.0f * (-m_v2_velocity.Y / 650.0f) / 70.0f * 200.0f;
                                if (m_f_smallTemporaryPoints > 5.0f)
                                {
                                    m_i_temporaryPoints += 5 * (int)(m_f_smallTemporaryPoints / 5.0f);
                                    m_P_particlesPoints5.AddParticles(m_v2_position, (int)(m_f_smallTemporaryPoints / 5.0f));
                                    m_f_smallTemporaryPoints = 0.0f;
                                }
                            }

                            // The animation time counts down. The frame is the fraction of the
                            // current 350 ms cycle times 8: at 500 ms left, (500 - 350) / 350 * 8
                            // = 3.4 gives swim_00 + 3. Frames therefore play from +7 down to +0.
                            m_d_animationTime -= p_d_elapsedTime;
                            if (m_AS_animationState == AnimationState.Swimming)
                            {
                                if (m_d_animationTime <= 0.0)
                                {
                                    m_AS_animationState = AnimationState.Idle;
                                    m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("idle_01");
                                }
                                else
                                {
                                    double frame = (int)(m_d_animationTime / c_d_animationDurationSwimming) * c_d_animationDurationSwimming;
                                    m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("swim_00") + (int)((m_d_animationTime - frame) / c_d_animationDurationSwimming * c_i_textureFramesSwimming);
                                }
                            }
                            else
                            {
                                m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("idle_01");
                            }

                            // Steering is added after WaterFallinput, which may already have set
                            // the vertical velocity directly.
                            m_v2_acceleration.X += SteeringLeftRight(gamepad, keyboard) * c_f_maxHorizontalAcceleration;

                            CalculatePhysics(p_gameTime);
                            // Cleared so that the next Update leaves the waterfall unless
                            // OnCollision sets it again first.
                            m_b_inWaterfall = false;
                        }
                    }
                    break;
                #endregion

                #region In Air
                // Free flight with gravity. Surface input carries over briefly after leaving a
                // waterfall or cloud, and tricks are driven by the trick button.
                case State.InAir:
                    {
                        RegenerateAusdauer(p_gameTime);
                        DetermineRumble();
                        // Resets the stroke chain, so a stroke made during the carry-over after
                        // leaving a waterfall starts from -400 again.
                        m_f_currtentAcceleration = c_f_startAcceleration;
                        m_v2_acceleration.X = 0.0f;

                        if (!IsStunned())
                        {
                            // The stun has ended, so the looping stunned sound is stopped and
                            // released.
                            if (m_SC_stunned != null)
                            {
                                m_SC_stunned.Stop(true);
                                m_SC_stunned = null;
                            }
                            #region Wasserfall
                            // While the carry-over delay runs, the acceleration button still
                            // strokes or jumps from the surface just left. Any other last state
                            // ends the delay at once. After it expires, the button becomes the
                            // double jump.
                            if (m_d_inputDelay >= 0.0)
                            {
                                switch (m_S_lastState)
                                {
                                    case State.InWaterfall:
                                        {
                                            WaterFallinput(p_gameTime, gamepad, keyboard, false);
                                        }
                                        break;

                                    case State.InCloud:
                                        {
                                            CloudInput(gamepad, keyboard, p_gameTime);
                                        }
                                        break;

                                    default:
                                        m_d_inputDelay = -1.0;
                                        break;
                                }
                            }
                            else
                            {
                                DoubleJump(keyboard, gamepad);
                            }
                            #endregion

                            #region Tricks
                            if (m_O_trickControl == OptionTrickControl.OneClick)
                            {
                                #region Inputs aufnehmen
                                // Each new press queues one trick, so pressing during a running
                                // trick chains another right after it.
                                if (WasKeyClicked(keyboard, m_K_oldKeyboard, m_K_keyTrick) || WasButtonClicked(gamepad, m_G_oldGamePad, m_B_buttonTrick))
                                {
                                    m_i_requestedTrickCount++;
                                }
                                #endregion

                                #region Trick starten
                                // Starts the next queued trick. Its direction is read from the
                                // input held at this moment, and m_i_trickCount counts it for the
                                // flip bonus.
                                if (m_i_requestedTrickCount > 0 && !m_b_doingTrick)
                                {
                                    m_i_requestedTrickCount--;

                                    m_d_trickStart = p_gameTime.TotalGameTime.TotalMilliseconds;
                                    m_f_trickValue = 0.0f;
                                    DetermineTrickType(keyboard, gamepad);
                                    m_b_doingTrick = true;
                                    m_f_trickValueLast = 0.0f;

                                    m_P_particlesRainbow.AddParticles(m_v2_position, 5);
                                    m_R_rainbow = new Rainbow();

                                    Game1.PlaySound("Trick");

                                    m_i_trickCount++;
                                } 
                                #endregion

                                #region Tricksystem 
                                if (m_b_doingTrick)
                                {
                                    // The frame uses the value from the previous frame before the
                                    // value is updated. For flipFront, a value of 0.5 shows
                                    // flipFront00 + 4.
                                    m_i_currentTextureFrame = m_i_currentTrickStartFrame + (int)(m_f_trickValue * m_i_currentTrickFrameCount);
                                    // Progress comes from the time since the start, not from
                                    // accumulated steps: 175 ms in gives 0.5.
                                    m_f_trickValue = (float)((p_gameTime.TotalGameTime.TotalMilliseconds - m_d_trickStart) / c_d_trickDuration);
                                    m_P_particlesRainbow.AddParticles(m_v2_position, 1);
                                    m_R_rainbow.AddSnapshotOf(this, 50.0f, c_f_normalAcceleration);
                                    //Trick ist am Ende
                                    if (m_f_trickValue >= 1.0f)
                                    {
                                        EndTrick();
                                    }
                                }
                                else
                                {
                                    System.Console.Out.WriteLine("diff: " + (m_v2_position.X - m_v2_positionOld.X));
                                    // Without a trick, the sprite follows the last frame's
                                    // horizontal movement: more than 1.5 px left shows swim_00,
                                    // more than 1.5 px right shows swim_04, anything else shows
                                    // idle_01.
                                    if (m_v2_position.X - m_v2_positionOld.X < -1.5f)
                                    {
                                        m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("swim_00");
                                    }
                                    else if (m_v2_position.X - m_v2_positionOld.X > 1.5f)
                                    {
                                        m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("swim_04");
                                    }
                                    else
                                    {
                                        m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("idle_01");
                                    }
                                } 
                                #endregion
                            }
                            else
                            {
                                #region Tricksystem alt
                                // Hold-to-spin mode: a press starts the trick, holding advances it
                                // by elapsed time, and each full turn grants 60 stamina and wraps
                                // the value. It does not call EndTrick, so it never raises the
                                // multiplier.
                                if (WasKeyClicked(keyboard, m_K_oldKeyboard, m_K_keyTrick) || WasButtonClicked(gamepad, m_G_oldGamePad, m_B_buttonTrick))
                                {
                                    m_f_trickValue = 0.0f;
                                    DetermineTrickType(keyboard, gamepad);
                                    m_b_doingTrick = true;
                                    m_f_trickValueLast = 0.0f;
                                }

                                if (keyboard.IsKeyDown(m_K_keyTrick))
                                {
                                    m_P_particlesRainbow.AddParticles(m_v2_position, 1);
                                    m_f_trickValue += (float)(p_gameTime.ElapsedGameTime.TotalMilliseconds / c_d_trickDuration);
                                    if (m_f_trickValue >= 1.0f)
                                    {
                                        m_f_trickValueLast = 1.0f;
                                        m_f_trickValue -= 1.0f;
                                        m_f_ausdauer += c_f_trickAusdauerBonus;
                                    }
                                }
                                else
                                {
                                    // On release, a turn over 0.82 counts as complete. Just after
                                    // a wrap, a value under 0.18 also counts. Otherwise the value
                                    // falls back to 0 below.
                                    if (m_b_doingTrick)
                                    {
                                        if (m_f_trickValue > 1.0f - c_f_trickCompletionTolerance)
                                        {
                                            m_f_ausdauer += c_f_trickAusdauerBonus;
                                            m_f_trickValue = 1.0f;
                                        }

                                        if (m_f_trickValueLast == 1.0f)
                                        {
                                            if (m_f_trickValue < c_f_trickCompletionTolerance)
                                            {
                                                m_f_trickValue = 1.0f;
                                            }
                                        }
                                    }
                                    m_b_doingTrick = false;
                                }

                                if (!m_b_doingTrick)
                                {
                                    if (m_f_trickValue < 1.0f)
                                    {
                                        m_f_trickValue = 0.0f;
                                    }
                                }
                                #endregion
                            }
                            #endregion
                        }
                        else
                        {
                            // Stunned: input is ignored, the stun counts down and any spin decays
                            // by 5% per frame.
                            m_d_trickStunnedTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
                            m_f_rotation *= c_f_velocityDumpX;
                            
                        }
                        #region Jump&Run
                        // Gravity of 17 per frame. Combined with the 0.985 vertical damping in
                        // CalculatePhysics, fall speed settles near 17 * 0.985 / 0.015 ≈ 1116
                        // px/s.
                        m_v2_acceleration.X += SteeringLeftRight(gamepad, keyboard) * c_f_maxHorizontalAcceleration;
                        m_v2_acceleration.Y = c_f_gravity;

                        CalculatePhysics(p_gameTime);
                        #endregion
                    }
                    break;
                #endregion

                #region InCloud
                // Standing on a cloud. The player is held at the cloud's top, and the acceleration
                // button jumps off.
                case State.InCloud:
                    {
                        DetermineRumble();
                        m_i_requestedTrickCount = 0;
                        m_f_rotation *= 0.9f;
                        // No cloud collision was reported this frame, so the player falls into
                        // InAir with a 100 ms window where the button still jumps as from the
                        // cloud.
                        if (!m_b_inWaterfall)
                        {
                            m_S_state = State.InAir;
                            m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("idle_01");

                            m_d_inputDelay = c_d_inputDelayCloud;
                            m_S_lastState = State.InCloud;

                            m_i_trickCount = 0;
                        }
                        else
                        {
                            m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("onCloud");

                            m_v2_acceleration.X = 0.0f;

                            CloudInput(gamepad, keyboard, p_gameTime);
                            // Keeps the player one pixel above the resting height so they do not
                            // sink through the cloud.
                            if (m_v2_position.Y > m_f_desiredY)
                            {
                                m_v2_position.Y = m_f_desiredY - 1.0f;
                                m_S_lastState = State.InCloud;
                            }

                            CalculatePhysics(p_gameTime);
                            m_b_inWaterfall = false;
                        }
                    }
                    break;
                #endregion

                #region Lightening
                // Lightning stun: the sprite flickers and input is ignored until the countdown
                // runs out, then the player is thrown along the stored deflection.
                case State.Lightening:
                    {
                        DetermineRumble();
                        m_d_currentTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds;

                        // The sign of sin(t / 50) flips every 50π ≈ 157 ms, which alternates the
                        // two frames.
                        if (Math.Sin(m_d_currentTime / 50.0) < 0.0)
                        {
                            m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("lightening_01");
                        }
                        else
                        {
                            m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("lightening_02");
                        }

                        if (m_d_currentTime <= 0.0)
                        {
                            #region InAir
                            m_S_state = State.InAir;
                            m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("idle_01");

                            // Release speed is 700 px/s along the deflection, plus an immediate 10
                            // px nudge so the next frame does not start inside the cloud.
                            m_v2_velocity = m_v2_ligtheningDeflectionDirection * 700.0f;
                            m_v2_position += m_v2_ligtheningDeflectionDirection * c_f_waterAcceleration;

                            m_v2_acceleration.X = 0.0f;
                            m_v2_acceleration.Y = 0.0f;
                            CalculatePhysics(p_gameTime);

                            m_SC_brutzel = Game1.PlaySound("Burn");

                            // Starts the immunity window that OnCollision checks before allowing
                            // another lightning hit.
                            m_d_lighteningCollisionDelay = c_d_lighteningCollisionDelay; 
                            #endregion
                        }
                    }
                    break;
                #endregion

                // After a death with lives left. During this state the position is in screen
                // space, drifting from the spawn point toward the screen centre with a ±50 px sine
                // wobble, for at most 10 seconds.
                case State.Dead:
                    {
                        GamePad.SetVibration(m_PI_playerIndex, 0.0f, 0.0f);
                        m_f_rotation = 0.0f;
                        m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;

                        m_i_trickCount = 0;

                        #region animating spawning position
                        if (m_d_currentTime < 10000)
                        {
                            m_b_doubleJumpEnabled = true;
                            // The interpolation fraction is the elapsed time over 10 s: at 5 s it
                            // is 0.5.
                            m_v2_position.X = Util.Interpolate(m_v2_spawnPosition.X, ScreenManager.s_SM_screenManager.ScreenWidthOver2, (float)m_d_currentTime / 10000.0f, 0.5f) + (float)Math.Sin(m_d_currentTime / 500.0) * 50.0f;

                            m_v2_position.Y = Util.Interpolate(m_v2_spawnPosition.Y, ScreenManager.s_SM_screenManager.ScreenHeightOver2, (float)m_d_currentTime / 10000.0f, 0.5f) + (float)Math.Sin(m_d_currentTime / 400.0) * 50.0f;

                            // After the first 500 ms, a jump press respawns early. Only X velocity
                            // is cleared, so the -650 set by DoubleJump carries the player upward.
                            if (m_d_currentTime > 500.0)
                                if (DoubleJump(keyboard, gamepad))
                                {
                                    m_v2_velocity.X = 0.0f;
                                    Respawn(p_scrollPosition);
                                }
                        }
                        else
                        {
                            // At 10 s the player respawns automatically at rest.
                            m_v2_velocity.X = m_v2_velocity.Y = 0.0f;
                            Respawn(p_scrollPosition);
                        } 
                        #endregion
                    }
                    break;

                #region SuperJump
                // Super jump: the clouds spin, the player turns into a jet, rises through the
                // level and finally falls back into InAir. The collision box is widened for the
                // whole jump.
                case State.SuperJump:
                    {
                        m_d_currentTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                        m_d_superJumpTime += p_gameTime.ElapsedGameTime.TotalMilliseconds;
                        // Cycles through 19 jet frames, 40 ms each.
                        m_i_currentSuperJumpFrame = (int)((m_d_superJumpTime / 40.0) % 19.0);
                        m_R_rectangle.Width = c_i_collisionWidthSuperJump;

                        m_b_didSuperjump = true;

                        m_f_rotation *= 0.98f;
                        RegenerateAusdauer(p_gameTime);
                        switch (m_SS_superJumpState)
                        {
                            case SuperState.Rotation:
                                // Keeps every cloud's animation clock in step with the phase timer
                                // while they rotate.
                                for (int i = 0; i < m_LCC_comboClouds.Count; i++)
                                {
                                    m_LCC_comboClouds[i].m_d_currentTime = m_d_currentTime;
                                }

                                m_v2_acceleration.X = m_v2_acceleration.Y = 0.0f;
                                CalculatePhysics(p_gameTime);
                                // After the rotation phase, the clouds are hidden and frame -1
                                // switches Draw to the jet sheet.
                                if (m_d_currentTime > c_d_trickFailStunnedTime)
                                {
                                    m_SS_superJumpState = SuperState.Spawn;
                                    m_d_currentTime = 0.0;

                                    for (int i = 0; i < m_LCC_comboClouds.Count; i++)
                                    {
                                        m_LCC_comboClouds[i].SetInactive();
                                    }

                                    m_i_currentTextureFrame = -1;
                                }
                                break;

                            case SuperState.Spawn:
                                m_v2_acceleration.X = 0.0f;
                                m_v2_acceleration.Y = 4.0f;
                                CalculatePhysics(p_gameTime);
                                // After a short 800 ms sink, the rise begins with a fresh, wide
                                // rainbow trail.
                                if (m_d_currentTime > 800.0)
                                {
                                    m_SS_superJumpState = SuperState.Rise;
                                    m_d_currentTime = 0.0;
                                    m_R_rainbow = new Rainbow();
                                    m_R_rainbow.m_f_growth = 500.0f;
                                    m_R_rainbow.AddSnapshotOf(this, c_f_maxAusdauer, 500.0f);

                                    Game1.PlaySound("SuperJumpJet");
                                }
                                break;

                            case SuperState.Rise:
                                // Constant lift of 40 per frame for 2 s, with half the usual
                                // steering.
                                m_v2_acceleration.Y = -40.0f;
                                m_v2_acceleration.X = 0.0f;
                                m_v2_acceleration.X += SteeringLeftRight(gamepad, keyboard) * c_f_maxHorizontalAcceleration * 0.5f;
                                CalculatePhysics(p_gameTime);

                                m_R_rainbow.AddSnapshotOf(this, c_f_maxAusdauer, 500.0f);

                                if (m_d_currentTime > c_d_deathRespawnDelay)
                                {
                                    m_SS_superJumpState = SuperState.Ending;
                                    m_f_initialSuperjumpVelocity = m_v2_velocity.Y;
                                }
                                break;

                            case SuperState.Ending:
                                m_v2_acceleration.Y = c_f_gravity;
                                m_v2_acceleration.X = 0.0f;
                                m_v2_acceleration.X += SteeringLeftRight(gamepad, keyboard) * c_f_maxHorizontalAcceleration * 0.5f;

                                if (m_v2_velocity.Y < -100.0f)
                                {
                                    // The trail width follows the remaining upward speed as a
                                    // fraction of the starting speed: starting at -2000 and now at
                                    // -1000, cloudProgress is 0.5 and the width 100. Below 100
                                    // px/s upward, the trail is dropped.
                                    float p_f_progress = 1.0f - m_v2_velocity.Y / m_f_initialSuperjumpVelocity;
                                    float cloudProgress = MathHelper.Clamp((-1.0f * p_f_progress) + 1.0f, 0.0f, 1.0f);
                                    m_R_rainbow.AddSnapshotOf(this, cloudProgress * c_f_maxAusdauer, c_f_normalAcceleration);
                                }
                                else
                                {
                                    m_R_rainbow = null;
                                }

                                CalculatePhysics(p_gameTime);
                                // Once falling, the jump ends: combo cleared, collision box
                                // restored, normal sprite shown.
                                if (m_v2_velocity.Y > 0.0f)
                                {
                                    m_S_state = State.InAir;
                                    m_d_currentTime = 0.0;
                                    m_d_superJumpTime = 0.0;
                                    m_i_combo = 0;
                                    m_R_rectangle.Width = c_i_collisionWidthNormal;
                                    m_R_rainbow = null;
                                    m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("idle_01");
                                }
                                break;
                        }
                    }
                    break;
                #endregion

                // Debug-style direct movement by arrow keys and left stick, without physics.
                default:
                    if (keyboard.IsKeyDown(Keys.Left))
                    {
                        m_v2_position.X -= c_f_waterAcceleration;
                    }
                    if (keyboard.IsKeyDown(Keys.Right))
                    {
                        m_v2_position.X += c_f_waterAcceleration;
                    }
                    if (keyboard.IsKeyDown(Keys.Up))
                    {
                        m_v2_position.Y -= c_f_waterAcceleration;
                    }
                    if (keyboard.IsKeyDown(Keys.Down))
                    {
                        m_v2_position.Y += 1.0f;
                    }

                    m_v2_position.X += gamepad.ThumbSticks.Left.X * 5.0f;
                    m_v2_position.Y -= gamepad.ThumbSticks.Left.Y * 5.0f;
                    break;
            }
            #endregion

            // Clouds follow the player's position whether active or not; their own Update decides
            // what to do.
            for (int i = 0; i < m_LCC_comboClouds.Count; i++)
            {
                m_LCC_comboClouds[i].Update(m_v2_position, p_gameTime);
            }
            // The combo survives only while its highest cloud is alive. When that cloud expires,
            // every cloud is reset.
            if (m_i_combo > 0)
            {
                if (!m_LCC_comboClouds[m_i_combo - 1].IsAlive())
                {
                    BreakCombo();
                }
            }



            if (m_S_state != State.GameOver)
            {
                m_HSD_highScoreData.time += p_gameTime.ElapsedGameTime.TotalSeconds;
            }

            #region Updates
            m_P_particlesRainbow.Update(p_gameTime);
            m_P_particlesDeath_01.Update(p_gameTime);
            m_P_particlesJump.Update(p_gameTime);
            m_P_particlesWater.Update(p_gameTime);
            m_P_particlesPoints100.Update(p_gameTime);
            m_P_particlesPoints5.Update(p_gameTime);
            m_P_particlesMultiplier.Update(p_gameTime);

            m_P_particlesOneUp.Update(p_gameTime);
            m_P_particlesDoubleFlip.Update(p_gameTime);
            m_P_particlesTrippleFlip.Update(p_gameTime);
            #endregion

            #region General Controls

            // The flag is true only for the frame the input reports. PauseRequested clears it when
            // read.
            if (Util.ButtonFlagUp(Buttons.Start, gamepad, m_G_oldGamePad)
                || Util.KeyFlagUp(Keys.Space, keyboard, m_K_oldKeyboard))
            {
                m_b_pauseRequested = true;
            }
            else
            {
                m_b_pauseRequested = false;
            }

            if (Util.ButtonFlagUp(Buttons.Back, gamepad, m_G_oldGamePad)
                || Util.KeyFlagUp(Keys.Back, keyboard, m_K_oldKeyboard))
            {
                m_b_toggleSafeAreaRequested = true;
            }
            else
            {
                m_b_toggleSafeAreaRequested = false;
            }

            #endregion

            // X wraps between 320 and 960. The old X is moved by the same 640 px span, so the
            // movement delta used for sprites and deflection does not jump by the width of the
            // playfield.
            if (m_S_state != State.SuperJump)
            {
                if (m_v2_position.X < 320.0f)
                {
                    m_v2_position.X = 960.0f;
                    m_v2_positionOld.X += 640.0f;
                }
                else if (m_v2_position.X > 960.0f)
                {
                    m_v2_position.X = 320.0f;
                    m_v2_positionOld.X -= 640.0f;
                }
            }
            else
            {
                // During the super jump, X is clamped to the playfield instead of wrapped.
                if (m_v2_position.X < 320.0f)
                {
                    m_v2_position.X = 320.0f;
                }
                else if (m_v2_position.X > 960.0f)
                {
                    m_v2_position.X = 960.0f;
                }
            }

            #region Lightening
            if (m_d_lighteningCollisionDelay > 0.0)
            {
                m_d_lighteningCollisionDelay -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            #endregion

            #region Cloud
            // Keeps counting below zero; the InAir state only checks the sign.
            m_d_inputDelay -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
            #endregion

            #region Og
            // Centres the collision box on the position.
            m_R_rectangle.X = (int)m_v2_position.X - m_R_rectangle.Width / 2;
            m_R_rectangle.Y = (int)m_v2_position.Y - m_R_rectangle.Height / 2;

            // Must run last so the next frame's clicks are measured against this frame's input.
            m_K_oldKeyboard = keyboard;
            m_G_oldGamePad = gamepad;
            #endregion
        }
        #endregion

        /// <summary>
        /// Pad rumble grows as stamina runs low: vibration = clamp(1 - stamina / 200 * 3, 0, 1) *
        /// 0.5. Above 66.7 stamina it is 0; at 33.3 it is 0.25; at 0 it is 0.5.
        /// </summary>
        void DetermineRumble()
        {
            float vibration = MathHelper.Clamp(1.0f - m_f_ausdauer / c_f_maxAusdauer * 3.0f, 0.0f, 1.0f) * 0.5f;
            GamePad.SetVibration(m_PI_playerIndex, vibration, vibration);
        }

        #region Wasserfall Input
        /// <summary>
        /// Handles a waterfall stroke. The stroke rate is 1000 divided by the milliseconds since
        /// the last stroke. A rate above 1.6 is a fast stroke that costs stamina and builds speed;
        /// a slower one resets to the start velocity for free. m_d_currentTime is read as the last
        /// stroke's timestamp.
        /// </summary>
        void WaterFallinput(GameTime p_gameTime, GamePadState gamepad, KeyboardState keyboard, bool p_regenerateAusdauer)
        {
            // For a 500 ms gap the rate is 2.0 (fast); for an 800 ms gap it is 1.25 (slow).
            double p_d_frequenzANpeil = p_gameTime.TotalGameTime.TotalMilliseconds - m_d_currentTime;
            p_d_frequenzANpeil = 1.0 / p_d_frequenzANpeil * 1000.0;

            // Stamina regenerates only while stroking slowly (rate of 1.5 or less, last or
            // current) and only when the caller allows it. The InAir carry-over passes false.
            if (((m_d_frequenzAktuell <= 1.5 || p_d_frequenzANpeil <= 1.5) && m_f_ausdauer < c_f_maxAusdauer) && p_regenerateAusdauer)
            {
                RegenerateAusdauer(p_gameTime);
            }

            if (!IsStunned())
            {
                m_f_rotation *= 0.9f;

                if (WasKeyClicked(keyboard, m_K_oldKeyboard, m_K_keyAcceleration) || WasButtonClicked(gamepad, m_G_oldGamePad, m_B_buttonAcceleration))
                {
                    // The sound cue receives the current stamina so it can vary with it.
                    Game1.PlaySound("AusdauerAlle").Cue.SetVariable("Ausdauer", m_f_ausdauer);
                    m_d_frequenzAktuell = p_d_frequenzANpeil;

                    if (m_d_frequenzAktuell > 1.6)
                    {
                        // A fast stroke without 20 stamina left does nothing, but still records
                        // its rate and timestamp below.
                        if (m_f_ausdauer >= c_f_ausdauerUsePerFlossenschlag)
                        {
                            m_f_ausdauer -= c_f_ausdauerUsePerFlossenschlag;

                            m_f_currtentAcceleration += c_f_accelerationBonus;
                            if (m_f_currtentAcceleration < c_f_maxAcceleration)
                            {
                                m_f_currtentAcceleration = c_f_maxAcceleration;
                            }

                            m_v2_velocity.Y = m_f_currtentAcceleration;

                            m_AS_animationState = AnimationState.Swimming;
                            // A stroke starts a new cycle, or adds one 350 ms cycle if one is
                            // still running.
                            if (m_d_animationTime < 0.0)
                            {
                                m_d_animationTime = c_d_animationDurationSwimming;
                            }
                            else
                            {
                                m_d_animationTime += (4.0 / 4.0f) * c_d_animationDurationSwimming;
                            }

                            Game1.PlaySound("Swimming");
                        }
                    }
                    else
                    {
                        m_v2_velocity.Y = m_f_currtentAcceleration = c_f_startAcceleration;

                        m_AS_animationState = AnimationState.Swimming;
                        if (m_d_animationTime < 0.0)
                        {
                            m_d_animationTime = c_d_animationDurationSwimming;
                        }
                        else
                        {
                            m_d_animationTime += (4.0 / 4.0f) * c_d_animationDurationSwimming;
                        }

                        Game1.PlaySound("Swimming");
                    }
                    // Timestamp for measuring the next stroke's rate.
                    m_d_currentTime = p_gameTime.TotalGameTime.TotalMilliseconds;
                }
            }
            else
            {
                m_d_trickStunnedTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
                m_f_rotation *= c_f_velocityDumpX;
            }
        }
        #endregion

        #region Wolken Input
        /// <summary>
        /// On a cloud or just after leaving one, the acceleration button launches upward at 650
        /// px/s. Setting the last state to InAir ends the carry-over window on the next InAir
        /// frame.
        /// </summary>
        void CloudInput(GamePadState gamepad, KeyboardState keyboard, GameTime p_gameTime)
        {
            if (!IsStunned())
            {
                if (WasButtonClicked(gamepad, m_G_oldGamePad, m_B_buttonAcceleration) || WasKeyClicked(keyboard, m_K_oldKeyboard, m_K_keyAcceleration))
                {
                    m_v2_velocity.Y = -650.0f;
                    m_P_particlesJump.AddParticles(m_v2_position);
                    Game1.PlaySound("AufprallPlattform");
                    m_S_lastState = State.InAir;
                }
            }
            else
            {
                // Stunned: the stun timer and spin decay advance here instead.
                m_d_trickStunnedTime -= p_gameTime.ElapsedGameTime.TotalMilliseconds;
                m_f_rotation *= c_f_velocityDumpX;
                
            }
        }
        #endregion

        #region Trick
        /// <summary>
        /// bestimmt den entsprechenden Tricktype
        /// </summary>
        void DetermineTrickType(KeyboardState keyboard, GamePadState p_gamePad)
        {
            // Left takes priority over right. Any negative stick X counts, so a resting stick with
            // slight drift can select a roll.
            if (keyboard.IsKeyDown(m_K_keyLeft) || p_gamePad.ThumbSticks.Left.X < 0.0f
                || p_gamePad.IsButtonDown(m_B_buttonLeft))
            {
                m_TT_trickType = TrickType.RollLeft;

                m_i_currentTrickStartFrame = m_SS_spriteSheet.GetIndex("flipLeft");
                m_i_currentTrickFrameCount = c_i_textureFramesFlipLeft;
            }
            else if (keyboard.IsKeyDown(m_K_keyRight) || p_gamePad.ThumbSticks.Left.X > 0.0f
                || p_gamePad.IsButtonDown(m_B_buttonRight))
            {
                m_TT_trickType = TrickType.RollRight;

                m_i_currentTrickStartFrame = m_SS_spriteSheet.GetIndex("flipRight");
                m_i_currentTrickFrameCount = c_i_textureFramesFlipRight;
            }
            else
            {
                m_TT_trickType = TrickType.RollForward;

                m_i_currentTrickStartFrame = m_SS_spriteSheet.GetIndex("flipFront00");
                m_i_currentTrickFrameCount = c_i_textureFramesFlipFront;
            }
        }

        /// <summary>
        /// beendet einen Trick, bescherrt Ausdauerbonus und hebt Multiplier
        /// </summary>
        void EndTrick()
        {
            // Does nothing without a running trick, so calling it from ActivateSuperjump is
            // harmless. A finished trick grants 60 stamina (capped at 200) and raises the
            // multiplier.
            if (m_b_doingTrick)
            {
                #region Trick beenden
                m_R_rainbow = null;
                m_b_doingTrick = false;
                m_f_rotation = 0.0f;
                m_f_ausdauer += c_f_trickAusdauerBonus;
                m_f_ausdauer = MathHelper.Clamp(m_f_ausdauer, 0.0f, c_f_maxAusdauer);

                RaiseMultiplier();
                #endregion

                m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("idle_01");

                #region Postpoints
                // Bonus by tricks in the current airtime: the 2nd adds 250 with a "double flip"
                // pop-up, the 3rd adds 1000 with a "triple flip" pop-up, and each later one adds
                // 1000 silently.
                if (m_i_trickCount == 2)
                {
                    m_P_particlesDoubleFlip.AddParticles(m_v2_position, 1);
                    m_i_temporaryPoints += 250;
                }
                else if (m_i_trickCount == 3)
                {
                    m_P_particlesTrippleFlip.AddParticles(m_v2_position, 1);
                    m_i_temporaryPoints += 1000;
                }
                else if (m_i_trickCount > 3)
                {
                    m_i_temporaryPoints += 1000;
                }
                #endregion
            }
        }
        #endregion

        #region DoubleJump
        /// <summary>
        /// springt
        /// </summary>
        public bool DoubleJump(KeyboardState p_keyboard, GamePadState p_gamePad)
        {
            // Works once per airtime and only on a fresh press. It raises the upward speed to at
            // least 650 but never slows a faster rise: -900 stays -900. It returns true when the
            // jump was used.
            if (m_b_doubleJumpEnabled)
            {
                if ((p_keyboard.IsKeyDown(m_K_keyDoubleJump) && m_K_oldKeyboard.IsKeyUp(m_K_keyDoubleJump))
                    || (p_gamePad.IsButtonDown(m_B_buttonDoubleJump) && m_G_oldGamePad.IsButtonUp(m_B_buttonDoubleJump)))
                {
                    if (-650.0f < m_v2_velocity.Y)
                    {
                        m_v2_velocity.Y = -650.0f;
                    }
                    m_P_particlesJump.AddParticles(m_v2_position);
                    m_b_doubleJumpEnabled = false;
                    return true;
                }
            }
            return false;
        } 
        #endregion

        #region Physik
        /// <summary>
        /// Acceleration is added to velocity once per frame, without time scaling, after capping
        /// its length at 100. Velocity is capped at 10000, then moves the position by velocity
        /// times elapsed seconds. Damping follows: 0.93 on both axes with no acceleration,
        /// otherwise 0.95 horizontally and 0.985 vertically.
        /// </summary>
        public void CalculatePhysics(GameTime p_gameTime)
        {
            // Stores the pre-move position so the movement delta can be read after this call.
            m_v2_positionOld = m_v2_position;
            if (m_v2_acceleration.Length() > c_f_normalAcceleration)
            {
                m_v2_acceleration.Normalize();
                m_v2_acceleration *= c_f_normalAcceleration;
            }

            m_v2_velocity += m_v2_acceleration;
            if (m_v2_velocity.Length() > c_f_maxVelocity)
            {
                m_v2_velocity.Normalize();
                m_v2_velocity *= c_f_maxVelocity;
            }

            m_v2_position += m_v2_velocity * (float)p_gameTime.ElapsedGameTime.TotalSeconds;

            if (m_v2_acceleration.X == 0.0f && m_v2_acceleration.Y == 0.0f)
            {
                m_v2_velocity *= c_f_velocityBreak;
            }
            else
            {
                m_v2_velocity.X *= c_f_velocityDumpX;
                m_v2_velocity.Y *= c_f_velocityDumpY;
            }
        } 
        #endregion

        #region Ausdauer regenerieren
        /// <summary>
        /// regeneriert Ausdauer
        /// </summary>
        void RegenerateAusdauer(GameTime p_gameTime)
        {
            m_f_ausdauer += c_f_ausdauerRegenerationPerSecond * (float)p_gameTime.ElapsedGameTime.TotalSeconds;
            if (m_f_ausdauer > c_f_maxAusdauer) m_f_ausdauer = c_f_maxAusdauer;
        } 
        #endregion

        #region Trickfail
        /// <summary>
        /// ein missglückter Trick, Stun
        /// </summary>
        void TrickFailed()
        {
            m_d_trickStunnedTime = c_d_trickFailStunnedTime * (1.0f - m_f_trickValue);
            m_SC_stunned = Game1.PlaySound("Stunned");
        }
        #endregion

        #region Color von Layers7Wireframe auf Trickpower umrechnen
        /// <summary>
        /// rechnet Trickpower in Amount für layers7wireframe um
        /// </summary>
        public float TrickvalueToColorAmount()
        {
            if (m_S_state != State.SuperJump)
            {
                if (m_i_requestedTrickCount == 0)
                {
                    return MathHelper.Lerp(1.0f, 0.5f, m_f_trickValue);
                }
                else
                {
                    return 1.0f;
                }
            }
            else
            {
                return 1.0f;
            }
        } 
        #endregion

        #region Is..
        bool IsStunned()
        {
            return m_d_trickStunnedTime > 0.0;
        }

        public bool IsGameOver()
        {
            return m_i_lives <= 0;
        }

        public bool IsSuperJump
        {
            get { return m_S_state == State.SuperJump; }
        }
        #endregion

        /// <summary>
        /// Buttons and keys each give ±1, the stick X is added on top, and the sum is clamped to
        /// [-1, 1]. Left key plus stick 0.6 gives -0.4; left and right together cancel.
        /// </summary>
        float SteeringLeftRight(GamePadState p_gamePad, KeyboardState p_keyboard)
        {
            float p_f_accelerateDirection = 0.0f;
            if (p_gamePad.IsButtonDown(m_B_buttonLeft) || p_keyboard.IsKeyDown(m_K_keyLeft))
            {
                p_f_accelerateDirection--;
            }

            if (p_gamePad.IsButtonDown(m_B_buttonRight) || p_keyboard.IsKeyDown(m_K_keyRight))
            {
                p_f_accelerateDirection++;
            }

            p_f_accelerateDirection += p_gamePad.ThumbSticks.Left.X;

            p_f_accelerateDirection = MathHelper.Clamp(p_f_accelerateDirection, -1.0f, 1.0f);

            return p_f_accelerateDirection;
        }

        /// <summary>
        /// Kills the player once they fall below the bottom of the visible area, except when dead,
        /// game over or super jumping. It banks pending points, takes a life unless lives are
        /// unlimited, and resets stamina, combo and tricks. It returns true only when this death
        /// ends the game.
        /// </summary>
        public bool CheckForPlayerDeath(float p_scrollPositionY, float p_scrollHeight)
        {
            if (m_v2_position.Y > p_scrollPositionY + p_scrollHeight
                && (m_S_state != State.Dead
                   && m_S_state != State.GameOver
                   && m_S_state != State.SuperJump))
            {
                BreakMultiplier();

                if (m_i_lives != int.MaxValue)
                    m_i_lives--;
                // The death burst is placed on the bottom edge of the screen at the player's X.
                m_P_particlesDeath_01.AddParticles(new Vector2(m_v2_position.X, p_scrollPositionY + p_scrollHeight));
                m_i_addedLivesRatio = 0;

                // The Dead state overwrites the position from its spawn animation on the next
                // Update.
                m_v2_position = m_v2_interfacePosition;
                m_f_ausdauer = c_f_maxAusdauer;

                m_i_combo = 0;
                for(int i = 0; i < m_LCC_comboClouds.Count; i++)
                {
                    m_LCC_comboClouds[i].SetInactive();
                }

                if (m_SC_brutzel != null)
                {
                    m_SC_brutzel.Stop(true);
                }

                m_b_doingTrick = false;
                m_i_requestedTrickCount = 0;
                m_R_rainbow = null;
                Game1.PlaySound("Death");
                // With lives left, the Dead state starts its respawn timer from zero. Its monk
                // sound is kept so Respawn can stop it.
                if (m_i_lives > 0)
                {
                    m_SC_respawnMonk = Game1.PlaySound("RespawnMonk");

                    m_S_state = State.Dead;
                    m_d_currentTime = 0.0;
                    m_i_currentTextureFrame = m_SS_spriteSheet.GetIndex("idle_01");
                    return false;
                }
                else
                {
                    GamePad.SetVibration(m_PI_playerIndex, 0.0f, 0.0f);
                    m_S_state = State.GameOver;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only on the frame the button goes down.
        /// </summary>
        bool WasButtonClicked(GamePadState p_gamePadNew, GamePadState p_gamePadOld, Buttons p_button)
        {
            return p_gamePadNew.IsButtonDown(p_button) && p_gamePadOld.IsButtonUp(p_button);
        }

        bool WasKeyClicked(KeyboardState p_keyboardNew, KeyboardState p_keyboardOld, Keys p_key)
        {
            return p_keyboardNew.IsKeyDown(p_key) && p_keyboardOld.IsKeyUp(p_key);
        }

        #region Delegators
        public int PlayerID
        {
            get { return m_i_playerID; }
        }

        public PlayerIndex PlayerIndex
        {
            get { return m_PI_playerIndex; }
        }

        public Rectangle Rectangle
        {
            get { return m_R_rectangle; }
        }

        public Vector2 Position
        {
            get { return m_v2_position; }
        }

        public float PositionY
        {
            get { return m_v2_position.Y; }
            set { m_v2_position.Y = value; }
        }

        public Vector2 PositionOld
        {
            get { return m_v2_positionOld; }
        }

        public double HighscoreDataTime 
        {
            get { return m_HSD_highScoreData.time; }
            set { m_HSD_highScoreData.time = value; }
        }

        /// <summary>
        /// Returns true once per request and clears the flag, so a second read in the same frame
        /// returns false.
        /// </summary>
        public bool PauseRequested
        {
            get { 
                if (m_b_pauseRequested)
                {
                    m_b_pauseRequested = false;
                    return true;
                }
                else return m_b_pauseRequested;
            }
        }

        public bool ToggleSafeAreaRequested
        {
            get
            {
                if (m_b_toggleSafeAreaRequested)
                {
                    m_b_toggleSafeAreaRequested = false;
                    return true;
                }
                else return m_b_toggleSafeAreaRequested;
            }
        }
        #endregion

        /// <summary>
        /// Handles contact with a waterfall, cloud or lightning cloud. Nothing reacts while dead,
        /// at game over or during the lightning stun; the super jump has its own branch below.
        /// </summary>
        public void OnCollision(Object p_otherObject)
        {
            if (m_S_state != State.Dead
                && m_S_state != State.GameOver
                && m_S_state != State.SuperJump
                && m_S_state != State.Lightening)
            {
                // Clouds are handled inside the Waterfall branch, so only a Cloud that is also a
                // Waterfall reaches that code. Touching any such object ends a running trick.
                if (p_otherObject as Waterfall != null)
                {
                    if (m_b_doingTrick)
                    {
                        m_b_doingTrick = false;
                        // An interrupted trick past 0.82 still grants its stamina bonus, without
                        // the cap or multiplier increase from EndTrick. Less progress stuns the
                        // player.
                        if (m_f_trickValue > 1.0f - c_f_trickCompletionTolerance)
                        {
                            m_f_ausdauer += c_f_trickAusdauerBonus;
                            m_f_trickValue = 1.0f;
                        }
                        else
                        {
                            TrickFailed();
                            m_f_trickValue = 0.0f;
                        }
                    }
                    m_f_waterfallMiddle = ((Waterfall)p_otherObject).PositionX;
                    if (p_otherObject as Cloud != null)
                    {
                        Cloud p_cloud = ((Cloud)p_otherObject);
                        m_b_inWaterfall = true;
                        // The player lands only when above the cloud's centre line and moving
                        // down. The rest height is the cloud top minus a quarter of the box
                        // height, which is 10 px.
                        if (m_v2_position.Y < p_cloud.PositionY + Cloud.CloudHeight * 0.5f && m_v2_velocity.Y > 0.0f)
                        {
                            m_f_desiredY = p_cloud.PositionY - m_R_rectangle.Height * 0.25f;
                            m_b_doubleJumpEnabled = true;
                            if (!(m_S_state == State.InCloud))
                            {
                                m_S_state = State.InCloud;
                                Game1.PlaySound("CloudWakeUp");

                                #region Combo
                                // Wakes the cloud one second past the waterfall clock.
                                p_cloud.m_d_wakeUpTime = Waterfall.s_d_elapsedTime + 1.0;

                                // Landing on a cloud this player already visited banks the points
                                // and resets the multiplier. A new cloud adds its points.
                                if (((Waterfall)p_otherObject).WasPlayerHere(m_i_playerID))
                                {
                                    BreakMultiplier();
                                }
                                else
                                {
                                    m_i_temporaryPoints += ((Waterfall)p_otherObject).Points;
                                    m_P_particlesPoints100.AddParticles(m_v2_position, 1);
                                }
                                #endregion
                            }
                            ((Waterfall)p_otherObject).OnCollision(this);
                        }
                    }
                    else
                    {
                        // A big waterfall pays by distance in Update; a small one clears that
                        // accumulator.
                        if (p_otherObject as WaterfallBig != null)
                        {
                            m_b_bigWaterfall = true;
                        }
                        else
                        {
                            m_b_bigWaterfall = false;
                            m_f_smallTemporaryPoints = 0.0f;
                        }
                        m_b_inWaterfall = true;
                        m_b_doubleJumpEnabled = true;
                        if (!(m_S_state == State.InWaterfall))
                        {
                            m_S_state = State.InWaterfall;
                            Game1.PlaySound("EnterWaterfall");
                            // Entering a stream halves the sideways speed and restarts the swim
                            // animation.
                            m_v2_velocity.X *= 0.5f;
                            m_d_animationTime = 0.0;


                            #region Combo

                            // Re-entering a visited waterfall breaks the multiplier, unless it is
                            // the first entry after a super jump, which clears that exemption. Big
                            // waterfalls give no entry points.
                            if (((Waterfall)p_otherObject).WasPlayerHere(m_i_playerID) && !m_b_didSuperjump)
                            {
                                BreakMultiplier();
                            }
                            else
                            {
                                m_b_didSuperjump = false;
                                if (!m_b_bigWaterfall)
                                {
                                    m_i_temporaryPoints += ((Waterfall)p_otherObject).Points;

                                    m_P_particlesPoints100.AddParticles(m_v2_position, 1);
                                }
                            }
                            #endregion
                        }
                        ((Waterfall)p_otherObject).OnCollision(this);
                    }
                }
                else if (p_otherObject as LightningCloud != null)
                {
                    // Lightning only hits once the post-release immunity has run out.
                    if (m_d_lighteningCollisionDelay <= 0.0)
                    {
                        if (m_S_state != State.Lightening)
                        {
                            m_S_state = State.Lightening;
                            Game1.PlaySound("Lightening_Shock");

                            BreakMultiplier();
                            ((LightningCloud)p_otherObject).Hit();
                            // Throws the player back along the reverse of their last movement,
                            // always with an upward Y. Moving down-right by (3, 4) gives (-0.6,
                            // -0.8), and so does moving up-right by (3, -4).
                            m_v2_ligtheningDeflectionDirection = new Vector2(
                                m_v2_positionOld.X - m_v2_position.X,
                                m_v2_positionOld.Y - m_v2_position.Y
                            );
                            m_v2_ligtheningDeflectionDirection.Normalize();
                            m_v2_ligtheningDeflectionDirection.Y = -Math.Abs(m_v2_ligtheningDeflectionDirection.Y);
                            m_d_currentTime = c_d_lighteningDuration;
                        }
                    }
                }
            }
            else if (m_S_state == State.SuperJump)
            {
                // During the super jump, waterfalls cannot change the state. Big ones pay by
                // upward distance, and small ones pay their points the first time this player
                // passes.
                if (p_otherObject as Waterfall != null)
                {
                    if (p_otherObject as WaterfallBig != null)
                    {
                        m_b_bigWaterfall = true;
                        // Same rate as in the waterfall state, but only vertical progress counts:
                        // rising 10 px at 650 px/s adds about 0.63.
                        m_f_smallTemporaryPoints += (m_v2_positionOld.Y - m_v2_position.Y) / 45.0f * (-m_v2_velocity.Y / 650.0f) / 70.0f * 200.0f;
                        if (m_f_smallTemporaryPoints > 5.0f)
                        {
                            m_i_temporaryPoints += 5 * (int)(m_f_smallTemporaryPoints / 5.0f);
                            m_P_particlesPoints5.AddParticles(new Vector2(((Waterfall)p_otherObject).PositionX, m_v2_position.Y), (int)(m_f_smallTemporaryPoints / 5.0f));
                            m_f_smallTemporaryPoints = 0.0f;
                        }
                    }
                    else
                    {
                        m_b_bigWaterfall = false;
                    }

                    if (!((Waterfall)p_otherObject).WasPlayerHere(m_i_playerID))
                    {
                        if (!m_b_bigWaterfall)
                        {
                            m_i_temporaryPoints += ((Waterfall)p_otherObject).Points;

                            m_P_particlesPoints100.AddParticles(new Vector2(((Waterfall)p_otherObject).PositionX, m_v2_position.Y - c_f_normalAcceleration), 1);
                        }
                    }

                    ((Waterfall)p_otherObject).OnCollision(this);
                }
            }
        }

        #region Combosystem
        /// <summary>
        /// Banks pending points times the multiplier (1200 at x3 adds 3600), records the best
        /// multiplier for the high score, and resets the multiplier, pending points and bonus-life
        /// counter.
        /// </summary>
        public void BreakMultiplier()
        {
            if (m_i_multyplier > m_HSD_highScoreData.combo)
            {
                m_HSD_highScoreData.combo = m_i_multyplier;
            }
            m_i_score += m_i_temporaryPoints * m_i_multyplier;
            m_HSD_highScoreData.score = m_i_score;

            m_i_multyplier = 1;
            m_i_temporaryPoints = 0;

            m_i_addedBonusLives = 0;
        }

        /// <summary>
        /// Shows the new multiplier as a ":n" pop-up at the player.
        /// </summary>
        void RaiseMultiplier()
        {
            m_i_multyplier++;
            m_P_particlesMultiplier.AddParticle(m_v2_position, ":" + m_i_multyplier.ToString());
        }

        /// <summary>
        /// Activates the next combo cloud at the player's position. The 7th starts the super jump,
        /// and calls past 7 are ignored.
        /// </summary>
        public void RaiseCombo()
        {
            if (m_i_combo < 7)
            {
                m_i_combo++;
                m_LCC_comboClouds[m_i_combo - 1].Initialize(m_v2_position);
                if (m_i_combo == 7)
                {
                    ActivateSuperjump();
                }
            }
        }
        public void BreakCombo()
        {
            #region Wolken resetten
            for (int i = 0; i < m_LCC_comboClouds.Count; i++)
            {
                m_LCC_comboClouds[i].SetInactive();
            }
            #endregion

            m_i_combo = 0;
        } 
        #endregion

        #region Feldzugriff
        public int Score
        {
            get { return m_i_score; }
        }

        public int TemporaryPoints 
        {
            get { return m_i_temporaryPoints; }
        }

        /// <summary>
        /// Returns the multiplier, not the number of combo clouds.
        /// </summary>
        public int Combo
        {
            get { return m_i_multyplier; }
        }

        public int AddedBonusLives 
        {
            get { return m_i_addedBonusLives; }
        }

        public int AddedLivesRatio
        {
            get { return m_i_addedLivesRatio; }
        }

        /// <summary>
        /// Unlimited lives are left untouched. Otherwise it adds a life and bumps both bonus
        /// counters, with the pop-up drawn on the panel.
        /// </summary>
        public void AddLive()
        {
            if (m_i_lives != int.MaxValue)
            {
                m_i_lives++;
                m_i_addedBonusLives++;
                m_i_addedLivesRatio++;
                m_P_particlesOneUp.AddParticles(m_v2_interfacePosition + m_v2_interfacePointsPosition, 1);
            }
        }
        #endregion

        /// <summary>
        /// Finishes a running trick first so it still scores. It then stops rumble, sets the clouds
        /// rotating and starts the super jump at its Rotation phase.
        /// </summary>
        void ActivateSuperjump()
        {
            EndTrick();

            GamePad.SetVibration(m_PI_playerIndex, 0.0f, 0.0f);

            for (int i = 0; i < m_LCC_comboClouds.Count; i++)
            {
                m_LCC_comboClouds[i].SetRotating();
            }

            m_S_state = State.SuperJump;
            m_SS_superJumpState = SuperState.Rotation;
            m_d_currentTime = 0.0;
            Game1.PlaySound("SuperJumpLoad");
        }

        /// <summary>
        /// Converts the screen-space death position into world space by adding the scroll position
        /// minus the screen height, then resumes in InAir. It expects m_SC_respawnMonk to have been
        /// set by CheckForPlayerDeath.
        /// </summary>
        void Respawn(float p_scrollPosition)
        {
            m_v2_acceleration.X = m_v2_acceleration.Y = 0.0f;
            m_SC_respawnMonk.Stop(true);
            Game1.PlaySound("RespawnGong");

            m_b_doubleJumpEnabled = true;
            m_v2_position.Y += p_scrollPosition - ScreenManager.s_SM_screenManager.ScreenHeight;

            m_P_particlesRainbow.AddParticles(m_v2_position, 20);
            m_S_state = State.InAir;
        }

        #region Highscore
        public HighScoreData HighScoreData
        {
            get { return m_HSD_highScoreData; }
        }
        #endregion

        #region Graphic
        /// <summary>
        /// Draws the player in world space, except when dead, where the screen-space position is
        /// shifted by the scroll offset. Roll tricks set the rotation here. The outline and body
        /// use layer depths 0.1 and 0.0, so their order follows the sprite batch's sort mode.
        /// </summary>
        public void Draw(SpriteBatch p_spriteBatch, Vector2 p_scrollPosition)
        {
            if (m_S_state != State.Dead)
            {
                #region Trick Recollector
                if (m_b_doingTrick)
                {
                    #region Rotation
                    switch (m_TT_trickType)
                    {
                        case TrickType.RollLeft:
                            // Left and right rolls turn a full circle over the trick: a value of
                            // 0.5 gives -π or π.
                            m_f_rotation = MathHelper.Lerp(0.0f, 2.0f * (float)Math.PI * -1.0f, m_f_trickValue);
                            break;

                        case TrickType.RollRight:
                            m_f_rotation = MathHelper.Lerp(0.0f, 2.0f * (float)Math.PI, m_f_trickValue);
                            break;
                    } 
                    #endregion
                }
                #endregion

                // Frame -1 marks the super jump jet, drawn from its own sheet with a fixed outline
                // frame.
                if (m_i_currentTextureFrame != -1)
                {
                    #region Körper
                    Rectangle p_R_source = m_SS_spriteSheet.SourceRectangle(m_i_currentTextureFrame);
                    if (m_b_drawOutline)
                    {
                        Rectangle rOutline = m_SS_outlineSheet.SourceRectangle(m_i_currentTextureFrame);
                        p_spriteBatch.Draw(
                            m_SS_outlineSheet.Texture,
                            m_v2_position,
                            rOutline,
                            m_C_color,
                            m_f_rotation,
                            new Vector2(rOutline.Width * 0.5f, rOutline.Height * 0.5f),
                            1.0f,
                            SpriteEffects.None,
                            0.1f
                        );
                    }
                    p_spriteBatch.Draw(
                        m_SS_spriteSheet.Texture,
                        m_v2_position,
                        p_R_source,
                        Util.ColorWhite,
                        m_f_rotation,
                        new Vector2(p_R_source.Width * 0.5f, p_R_source.Height * 0.5f),
                        1.0f,
                        SpriteEffects.None,
                        0.0f
                    ); 
                    #endregion
                }
                else
                {
                    #region Spezialformen
                    #region Superjump
                    Rectangle p_R_source = m_SS_superJumpSheet.SourceRectangle(m_i_currentSuperJumpFrame);
                    if (m_b_drawOutline)
                    {
                        Rectangle rOutline = m_SS_outlineSheet.SourceRectangle("superJump_01");
                        p_spriteBatch.Draw(
                            m_SS_outlineSheet.Texture,
                            m_v2_position,
                            rOutline,
                            m_C_color,
                            m_f_rotation,
                            new Vector2(rOutline.Width * 0.5f, rOutline.Height * 0.5f),
                            1.0f,
                            SpriteEffects.None,
                            0.1f
                        );
                    }
                    p_spriteBatch.Draw(
                        m_SS_superJumpSheet.Texture,
                        m_v2_position,
                        p_R_source,
                        Util.ColorWhite,
                        m_f_rotation,
                        new Vector2(p_R_source.Width * 0.5f, p_R_source.Height * 0.5f),
                        1.0f,
                        SpriteEffects.None,
                        0.0f
                    ); 
                    #endregion
                    #endregion
                }

                #region Wolken
                for (int i = 0; i < m_LCC_comboClouds.Count; i++)
                {
                    m_LCC_comboClouds[i].Draw(p_spriteBatch);
                }
                #endregion
            }
            else
            {
                #region Todesmechanik
                // While dead, the body is drawn with idle_01 and an alpha derived from the time
                // since death.
                float p_f_x = (float)(m_d_currentTime / c_d_deathRespawnDelay) - 1000.0f;
                float p_f_alpha = (float)Math.Sin((double)MathHelper.Clamp((float)Math.Pow((double)p_f_x, 2.0), 0.0f, c_f_maxHorizontalAcceleration) * 3.14f) * 0.7f + 0.8f;
                Color p_C_growAndFade = new Color(1.0f, 1.0f, 1.0f, p_f_alpha);
                Rectangle p_R_source = m_SS_spriteSheet.SourceRectangle("idle_01");
                if (m_b_drawOutline)
                {
                    Rectangle rOutline = m_SS_outlineSheet.SourceRectangle(m_i_currentTextureFrame);
                    p_spriteBatch.Draw(
                        m_SS_outlineSheet.Texture,
                        m_v2_position,
                        rOutline,
                        m_C_color,
                        m_f_rotation,
                        new Vector2(rOutline.Width * 0.5f, rOutline.Height * 0.5f),
                        1.0f,
                        SpriteEffects.None,
                        0.1f
                    );
                }
                p_spriteBatch.Draw(
                    m_SS_spriteSheet.Texture,
                    new Vector2(0.0f, p_scrollPosition.Y - ScreenManager.s_SM_screenManager.ScreenHeight) + m_v2_position,
                    p_R_source,
                    p_C_growAndFade,
                    m_f_rotation,
                    new Vector2(p_R_source.Width * 0.5f, p_R_source.Height * 0.5f),
                    1.0f,
                    SpriteEffects.None,
                    0.0f
                ); 
                #endregion
            }

            #region Partikel
            // The one-up pop-up is drawn in DrawInterface instead, because it is placed in panel
            // coordinates.
            m_P_particlesRainbow.Draw(p_spriteBatch);
            m_P_particlesDeath_01.Draw(p_spriteBatch);
            m_P_particlesJump.Draw(p_spriteBatch);
            m_P_particlesWater.Draw(p_spriteBatch);
            m_P_particlesPoints100.Draw(p_spriteBatch);
            m_P_particlesPoints5.Draw(p_spriteBatch);
            m_P_particlesMultiplier.Draw(p_spriteBatch);

            m_P_particlesDoubleFlip.Draw(p_spriteBatch);
            m_P_particlesTrippleFlip.Draw(p_spriteBatch);
            #endregion
        }

        /// <summary>
        /// Draws the player's HUD panel: lives, multiplier, score, pending points, name, stamina
        /// bar and combo icon. It is positioned at the panel corner plus the safe-area offset when
        /// that option is on.
        /// </summary>
        public void DrawInterface(SpriteBatch p_spriteBatch, int p_id)
        {
            m_s_multiplier = m_i_multyplier.ToString();
            m_s_score = m_i_score.ToString();
            m_s_points = m_i_temporaryPoints.ToString();
            m_s_lives = m_i_lives.ToString();

            // The measured widths are used as draw origins, so score and points are right-aligned
            // at their anchor positions.
            s_v2_interfaceScoreOffset.X = Game1.s_SF_numberFont10.MeasureString(m_s_score).X;
            s_v2_interfaceScoreOffset.Y = 0.0f;
            s_v2_interfacePointsOffset.X = Game1.s_SF_numberFont12.MeasureString(m_s_points).X;
            s_v2_interfacePointsOffset.Y = 0.0f;

            Vector2 p_v2_offsetPosition = m_v2_interfacePosition;
            if (HighscoreTables.s_T_tables.s_b_useTitleSafeArea)
            {
                p_v2_offsetPosition += m_V2_interfaceSafeAreaOffset;
            }

            p_spriteBatch.Draw(
                m_T_interfaceTextureBackground,
                p_v2_offsetPosition,
                null,
                Util.ColorWhite,
                0.0f,
                m_v2_interfaceOffset,
                1.0f,
                m_SE_interfaceSpriteEffect,
                0.9f
            );

            if (m_i_lives != int.MaxValue)
            {
                p_spriteBatch.DrawString(
                Game1.s_SF_numberFont20,
                m_s_lives,
                p_v2_offsetPosition + m_v2_interfaceLivesPosition,
                Color.Black,
                0.0f,
                Vector2.Zero, 1.0f,
                SpriteEffects.None,
                0.5f);
            }
            else
            {
                p_spriteBatch.DrawString(
                Game1.s_SF_numberFont20,
                "8",
                p_v2_offsetPosition + m_v2_interfaceLivesPosition + new Vector2(-5f, 38f),
                Color.Black,
                -1.727876096f,
                Vector2.Zero, 1.1f,
                SpriteEffects.None,
                0.5f);
            }

            p_spriteBatch.DrawString(
                Game1.s_SF_numberFont16,
                m_s_multiplier,
                p_v2_offsetPosition + m_v2_interfaceMultiplierPosition,
                Util.ColorWhite,
                0.0f,
                Game1.s_SF_numberFont16.MeasureString(m_s_multiplier) * 0.5f,
                1.0f,
                SpriteEffects.None,
                0.5f
            );

            p_spriteBatch.DrawString(
                Game1.s_SF_numberFont10,
                m_s_score,
                p_v2_offsetPosition + m_v2_interfaceScorePosition,
                Color.Black,
                0.0f,
                s_v2_interfaceScoreOffset,
                1.0f,
                SpriteEffects.None,
                0.5f
            );

            p_spriteBatch.DrawString(
                Game1.s_SF_numberFont12,
                m_s_points,
                p_v2_offsetPosition + m_v2_interfacePointsPosition,
                Color.Black,
                0.0f,
                s_v2_interfacePointsOffset,
                1.0f,
                SpriteEffects.None,
                0.5f
            );

            p_spriteBatch.DrawString(
                Game1.s_SF_vellavexFont18,
                m_s_name,
                p_v2_offsetPosition + m_v2_interfaceNamePosition,
                m_C_color,
                0.0f,
                Vector2.Zero,
                1.0f,
                SpriteEffects.None,
                0.0f
            );

            // The stamina bar is cropped to the stamina fraction: 100 of 200 stamina on a 300 px
            // texture draws 150 px from the texture's left side.
            Rectangle position = new Rectangle(
                    (int)p_v2_offsetPosition.X + 70,
                    (int)p_v2_offsetPosition.Y + 236,
                    (int)((m_f_ausdauer / c_f_maxAusdauer) * PlayerConfigurationSlot.s_T_interfaceTextures[0].Width),
                    PlayerConfigurationSlot.s_T_interfaceTextures[0].Height
            );
            p_spriteBatch.Draw(
                 PlayerConfigurationSlot.s_T_interfaceTextures[m_i_interfaceColorID],
                 position,
                 new Rectangle(0, 0, position.Width, position.Height),
                 Util.ColorWhite,
                 0.0f,
                 Vector2.Zero,
                 SpriteEffects.None,
                 1.0f
            );

            // Shows the icon for the current combo count. During the super jump it cycles through
            // icons 6 to 12, one every 100 ms.
            if (m_S_state != State.SuperJump)
            {
                if (m_i_combo > 0)
                {
                    p_spriteBatch.Draw(
                        s_SS_interfaceSpriteSheet.Texture,
                        p_v2_offsetPosition + s_v2_interfaceCloudPositions,
                        s_SS_interfaceSpriteSheet.SourceRectangle(m_i_combo - 1),
                        Util.ColorWhite,
                        0.0f,
                        new Vector2(0.0f, s_SS_interfaceSpriteSheet.SourceRectangle(m_i_combo - 1).Height),
                        1.0f,
                        SpriteEffects.None,
                        0.9f
                    );
                }
            }
            else
            {
                int coolFlames = 6 + (int)((m_d_superJumpTime / c_d_inputDelayCloud) % 7.0);
                p_spriteBatch.Draw(
                    s_SS_interfaceSpriteSheet.Texture,
                    p_v2_offsetPosition + s_v2_interfaceCloudPositions,
                    s_SS_interfaceSpriteSheet.SourceRectangle(coolFlames),
                    Util.ColorWhite,
                    0.0f,
                    new Vector2(0.0f, s_SS_interfaceSpriteSheet.SourceRectangle(coolFlames).Height),
                    1.0f,
                    SpriteEffects.None,
                    0.9f
                );
            }

            m_P_particlesOneUp.Draw(p_spriteBatch);
        }

        /// <summary>
        /// Places the panel by slot: 0 (and unknown IDs) top-left, 1 top-right, 2 lower-left, 3
        /// lower-right. Right-side panels sit at screen width + 39 - texture width, and their
        /// safe-area X offset is negated so it points inward.
        /// </summary>
        void ConstruktInterface(int p_id)
        {
            m_v2_interfaceLivesPosition = new Vector2
            (
                c_f_interfaceLivePositionX,
                c_f_interfaceLivePositionY
            );

            m_v2_interfaceMultiplierPosition = new Vector2
            (
                c_f_interfaceMultiplierPositionX,
                c_f_interfaceMultiplierPositionY
            );

            m_v2_interfaceScorePosition = new Vector2
            (
                c_f_interfaceScorePositionX,
                c_f_interfaceScorePositionY
            );

            m_v2_interfacePointsPosition = new Vector2
            (
                c_f_interfacePointsPositionX,
                c_f_interfacePointsPositionY
            );

            m_v2_interfaceNamePosition = new Vector2
            (
                c_f_interfaceNamePositionX,
                c_f_interfaceNamePositionY
            );

            m_V2_interfaceSafeAreaOffset = new Vector2
            (
                c_f_interfaceSafeAreaOffsetX,
                c_f_interfaceSafeAreaOffsetY
            );

            m_T_interfaceTextureBackground = s_T_interfaceBackgroundBottom;
            switch (p_id)
            {
                case 0:
                default:
                    m_SE_interfaceSpriteEffect = SpriteEffects.None;
                    m_v2_interfacePosition = new Vector2(-39.0f, 5.0f);
                    m_v2_interfaceOffset = new Vector2();
                    break;

                case 1:
                    m_SE_interfaceSpriteEffect = SpriteEffects.None;
                    m_v2_interfacePosition = new Vector2(
                        ScreenManager.s_SM_screenManager.ScreenWidth + 39 - m_T_interfaceTextureBackground.Width,
                        5.0f
                    );

                    m_v2_interfaceOffset = new Vector2();
                    m_V2_interfaceSafeAreaOffset.X *= -1.0f;
                    break;

                case 2:
                    m_SE_interfaceSpriteEffect = SpriteEffects.None;
                    m_v2_interfacePosition = new Vector2(-39.0f, 257f);
                    m_v2_interfaceOffset = new Vector2();
                    break;

                case 3:
                    m_T_interfaceTextureBackground = s_T_interfaceBackgroundBottom;
                    m_SE_interfaceSpriteEffect = SpriteEffects.None;
                    m_v2_interfacePosition = new Vector2(
                        ScreenManager.s_SM_screenManager.ScreenWidth + 39 - m_T_interfaceTextureBackground.Width,
                        257f
                    );
                    m_v2_interfaceOffset = new Vector2();
                    m_V2_interfaceSafeAreaOffset.X *= -1.0f;
                    break;
            }
        }
        #endregion

        public Color Color
        {
            get { return m_C_color; }
        }

        #region Unload
        /// <summary>
        /// Stops the respawn sound if it is still playing, for when the player is dropped
        /// mid-death.
        /// </summary>
        public void Unload()
        {
            if (m_SC_respawnMonk != null)
                if (m_SC_respawnMonk.IsPlaying())
                {
                    m_SC_respawnMonk.Stop(true);
                }
        } 
        #endregion
    }
}
