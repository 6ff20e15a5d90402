/*
 * Waterfall subclass whose constructor only forwards the local position to Waterfall, and whose
 * collision and draw overrides have empty bodies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Vellavex.Source
{
    class WaterfallSmall : Waterfall
    {
        private int m_i_minValue;
        private int m_i_maxValue;
        public WaterfallSmall(Vector2 p_positionLocal)
            :base(p_positionLocal)
        {
        }

        public override void OnCollision(Player p_player)
        {
            
        }

        public override void Draw(SpriteBatch p_spriteBatch, float p_height)
        {
        }
    }
}
