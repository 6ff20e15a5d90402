/*
 * A long lightning hazard between two points: it wraps a LightningCloud at each end and fills the
 * segment between them with beam sprites spaced 50 units apart. The static
 * Initialize(ContentManager) has to run before any Draw, because it loads the four shared
 * animation frames and their centre origin. Update derives a frame number from total game time,
 * and Draw shifts each beam sprite's frame by its position in the beam, so neighbouring sprites
 * show consecutive frames. Initialize, Hit, Update and the collision test are passed on to both
 * end clouds, and the beam points are tested separately.
 */
using System;
using Heartblood.Source;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Vellavex.Source
{
    class LighteningCloudBig : LightningCloud
    {
        /// <summary>
        /// TestCollision compares this value directly against Util.SquaredLengthXY of the
        /// player-to-beam offset.
        /// </summary>
        const float c_f_radiusLightening = 625;

        private static Texture2D[] s_T_lighteningTextures;
        private static Vector2 s_v2_offsetLighteningBeam;

        private LightningCloud m_L_start;
        private LightningCloud m_L_end;
        private Vector2[] m_v2_positionsBeam;
        private Int32 m_i_index;
        private Single m_f_rotation;
        private Boolean m_b_drawBoth;

        public static void Initialize(ContentManager p_content)
        {
            s_T_lighteningTextures = new Texture2D[4];
            s_T_lighteningTextures[0] = p_content.Load<Texture2D>("Textures\\lightening\\lightening_01");
            s_T_lighteningTextures[1] = p_content.Load<Texture2D>("Textures\\lightening\\lightening_02");
            s_T_lighteningTextures[2] = p_content.Load<Texture2D>("Textures\\lightening\\lightening_03");
            s_T_lighteningTextures[3] = p_content.Load<Texture2D>("Textures\\lightening\\lightening_04");

            // Half the first frame's width and height; Draw uses it as the rotation origin for
            // every beam sprite and every frame.
            s_v2_offsetLighteningBeam = new Vector2(s_T_lighteningTextures[0].Width * 0.5f, s_T_lighteningTextures[0].Height * 0.5f);
        }

        /// <summary>
        /// The base cloud gets the start position, while the two inner clouds handle the ends.
        /// Example: start (0,0) and end (0,130) give length 130, so 2 sprites, a step of (0,50),
        /// rotation π/2, and sprite centres at (0,25) and (0,75).
        /// </summary>
        public LighteningCloudBig(Vector2 p_positionLocalStart, Vector2 p_positionLocalEnd, Boolean p_drawBoth) : base(p_positionLocalStart)
        {
            m_b_drawBoth = p_drawBoth;

            m_L_start = new LightningCloud(p_positionLocalStart);
            m_L_end = new LightningCloud(p_positionLocalEnd);

            Vector2 dir = p_positionLocalEnd - p_positionLocalStart;

            // Truncation drops any remainder shorter than 50 units, and a segment shorter than 50
            // gives an empty array, so no beam sprites are drawn or tested.
            Int32 amountQuadratsOnSpot = (Int32)(dir.Length() / 50);

            dir.Normalize();
            // From here on dir is one 50-unit step along the beam.
            dir *= 50;

            m_f_rotation = (Single)Math.Atan2(dir.Y, dir.X);

            m_v2_positionsBeam = new Vector2[amountQuadratsOnSpot];

            for (Int32 i = 0; i < amountQuadratsOnSpot; i++)
            {
                // Adding half a step centres each sprite inside its own 50-unit slot.
                m_v2_positionsBeam[i] = (p_positionLocalStart + dir * (i + 0.5f));
            }

            m_i_index = 0;
        }

        public override void Initialize()
        {
            m_L_start.Initialize();
            m_L_end.Initialize();
        }

        public override void Hit()
        {
            m_L_start.Hit();
            m_L_end.Hit();
        }

        public override void Update(GameTime p_gameTime)
        {
            // Ten frame steps per second, wrapped into the four frames: at 2.37 s this gives 23,
            // and 23 wraps to 3.
            m_i_index = IndexInBounds((Int32)(p_gameTime.TotalGameTime.TotalSeconds * 10));
            m_L_start.Update(p_gameTime);
            m_L_end.Update(p_gameTime);
        }

        /// <summary>
        /// Checks the start cloud, then the end cloud, then each beam point, and returns at the
        /// first hit. The height offset is added to the beam Y values just as Draw does.
        /// </summary>
        public override Boolean TestCollision(Player p_player, Single p_heightOffset)
        {
            if (m_L_start.TestCollision(p_player, p_heightOffset))
            {
                return true;
            }
            else if (m_L_end.TestCollision(p_player, p_heightOffset))
            {
                return true;
            }
            else
            {
                for (Int32 i = 0; i < m_v2_positionsBeam.Length; i++)
                {
                    if (Util.SquaredLengthXY(p_player.Position.X - m_v2_positionsBeam[i].X, p_player.Position.Y - (m_v2_positionsBeam[i].Y + p_heightOffset)) < c_f_radiusLightening)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public override void Draw(SpriteBatch p_spriteBatch, Single p_heightOffset)
        {
            m_L_start.Draw(p_spriteBatch, p_heightOffset);
            // The end cloud is still updated, hit and collision-tested even when it is not drawn.
            if (m_b_drawBoth)
                m_L_end.Draw(p_spriteBatch, p_heightOffset);

            for (Int32 i = 0; i < m_v2_positionsBeam.Length; i++)
            {
                s_v2_position.X = m_v2_positionsBeam[i].X;
                s_v2_position.Y = m_v2_positionsBeam[i].Y + p_heightOffset;

                // Adding i to the shared frame index makes neighbouring sprites show consecutive
                // frames, so the animation ripples along the beam.
                p_spriteBatch.Draw(s_T_lighteningTextures[IndexInBounds(m_i_index + i)], s_v2_position, null, Util.ColorWhite, m_f_rotation, s_v2_offsetLighteningBeam, 1, SpriteEffects.None, 0.3f);
            }
        }

        private Int32 IndexInBounds(Int32 p_index)
        {
            if (p_index < s_T_lighteningTextures.Length)
            {
                return p_index;
            }
            else
            {
                // For a non-negative index this is the index modulo the frame count: 9 becomes 9 -
                // 2*4 = 1.
                return p_index - (p_index / s_T_lighteningTextures.Length) * s_T_lighteningTextures.Length;
            }
        }
    }
}
