using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Heartblood.Source.Menu
{
    /// <summary>
    /// Holds the current screen and runs it: each frame it hands input and update to it and draws it inside a begun
    /// SpriteBatch. Also keeps the screen figures, the order of the players' pads, the saving switch and the storage device.
    /// </summary>
    public class ScreenManager
    {
        #region Fields

        public static ScreenManager s_SM_screenManager;

        public ContentManager Content;
        public GameTime GameTime = new GameTime();
        public float ScreenWidth, ScreenHeight, ScreenWidthOver2, ScreenHeightOver2;
        public PlayerIndex[] PlayerIndices = { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four };

        private GraphicsDevice m_GD_graphics;
        private SpriteBatch m_SB_spriteBatch;
        private Screen m_SC_current;
        private bool m_b_savingEnabled = true;
        private StorageDevice m_SD_storageDevice;
        private IAsyncResult m_AR_storageSelection;

        #endregion

        #region Properties

        public PlayerIndex PlayerIndexOne
        {
            get { return PlayerIndices[0]; }
        }

        public bool SavingEnabled
        {
            get { return m_b_savingEnabled; }
        }

        public Screen CurrentScreen
        {
            get { return m_SC_current; }
        }

        #endregion

        #region Methods

        public ScreenManager(ContentManager p_content, GraphicsDevice p_graphics, int p_screenWidth, int p_screenHeight)
        {
            s_SM_screenManager = this;
            Content = p_content;
            m_GD_graphics = p_graphics;
            m_SB_spriteBatch = new SpriteBatch(p_graphics);
            ScreenWidth = p_screenWidth;
            ScreenHeight = p_screenHeight;
            ScreenWidthOver2 = p_screenWidth * 0.5f;
            ScreenHeightOver2 = p_screenHeight * 0.5f;
        }

        /// <summary>Unloads the current screen and initializes the new one.</summary>
        public void SetCurrentScreen(Screen p_screen)
        {
            if (m_SC_current != null)
            {
                m_SC_current.Unload();
            }
            m_SC_current = p_screen;
            m_SC_current.Initialize();
        }

        public void Update(GameTime p_gameTime)
        {
            GameTime = p_gameTime;
            m_SC_current.HandleInput();
            m_SC_current.Update(p_gameTime);
        }

        public void Draw()
        {
            m_GD_graphics.Clear(Color.Black);
            m_SB_spriteBatch.Begin();
            m_SC_current.Draw(m_SB_spriteBatch, m_GD_graphics);
            m_SB_spriteBatch.End();
        }

        public void DisableSaving()
        {
            m_b_savingEnabled = false;
        }

        /// <summary>The device the first player chose; null while the choice is under way or saving is off.</summary>
        public StorageDevice GetStorageDevice()
        {
            if (m_SD_storageDevice == null && m_b_savingEnabled)
            {
                if (m_AR_storageSelection == null)
                {
                    m_AR_storageSelection = StorageDevice.BeginShowSelector(PlayerIndices[0], null, null);
                }
                else if (m_AR_storageSelection.IsCompleted)
                {
                    m_SD_storageDevice = StorageDevice.EndShowSelector(m_AR_storageSelection);
                    m_AR_storageSelection = null;
                }
            }
            return m_SD_storageDevice;
        }

        /// <summary>Forgets the chosen device and turns saving on again, so that the choice starts over.</summary>
        public void ResetStorageSelection()
        {
            m_SD_storageDevice = null;
            m_AR_storageSelection = null;
            m_b_savingEnabled = true;
        }

        #endregion
    }
}
