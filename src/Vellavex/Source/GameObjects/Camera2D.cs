/*
 * Keeps a 2D camera's position and zoom and turns them into a SpriteBatch transform and a
 * screen-sized visible rectangle. Setters only store values and mark the camera dirty. Update
 * rebuilds both once per change, and reading SpriteBatchMatrix calls Update, so a read never
 * returns a stale matrix.
 */
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Vellavex.Source
{
    class Camera2D
    {
        // Fields
        Matrix m_M_matrix;
        Vector2 m_v2_position;
        float m_f_rotation;
        float m_f_zoom;
        bool m_b_changed;

        Rectangle m_R_visibleArea;
        /// <summary>
        /// Change in Y from the latest PositionY assignment, measured per assignment rather than
        /// per second.
        /// </summary>
        float m_f_velocityY;

        // Properties
        public Matrix SpriteBatchMatrix
        {
            get
            {
                this.Update();
                return m_M_matrix;
            }
        }

        // Constructor
        public Camera2D()
        {
            m_b_changed = true;
            m_v2_position = new Vector2();
            m_f_zoom = 1.0f;

            // Runs Update through the getter while the flag is true to build the first matrix; the
            // rectangle Update writes into is replaced on the next line.
            m_M_matrix = this.SpriteBatchMatrix;
            // Requires the static screen manager to exist before any camera is built.
            m_R_visibleArea = new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, (int)ScreenManager.s_SM_screenManager.ScreenHeight);
        }

        // Methods
        public void Update()
        {
            if(m_b_changed)
            {
                // Applied left to right: x becomes (x - W/2) * zoom + W/2 + PositionX, and y
                // becomes (y + PositionY) * zoom. With zoom 1 and PositionY 500, world y -500
                // lands on screen y 0.
                m_M_matrix = Matrix.CreateTranslation(-(ScreenManager.s_SM_screenManager.ScreenWidthOver2), m_v2_position.Y, 0.0f) *
                Matrix.CreateScale(m_f_zoom) *
                Matrix.CreateTranslation(ScreenManager.s_SM_screenManager.ScreenWidthOver2 + m_v2_position.X, 0, 0) ;

                m_R_visibleArea.X = (int)(m_v2_position.X);
                // Negated because the matrix puts world y = -PositionY at the screen top.
                m_R_visibleArea.Y = -(int)(m_v2_position.Y);

                m_b_changed = false;
            }
        }

        // Accessors
        public Vector2 Position
        {
            get
            {
                return m_v2_position;
            }
            set
            {
                m_v2_position = value;
                m_b_changed = true;
            }
        }

        public float PositionX
        {
            get
            {
                return m_v2_position.X;
            }
            set
            {
                m_v2_position.X = value;
                m_b_changed = true;
            }
        }

        public float PositionY
        {
            get
            {
                return m_v2_position.Y;
            }
            set
            {
                // Position and PositionX leave this delta alone, so LastSpeedY reflects only
                // PositionY assignments.
                m_f_velocityY = value - m_v2_position.Y;
                m_v2_position.Y = value;
                m_b_changed = true;
            }
        }

        public float Rotation
        {
            get
            {
                return m_f_rotation;
            }
            set
            {
                m_f_rotation = value;
                m_b_changed = true;
            }
        }

        public float Zoom
        {
            get
            {
                return m_f_zoom;
            }
            set
            {
                m_f_zoom = value;
                m_b_changed = true;
            }
        }

        public float LastSpeedY
        {
            get
            {
                return m_f_velocityY;
            }
        }

        public Rectangle VisibleArea
        {
            get
            {
                return m_R_visibleArea;
            }
        }

        // Functions
        public bool IsInVisibleArea(Rectangle p_object)
        {
            return p_object.Intersects(this.VisibleArea);
        }
    }
}
