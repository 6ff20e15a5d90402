/*
 * Builds rainbow trails from player movement and keeps a static list of at most 20 of them. Each
 * Rainbow collects segments with AddSnapshotOf, one per call, running from the player's old
 * position to the current one. Initialize must run before any Rainbow is constructed, because the
 * constructor adds itself to the static list. Each frame, UpdateRainbows widens every segment
 * toward its target width and drops rainbows that the scroll position has passed. DrawRainbows
 * then prepares RainbowPart once and draws every segment.
 */
namespace Vellavex.Source
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.Collections.Generic;

    /// <summary>
    /// Datenklasse und Manager für Regenbogen
    /// </summary>
    internal class Rainbow
    {
        /// <summary>
        /// When a 21st rainbow is created, the constructor drops the oldest one at index 0.
        /// </summary>
        public const int c_i_maxRainbowCount = 20;
        private static List<Rainbow> s_L_rainbows;
        private List<RainbowData> m_L_rainbowData;
        /// <summary>
        /// The smallest end.Y minus tolerance over all snapshots; UpdateRainbows compares it with
        /// the scroll position.
        /// </summary>
        private float m_f_highestPoint;
        /// <summary>
        /// Width growth per second, applied to every segment of this rainbow.
        /// </summary>
        public float m_f_growth;

        public static void Initialize() {
            s_L_rainbows = new List<Rainbow>();
        }

        public Rainbow() {
            m_L_rainbowData = new List<RainbowData>();
            // Registers itself before trimming, so the new rainbow survives and the count never
            // exceeds the cap.
            s_L_rainbows.Add(this);
            m_f_growth = 60.0f;
            if (s_L_rainbows.Count > c_i_maxRainbowCount) {
                s_L_rainbows.RemoveAt(0);
            }
        }

        public void AddSnapshotOf(Player p_player, float p_maximumWidth, float p_f_highestTolerance) {
            RainbowData l_rd = new RainbowData();
            l_rd.end = p_player.Position;
            l_rd.start = p_player.PositionOld;

            Vector2 l_v2_direction = l_rd.end - l_rd.start;
            // Rotates the movement direction by 90 degrees: for example, direction (3,4) gives
            // (4,-3), which normalizes to (0.8,-0.6).
            l_rd.endNormal = new Vector2(l_v2_direction.Y, -l_v2_direction.X);
            l_rd.endNormal.Normalize();

            // The target width scales with the player's trick value, so a higher value gives a
            // wider band.
            l_rd.desiredWith = p_maximumWidth * p_player.TrickvalueToColorAmount();
            // Segments start thin and are widened in UpdateRainbows.
            l_rd.currentWidth = 0.35f;

            // The first segment uses its own normal at both ends; later ones take the previous end
            // normal so adjacent segments share an edge.
            if (m_L_rainbowData.Count == 0) {
                l_rd.startNormal = l_rd.endNormal;
                m_f_highestPoint = l_rd.end.Y - p_f_highestTolerance;
            } else {
                l_rd.startNormal = m_L_rainbowData[m_L_rainbowData.Count - 1].endNormal;
                if (l_rd.end.Y - p_f_highestTolerance < m_f_highestPoint) {
                    m_f_highestPoint = l_rd.end.Y - p_f_highestTolerance;
                }
            }
            m_L_rainbowData.Add(l_rd);
        }

        public static void UpdateRainbows(float p_scrollposition, float p_elapsedSeconds) {
            // Iterates backwards so RemoveAt does not skip the next rainbow.
            for (int i = s_L_rainbows.Count - 1; i >= 0; i--) {
                // Clearing and removing the rainbow also stops it from being drawn.
                if (s_L_rainbows[i].m_f_highestPoint > p_scrollposition) {
                    s_L_rainbows[i].m_L_rainbowData.Clear();
                    s_L_rainbows.RemoveAt(i);
                } else {
                    // With growth 60 and 0.016 s per frame, a step is 0.96. A width of 0.35 with
                    // target 2.0 becomes 1.31; on the next frame 2.27 would pass the target, so it
                    // is clamped to 2.0.
                    float l_f_growth = s_L_rainbows[i].m_f_growth * p_elapsedSeconds;
                    for (int j = 0; j < s_L_rainbows[i].m_L_rainbowData.Count; j++) {
                        if (s_L_rainbows[i].m_L_rainbowData[j].currentWidth + l_f_growth < s_L_rainbows[i].m_L_rainbowData[j].desiredWith) {
                            s_L_rainbows[i].m_L_rainbowData[j].currentWidth += l_f_growth; 
                        } else {
                            s_L_rainbows[i].m_L_rainbowData[j].currentWidth = s_L_rainbows[i].m_L_rainbowData[j].desiredWith;
                        }
                    }
                }
            }
        }

        public void Draw(GraphicsDevice p_graphics) {
            // The first segment starts at its own width; each later one starts at the previous
            // segment's width, so the band has no steps.
            float first_width = 0;
            if (m_L_rainbowData.Count > 0) {
                first_width = m_L_rainbowData[0].currentWidth;
            }
            for (int i = 0; i < m_L_rainbowData.Count && i >= 0; i++) {
                RainbowPart.Draw(p_graphics,
                    m_L_rainbowData[i].start,
                    m_L_rainbowData[i].end,
                    first_width,
                    m_L_rainbowData[i].currentWidth,
                    m_L_rainbowData[i].startNormal,
                    m_L_rainbowData[i].endNormal);
                first_width = m_L_rainbowData[i].currentWidth;
            }
        }

        public static void DrawRainbows(GraphicsDevice p_graphics, float p_cameraZoom, float p_cameraPosition, Matrix world) {
            // Shared camera and world setup is done once for all rainbows.
            RainbowPart.PrepareDraw(p_graphics, p_cameraZoom, p_cameraPosition, world);
            for (int i = 0; i < s_L_rainbows.Count; i++) {
                s_L_rainbows[i].Draw(p_graphics);
            }
        }

        /// <summary>
        /// Daten für einzelne Regenbogsegmente.
        /// </summary>
        public class RainbowData
        {
            public Vector2 start;
            public Vector2 end;
            public Vector2 startNormal;
            public Vector2 endNormal;
            /// <summary>
            /// Target width that currentWidth grows toward and is clamped at.
            /// </summary>
            public float desiredWith;
            public float currentWidth;
        }
    }
}
