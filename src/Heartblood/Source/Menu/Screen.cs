using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Heartblood.Source.Menu
{
    /// <summary>
    /// A screen of the game: the ScreenManager initializes it when it becomes the current screen,
    /// hands it input and update every frame, draws it inside a begun SpriteBatch and unloads it when it goes.
    /// </summary>
    public abstract class Screen
    {
        #region Fields

        protected ScreenManager m_SM_ScreenManager;
        protected Screen m_SC_backward;
        protected List<Screen> m_LSc_forward = new List<Screen>();
        private string m_s_name;

        #endregion

        #region Properties

        public string Name
        {
            get { return m_s_name; }
        }

        #endregion

        #region Methods

        protected Screen(ScreenManager p_screenManager)
            : this(p_screenManager, string.Empty)
        {
        }

        protected Screen(ScreenManager p_screenManager, string p_name)
        {
            m_SM_ScreenManager = p_screenManager;
            m_s_name = p_name;
        }

        public virtual void AddForwardScreen(Screen p_screen)
        {
            m_LSc_forward.Add(p_screen);
        }

        public virtual void SetBackward(Screen p_screen)
        {
            m_SC_backward = p_screen;
        }

        public virtual void Initialize()
        {
        }

        public virtual void Unload()
        {
        }

        public virtual void HandleInput()
        {
        }

        public virtual void Update(GameTime p_gameTime)
        {
        }

        public abstract void Draw(SpriteBatch p_spriteBatch, GraphicsDevice p_graphics);

        #endregion
    }
}
