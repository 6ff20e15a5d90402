/*
 * Holds a fixed table of 36 prototype obstacle layouts and lets game code place them along a
 * vertical track. CreatePatterns must run first, and only after the screen manager exists, because
 * the layout constructor reads the screen width; it decodes each layout's Vector3 list into
 * waterfall, cloud and lightning objects and works out the layout's height. An instance built from
 * an ID holds only that ID and a vertical position, and its collision, update and draw calls are
 * forwarded to the prototype in s_PP_patterns with that position as the offset. Because the
 * objects live in the prototype, every instance with the same ID shares their state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Heartblood.Source.Menu;

namespace Vellavex.Source
{
    /// <summary>
    /// Contains a list of waterfalls that fit together
    /// </summary>
    class PatternPreset
    {
        /// <summary>
        /// Prototype table filled by CreatePatterns; it is null until then, and every ID-based
        /// instance indexes into it.
        /// </summary>
        public static PatternPreset[] s_PP_patterns;
        /// <summary>
        /// Index boundaries into s_PP_patterns: 2–23 are easy, 24–26 medium, 27–30 hard and 31–35
        /// end boss, each range ending where the next begins and the last ending at the array
        /// length 36; 0 and 1 lie below the easy range.
        /// </summary>
        public const int c_i_firstEasyPattern = 2;
        public const int c_i_firstMediumPattern = 24;
        public const int c_i_firstHardPattern = 27;
        public const int c_i_firstEndbossPattern = 31;

        /// <summary>
        /// Creates all the patterns
        /// </summary>
        public static void CreatePatterns()
        {
            // The size 36 matches the last end boss index 35, and every slot from 0 to 35 is
            // filled below.
            s_PP_patterns = new PatternPreset[36];
            // Patterns 0 and 1 mix type 2 entries, built as Cloud objects, with type 1 standard
            // waterfalls; in pattern 0 the row of six clouds at y 662 is spaced 110 apart, from x
            // 360 to x 910.
            s_PP_patterns[0] = new PatternPreset(new Vector3[10]
            {
                new Vector3( 360f, 662f, 2f ),
                new Vector3( 470f, 662f, 2f ),
                new Vector3( 580f, 662f, 2f ),
                new Vector3( 690f, 662f, 2f ),
                new Vector3( 800f, 662f, 2f ),
                new Vector3( 910f, 662f, 2f ),
                new Vector3( 640f, 552f, 2f ),
                new Vector3 ( 640f, 210f, 1f ),
                new Vector3( 460f, 0f, 1 ),
                new Vector3( 800f, 0f, 1 ) }, null, 150.0f);
            s_PP_patterns[1] = new PatternPreset(new Vector3[9]
            {
                new Vector3( 360f, 700f, 2f ),
                new Vector3( 470f, 700f, 2f ),
                new Vector3( 580f, 700f, 2f ),
                new Vector3( 690f, 700f, 2f ),
                new Vector3( 800f, 700f, 2f ),
                new Vector3( 910f, 700f, 2f ),
                new Vector3( 640, 300, 1 ),
                new Vector3( 480f, 0f, 1 ),
                new Vector3( 800f, 0f, 1 ) }, null, 150.0f);
            

            // Patterns 2 to 15 use only type 1 standard waterfalls and pass null lightning, so
            // their lightning list stays null and the null checks in the other methods skip it.
            s_PP_patterns[2] = new PatternPreset(new Vector3[3]{
                new Vector3( 480f, 0f, 1),
                new Vector3( 640f, 0f, 1),
                new Vector3( 800f, 450f, 1)}, null, 150.0f);
            s_PP_patterns[3] = new PatternPreset(new Vector3[3]{
                new Vector3( 480f, 0f, 1),
                new Vector3( 640f, 450f, 1),
                new Vector3( 800f, 225f, 1)}, null, 150.0f);
            s_PP_patterns[4] = new PatternPreset(new Vector3[3]{
                new Vector3( 480f, 0f, 1),
                new Vector3( 560f, 225f, 1),
                new Vector3( 640f, 450f, 1)}, null, 150.0f);
            s_PP_patterns[5] = new PatternPreset(new Vector3[3]{
                new Vector3( 800f, 0f, 1),
                new Vector3( 720f, 225f, 1),
                new Vector3( 640f, 450f, 1)}, null, 150.0f);
            s_PP_patterns[6] = new PatternPreset(new Vector3[2]{
                new Vector3( 480f, 0f, 1),
                new Vector3( 800f, 450f, 1)}, null, 150.0f);
            s_PP_patterns[7] = new PatternPreset(new Vector3[2]{
                new Vector3( 800f, 0f, 1),
                new Vector3( 480f, 450f, 1)}, null, 150.0f);

            s_PP_patterns[8] = new PatternPreset(new Vector3[3]{
                new Vector3( 640f, 0f, 1),
                new Vector3( 560f, 450f, 1),
                new Vector3( 720f, 450f, 1)}, null, 150.0f);
            s_PP_patterns[9] = new PatternPreset(new Vector3[3]{
                new Vector3( 640f, 0f, 1),
                new Vector3( 480f, 450f, 1),
                new Vector3( 800f, 450f, 1)}, null, 150.0f);
            s_PP_patterns[10] = new PatternPreset(new Vector3[3]{
                new Vector3( 480f, 0f, 1),
                new Vector3( 800f, 0f, 1),
                new Vector3( 640f, 450f, 1)}, null, 150.0f);
            s_PP_patterns[11] = new PatternPreset(new Vector3[4]{
                new Vector3( 480f, 0f, 1),
                new Vector3( 800f, 0f, 1),
                new Vector3( 480f, 450f, 1),
                new Vector3( 800f, 450f, 1)}, null, 150.0f);
            s_PP_patterns[12] = new PatternPreset(new Vector3[5]{
                new Vector3( 480f, 0f, 1),
                new Vector3( 800f, 0f, 1),
                new Vector3( 560f, 225f, 1),
                new Vector3( 720f, 225f, 1),
                new Vector3( 640f, 450f, 1)}, null, 150.0f);
            s_PP_patterns[13] = new PatternPreset(new Vector3[6]{
                new Vector3( 400f, 0f, 1),
                new Vector3( 880f, 0f, 1),
                new Vector3( 560f, 450f, 1),
                new Vector3( 720f, 450f, 1),
                new Vector3( 400, 900f, 1),
                new Vector3( 880, 900f, 1)
            }, null, 150.0f);
            s_PP_patterns[14] = new PatternPreset(new Vector3[6]{
                new Vector3( 560f, 0f, 1),
                new Vector3( 720f, 0f, 1), 
                new Vector3( 400f, 450f, 1), 
                new Vector3( 880, 450f, 1), 
                new Vector3( 560f, 900f, 1), 
                new Vector3( 720f, 900f, 1)}, null, 150.0f);
            s_PP_patterns[15] = new PatternPreset(new Vector3[10]{
                new Vector3( 640f, 0f, 1),
                new Vector3( 560f, 450f, 1), 
                new Vector3( 720f, 450f, 1), 
                new Vector3( 480f, 900f, 1), 
                new Vector3( 640f, 900f, 1), 
                new Vector3( 800f, 900f, 1), 
                new Vector3( 400f, 1350f, 1), 
                new Vector3( 560f, 1350f, 1), 
                new Vector3( 720f, 1350f, 1), 
                new Vector3( 880f, 1350f, 1)}, null, 150.0f);

            // Types 3 to 6 build big or long waterfalls; 16 and 17 pass an empty lightning array
            // instead of null, which yields an empty list, with the same effect on drawing and
            // collision as a null one.
            s_PP_patterns[16] = new PatternPreset(new Vector3[1]{ new Vector3( 640f, 0f, 3)}, new Vector3[0], 150.0f);
            s_PP_patterns[17] = new PatternPreset(new Vector3[2]{ new Vector3( 480f, 0f, 4) ,new Vector3( 800f, 0f, 4)}, new Vector3[0], 150.0f);
            s_PP_patterns[18] = new PatternPreset(new Vector3[1]{ new Vector3( 640f, 0f, 5)}, null, 100.0f);
            s_PP_patterns[19] = new PatternPreset(new Vector3[2]{new Vector3( 480f, 0f, 5), new Vector3( 800f, 0f, 5)}, null, 150.0f);
            s_PP_patterns[20] = new PatternPreset(new Vector3[2]{new Vector3( 560f, 0f, 5), new Vector3( 720f, 0f, 5)}, null, 150.0f);
            s_PP_patterns[21] = new PatternPreset(new Vector3[2]{new Vector3( 480f, 0f, 5), new Vector3( 800f, 0f, 5)}, null, 150.0f);
            s_PP_patterns[22] = new PatternPreset(new Vector3[3]{new Vector3( 640f, 0f, 6), new Vector3( 480f, 725f, 5), new Vector3( 800f, 725f, 5)}, null, 150.0f);
            s_PP_patterns[23] = new PatternPreset(new Vector3[4]{new Vector3( 400f, 0f, 6), new Vector3( 560f, 0f, 6), new Vector3( 720f, 0f, 6), new Vector3( 880f, 0f, 6)}, null, 150.0f);

            // Medium patterns add type 0 lightning entries, each of which becomes a static
            // LightningCloud at its own position.
            s_PP_patterns[c_i_firstMediumPattern+0] = new PatternPreset(new Vector3[2]{
                new Vector3( 640f, 430f, 1),
                new Vector3( 640f, 0f, 1)},
                        new Vector3[2]{new Vector3( 560f, 330f, 0),
                                        new Vector3( 720f, 330f, 0)}, 150.0f);
            s_PP_patterns[c_i_firstMediumPattern+1] = new PatternPreset(new Vector3[2]{
                new Vector3( 640f, 450f, 1),
                new Vector3( 800f, 0f, 1)},
                        new Vector3[2]{new Vector3( 580f, 225f, 0),
                                        new Vector3( 750f, 320f, 0)}, 150.0f);
            s_PP_patterns[c_i_firstMediumPattern+2] = new PatternPreset(new Vector3[2]{
                new Vector3( 640f, 450f, 1),
                new Vector3( 480f, 0f, 1)},
                        new Vector3[2]{new Vector3( 530f, 320f, 0),
                                        new Vector3( 700f, 225f, 0)}, 150.0f);

            // Each type 1 lightning entry pairs with the entry after it: (560,100) is joined to
            // (320,300) and the type 10 entry is then skipped, so these four entries yield two
            // LighteningCloudBig objects.
            s_PP_patterns[c_i_firstHardPattern+0] = new PatternPreset(new Vector3[3]{
                new Vector3( 640f, 0f, 1),
                new Vector3( 480f, 450f, 1),
                new Vector3( 800f, 450f, 1)},
                        new Vector3[4]{new Vector3( 560f, 100f, 1),
                                        new Vector3( 320f, 300f, 10),
                                        new Vector3( 720f, 100f, 1),
                                        new Vector3( 960f, 300f, 10)}, 150.0f);
            // Type -1 entries chain: (320,100) joins (640,100), which as a -1 itself joins
            // (640,1000), and that type 1 entry joins (320,1000) and skips it; the last pair works
            // the same way, giving four big clouds from six entries.
            s_PP_patterns[c_i_firstHardPattern+1] = new PatternPreset(new Vector3[4]{
                new Vector3( 800f, 0f, 1),
                new Vector3( 480f, 450f, 1),    
                new Vector3( 800f, 900f, 1), 
                new Vector3( 800f, 1350f, 1)},
                        new Vector3[6]{new Vector3( 320, 100f, -1), 
                                        new Vector3( 640f, 100f, -1),
                                        new Vector3( 640f, 1000f, 1),
                                        new Vector3( 320f, 1000f, 10),
                                        new Vector3( 640f, 550f, 1),
                                        new Vector3( 960f, 550f, 10)}, 150.0f);
            s_PP_patterns[c_i_firstHardPattern+2] = new PatternPreset(new Vector3[3]{new Vector3( 480f, 75f, 1),
                                                                                     new Vector3( 800f, 75f, 1),
                                                                                     new Vector3( 640f, 525f, 1)},
                                                                      new Vector3[7]{new Vector3(560f, 150f,-1), new Vector3(640, 300f, 1), new Vector3(720f, 150, 1), 
                                                                                     new Vector3(520, 570, 1), new Vector3(360, 230, -1), 
                                                                                     new Vector3(760, 570, 1), new Vector3(920, 230, -1)}, 150.0f);
            s_PP_patterns[c_i_firstHardPattern+3] = new PatternPreset(new Vector3[9]{
                new Vector3( 426f, 0f, 1),
                new Vector3( 640f, 0f, 1),
                new Vector3( 854f, 0f, 1),
                new Vector3( 426f, 450f, 1),
                new Vector3( 640f, 450f, 1),
                new Vector3( 854f, 450f, 1),
                new Vector3( 426f, 900f, 1),
                new Vector3( 640f, 900f, 1),
                new Vector3( 854f, 900f, 1)},
                new Vector3[16]{new Vector3( 320, 0, 1), new Vector3( 320, 600, 10), new Vector3( 534, 0, -1), new Vector3( 534, 600, -1),
                                new Vector3( 320, 900, 1), new Vector3( 320, 1100, 10), new Vector3(746, 0, -1), new Vector3(746, 600, -1),
                                new Vector3( 534, 900, 1), new Vector3( 534, 1100, 10), new Vector3(960, 0, -1), new Vector3(960, 600, -1),
                                new Vector3( 746, 900, 1), new Vector3( 746, 1100, 10), new Vector3(960, 900, 1), new Vector3(960, 1100, 10)}, 150.0f);

            // The first two end boss patterns are the same single type 3 waterfall at x 640 with
            // an empty lightning list.
            s_PP_patterns[c_i_firstEndbossPattern+0] = new PatternPreset(new Vector3[1]{ new Vector3(640f, 0f, 3)}, new Vector3[0], 150.0f);
            s_PP_patterns[c_i_firstEndbossPattern+1] = new PatternPreset(new Vector3[1]{ new Vector3(640f, 0f, 3)}, new Vector3[0], 150.0f);

            // The later end boss patterns stack seven waterfalls over long heights; the "0 + y"
            // form in the lightning entries evaluates to the y offset alone.
            s_PP_patterns[c_i_firstEndbossPattern+2] = new PatternPreset(new Vector3[7]{
                new Vector3( 640f, 0f, 1),
                new Vector3( 800f,340f, 1),
                new Vector3( 480f, 680f, 1),
                new Vector3( 800f, 1020f, 1),
                new Vector3( 480f, 1360f, 1),
                new Vector3( 800f, 1700f, 1),
                new Vector3( 480f, 2040f, 1)}, 
                new Vector3[7]{new Vector3( 200f, 0f + 440f, 0),
                               new Vector3( 200f, 0 + 440f, 0),
                               new Vector3( 640f, 0 + 640f, 0),
                               new Vector3( 640, 0 + 980f, 0),
                               new Vector3( 640, 0 + 1320f, 0),
                               new Vector3( 640, 0 + 1660f, 0),
                               new Vector3( 640, 0 + 2000f, 0)}, 150.0f);

            s_PP_patterns[c_i_firstEndbossPattern+3] = new PatternPreset(new Vector3[7]{
                new Vector3( 640f, 0f, 1),
                new Vector3( 800f, 300f, 1),
                new Vector3( 480f, 585f, 1),
                new Vector3( 640f, 820f, 1),
                new Vector3( 480f, 1065f, 1),
                new Vector3( 800f, 1300f, 1),
                new Vector3( 640f, 1675f, 1)}, 
                new Vector3[4]{new Vector3( 300f, 0 + 310, -1),
                new Vector3( 960, 0 + 610, -1),
                new Vector3( 960, 0 + 990, 1),
                new Vector3( 320, 0 + 1390, 10)}, 150.0f);
            
            s_PP_patterns[c_i_firstEndbossPattern+4] = new PatternPreset(new Vector3[7]{
                new Vector3( 640f, 0f, 1),
                new Vector3( 800f, 400f, 1),
                new Vector3( 640f, 810f, 1),
                new Vector3( 480f, 1220f, 1),
                new Vector3( 480f, 1630f, 1),
                new Vector3( 640f, 2040f, 1),
                new Vector3( 800f, 2450f, 1)}, 
                new Vector3[6]{new Vector3( 400f, 0 + 220, -1),
                               new Vector3( 560f, 0 + 540, 1),
                               new Vector3( 400f, 0 + 800, 10),
                               new Vector3( 880, 0 + 990, -1),
                               new Vector3( 640, 0 + 1540, 1),
                               new Vector3( 880, 0 + 2080, 10)}, 150.0f);
        }

        /// <summary>
        /// Bottom of the lowest waterfall plus the trailing gap, in pixels; it is set only by the
        /// layout constructor.
        /// </summary>
        private float m_f_height;
        /// <summary>
        /// Its width is the screen width at construction, its Height comes from m_f_height, and its
        /// Y is rewritten by RectanglePreset.
        /// </summary>
        private Rectangle m_R_rectangle;
        /// <summary>
        /// Filled only on prototypes; instances built from an ID leave these lists null and reach
        /// the prototype's lists instead.
        /// </summary>
        private List<Waterfall> m_LW_waterfalls;
        /// <summary>
        /// Null when the layout was given null lightning positions.
        /// </summary>
        private List<LightningCloud> m_LC_lighteningClouds;
        /// <summary>
        /// -1 marks a prototype; an ID instance stores the index of its prototype in s_PP_patterns.
        /// </summary>
        private int m_i_presetID;
        /// <summary>
        /// Vertical offset passed to every object when this instance collides or draws.
        /// </summary>
        private float m_f_position;

        /// <summary>
        /// Constructs a new <see cref="Vellavex.Source.PatternPreset"/> with the specified positions of waterfalls and lightening
        /// The position has to be specified as follows: Vector3(x, y, type)
        /// The Type determines what kind of waterfall a position represents:
        /// 0 Placeholder, 1 Waterfall standard, 2 Cloud, 3 Waterfall big cactus, 4 Waterfall big container, 5 Waterfall long, 6 waterfall longest
        /// </summary>
        /// <param name="p_waterfallPositions">Positions and types of the waterfalls</param>
        /// <param name="p_lighteningPositions">Positions and types of the lightening. For a lightening type 0 will spawn a static lightening.
        /// Type -1 and 1 span a lightening between the position of the type -1, 1 and the following position. After type 1 the following position is
        /// just used as a placeholder, it will not spawn.
        /// </param>
        /// <param name="p_distanceToNext">The distance of the bottom end of this patter to the next</param>
        public PatternPreset(Vector3[] p_waterfallPositions, Vector3[] p_lighteningPositions, float p_distanceToNext)
        {
            // Reads the screen manager, so it must exist before CreatePatterns runs.
            m_R_rectangle = new Rectangle(0, 0, (int)ScreenManager.s_SM_screenManager.ScreenWidth, 0);
            m_f_height = 0.0f;
            // -1 marks this object as a prototype, and the public draw methods check for it to do
            // nothing.
            m_i_presetID = -1;

            m_LW_waterfalls = new List<Waterfall>(p_waterfallPositions.Length);

            for (int i = 0; i < p_waterfallPositions.Length; ++i)
            {
                Waterfall w;
                // Z selects the kind and the cast truncates, so a Z of 2.9 counts as 2; types 3
                // and 4 both build WaterfallBig and types 5 and 6 both build WaterfallStandard,
                // differing only in the number passed.
                switch ((int)p_waterfallPositions[i].Z)
                {
                    case 1: w = new WaterfallStandard(new Vector2(p_waterfallPositions[i].X, p_waterfallPositions[i].Y)); break;
                    case 2: w = new Cloud(new Vector2(p_waterfallPositions[i].X, p_waterfallPositions[i].Y)); break;
                    case 3: w = new WaterfallBig(new Vector2(p_waterfallPositions[i].X, p_waterfallPositions[i].Y), 8); break;
                    case 4: w = new WaterfallBig(new Vector2(p_waterfallPositions[i].X, p_waterfallPositions[i].Y), 3); break;
                    case 5: w = new WaterfallStandard(new Vector2(p_waterfallPositions[i].X, p_waterfallPositions[i].Y), 10, 0.0f); break;
                    case 6: w = new WaterfallStandard(new Vector2(p_waterfallPositions[i].X, p_waterfallPositions[i].Y), 15, 0.0f); break;
                    // Type 0 and any unknown type add nothing and leave the height untouched,
                    // which makes them placeholders.
                    default: continue;
                }

                // The height is the lowest bottom over all waterfalls plus the gap. For pattern 2,
                // if its three waterfalls have equal rectangle heights h, the one at y 450 gives h
                // + 450 + 150 and beats the two at y 0; lightning never counts toward the height.
                if (w.Rectangle(0.0f).Height + p_waterfallPositions[i].Y + p_distanceToNext > m_f_height)
                {
                    m_f_height = w.Rectangle(0.0f).Height + p_waterfallPositions[i].Y + p_distanceToNext;
                }

                m_LW_waterfalls.Add(w);
            }
            
            // Orders by local Y, lowest object (largest Y) first; List.Sort is not stable, so
            // entries with equal Y can end up in any order.
            m_LW_waterfalls.Sort(CompareWaterfalls);

            // Null leaves m_LC_lighteningClouds null, while an empty array gives an empty list.
            if (p_lighteningPositions != null)
            {
                m_LC_lighteningClouds = new List<LightningCloud>(p_lighteningPositions.Length);

                for (int i = 0; i < p_lighteningPositions.Length; ++i)
                {
                    LightningCloud lc;

                    switch ((int)p_lighteningPositions[i].Z)
                    {
                        case 0: lc = new LightningCloud(new Vector2(p_lighteningPositions[i].X,
                                                                    p_lighteningPositions[i].Y));
                            break;
                        case -1:
                        // Types -1 and 1 read entry i + 1 as the far end, so neither may be the
                        // last entry or the index runs past the array; the flag passed is true for
                        // type 1 and false for -1.
                        case 1: lc = new LighteningCloudBig(new Vector2(p_lighteningPositions[i].X,
                                                                        p_lighteningPositions[i].Y),
                                                                new Vector2(p_lighteningPositions[i + 1].X,
                                                                            p_lighteningPositions[i + 1].Y),
                                                                p_lighteningPositions[i].Z != -1);
                            // Only type 1 consumes the next entry; after a -1 the next entry is
                            // read again on its own turn, which is how -1 entries chain into a
                            // path.
                            if (p_lighteningPositions[i].Z == 1) ++i;
                            break;
                        // Unknown types, such as the 10 used to close a pair, create nothing when
                        // they are reached on their own.
                        default: continue;
                    }

                    m_LC_lighteningClouds.Add(lc);
                }
            }

            // Truncates the float height to whole pixels for the bounding rectangle.
            m_R_rectangle.Height = (int)m_f_height;
        }

        /// <summary>
        /// Comparison for List.Sort that orders by descending local Y, so a waterfall at y 450
        /// sorts before one at y 0.
        /// </summary>
        private static int CompareWaterfalls(Waterfall p_o1, Waterfall p_o2)
        {
            if (p_o1.LocalPosition.Y > p_o2.LocalPosition.Y)
            {
                return -1;
            }
            else if (p_o1.LocalPosition.Y < p_o2.LocalPosition.Y)
            {
                return 1;
            }
            else return 0;
        }

        /// <summary>
        /// Contructs a new <see cref="Vellavex.Source.PatternPreset"/> with the specified preset id
        /// </summary>
        public PatternPreset(int p_presetID)
        {
            // This constructor skips the layout constructor, so the lists stay null and the height
            // and position stay 0; everything goes through s_PP_patterns[p_presetID], and an ID
            // outside 0–35 throws.
            m_i_presetID = p_presetID;
            // Initializes the shared prototype, so building a new instance resets the objects for
            // every other instance that uses the same ID.
            s_PP_patterns[p_presetID].Initialize();
        }

        /// <summary>
        /// Calls Initialize on each owned object; m_LW_waterfalls must be set, which holds only for
        /// prototypes, as used by the ID constructor.
        /// </summary>
        public void Initialize()
        {
            for (int i = 0; i < m_LW_waterfalls.Count; ++i)
            {
                m_LW_waterfalls[i].Initialize();
            }

            if (m_LC_lighteningClouds != null)
            {
                for (int i = 0; i < m_LC_lighteningClouds.Count; ++i)
                {
                    m_LC_lighteningClouds[i].Initialize();
                }
            }
        }

        /// <summary>
        /// Gets and sets the position of this preset
        /// </summary>
        public float Position
        {
            get { return m_f_position; }
            set { m_f_position = value; }
        }

        /// <summary>
        /// Gets the height of this pattern, takes the length of the next pattern into account
        /// </summary>
        public float Height
        {
            get
            {
                // Forwards to the prototype's m_f_height, so it needs an ID instance; the value
                // already includes the gap to the next pattern.
                return s_PP_patterns[m_i_presetID].HeightPreset; 
            }
        }

        /// <summary>
        /// Gets the height of this preset
        /// </summary>
        public float HeightPreset
        {
            // Meaningful on a prototype; on an ID instance it returns 0.
            get { return m_f_height; }
        }

        /// <summary>
        /// Gets the ID of this pattern
        /// </summary>
        public int ID
        {
            get { return m_i_presetID; }
        }

        /// <summary>
        /// Gets the rectangle of this pattern
        /// </summary>
        public Rectangle Rectangle
        {
            get
            {
                // Uses the prototype's rectangle with this instance's position as Y; Rectangle is
                // a struct, so the caller receives a copy.
                return s_PP_patterns[m_i_presetID].RectanglePreset(m_f_position);
            }
        }

        /// <summary>
        /// Returns the rectangle of this pattern depending on the given position
        /// </summary>
        public Rectangle RectanglePreset(float p_position)
        {
            // Overwrites the shared Y on every call, so the returned value reflects only the
            // position passed this time.
            m_R_rectangle.Y = (int)p_position;
            return m_R_rectangle;
        }

        /// <summary>
        /// Checks for collision with the specified player
        /// </summary>
        public void TestCollision(Player p_player)
        {
            // Each waterfall is tested two ways: its rectangle, shifted by this instance's
            // position, against the player's rectangle, and its own cloud test.
            for (int i = 0; i < s_PP_patterns[m_i_presetID].m_LW_waterfalls.Count; ++i)
            {
                if (p_player.Rectangle.Intersects(s_PP_patterns[m_i_presetID].m_LW_waterfalls[i].Rectangle(m_f_position)))
                {
                    p_player.OnCollision(s_PP_patterns[m_i_presetID].m_LW_waterfalls[i]);
                }

                // The cloud test and activation run whether or not the rectangle test hit.
                if (s_PP_patterns[m_i_presetID].m_LW_waterfalls[i].TestCloud(p_player, m_f_position))
                {
                    s_PP_patterns[m_i_presetID].m_LW_waterfalls[i].ActivateCloud(p_player);
                }
            }

            // Lightning clouds do their own hit test with the offset, and a hit is reported to the
            // player the same way as a waterfall hit.
            if (s_PP_patterns[m_i_presetID].m_LC_lighteningClouds != null)
            {
                for (int i = 0; i < s_PP_patterns[m_i_presetID].m_LC_lighteningClouds.Count; ++i)
                {
                    if (s_PP_patterns[m_i_presetID].m_LC_lighteningClouds[i].TestCollision(p_player, m_f_position))
                    {
                        p_player.OnCollision(s_PP_patterns[m_i_presetID].m_LC_lighteningClouds[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Updates this pattern
        /// </summary>
        public void Update(GameTime p_gameTime)
        {
            for (int i = 0; i < s_PP_patterns[m_i_presetID].m_LW_waterfalls.Count; ++i)
            {
                // Waterfalls take elapsed seconds as a double while lightning clouds take the
                // GameTime itself; since the objects are shared, updating two instances with the
                // same ID in one frame advances them twice.
                s_PP_patterns[m_i_presetID].m_LW_waterfalls[i].Update(p_gameTime.ElapsedGameTime.TotalSeconds);
            }

            if (s_PP_patterns[m_i_presetID].m_LC_lighteningClouds != null)
            {
                for (int i = 0; i < s_PP_patterns[m_i_presetID].m_LC_lighteningClouds.Count; ++i)
                {
                    s_PP_patterns[m_i_presetID].m_LC_lighteningClouds[i].Update(p_gameTime);
                }
            }
        }


        /// <summary>
        /// Begins a shader apply. It is nessessary to do this to draw the Waterfalls
        /// </summary>
        public static void BeginDrawShader(SpriteBatch p_spriteBatch, Texture2D p_texture, GraphicsDevice p_graphics)
        {
            // The value comes from the static Waterfall.s_v2_displaceOffset, so the same scroll
            // applies to every waterfall drawn after this call.
            Waterfall.Effect.Parameters["DisplacementScroll"].SetValue(Waterfall.s_v2_displaceOffset);

            // Slot 1 receives the displacement texture and slot 2 the given texture, sampled with
            // LinearClamp; these are set here so that they are in place before any DrawShader
            // call.
            p_graphics.Textures[1] = Waterfall.WaterDisplacement;
            p_graphics.Textures[2] = p_texture;
            p_graphics.SamplerStates[2] = SamplerState.LinearClamp;
        }

        /// <summary>
        /// Draws this pattern in a shader pass. 
        /// </summary>
        public void DrawShader(SpriteBatch p_spriteBatch)
        {
            // A prototype (-1) draws nothing here; only ID instances draw, through their
            // prototype.
            if (m_i_presetID == -1) return;

            s_PP_patterns[m_i_presetID].DrawShader(p_spriteBatch, m_f_position);
        }


        /// <summary>
        /// Draws this pattern in a non-shader pass
        /// </summary>
        public void DrawNormal(SpriteBatch p_spriteBatch)
        {
            if (m_i_presetID == -1) return;

            s_PP_patterns[m_i_presetID].DrawNormal(p_spriteBatch, m_f_position);
        }


        /// <summary>
        /// Runs on the prototype with the instance's position; the shader pass draws waterfalls
        /// only, with no lightning.
        /// </summary>
        private void DrawShader(SpriteBatch p_spriteBatch, float p_position)
        {
            for (int i = 0; i < m_LW_waterfalls.Count; ++i)
            {
                m_LW_waterfalls[i].DrawShader(p_spriteBatch, p_position);
            }
        }

        /// <summary>
        /// The normal pass draws the waterfalls first and then the lightning clouds, in that order.
        /// </summary>
        private void DrawNormal(SpriteBatch p_spriteBatch, float p_position)
        {
            for (int i = 0; i < m_LW_waterfalls.Count; ++i)
            {
                m_LW_waterfalls[i].Draw(p_spriteBatch, p_position);
            }

            if (m_LC_lighteningClouds != null)
            {
                for (int i = 0; i < m_LC_lighteningClouds.Count; ++i)
                {
                    m_LC_lighteningClouds[i].Draw(p_spriteBatch, p_position);
                }
            }
        }
    }
}
