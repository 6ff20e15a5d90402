/*
 * Draws a rainbow strip as a small grid of coloured, textured vertices stretched between two
 * points. Initialize builds the unit grid once (kept in originalVertices) and its triangle
 * indices. It also loads the RainbowTale effect with fixed view and projection matrices.
 * PrepareDraw sets the camera world matrix and device states and applies the first pass. Each Draw
 * then reshapes the grid for one segment and draws straight from the vertices array. All state is
 * static, so Initialize must come first and PrepareDraw before the Draw calls.
 */
using Heartblood.Source;
using Heartblood.Source.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Vellavex.Source
{
    class RainbowPart
    {
        /// <summary>
        /// These starting values are overwritten in Initialize with a 4 by 2 grid.
        /// </summary>
        private static int xpoints = 2;  //horizontale kantenpunktanzahl der platte
        private static int ypoints = 2;  //vertikale kantenpunktanzahl der platte

        private static VertexPositionColorTexture[] vertices;     //vertices array
        private static Vector3[] originalVertices;             //die Originalen Vektoren muss ich mir merken für die Changes.
        private static short[] indices;                     //indizes, für welchen Vektor, welche Punkte verwendet werden sollen.

        private static VertexBuffer vertexbuffer;           //der kompilierte buffer für das vertexarray
        private static IndexBuffer indexbuffer;             //der kompilierte buffer, der die Reihenfolge der Vektoren angibt.
        private static int numPrimitives;

        private static Effect effect;

        /// <summary>
        /// initialisiert die gitterplatte für den regenbogen.
        /// </summary>
        /// <param name="p_graphics">der grafikdevice</param>
        /// <param name="p_content">der content</param>
        public static void Initialize(GraphicsDevice p_graphics, ContentManager p_content)
        {
            xpoints = 4;
            ypoints = 2;
            // 4 by 2 gives 8 vertices.
            vertices = new VertexPositionColorTexture[xpoints * ypoints];
            originalVertices = new Vector3[(xpoints) * (ypoints)];
            for (int j = 0; j < ypoints; j++)
            {
                for (int i = 0; i < xpoints; i++)
                {
                    // The grey level for the four columns is 0, 0.25, 0.5 and 0.75.
                    float valueHSV = (float)1 / xpoints * i;
                    // X runs from -0.5 to 0.5 in thirds, so width scales evenly around the centre
                    // line; Y is 0 at the start edge and 1 at the end edge.
                    vertices[j * xpoints + i].Position = new Vector3(
                        -0.5f + (float)1 / (xpoints - 1) * i,
                        (float)1 / (ypoints - 1) * j,
                        0);
                    originalVertices[j * xpoints + i] = new Vector3(
                        -0.5f + (float)1 / (xpoints - 1) * i, 
                        (float)1 / (ypoints - 1) * j, 
                        0);
                    vertices[j * xpoints + i].Color = new Color(valueHSV,valueHSV,valueHSV, 1);
                    // U runs 0 to 1 across the strip, V runs 0 at the start to 1 at the end.
                    vertices[j * xpoints + i].TextureCoordinate = new Vector2((float)i / (xpoints - 1), (float)j / (ypoints - 1));
                }
            }
            vertexbuffer = new VertexBuffer(p_graphics, typeof(VertexPositionColorTexture), xpoints * ypoints, BufferUsage.WriteOnly);
            vertexbuffer.SetData(vertices);

            // 3 cells by 1 row, two triangles each, gives 6 triangles.
            numPrimitives = (xpoints - 1) * (ypoints - 1) * 2;    //  3er struktur muss * 2 sein damit es korrekt als 3er-struktur behandelt wird.

            indices = new short[numPrimitives * 3];
            int index = 0;
            for (short y = 0; y < ypoints - 1; y++)
                for (short x = 0; x < xpoints - 1; x++)
                {
                    // Each cell splits along its diagonal from (x,y) to (x+1,y+1); the first cell
                    // gives triangles 0,1,5 and 0,5,4.
                    indices[index + 0] = (short)(x + y * xpoints);
                    indices[index + 1] = (short)(x + y * xpoints + 1);
                    indices[index + 2] = (short)(x + (y + 1) * xpoints + 1);

                    indices[index + 3] = (short)(x + y * xpoints);
                    indices[index + 4] = (short)(x + (y + 1) * xpoints + 1);
                    indices[index + 5] = (short)(x + (y + 1) * xpoints);
                    index += 6;
                }

            // 16-bit indices are enough for 8 vertices.
            indexbuffer = new IndexBuffer(p_graphics, IndexElementSize.SixteenBits, numPrimitives * 3, BufferUsage.WriteOnly);
            indexbuffer.SetData(indices);

            effect = p_content.Load<Effect>("Shader\\RainbowTale");
            effect.Parameters["View"].SetValue(Matrix.CreateLookAt(new Vector3(0, 0, 100), Vector3.Zero, Vector3.UnitY));
            // X maps 320 to 960 and Y maps 0 at the top to 720 at the bottom, so y grows downward
            // like screen pixels. The camera at z 100 lies inside the 0.01 to 200 depth range.
            effect.Parameters["Projection"].SetValue(Matrix.CreateOrthographicOffCenter(320,960,720,0,0.01f,200));
            effect.Parameters["World"].SetValue(Matrix.Identity);
        }

        /// <summary>
        /// Each vertex is its Y times the segment vector, plus its X times the normal. The normal
        /// is blended from start to end by Y and scaled by the widths, and the whole vertex is
        /// offset by p_start. Example: start (0,0), end (0,100), normals (1,0), widths 10 and 20.
        /// The vertex X = -0.5, Y = 1 then lands at (-10,100).
        /// </summary>
        private static void CalculateVertexPositions(Vector2 p_start, Vector2 p_end, float p_startWidth, float p_endWidth, Vector2 p_startNormal, Vector2 p_endNormal)
        {
            Vector3 directionVector = new Vector3(p_end - p_start, 0);

            Vector3 normalStart = new Vector3( p_startNormal, 0);
            Vector3 normalEnd =  new Vector3( p_endNormal, 0);
            normalStart *= p_startWidth;
            normalEnd *= p_endWidth;
            for (int i = 0; i < originalVertices.Length; i++)
            {
                vertices[i].Position = originalVertices[i].Y * directionVector + originalVertices[i].X * Vector3.Lerp(normalStart, normalEnd, originalVertices[i].Y);
                vertices[i].Position.X += p_start.X; 
                vertices[i].Position.Y += p_start.Y;
            }
            vertexbuffer.SetData(vertices);
        }

        public static void PrepareDraw(GraphicsDevice p_graphics, float p_cameraZoom, float p_cameraPosition, Matrix world)
        {
            // Shifts left by half the screen width and by the camera offset in Y, scales, then
            // shifts back, so zoom centres on the middle of the screen horizontally.
            effect.Parameters["World"].SetValue(
                Matrix.CreateTranslation(-ScreenManager.s_SM_screenManager.ScreenWidthOver2, p_cameraPosition, 0) *
                Matrix.CreateScale(p_cameraZoom)*
                Matrix.CreateTranslation(ScreenManager.s_SM_screenManager.ScreenWidthOver2, 0, 0)); //is camera scale now
            p_graphics.BlendState = BlendState.Opaque;
            p_graphics.DepthStencilState = DepthStencilState.Default;
            p_graphics.SamplerStates[0] = SamplerState.LinearClamp;
            // Only pass 0 is applied here, and Draw does not apply it again, so the effect
            // parameters must stay set between PrepareDraw and Draw.
            effect.Techniques[0].Passes[0].Apply();
        }

        public static void Draw(GraphicsDevice p_graphics, Vector2 p_start, Vector2 p_end, float p_startWidth, float p_endWidth, Vector2 p_startNormal, Vector2 p_endNormal)
        {
            // Reshapes the shared vertices for this segment first; the draw call then reads that
            // array directly.
            CalculateVertexPositions(p_start, p_end, p_startWidth, p_endWidth, p_startNormal, p_endNormal);
            p_graphics.DrawUserIndexedPrimitives<VertexPositionColorTexture>(
                PrimitiveType.TriangleList,
                vertices,
                0,
                xpoints * ypoints,
                indices,
                0,
                numPrimitives);
        }
    }
}
