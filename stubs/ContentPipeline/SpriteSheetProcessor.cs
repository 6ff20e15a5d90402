// Stand-in for the build-time side of the XNA "SpriteSheet" sample, which cannot be had.
// Input: the frame image file names of one sheet (a string[] read by the stock XmlImporter),
// relative to the sheet description file, in index order. Output: one packed texture and the
// name and rectangle of every frame, in the layout stubs/SpriteSheetRuntime/SpriteSheet.cs reads.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace VellavexContentPipeline
{
    #region Content

    public class SpriteSheetContent
    {
        public Texture2DContent m_T2C_texture = new Texture2DContent();
        public List<string> m_Ls_names = new List<string>();
        public List<Rectangle> m_LR_rectangles = new List<Rectangle>();
    }

    #endregion

    #region Processor

    [ContentProcessor(DisplayName = "Sprite Sheet - Vellavex")]
    public class SpriteSheetProcessor : ContentProcessor<string[], SpriteSheetContent>
    {
        #region Fields

        private const int c_i_maxWidth = 4096;
        private const int c_i_padding = 1;

        private bool m_b_premultiplyAlpha = true;

        #endregion

        #region Properties

        public bool PremultiplyAlpha
        {
            get { return m_b_premultiplyAlpha; }
            set { m_b_premultiplyAlpha = value; }
        }

        #endregion

        #region Methods

        public override SpriteSheetContent Process(string[] p_input, ContentProcessorContext p_context)
        {
            if (p_input == null || p_input.Length == 0)
                throw new InvalidContentException("A sprite sheet needs at least one frame.", p_context.SourceIdentity);

            string t_directory = Path.GetDirectoryName(Path.GetFullPath(p_context.SourceIdentity.SourceFilename));
            TextureImporter t_importer = new TextureImporter();
            FrameImporterContext t_importerContext = new FrameImporterContext(p_context);
            SpriteSheetContent t_sheet = new SpriteSheetContent();
            List<PixelBitmapContent<Color>> t_frames = new List<PixelBitmapContent<Color>>();

            // Load every frame as 32-bit colour.
            foreach (string t_entry in p_input)
            {
                string t_path = Path.GetFullPath(Path.Combine(t_directory, t_entry.Trim().Replace('\\', '/')));
                p_context.AddDependency(t_path);
                TextureContent t_texture = t_importer.Import(t_path, t_importerContext);
                t_texture.ConvertBitmapType(typeof(PixelBitmapContent<Color>));
                t_frames.Add((PixelBitmapContent<Color>)t_texture.Faces[0][0]);
                t_sheet.m_Ls_names.Add(Path.GetFileNameWithoutExtension(t_path));
            }

            // Shelf packing: left to right, a new shelf when the row would pass the width limit.
            int t_x = 0, t_y = 0, t_shelfHeight = 0, t_width = 0;
            // Frames are placed in input order, unlike the XNA sample's packer, which sorts
            // sprites largest first before it places them.
            foreach (PixelBitmapContent<Color> t_frame in t_frames)
            {
                if (t_x > 0 && t_x + t_frame.Width > c_i_maxWidth)
                {
                    t_y += t_shelfHeight + c_i_padding;
                    t_x = 0;
                    t_shelfHeight = 0;
                }
                t_sheet.m_LR_rectangles.Add(new Rectangle(t_x, t_y, t_frame.Width, t_frame.Height));
                t_x += t_frame.Width + c_i_padding;
                t_shelfHeight = Math.Max(t_shelfHeight, t_frame.Height);
                t_width = Math.Max(t_width, t_x - c_i_padding);
            }

            PixelBitmapContent<Color> t_packed = new PixelBitmapContent<Color>(t_width, t_y + t_shelfHeight);
            for (int i = 0; i < t_frames.Count; i++)
            {
                Rectangle t_rectangle = t_sheet.m_LR_rectangles[i];
                BitmapContent.Copy(t_frames[i], new Rectangle(0, 0, t_rectangle.Width, t_rectangle.Height), t_packed, t_rectangle);
            }

            if (m_b_premultiplyAlpha)
            {
                for (int t_row = 0; t_row < t_packed.Height; t_row++)
                {
                    Color[] t_pixels = t_packed.GetRow(t_row);
                    for (int t_column = 0; t_column < t_pixels.Length; t_column++)
                    {
                        Color t_color = t_pixels[t_column];
                        t_pixels[t_column] = new Color(t_color.R * t_color.A / 255, t_color.G * t_color.A / 255, t_color.B * t_color.A / 255, (int)t_color.A);
                    }
                }
            }

            t_sheet.m_T2C_texture.Mipmaps.Add(t_packed);
            return t_sheet;
        }

        #endregion

        #region Importer context

        private class FrameImporterContext : ContentImporterContext
        {
            private ContentProcessorContext m_CPC_context;

            public FrameImporterContext(ContentProcessorContext p_context)
            {
                m_CPC_context = p_context;
            }

            public override string IntermediateDirectory
            {
                get { return m_CPC_context.IntermediateDirectory; }
            }

            public override string OutputDirectory
            {
                get { return m_CPC_context.OutputDirectory; }
            }

            public override ContentBuildLogger Logger
            {
                get { return m_CPC_context.Logger; }
            }

            public override void AddDependency(string p_filename)
            {
                m_CPC_context.AddDependency(p_filename);
            }
        }

        #endregion
    }

    #endregion

    #region Writer

    [ContentTypeWriter]
    public class SpriteSheetWriter : ContentTypeWriter<SpriteSheetContent>
    {
        protected override void Write(ContentWriter p_output, SpriteSheetContent p_value)
        {
            p_output.WriteObject(p_value.m_T2C_texture);
            p_output.Write(p_value.m_LR_rectangles.Count);
            for (int i = 0; i < p_value.m_LR_rectangles.Count; i++)
            {
                Rectangle t_rectangle = p_value.m_LR_rectangles[i];
                p_output.Write(p_value.m_Ls_names[i]);
                p_output.Write(t_rectangle.X);
                p_output.Write(t_rectangle.Y);
                p_output.Write(t_rectangle.Width);
                p_output.Write(t_rectangle.Height);
            }
        }

        public override string GetRuntimeReader(TargetPlatform p_targetPlatform)
        {
            return "SpriteSheetRuntime.SpriteSheetReader, Vellavex";
        }

        public override string GetRuntimeType(TargetPlatform p_targetPlatform)
        {
            return "SpriteSheetRuntime.SpriteSheet, Vellavex";
        }
    }

    #endregion
}
