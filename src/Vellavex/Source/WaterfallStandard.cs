/*
 * A waterfall of stacked tiles, where each tile holds a black band stored as a start and a length
 * in tile fractions from 0 to 1. Initialize fills every tile black. OnCollision erases the part
 * that a player's body overlaps, and Update refills it from the top by letting black flow downward
 * through UpdateField, tile by tile. DrawShader draws each tile as up to three vertical slices,
 * tinted above and below the band and black within it, and takes the last tile from the spray
 * sheet; Draw shows the cloud and spawns spray.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using Heartblood.Source;
using Vellavex.Source.Particles;

namespace Vellavex.Source
{
    /// <summary>
    /// Ein Wasserfall
    /// Bestehend aus einer Liste von Art Waterpieces
    /// 
    /// Andere Daten:
    /// Wolke muss gestreichelt werden
    /// Energie muss gespeichert werden.
    /// </summary>
    class WaterfallStandard : Waterfall
    {

        /// <summary>
        /// Flow speed in tile heights per second; at 60 frames per second, one frame moves about
        /// 0.067 of a tile.
        /// </summary>
        const float c_f_waterVelocity = 4;

        const int c_i_waterTiles = 5;

        /// <summary>
        /// [i, 0] is the band's start within tile i and [i, 1] is its length, both as fractions of
        /// the tile height.
        /// </summary>
        float[,] m_f_startAmount;
        int m_i_count = c_i_waterTiles;
        public Color m_C_color;
        /// <summary>
        /// Frame phase added in GetCorrectID; the one-argument constructor leaves it at 0.
        /// </summary>
        private int m_i_offsetTime;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="p_positionLocal">Lokale Position im Level</param>
        public WaterfallStandard( Vector2 p_positionLocal)
            : base( p_positionLocal)
        {
            m_f_startAmount = new float[m_i_count, 2];
            // The collision rectangle spans every tile: 5 tiles give 5 × 45 = 225 pixels.
            m_R_rectangle.Height *= m_i_count;
            for (int i = 0; i < m_i_count; i++)
            {
                m_f_startAmount[i, 1] = 1;
            }
            m_C_color = new Color(0, 1, 0, 1);

        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="p_positionLocal">Lokale Position im Level</param>
        public WaterfallStandard( Vector2 p_positionLocal, int p_length, float p_offset)
            :base( p_positionLocal)
        {
          
            // Must be at least 1, because DrawShader always reads the last tile.
            m_i_count = p_length;
            m_f_startAmount = new float[m_i_count, 2];
            m_R_rectangle.Height *= m_i_count;
            for (int i = 0; i < m_i_count; i++)
            {
                m_f_startAmount[i, 1] = 1;
            }
            m_C_color = Color.Green;

            // Phase from the level offset plus a random 0, 5 or 10: offset 0 gives cos 0 = 1 and
            // (int)(3.1 - 3) = 0, while offset 0.5 gives cos π = -1 and (int)3.1 = 3.
            m_i_offsetTime = (int)(3.1f - (Math.Cos(p_offset * (float) Math.PI*2) * 0.5f + 0.5f) *3) + s_R_random.Next(0, 3)*5;
        }

        /// <summary>
        /// Initialisiert eine Zelle des Levels für einen bestimmten Platz.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            for (int i = 0; i < m_i_count; i++)
            {
                m_f_startAmount[i, 0] = 0;
                m_f_startAmount[i, 1] = 1;
            }
        }

        

        /// <summary>
        /// Für den Player...
        /// </summary>
        /// <param name="p_player"></param>
        public override void OnCollision(Player p_player)
        {
            base.OnCollision(p_player);
            // Player top in tile units relative to the waterfall top. a is the tile index,
            // startPart is the fraction within that tile, and lengthPart is the player's height in
            // tiles.
            float start =(p_player.Rectangle.Y - m_R_rectangle.Y) / c_f_size;

            int a = (int)start;
            float startPart = start - a;
            float lengthPart = ((p_player.Rectangle.Y + p_player.Rectangle.Height - m_R_rectangle.Y) / c_f_size) - start;
            // a is negative only for a start of -1 or less, because the cast truncates toward
            // zero; for example, start -1.5 cuts lengthPart by 1.5, leaving only the part below
            // the waterfall top.
            if (a < 0)
            {
                lengthPart = lengthPart - (1 - startPart);

                startPart = 0;
                a = 0;
            }
            // Walks down from the first overlapped tile, using up lengthPart. A player who starts
            // at or above the band and ends inside the tile moves the band's top to the player's
            // bottom: band (0.3, 0.7) with a player from 0.1 for 0.4 becomes (0.5, 0.5).
            for (int i = a; i < m_i_count; i++)
            {
                //Wenn der Sprite im bestehendem Grau anfängt...
                if (startPart <= m_f_startAmount[i, 0])
                {
                    // oder grösser gleich 1 ist .Z.B größer als schwarz
                    if (lengthPart >= 1)
                    {
                        //einfach alle schwarz machen 
                        m_f_startAmount[i, 0] = 0;
                        m_f_startAmount[i, 1] = 0;

                        // Uses up the rest of this tile and continues in the next tile from its
                        // top.
                        lengthPart = lengthPart - (1 - startPart);
                        startPart = 0;
                    }
                    else
                    {
                        //größe wie viel sichtbarer grauer bereich entfernt wird wird ausgelesen, bevor die veränderung drei zeilen weiter unten passiert 
                        float size = startPart + lengthPart - m_f_startAmount[i, 0];
                        //wenn der Player goß genug ist...
                        if (startPart + lengthPart > m_f_startAmount[i, 0])
                        {
                            //setzt den startwert des grauen bereichs nach unten ans ende des players
                            m_f_startAmount[i, 0] = MathHelper.Clamp(startPart + lengthPart, 0, 1);
                            //verringert die länge des grauen bereiches und sorgt dafür dass sie >=0
                            m_f_startAmount[i, 1] = MathHelper.Clamp(m_f_startAmount[i, 1] - size, 0, 1);
                        }
                        //jetzt wo die funktion erledigt ist wird lengthPart auf 0 gesetzt
                        lengthPart = 0;
                    }
                }
                //wenn der player ans weisse stößt ...
                else
                {

                    //verkürzt player aufs weisse
                    if (startPart < m_f_startAmount[i,0] + m_f_startAmount[i,1])
                    {
                        // Cuts the band at the player's top and drops the rest of the band in this
                        // tile: band (0, 1) with startPart 0.2 becomes (0, 0.2).
                        m_f_startAmount[i, 1] = startPart - m_f_startAmount[i, 0];
                    }
              
                    // Player length left below this tile; for example, 0.5 starting at 0.2 leaves
                    // -0.3, which ends the loop.
                    lengthPart =lengthPart - (1-startPart);
                    startPart = 0;
                    
                }
                //wenn nichts mehr vom player übrig ist kann er verschwinden
                if (lengthPart <= 0)
                {
                    return;
                }
              
            }
            
        }

        void SetComplete(Player p_player)
        {
   
            // Clears the band in every tile at once.
            for (int i = 0; i < m_i_count; i++)
            {
                m_f_startAmount[i, 0] = 0;
                m_f_startAmount[i, 1] = 0;
            }
        }

        /// <summary>
        /// Update...
        /// </summary>
        /// <param name="p_elapsedSeconds"></param>
        public override void Update(double p_elapsedSeconds)
        {
            // Flow distance for this frame, also fed into the top tile as inflow, so the top keeps
            // refilling.
            float offset = c_f_waterVelocity * (float)p_elapsedSeconds;
            UpdateField(0, offset, offset);
        }

        /// <summary>
        /// Recursive, with one call per tile from index down to m_i_count - 1. With inflow, a
        /// partly filled tile has its band pulled up to the top and lengthened: band (0.5, 0.3)
        /// with inflow 0.1 becomes (0, 0.9). A full tile passes the inflow on unchanged.
        /// </summary>
        private void UpdateField(int index, float p_fromAboveGrey, float p_distance)
        {
            if (index < m_i_count)
            {
                if (p_fromAboveGrey > 0)
                {
                    if (m_f_startAmount[index, 1] >= 1)
                    {
                        UpdateField(index + 1, p_fromAboveGrey, p_distance);
                    }
                    else
                    {
                        float length = m_f_startAmount[index, 0] + m_f_startAmount[index, 1];
                        // A band of zero length contributes nothing, whatever its start.
                        if (m_f_startAmount[index, 1] == 0)
                        {
                            length = 0;
                        }
                        m_f_startAmount[index, 0] = 0;
                        m_f_startAmount[index, 1] = length  +  p_fromAboveGrey;

                        if (m_f_startAmount[index, 1] >= 1)
                        {

                            m_f_startAmount[index, 1] = 1;
                            // The band was just set to 1, so the next tile receives 1 - 1 as
                            // inflow.
                            UpdateField(index + 1, m_f_startAmount[index, 1] -1, p_distance);
                        }
                        else
                        {
                            UpdateField(index + 1, 0, p_distance);
                        }
                    }
                }
                else
                {
                    // Without inflow, the band slides down by p_distance: (0.2, 0.5) with 0.1
                    // becomes (0.3, 0.5), while (0.6, 0.4) becomes (0.7, 0.3) because its end is
                    // trimmed to the tile bottom.
                    m_f_startAmount[index, 0] = MathHelper.Clamp(m_f_startAmount[index, 0] + p_distance, 0, 1);
                    if (m_f_startAmount[index, 0]+ m_f_startAmount[index, 1] >= 1)
                    {

                        m_f_startAmount[index, 1] = 1 - m_f_startAmount[index, 0];
                        UpdateField(index+1, m_f_startAmount[index, 0] + m_f_startAmount[index, 1] - 1, p_distance);
                    }
                    else
                    {
                        UpdateField(index + 1, 0,  p_distance);
                    }
                }
            }
        }

        public override void Draw(SpriteBatch p_spriteBatch, float p_height)
        {
            // Happy cloud after any activation, sad cloud before.
            if (m_b_activatedAtAll)
            {
                DrawCloudHappy(p_spriteBatch, p_height);
            }
            else
            {
                DrawCloudSad(p_spriteBatch, p_height);
            }  

            DrawGischt(p_spriteBatch, p_height);
        }

        public override void DrawShader(SpriteBatch p_spriteBatch, float p_height)
        {
            // The shared rectangle works as a cursor: X centers the 35-pixel tile width on the
            // position, and Y starts at the top and moves down 45 pixels per tile.
            s_R_rectangle.Width = WaterfallTextureSheet.SourceRectangle(0).Width;
            s_R_rectangle.X = (int)(m_v2_position.X - c_f_width*0.5f);
            s_R_rectangle.Y = (int)(p_height + m_v2_position.Y);
            
            int i = 0;
            for (; i < m_i_count-1; i++)
            {
                // The frame phase steps by 3 per tile counted from the bottom, so with 5 tiles,
                // tile 0 uses 15 and the last uses 3, and neighbouring tiles run three frames
                // apart.
                DrawTile(p_spriteBatch,WaterfallTextureSheet.SourceRectangle(GetCorrectID((m_i_count - i)*3)), m_f_startAmount[i, 0], m_f_startAmount[i, 1]);
                s_R_rectangle.Y += (int)c_f_size;
            }
            // The last tile comes from the spray sheet, centered on its own width and shifted 2
            // pixels right.
            s_R_rectangle.Width = SprayTextureSheet.SourceRectangle(0).Width;
            s_R_rectangle.X = (int)(m_v2_position.X - s_R_rectangle.Width * 0.5f + 2);
            DrawSpray(p_spriteBatch, SprayTextureSheet.SourceRectangle(GetCorrectID((m_i_count - i) * 3)), m_f_startAmount[i, 0], m_f_startAmount[i, 1]);
        }


        int GetCorrectID(int p_id)
        {
            // A 15-frame loop at 20 frames per second: p_id 6, elapsed 1.0 and offset 3 give
            // (int)29 % 15 = 14.
            return (int)(p_id + (float)(s_d_elapsedTime / 0.05) + m_i_offsetTime) % 15;
        }
        protected void DrawTile(SpriteBatch p_spriteBatch,Rectangle p_source, float p_start, float p_length)
        {
            // Packs the frame's X and width, as fractions of the sheet width, into the tint's blue
            // and alpha: X 128 and width 32 on a 512-wide sheet give B 63 and A 15.
            float x = (float)p_source.X / (float) WaterfallTextureSheet.Texture.Width;
            m_C_color.B = (byte)((x*255));
            m_C_color.A = (byte)(((float)p_source.Width / (float)WaterfallTextureSheet.Texture.Width*255));
            // Up to three slices: the tint above the band, black within it, and the tint below;
            // parts of zero size are skipped.
            if (p_start > 0)
            {
                DrawRectangle(p_spriteBatch, p_source,0, p_start, m_C_color);
            }
            if (p_length > 0)
            {
                DrawRectangle(p_spriteBatch, p_source, p_start, p_length, Color.Black);
            }
            if (p_start + p_length < 1)
            {
                DrawRectangle(p_spriteBatch, p_source, p_start + p_length, 1 - (p_start + p_length), m_C_color);
            }
        }

        protected void DrawSpray(SpriteBatch p_spriteBatch, Rectangle p_source, float p_start, float p_length)
        {
            // Same packing and slicing as DrawTile, but against the spray sheet.
            float x = (float)p_source.X / (float)SprayTextureSheet.Texture.Width;
            m_C_color.B = (byte)((x * 255));
            m_C_color.A = (byte)(((float)p_source.Width / (float)SprayTextureSheet.Texture.Width * 255));
            if (p_start > 0)
            {
                DrawRectangleSpray(p_spriteBatch, p_source, 0, p_start, m_C_color);
            }
            if (p_length > 0)
            {
                DrawRectangleSpray(p_spriteBatch, p_source, p_start, p_length, Color.Black);
            }
            if (p_start + p_length < 1)
            {
                DrawRectangleSpray(p_spriteBatch, p_source, p_start + p_length, 1 - (p_start + p_length), m_C_color);
            }
        }
      

        private void DrawRectangle(SpriteBatch p_spriteBatch, Rectangle p_source, float p_min, float p_length, Color p_color)
        {

            Rectangle Rectangle = s_R_rectangle;
            // Slices the destination and the source by the same fraction: with destination height
            // 45 and source height 60, p_min 0.3 and p_length 0.5 give a destination offset of 13
            // and height 22 + 1, and a source offset of 18 and height 30.
            Rectangle.Y += (int)(s_R_rectangle.Height * p_min);
            // The extra pixel lets truncated slice heights still meet the neighbouring slice.
            Rectangle.Height =(int)( p_length* s_R_rectangle.Height)+1;

            p_source.Y += (int)(p_source.Height * p_min);
            p_source.Height = (int)(p_source.Height*p_length);
            // Layer depth runs from 0.2 to 0.3, set by m_f_drawHeight.
            p_spriteBatch.Draw(WaterfallTextureSheet.Texture, Rectangle, p_source, p_color, 0, Vector2.Zero, SpriteEffects.None, 0.2f + 0.1f * m_f_drawHeight);
        }

        private void DrawRectangleSpray(SpriteBatch p_spriteBatch, Rectangle p_source, float p_min, float p_length, Color p_color)
        {

            Rectangle Rectangle = s_R_rectangle;
            Rectangle.Y += (int)(s_R_rectangle.Height * p_min);
            Rectangle.Height = (int)(p_length * s_R_rectangle.Height) + 1;

            p_source.Y += (int)(p_source.Height * p_min);
            p_source.Height = (int)(p_source.Height * p_length);
            p_spriteBatch.Draw(SprayTextureSheet.Texture, Rectangle, p_source, p_color, 0, Vector2.Zero, SpriteEffects.None, 0.2f + 0.1f * m_f_drawHeight);
        }
    }
}
