/*
 * Abstract base for a waterfall with a cloud on top, holding state that all instances share plus
 * per-instance activation state. The static side owns textures, sprite sheets, a random generator,
 * one spray particle system and the clock s_d_elapsedTime. InitializeParticles must run first;
 * after that, the static Update advances the clock and the particles once per frame, and the
 * static Draw renders all spray. Each instance tracks which of four players touched or activated
 * it: TestCloud measures a player's distance to the cloud, ActivateCloud switches the cloud to
 * happy once, and subclasses supply Draw and may override DrawShader and Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using Heartblood.Source;
using Vellavex.Source.Particles;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;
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
    abstract class Waterfall 
    {
        /// <summary>
        /// Radius around the cloud point inside which TestCloud reports a hit.
        /// </summary>
        public const float c_f_cloudRadius = 30;
        /// <summary>
        /// Height of one water tile in pixels; WaterfallStandard divides player coordinates by it
        /// to get tile units.
        /// </summary>
        public const float c_f_size = 45;
        public const float c_f_width = 35;
        /// <summary>
        /// Shared destination rectangle that WaterfallStandard.DrawShader reuses as a drawing
        /// cursor, overwriting its position and width on every call.
        /// </summary>
        public static Rectangle s_R_rectangle = new Rectangle(0, 0, (int)c_f_width, (int)c_f_size);
        /// <summary>
        /// Source size shared by all instances; the WaterMiddle and WaterfallTextureSheet setters
        /// both overwrite it, so whichever runs last wins.
        /// </summary>
        public static Rectangle s_R_source = new Rectangle(0, 0, 0, 0); 
        public static Vector2 s_v2_displaceOffset;

        /// <summary>
        /// Only ever lowered in TestCloud, so it keeps the smallest distance seen from a player to
        /// a non-Cloud waterfall that is not yet activated, until other code resets it.
        /// </summary>
        public static float s_f_smallestDistanceToCloud;

        private static Texture2D s_T_waterTop;
        private static Texture2D s_T_waterMiddle;
        private static Texture2D s_T_waterBottom;
        private static Texture2D s_T_waterBottomTop;

        private static Texture2D s_T_cloudsad ;
        private static Texture2D s_T_cloudhappy;

        public static SpriteSheet s_SS_cloudsad;
        public static SpriteSheet s_SS_cloudhappy;

        public static SpriteSheet s_SS_verlauf;
        private static Vector2 s_v2_cloudSadOffset;
        private static Vector2 s_v2_cloudHappyOffset;
        private static Vector2 s_v2_gischtOffset;

        public static Random s_R_random;



        public static Texture2D WaterTop
        {
            get { return s_T_waterTop; }
            set
            {
                s_T_waterTop = value;

            }
        }
        public static Texture2D WaterMiddle
        {
            get { return s_T_waterMiddle; }
            set
            {
                s_T_waterMiddle = value;
                s_R_source.Width = value.Width;
                s_R_source.Height = value.Height;
            }
        }

        public static Texture2D WaterBottomTop
        {
            get { return s_T_waterBottomTop; }
            set
            {
                s_T_waterBottomTop = value;


            }
        }


        public static Vector2 CloudSadOffset
        {
            get { return s_v2_cloudSadOffset; }
        }

        public static Vector2 CloudHappyOffset
        {
            get { return s_v2_cloudHappyOffset; }
        }

        static SpriteSheet s_SS_waterfallSheet;
        public static SpriteSheet WaterfallTextureSheet
        {
            get { return s_SS_waterfallSheet; }
            set
            {
                s_SS_waterfallSheet = value;
                s_R_source.Width = value.SourceRectangle(0).Width;
                s_R_source.Height = value.SourceRectangle(0).Height;
            }
        }

        public static SpriteSheet CloudHappyTextureSheet
        {
           
            set
            {
                s_SS_cloudhappy = value;
                // Origin at the center of frame 0; for example, a 100x80 frame gives (50, 40).
                s_v2_cloudHappyOffset = new Vector2(value.SourceRectangle(0).Width * 0.5f, value.SourceRectangle(0).Height * 0.5f);
            }
        }

        public static SpriteSheet CloudSadTextureSheet
        {
          
            set
            {
                s_SS_cloudsad = value;
                s_v2_cloudSadOffset = new Vector2(value.SourceRectangle(0).Width * 0.5f, value.SourceRectangle(0).Height * 0.5f);
            }
        }

        static SpriteSheet s_SS_spraySheet;
        public static SpriteSheet SprayTextureSheet
        {
            get { return s_SS_spraySheet; }
            set
            {
                s_SS_spraySheet = value;
            }
        }



        public static void InitializeParticles(ContentManager p_content)
        {
			// Must run before Cloud's constructor and WaterfallStandard's three-argument
			// constructor, because both draw from this generator.
			s_R_random = new Random();
            s_SS_verlauf = p_content.Load<SpriteSheet>("SpriteSheets\\Verlauf");

            //Wasser
            m_P_particlesWater = new WaterParticleSystem("Textures\\Particles\\gischt_01", new Vector2(1,0), true);
            m_P_particlesWater.Initialize();
            // Spray particles live 0.6 to 1 second, with at most 200 at once; these settings are
            // assigned after Initialize and before LoadContent.
            m_P_particlesWater.minLifetime = 0.6f;
            m_P_particlesWater.maxLifetime = 1.0f;
            m_P_particlesWater.minScale = 1.0f;
            m_P_particlesWater.maxScale = 1.5f;
            m_P_particlesWater.minRotationSpeed = -10.0f;
            m_P_particlesWater.maxRotationSpeed = 10.0f;
            m_P_particlesWater.minInitialSpeed = 20.0f;
            m_P_particlesWater.maxInitialSpeed = 50.0f;

            m_P_particlesWater.maxNumParticles = 200;
            m_P_particlesWater.LoadContent(p_content);
        }



        public static Effect Effect { get { return s_E_effect; } set { s_E_effect = value; } }
        public static Texture2D WaterDisplacement { get { return s_T_waterDisplacement; } set {s_T_waterDisplacement = value; } }
      

        private static Effect s_E_effect;
        private static Texture2D s_T_waterDisplacement;
        private static float s_f_displaceheight;

        public static double s_d_elapsedTime;


     

        private static WaterParticleSystem m_P_particlesWater;

        public static void Update(GameTime p_gameTime, float p_elasedSeconds, float p_cameraPosY)
        {
            // The displacement scrolls at 0.1 per second, plus a quarter of the camera position
            // divided by 512: camera Y 1024 after 2 seconds gives -0.5 - 0.2 = -0.7.
            s_f_displaceheight -= p_elasedSeconds * 0.1f;
            s_v2_displaceOffset.Y = -p_cameraPosY / 4 / 512 + s_f_displaceheight;

            // Single shared clock read by every animation and by the spray throttle; it only
            // advances here.
            s_d_elapsedTime += p_elasedSeconds;
            m_P_particlesWater.Update(p_gameTime);
        }




        protected Vector2     m_v2_position;  //Lokale Position im Level
        protected Rectangle m_R_rectangle;
        private int           m_i_id;
        private bool[]        m_b_activatedByPlayer; //Liste von Flags von Spielern, wenn ein Spieler die Wolke aktiviert hat
        protected bool        m_b_activatedAtAll; //Irgend ein Spieler hat die Wolke aktiviert
        /// <summary>
        /// Both arrays are indexed by Player.PlayerID and have four entries, so an ID outside 0 to
        /// 3 throws.
        /// </summary>
        private bool[]        m_b_wasPlayerInWaterfall;

        private int m_i_points;
        private double m_d_lastTimeStamp;
        protected float m_f_drawHeight;
        /// <summary>
        /// Incremented on every Initialize call, so initializing the same instance again gives it a
        /// new ID.
        /// </summary>
        static int s_i_IDs = 0;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="p_positionLocal">Lokale Position im Level</param>
        public Waterfall( Vector2 p_positionLocal)
        {
            m_i_points = 100;
            m_v2_position = p_positionLocal;
            // One tile wide and one tile high, centered on X; Y stays 0 until Rectangle(float)
            // places it.
            m_R_rectangle = new Rectangle((int)(p_positionLocal.X - c_f_width*0.5f), 0,(int)c_f_width, (int)c_f_size);
            m_b_activatedByPlayer  = new bool[4];
            m_b_wasPlayerInWaterfall = new bool[4];
            // Depth factor from 0 to 1 along a 1280-pixel cosine: X 0 gives 1, X 320 gives 0.5 and
            // X 640 gives 0. WaterfallStandard maps it to a layer depth of 0.2 to 0.3.
            m_f_drawHeight =(float) (Math.Cos(m_v2_position.X / 1280f * MathHelper.TwoPi) * 0.5f + 0.5f);
        }

        /// <summary>
        /// Initialisiert eine Zelle des Levels für einen bestimmten Platz.
        /// </summary>
        public virtual void Initialize()
        {
            // -1 means no transition is running; DrawCloudHappy tests for exactly this value.
            m_d_wakeUpTime = -1;
            m_b_activatedAtAll = false;
            for (int i = 0; i < 4; i++)
            {
                m_b_activatedByPlayer[i] = false;
                m_b_wasPlayerInWaterfall[i] = false;
            }

            m_i_id = s_i_IDs;
            s_i_IDs++;
        }

        public virtual Rectangle Rectangle(float p_position)
        {
            // Writes the new Y into the instance rectangle as well as returning a copy, so later
            // collision code sees the same placement.
            m_R_rectangle.Y = (int) (m_v2_position.Y + p_position);
            return m_R_rectangle;
        }

        public int ID
        {
            get { return m_i_id; }
        }

        public bool WasPlayerHere(int p_index)
        {
            
            return m_b_wasPlayerInWaterfall[p_index];
        }


        /// <summary>
        /// Getter
        /// </summary>
        public Vector2 LocalPosition { get { return m_v2_position; } }
        public int PositionY { set { m_R_rectangle.Y = value; } }
        public float PositionX { get { return m_v2_position.X; } set { m_v2_position.X = value; } }

        public int Points { get { return m_i_points; } }

        public Vector2 PositionCloud(float p_height)
        {
            return m_v2_position + new Vector2(0, p_height);
        }

        public Color CalculateColor(float p_min, float p_max)
        {
            // The two inputs become red and green; blue and alpha are full.
            return new Color(p_min, p_max, 1, 1);
        }
     

        public virtual void OnCollision(Player p_player)
        {

            // Only records the contact here; WaterfallStandard adds the effect on the water.
            m_b_wasPlayerInWaterfall[p_player.PlayerID] = true;

        }

        public virtual bool TestCloud(Player p_player, float p_height)
        {
            // Distance to the point at the position plus p_height: a player at (100, 50) and a
            // cloud point at (100, 70) give 20, which is inside the 30 radius.
            float length = (p_player.Position - PositionCloud(p_height)).Length();

            if (length < s_f_smallestDistanceToCloud)
            {
                // Cloud instances and waterfalls that are already activated never lower the shared
                // minimum.
                if (!(this is Cloud) &&  !m_b_activatedAtAll)
                {
                    s_f_smallestDistanceToCloud = length;
                }
            }

            return length < c_f_cloudRadius;
         
        }

        public virtual void ActivateCloud(Player p_player)
        {
            // Only the first activation plays a sound, starts the transition and raises the combo;
            // later calls do nothing.
            if (!m_b_activatedAtAll)
            {
                m_b_activatedAtAll = true;

                if (this as Cloud != null)
                {
                     Game1.PlaySound("CloudWakeUp");
                }
                else
                {

                   Game1.PlaySound("CloudHappy");

                   // Starts the sad-to-happy transition in DrawCloudHappy; Cloud instances keep
                   // the value at -1.
                   m_d_wakeUpTime = s_d_elapsedTime;
                }
                // Null is allowed and activates the cloud without crediting a player.
                if (p_player != null)
                {
                    p_player.RaiseCombo();


                }
            }


        }

        /// <summary>
        /// abstrakte Methodenzeile
        /// Update passiert
        /// </summary>
        /// <param name="p_elapsedSeconds">die vergangenen Sekunden seit dem letzten Durchlauf</param>
        public virtual void Update(double p_elapsedSeconds)
        {

        }
        // <summary>
        /// abstrakte Methodenzeile
        /// Zeichenvorgang
        /// </summary>
        /// <param name="p_spriteBatch">Der SpriteBatch, mit dem gezeichnet werden soll</param>
        public abstract void Draw(SpriteBatch p_spriteBatch, float p_height);

        /// <summary>
        /// Nur zur Bereinigung des Codes
        /// </summary>
        /// <param name="p_spriteBatch"></param>
        /// <param name="p_height"></param>
        public virtual void DrawShader(SpriteBatch p_spriteBatch, float p_height)
        {
        }

        public virtual void DrawCloudSad(SpriteBatch p_spriteBatch, float p_height)
        {
         
            // A 26-frame loop at 12 frames per second: elapsed 2.5 seconds gives 30 mod 26, which
            // is frame 4.
            int index = (int)((s_d_elapsedTime * 12) % 26);

            p_spriteBatch.Draw(s_SS_cloudsad.Texture, m_v2_position + new Vector2(0, p_height),
                s_SS_cloudsad.SourceRectangle(index), Color.White, 0, CloudHappyOffset, 1, SpriteEffects.None, 0.1f);
        }

        public virtual void DrawCloudHappy(SpriteBatch p_spriteBatch, float p_height)
        {
            int index;
            if (m_d_wakeUpTime == -1)
            {
                // Idle loop of eight frames from the first happy frame, at 10 frames per second.
                index = s_SS_cloudhappy.GetIndex("waFaCloudHappy_00") + (int)((s_d_elapsedTime * 10) % 8);
            }
            else
            {
                // Transition frames are counted from the moment of waking at 12 per second and
                // wrap after nine.
                index = s_SS_cloudhappy.GetIndex("waFaCloudTrans_05") + (int)(((s_d_elapsedTime - m_d_wakeUpTime) * 12) % 9);

                // Compares the absolute sheet index, not the offset; once it passes 7, the wake
                // time returns to -1 and the next call shows the idle loop.
                if (index > 7)
                {
                    m_d_wakeUpTime = -1;
                }
            }
            // Drawn 14 pixels above the point used for the sad cloud.
            p_spriteBatch.Draw(s_SS_cloudhappy.Texture, m_v2_position + new Vector2(0, p_height - 14),
              s_SS_cloudhappy.SourceRectangle(index), Color.White, 0, CloudSadOffset, 1, SpriteEffects.None, 0.1f);
        }

        public double m_d_wakeUpTime;

        public void DrawGischt(SpriteBatch p_spriteBatch, float p_height)
        {
            // Spawns at most one burst per waterfall every 0.1 seconds of the shared clock. The
            // burst appears near the bottom edge of the instance rectangle, whose height
            // WaterfallStandard sets to the full waterfall length.
            if (m_d_lastTimeStamp + 0.1f < s_d_elapsedTime)
            {
                m_P_particlesWater.AddParticles(m_v2_position + new Vector2(3, p_height + m_R_rectangle.Height - 6));
                m_d_lastTimeStamp = s_d_elapsedTime;
            }
        }


        //Gischt
        public static void Draw(SpriteBatch p_spriteBatch)
        {
            // Draws the spray of every waterfall in one call, since all instances feed the same
            // particle system.
            m_P_particlesWater.Draw(p_spriteBatch);
        }
    }
}
