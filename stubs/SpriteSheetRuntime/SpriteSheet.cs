// Stand-in for the XNA "SpriteSheet" sample's run-time side (SpriteSheetRuntime), which cannot be had:
// one packed texture with the named source rectangle of each frame, read from the .xnb that
// stubs/ContentPipeline's SpriteSheetProcessor writes (texture, frame count, then name and rectangle per frame).
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    public class SpriteSheet
    {
        #region Fields

        private Texture2D m_T_texture;
        private List<Rectangle> m_LR_rectangles = new List<Rectangle>();
        private Dictionary<string, int> m_D_indices = new Dictionary<string, int>();

        #endregion

        #region Properties

        public Texture2D Texture
        {
            get { return m_T_texture; }
        }

        #endregion

        #region Methods

        internal SpriteSheet(Texture2D p_texture)
        {
            m_T_texture = p_texture;
        }

        internal void AddFrame(string p_name, Rectangle p_rectangle)
        {
            m_D_indices[p_name] = m_LR_rectangles.Count;
            m_LR_rectangles.Add(p_rectangle);
        }

        public Rectangle SourceRectangle(int p_index)
        {
            return m_LR_rectangles[p_index];
        }

        public Rectangle SourceRectangle(string p_name)
        {
            return m_LR_rectangles[GetIndex(p_name)];
        }

        public int GetIndex(string p_name)
        {
            int t_index;
            if (!m_D_indices.TryGetValue(p_name, out t_index))
                throw new KeyNotFoundException("Sprite sheet has no frame named " + p_name);
            return t_index;
        }

        #endregion
    }

    public class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        protected override SpriteSheet Read(ContentReader p_input, SpriteSheet p_existingInstance)
        {
            SpriteSheet t_sheet = new SpriteSheet(p_input.ReadObject<Texture2D>());
            int t_count = p_input.ReadInt32();
            for (int i = 0; i < t_count; i++)
            {
                string t_name = p_input.ReadString();
                t_sheet.AddFrame(t_name, new Rectangle(p_input.ReadInt32(), p_input.ReadInt32(), p_input.ReadInt32(), p_input.ReadInt32()));
            }
            return t_sheet;
        }
    }
}
