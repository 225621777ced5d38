/*
 * Builds and maintains a single GPU mesh that draws a string as textured quads cut from an MSDF
 * font atlas, shaded by an SDFText material. When the component attaches, OnAttached resolves the
 * graphics context and loads defaults for any missing font and layer. It then loads the effect and
 * sampler, creates the material, sizes the buffers for 32 characters, builds the model and lays
 * out the text. RefreshTextMesh lays the text out into lineRenderInfo, applies alignment, grows
 * the buffers in 32-character blocks when needed, and rewrites the vertex data and bounding box.
 * Every layout-affecting property setter calls it again while attached. It relies on
 * graphicsContext, mesh and the buffers already existing, so OnAttached must build the model
 * before the first refresh.
 */
using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Dependencies;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Components.Graphics3D;
using Evergine.Framework;
using Evergine.Framework.Assets.AssetParts.Fonts;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Materials;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Evergine.Components.Fonts
{
    /// <summary>
    /// Mesh component whose geometry is regenerated from Text and the layout properties; the
    /// results of the last layout stay readable through lineRenderInfo and alignmentOffsetY.
    /// </summary>
    public class Text3DMesh :
        MeshComponent
    {      
        /// <summary>
        /// Buffer capacity is kept as a multiple of this many characters, so 33 glyphs grow the
        /// buffers to 64 character slots.
        /// </summary>
        private const int MAX_CHARS_BLOCK = 32;
        /// <summary>
        /// Each visible glyph is one quad with corners written in the order top-left, top-right,
        /// bottom-left, bottom-right.
        /// </summary>
        private const int VERTICES_PER_CHAR = 4;
        /// <summary>
        /// Six indices per quad describe two triangles that share the top-right to bottom-left
        /// diagonal.
        /// </summary>
        private const int INDICES_PER_CHAR = 6;
        private const int TRIANGLES_PER_CHAR = 2;
        /// <summary>
        /// Unicode code point of the space character; glyphs with this code mark wrap points and
        /// advance the pen without emitting a quad.
        /// </summary>
        private const int SPACE_CHAR = 32;
        /// <summary>
        /// Initial value sent to the material as Parameters_Thickness when it is created.
        /// </summary>
        private float softness = 0.75f;

        [DontRenderProperty]
        public Model Model
        {
            get
            {
                return this.modelLink.Value;
            }

            private set
            {
                // Only RegenerateModel assigns the model, and the refresh event lets listeners
                // pick up the new model object.
                this.modelLink.Value = value;
                this.ThrowRefreshEvent();
            }
        }

        [DontRenderProperty]
        public string ModelMeshName
        {
            get
            {
                return this.modelMeshName;
            }
        }
        
        /// <summary>
        /// Resolved in OnAttached; used to create the buffers and to upload the vertex array after
        /// each layout.
        /// </summary>
        private GraphicsContext graphicsContext;
        /// <summary>
        /// Character capacity of the current vertex and index buffers; RefreshTextMesh only ever
        /// raises it.
        /// </summary>
        private int currentDataLength;

        /// <summary>
        /// CPU copy of every vertex slot, rewritten during layout and uploaded as a whole.
        /// </summary>
        private VertexPositionTexture[] vertexBufferData;
        private VertexBuffer vertexBuffer;
        private IndexBuffer indexBuffer;
        /// <summary>
        /// Wraps both buffers; its PrimitiveCount decides how many triangles are drawn, so unused
        /// slots stay invisible.
        /// </summary>
        private Mesh mesh;

        private string text;
        private Color color;
        /// <summary>
        /// X is the widest laid-out line; Y is the final pen height, which is zero or negative
        /// because lines go downward.
        /// </summary>
        private Vector2 textSize;
        /// <summary>
        /// Layout box: X is the wrap width and Y the largest height the lines may take below the
        /// top edge.
        /// </summary>
        private Vector2 size;
        private float scaleFactor;

        private HorizontalAlignment horizontalAlignment;
        private VerticalAlignment verticalAlignment;

        /// <summary>
        /// Vertical offset from CalculateAlignments, added to every line when vertices are written.
        /// </summary>
        internal float alignmentOffsetY;
        private float lineSpacing;

        /// <summary>
        /// The layer and font links are registered in the constructor and released in OnDestroy.
        /// </summary>
        private readonly LoadableDependencyLink<RenderLayerDescription> layer;
        private readonly LoadableDependencyLink<Font> font;

        private bool wrapping;
        private bool ellipsis;
        private Vector2 origin;

        /// <summary>
        /// One entry per laid-out line holding its text, position, width, horizontal offset and
        /// glyphs; rebuilt on every refresh.
        /// </summary>
        internal List<LineInfo> lineRenderInfo;
        /// <summary>
        /// Created in OnAttached; until then, setters store values that OnAttached copies into the
        /// material.
        /// </summary>
        internal SDFText Material;

        public Font Font
        {
            get
            {
                return this.font.Value;
            }

            set
            {
                this.font.Value = value;

                // With a non-null font on an attached component, the atlas texture is swapped,
                // Size.Y is raised to at least one line and the mesh is rebuilt; assigning null
                // only stores the null.
                if (this.font.Value != null && this.IsAttached)
                {
                    this.Material.GlyphTexture = this.font.Value.AtlasTexture;
                    UpdateSizeHeightFromAtlasMetrics();
                    this.RefreshTextMesh();
                }
            }
        }
  
        public RenderLayerDescription Layer
        {
            get
            {
                return this.layer.Value;
            }
      
            set
            {
                this.layer.Value = value;
                // While detached, the new layer is only stored, and OnAttached hands it to the
                // material later.
                if (this.IsAttached)
                {
                    this.Material.LayerDescription = this.layer.Value;
                }
            }
        }
      
        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                // Assigning the same string skips the rebuild; null or empty text makes
                // RefreshTextMesh draw nothing.
                if (this.text != value)
                {
                    this.text = value;

                    if (this.IsAttached)
                    {
                        this.RefreshTextMesh();
                    }
                }
            }
        }

        public Color Color
        {
            get
            {
                return this.color;
            }

            set
            {
                if (this.color != value)
                {
                    this.color = value;

                    if (this.IsAttached)
                    {
                        // Color changes update only the shader parameter, so no layout or buffer
                        // work happens.
                        this.Material.Parameters_ForegroundColor = this.color.ToVector4();
                    }
                }
            }
        }

        public Vector2 Size
        {
            get
            {
                return this.size;
            }

            set
            {
                if (this.size != value)
                {
                    this.size = value;
                    // Negative components become zero. If Y ends up below one line height, the
                    // first line fails the height test in RefreshTextMesh and nothing is drawn.
                    this.size.X = Math.Max(0, this.size.X);
                    this.size.Y = Math.Max(0, this.size.Y);

                    if (this.IsAttached)
                    {
                        this.RefreshTextMesh();
                    }
                }
            }
        }

        public float ScaleFactor
        {
            get
            {
                return this.scaleFactor;
            }

            set
            {
                if (this.scaleFactor != value)
                {
                    // Multiplies glyph advances, kerning, plane bounds and line height during
                    // layout, so the text scales while the Size box does not.
                    this.scaleFactor = value;

                    if (this.IsAttached)
                    {
                        this.RefreshTextMesh();
                    }
                }
            }
        }

        /// <summary>
        /// Filled by RefreshTextMesh and AddEllipsis; it is read-only from outside.
        /// </summary>
        public Vector2 TextSize
        {
            get
            {
                return this.textSize;
            }
        }

        public bool Wrapping
        {
            get
            {
                return this.wrapping;
            }

            set
            {
                if (this.wrapping != value)
                {
                    this.wrapping = value;

                    if (this.IsAttached)
                    {
                        this.RefreshTextMesh();
                    }
                }
            }
        }

        public bool Ellipsis
        {
            get
            {
                return this.ellipsis;
            }

            set
            {
                if (this.ellipsis != value)
                {
                    this.ellipsis = value;

                    if (this.IsAttached)
                    {
                        this.RefreshTextMesh();
                    }
                }
            }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                return this.horizontalAlignment;
            }

            set
            {
                if (this.horizontalAlignment != value)
                {
                    this.horizontalAlignment = value;

                    if (this.IsAttached)
                    {
                        this.RefreshTextMesh();
                    }
                }
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get
            {
                return this.verticalAlignment;
            }

            set
            {
                if (this.verticalAlignment != value)
                {
                    this.verticalAlignment = value;

                    if (this.IsAttached)
                    {
                        this.RefreshTextMesh();
                    }
                }
            }
        }

        public Vector2 Origin
        {
            get
            {
                return this.origin;
            }

            set
            {
                if (this.origin != value)
                {
                    this.origin = value;

                    // Both components are fractions of the Size box. (0,0) puts the box's top-left
                    // corner at the entity origin, (1,1) puts its bottom-right corner there, and
                    // (0.5,0.5) centers it.
                    this.origin.X = MathHelper.Clamp(this.origin.X, 0, 1);
                    this.origin.Y = MathHelper.Clamp(this.origin.Y, 0, 1);

                    if (this.IsAttached)
                    {
                        this.RefreshTextMesh();
                    }
                }
            }
        }

        public float LineSpacing
        {
            get
            {
                return this.lineSpacing;
            }

            set
            {
                if (this.lineSpacing != value)
                {
                    // Extra distance placed between consecutive lines on top of the line height.
                    this.lineSpacing = value;

                    if (this.IsAttached)
                    {
                        this.RefreshTextMesh();
                    }
                }
            }
        }

        /// <summary>
        /// The editor shows this as a slider from 0 to 2, and the value goes to the material's
        /// Parameters_Thickness.
        /// </summary>
        [RenderPropertyAsFInput(AsSlider =true, DefaultValue = 0.7f, MinLimit = 0f, MaxLimit = 2)]
        public float Softness
        {
            get
            {
                return this.softness;
            }

            set
            {
                if (this.softness != value)
                {
                    this.softness = value;

                    // The Material check covers the window before OnAttached has created it.
                    if (this.IsAttached && this.Material != null)
                    {
                        this.Material.Parameters_Thickness = value;
                    }
                }
            }
        }

        public Text3DMesh()
        {
            // Registering under the property names lets the dependency manager load and assign the
            // linked assets through these properties.
            this.font = LoadableDependenciesManager.RegisterPropertyDependencyLink<Font>(this, nameof(this.Font));
            this.layer = LoadableDependenciesManager.RegisterPropertyDependencyLink<RenderLayerDescription>(this, nameof(this.Layer));
            // Defaults give an 8-unit-wide, 1.1-unit-high box with left/top alignment, wrapping
            // and ellipsis enabled, and white text.
            this.size = new Vector2(8f, 1.1f);
            this.scaleFactor = 1;
            this.lineRenderInfo = [];
            this.horizontalAlignment = HorizontalAlignment.Left;
            this.verticalAlignment = VerticalAlignment.Top;
            this.wrapping = true;
            this.ellipsis = true;
            this.color = Color.White;
            this.lineSpacing = 0;
        }

        protected override bool OnAttached()
        {
            if (base.OnAttached())
            {
                this.graphicsContext = Application.Current.Container.Resolve<GraphicsContext>();
                AssetsService assetsService = Application.Current.Container.Resolve<AssetsService>();
                // Falls back to the default font when none was assigned, and the line below relies
                // on a font being present.
                this.Font = this.font.Value ?? assetsService.Load<Font>(DefaultResourcesIDs.DefaultFontID);
                MSDFSchema currentAtlas = this.font.Value.AtlasData;
                Effect msdfEffect = assetsService.Load<Effect>(DefaultResourcesIDs.MSDFTextEffectID);
                SamplerState fontSampler = assetsService.Load<SamplerState>(DefaultResourcesIDs.LinearClampSamplerID);

                // Falls back to the default alpha render layer so the text is drawn in a blended
                // layer unless another is given.
                this.Layer = this.layer.Value ?? assetsService.Load<RenderLayerDescription>(DefaultResourcesIDs.AlphaRenderLayerID);
                // TextureSize takes the atlas pixel dimensions, and PxRange is fixed at 2 for the
                // MSDF effect.
                this.Material = new SDFText(msdfEffect)
                {
                    Parameters_ForegroundColor = this.Color.ToVector4(),
                    Parameters_PxRange = 2f,
                    Parameters_TextureSize = new Vector2(currentAtlas.atlas.width, currentAtlas.atlas.height),
                    Parameters_Thickness = this.softness,
                    GlyphTexture = this.Font.AtlasTexture,
                    GlyphSampler = fontSampler,
                    LayerDescription = this.layer.Value
                };

                // RegenerateModel sizes both buffers from this value, so it must be set before the
                // model is built.
                this.currentDataLength = MAX_CHARS_BLOCK;

                // Raises Size.Y to one line height for the current font, so the default box can
                // show at least one line.
                this.UpdateSizeHeightFromAtlasMetrics();
                // The buffers and mesh must exist before RefreshTextMesh writes vertices and sets
                // PrimitiveCount.
                this.RegenerateModel();
                this.RefreshTextMesh();
                return true;
            }
            
            return false;
        }

        protected override void OnDetached()
        {
            base.OnDetached();
            // Frees the GPU buffers, model and material; attaching again rebuilds all of them from
            // scratch in OnAttached.
            this.DisposeIndexBuffer();
            this.DisposeVertexBuffer();
            this.Model.Dispose();
            this.Material?.Dispose();
            this.lineRenderInfo.Clear();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The dependency links outlive detach, so the font and layer survive a detach and
            // reattach and are released only here.
            this.font.Unregister(this);
            this.layer.Unregister(this);
        }

        /// <summary>
        /// Builds the mesh in two passes. First it lays the glyphs out into lineRenderInfo with
        /// positions relative to each line start, wrapping and truncating against Size. Then it
        /// adds origin and alignment offsets and writes one quad per visible glyph into
        /// vertexBufferData.
        /// </summary>
        private void RefreshTextMesh()
        {
            // Hides the text by drawing zero primitives, leaving the buffers, lineRenderInfo and
            // textSize from the previous layout untouched.
            if (string.IsNullOrEmpty(this.text) || this.font.Value == null)
            {
                this.mesh.PrimitiveCount = 0;
                return;
            }

            this.lineRenderInfo.Clear();
            this.textSize = Vector2.Zero;

            Vector2 pen = Vector2.Zero;
            int numberOfGlyphs = 0;

            MSDFSchema currentAtlas = this.font.Value.AtlasData;
            // For example, an atlas lineHeight of 1.2, an emSize of 1 and a ScaleFactor of 1 give
            // 0.9. The default box height of 1.1 then fits one line, while a second line would
            // reach -1.8.
            float lineHeight = currentAtlas.metrics.lineHeight * 0.75f * currentAtlas.metrics.emSize * this.scaleFactor;

            // Splits on Windows, classic Mac and Unix line breaks, and on the two-character text
            // "/n". Empty pieces are kept, so blank lines still take vertical space.
            string[] lines = this.text.Split(["\r\n", "\r", "\n", "/n"], StringSplitOptions.None);

            List<GlyphRenderInfo> glyphRenderInfos = [];

            Glyph previousGlyph;
            bool endMesh = false;
            bool lastIteration = false;
            for (int i = 0; i < lines.Length; i++)
            {
                if (endMesh)
                {
                    break;
                }

                previousGlyph = null;

                glyphRenderInfos.Clear();

                // The first line moves down by one line height to reach its baseline; later lines
                // also add the scaled line spacing.
                pen.Y -= i == 0 ? lineHeight : (lineHeight + (this.lineSpacing * this.scaleFactor));

                // This source line does not fit below the box. The pen step is undone, the
                // previous line may get an ellipsis, and the layout stops.
                if (pen.Y < -this.size.Y)
                {
                    pen.Y += lineHeight + this.lineSpacing;
                    if (this.ellipsis && this.lineRenderInfo.Count > 0)
                    {
                        LineInfo lastLine = this.lineRenderInfo[this.lineRenderInfo.Count - 1];
                        Vector2 linePen = lastLine.Position;
                        // Starting the pen at the previous line's width makes the dots continue
                        // after its last glyph.
                        linePen.X = lastLine.Size.X;
                        AddEllipsis(lastLine.Glyphs, ref linePen, lastLine.Position);
                        lastLine.Size.X = linePen.X;
                        // Writes the entry back so the list holds the widened line and its added
                        // dots.
                        this.lineRenderInfo[this.lineRenderInfo.Count - 1] = lastLine;
                    }

                    break;
                }

                string currentLine = lines[i];
                Vector2 linePosition = pen;

                // Index in currentLine of the most recent space; a wrap breaks there so words stay
                // whole.
                int lastSpaceIndex = -1;

                char[] characters = currentLine.ToCharArray();
                // Start index in currentLine of the segment being built, and the number of glyphs
                // it holds so far; together they give the Substring used as the line's text.
                int previousNewLineCharacter = 0;
                int currentNewLineCharacter = 0;

                for (int index = 0; index < characters.Length; index++)
                {
                    char character = characters[index];

                    // previousGlyph holds the look-ahead lookup for this character from the last
                    // iteration, so only the first character of a segment is looked up here.
                    Glyph glyph = previousGlyph ?? currentAtlas.GetGlyphByChar(character);
                    // Characters missing from the atlas are drawn as spaces; if the atlas has no
                    // space either, the character is skipped with no advance.
                    if (glyph == null)
                    {
                        glyph = currentAtlas.GetGlyphByChar(' ');
                    }

                    if (glyph != null)
                    {
                        if (glyph.Unicode == SPACE_CHAR)
                        {
                            lastSpaceIndex = index;
                        }

                        // Positions are stored relative to linePosition, so moving a line later
                        // only changes its LineInfo.Position.
                        glyphRenderInfos.Add(new GlyphRenderInfo()
                        {
                            Character = character,
                            Position = pen - linePosition,
                            Glyph = glyph,
                        });

                        currentNewLineCharacter++;

                        pen.X += glyph.Advance * this.scaleFactor;
                        if (index < characters.Length - 1)
                        {
                            char nextCharacter = characters[index + 1];
                            // Kerning is a linear search over the atlas pairs for this character
                            // and the next; a matching pair adjusts the pen before the next glyph.
                            Kerning kerning = currentAtlas.kerning.FirstOrDefault(x => x.unicode1 == character && x.unicode2 == nextCharacter);
                            if (kerning != null)
                            {
                                pen.X += kerning.advance * this.scaleFactor;
                            }

                            previousGlyph = currentAtlas.GetGlyphByChar(nextCharacter);
                            if (previousGlyph == null)
                            {
                                previousGlyph = currentAtlas.GetGlyphByChar(' ');
                            }

                            // Wrap test: would the next glyph's advance cross the box width? With
                            // a width of 8, the pen at 7.6 and a next advance of 0.5, the total of
                            // 8.1 breaks the line before that glyph.
                            if (previousGlyph != null && pen.X + (previousGlyph.Advance * this.scaleFactor) > this.size.X)
                            {
                                if (this.wrapping)
                                {
                                    LineInfo lineInfo = new LineInfo();
                                    
                                    string trueLineText = string.Empty;
                                    List<GlyphRenderInfo> trueGlyphInfos = null;

                                    // new line
                                    if (previousNewLineCharacter < lastSpaceIndex)
                                    {
                                        // Break at the last space. For "hello world" wrapping
                                        // inside "world", the segment is "hello", the first five
                                        // glyphs are kept, and the pen moves back to the end of
                                        // the "o".
                                        trueLineText = currentLine.Substring(previousNewLineCharacter, lastSpaceIndex - previousNewLineCharacter);
                                        trueGlyphInfos = glyphRenderInfos.GetRange(0, lastSpaceIndex - previousNewLineCharacter);
                                        GlyphRenderInfo last = trueGlyphInfos.Last();
                                        pen.X = last.Position.X + (last.Glyph.Advance * this.scaleFactor);
                                        // If one more line would pass the bottom of the box, this
                                        // becomes the final line and may get the dots.
                                        if (pen.Y - (lineHeight + this.lineSpacing) < -this.size.Y)
                                        {
                                            lastIteration = true;

                                            if (this.ellipsis)
                                            {
                                                AddEllipsis(trueGlyphInfos, ref pen, linePosition);
                                            }   
                                        }
                                    }
                                    else
                                    {
                                        // line without spaces
                                        trueLineText = currentLine.Substring(previousNewLineCharacter, currentNewLineCharacter);
                                        // No space since the segment start: the whole segment so
                                        // far becomes the last line, and layout of all further
                                        // text stops.
                                        trueGlyphInfos = [.. glyphRenderInfos];
                                        lastIteration = true;

                                        if (this.ellipsis)
                                        {
                                            AddEllipsis(trueGlyphInfos, ref pen, linePosition);
                                        }
                                    }

                                    lineInfo = new LineInfo()
                                    {
                                        Text = trueLineText,
                                        Position = linePosition,
                                        Size = new Vector2(pen.X, lineHeight),
                                        AlignmentOffsetX = 0f,
                                        Glyphs = trueGlyphInfos,
                                    };

                                    // Line widths are measured from the line start, so the widest
                                    // one gives the text width.
                                    this.textSize.X = Math.Max(this.textSize.X, lineInfo.Size.X);
                                    this.lineRenderInfo.Add(lineInfo);

                                    numberOfGlyphs += currentNewLineCharacter;

                                    if (lastIteration)
                                    {
                                        break;
                                    }

                                    // The new line starts at the left edge, one line height plus
                                    // spacing lower, and its glyphs are positioned from there.
                                    pen.X = 0;
                                    pen.Y -= lineHeight + this.lineSpacing;
                                    linePosition = pen;

                                    // next line start index
                                    index = lastSpaceIndex;
                                    previousNewLineCharacter = lastSpaceIndex + 1;
                                    currentNewLineCharacter = 0;

                                    glyphRenderInfos.Clear();
                                    previousGlyph = null;
                                }
                                else
                                {
                                    // Without wrapping, an overflowing line is cut. With ellipsis,
                                    // the cut line gets dots and endMesh stops all later lines.
                                    // Without ellipsis, only this line is cut and the next source
                                    // lines are still laid out.
                                    if (this.ellipsis)
                                    {
                                        AddEllipsis(glyphRenderInfos, ref pen, linePosition);
                                        endMesh = true;
                                    }

                                    break;
                                }
                                
                            }
                        }
                    }
                }

                if (lastIteration)
                {
                    break;
                }
                else
                {
                    // The rest of the source line becomes a line. Its glyphs may include dots
                    // added by AddEllipsis, which the Text substring does not contain.
                    LineInfo lineInfo = new LineInfo()
                    {
                        Text = currentLine.Substring(previousNewLineCharacter, currentNewLineCharacter),
                        Position = linePosition,
                        Size = new Vector2(pen.X, lineHeight),
                        AlignmentOffsetX = 0,
                        Glyphs = [.. glyphRenderInfos],
                    };

                    this.textSize.X = Math.Max(this.textSize.X, lineInfo.Size.X);
                    this.lineRenderInfo.Add(lineInfo);

                    pen.X = 0;

                    numberOfGlyphs += currentNewLineCharacter;
                }
            }

            // For two 0.9-high lines without spacing, this is -1.8.
            this.textSize.Y = pen.Y;

            this.CalculateAlignments();

            // Counts the glyphs actually kept, which includes ellipsis dots and excludes glyphs
            // removed to make room for them, so the earlier running count is replaced.
            numberOfGlyphs = this.lineRenderInfo.Sum(l => l.Glyphs.Count);
            if (numberOfGlyphs > this.currentDataLength)
            {
                // Rounds up to the next multiple of 32: 33 glyphs give 32 × ((33 + 31) / 32) = 64.
                // Shorter text later keeps the larger buffers.
                this.currentDataLength = MAX_CHARS_BLOCK * (((numberOfGlyphs + MAX_CHARS_BLOCK) - 1) / MAX_CHARS_BLOCK);
                this.RegenerateModel();
            }

            int vertexIndex = 0;
            float atlasWidth = currentAtlas.atlas.width;
            float atlasHeight = currentAtlas.atlas.height;

            // Every vertex has Z 0; the tiny positive max Z keeps the bounding box from having
            // zero depth.
            Vector3 max = new Vector3(float.MinValue, float.MinValue, 1.1920929E-07f);
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, 0);

            Vector2 originOffset = Vector2.Zero;
            // The box is shifted left by Origin.X of its width and up by Origin.Y of its height.
            // With Size (8, 1.1) and Origin (0.5, 0.5), the offset is (-4, 0.55).
            originOffset.X -= this.origin.X * this.size.X;
            originOffset.Y -= this.origin.Y * -this.size.Y;

            for (int i = 0; i < this.lineRenderInfo.Count; i++)
            {
                LineInfo line = this.lineRenderInfo[i];
                Vector2 penPosition = line.Position;

                // Each line gets its own horizontal alignment offset, while the vertical alignment
                // offset is shared by all lines.
                penPosition.X += originOffset.X + line.AlignmentOffsetX;
                penPosition.Y += originOffset.Y + this.alignmentOffsetY;

                for (int j = 0; j < line.Glyphs.Count; j++)
                {
                    GlyphRenderInfo glyphRenderInfo = line.Glyphs[j];
                    // Spaces only advance the pen and emit no quad. That is why vertexIndex can be
                    // lower than numberOfGlyphs × 4.
                    if (glyphRenderInfo.Glyph.Unicode != SPACE_CHAR)
                    {
                        Vector2 position = penPosition + glyphRenderInfo.Position;
                        // Plane bounds are glyph edges in em units around the pen position, scaled
                        // like the advances.
                        Planebounds planeBounds = glyphRenderInfo.Glyph.PlaneBounds;

                        float planeLeft = planeBounds.left * this.scaleFactor;
                        float planeBottom = planeBounds.bottom * this.scaleFactor;
                        float planeRight = planeBounds.right * this.scaleFactor;
                        float planeTop = planeBounds.top * this.scaleFactor;

                        Atlasbounds atlasBounds = glyphRenderInfo.Glyph.AtlasBounds;

                        // TopLeft
                        this.vertexBufferData[vertexIndex].Position = new Vector3(position.X + planeLeft, position.Y + planeTop, 0f);
                        // Atlas bounds are in pixels, so dividing by the atlas size turns them
                        // into texture coordinates from 0 to 1.
                        this.vertexBufferData[vertexIndex].TexCoord = new Vector2(atlasBounds.left / atlasWidth, atlasBounds.top / atlasHeight);              

                        // min - max
                        min.X = Math.Min(min.X, this.vertexBufferData[vertexIndex].Position.X);
                        max.X = Math.Max(max.X, this.vertexBufferData[vertexIndex].Position.X);
                        min.Y = Math.Min(min.Y, this.vertexBufferData[vertexIndex].Position.Y);
                        max.Y = Math.Max(max.Y, this.vertexBufferData[vertexIndex].Position.Y);

                        // TopRight
                        this.vertexBufferData[vertexIndex + 1].Position = new Vector3(position.X + planeRight, position.Y + planeTop, 0f);
                        this.vertexBufferData[vertexIndex + 1].TexCoord = new Vector2(atlasBounds.right / atlasWidth, atlasBounds.top / atlasHeight);

                        // min - max
                        min.X = Math.Min(min.X, this.vertexBufferData[vertexIndex + 1].Position.X);
                        max.X = Math.Max(max.X, this.vertexBufferData[vertexIndex + 1].Position.X);
                        min.Y = Math.Min(min.Y, this.vertexBufferData[vertexIndex + 1].Position.Y);
                        max.Y = Math.Max(max.Y, this.vertexBufferData[vertexIndex + 1].Position.Y);

                        // BottomLeft
                        this.vertexBufferData[vertexIndex + 2].Position = new Vector3(position.X + planeLeft, position.Y + planeBottom, 0f);
                        this.vertexBufferData[vertexIndex + 2].TexCoord = new Vector2(atlasBounds.left / atlasWidth, atlasBounds.bottom / atlasHeight);

                        // min - max
                        min.X = Math.Min(min.X, this.vertexBufferData[vertexIndex + 2].Position.X);
                        max.X = Math.Max(max.X, this.vertexBufferData[vertexIndex + 2].Position.X);
                        min.Y = Math.Min(min.Y, this.vertexBufferData[vertexIndex + 2].Position.Y);
                        max.Y = Math.Max(max.Y, this.vertexBufferData[vertexIndex + 2].Position.Y);

                        // BottomRight
                        this.vertexBufferData[vertexIndex + 3].Position = new Vector3(position.X + planeRight, position.Y + planeBottom, 0f);
                        this.vertexBufferData[vertexIndex + 3].TexCoord = new Vector2(atlasBounds.right / atlasWidth, atlasBounds.bottom / atlasHeight);

                        // min - max
                        min.X = Math.Min(min.X, this.vertexBufferData[vertexIndex + 3].Position.X);
                        max.X = Math.Max(max.X, this.vertexBufferData[vertexIndex + 3].Position.X);
                        min.Y = Math.Min(min.Y, this.vertexBufferData[vertexIndex + 3].Position.Y);
                        max.Y = Math.Max(max.Y, this.vertexBufferData[vertexIndex + 3].Position.Y);

                        vertexIndex += VERTICES_PER_CHAR; // 4 vertices per letter
                    }
                }
            }

            // Uploads the whole array, including slots that this layout did not fill.
            this.graphicsContext.UpdateBufferData(this.vertexBuffer.Buffer, this.vertexBufferData);

            // Only non-space glyphs write vertices, so vertexIndex counts the filled vertices. Four
            // vertices make two triangles, so 8 vertices give 4 primitives. Slots past that count
            // keep stale data but are not drawn.
            this.mesh.PrimitiveCount = vertexIndex / TRIANGLES_PER_CHAR;
            // Also fires the refresh event, so listeners see the new bounds after each layout.
            this.RefreshBoundingBox(min, max);
        }        

        /// <summary>
        /// Appends three dots at the pen. If they would cross the box width, trailing glyphs are
        /// dropped until they fit, but no glyph is dropped if that would bring the pen to zero or
        /// less. Because the list is changed in place, the caller's LineInfo.Glyphs sees the dots.
        /// For example, with a width of 8, the pen at 7.8, dot advances of 0.3 and glyph advances
        /// of 0.5, two glyphs are removed: 0.2 + 0.5 + 0.5 ≥ 0.9, and the dots then end at 7.7.
        /// </summary>
        private void AddEllipsis(List<GlyphRenderInfo> glyphRenderInfos, ref Vector2 pen, Vector2 linePosition)
        {
            Glyph dotGlyph = this.font.Value.AtlasData.GetGlyphByChar('.');

            // A font without a period glyph leaves the line unchanged.
            if (dotGlyph == null)
            {
                return;
            }

            float threeDotsLength = (dotGlyph.Advance * 3) * this.scaleFactor;

            if (pen.X + threeDotsLength > this.size.X)
            {
                float removedLength = this.size.X - pen.X;
                while (removedLength < threeDotsLength)
                {
                    float lastCharacter = glyphRenderInfos[^1].Glyph.Advance * this.scaleFactor;
                    if (pen.X - lastCharacter <= 0)
                    {
                        break;
                    }

                    removedLength += lastCharacter;
                    pen.X -= lastCharacter;
                    glyphRenderInfos.RemoveAt(glyphRenderInfos.Count - 1);
                 
                }
            }

            for (int i = 0; i < 3; i++)
            {
                glyphRenderInfos.Add(new GlyphRenderInfo()
                {
                    Character = '.',
                    Position = pen - linePosition,
                    Glyph = dotGlyph,
                });

                pen.X += dotGlyph.Advance * this.scaleFactor;
            }

            // The dots can make this line the widest one, so the text width is widened here as
            // well.
            this.textSize.X = Math.Max(this.textSize.X, pen.X);
        }

        /// <summary>
        /// Stores horizontal offsets per line and a shared vertical offset. For a box width of 8
        /// and a line width of 5, Right gives 3 and Center gives 1.5, while Left keeps the 0 set
        /// during layout.
        /// </summary>
        private void CalculateAlignments()
        {
            for (int i = 0; i < this.lineRenderInfo.Count; i++)
            {
                LineInfo lineInfo = this.lineRenderInfo[i];
                float offsetX = this.size.X - lineInfo.Size.X;

                switch (this.horizontalAlignment)
                {
                    case HorizontalAlignment.Right: lineInfo.AlignmentOffsetX = offsetX; break;
                    case HorizontalAlignment.Center: lineInfo.AlignmentOffsetX = offsetX * 0.5f; break;
                    case HorizontalAlignment.Left:
                        break;
                }

                this.lineRenderInfo[i] = lineInfo;
            }
            
            // textSize.Y is negative, so this is the unused height below the text. A box height of
            // 3 with text reaching -1.8 gives -1.2 for Bottom and -0.6 for Center.
            float offsetY = -this.size.Y - this.textSize.Y;

            switch (this.verticalAlignment)
            {
                case VerticalAlignment.Top: this.alignmentOffsetY = 0; break;
                case VerticalAlignment.Bottom: this.alignmentOffsetY = offsetY; break;
                case VerticalAlignment.Center: this.alignmentOffsetY = offsetY * 0.5f; break;
            }
        }

        /// <summary>
        /// Rebuilds both buffers at currentDataLength and wraps them in a new mesh that draws
        /// nothing until RefreshTextMesh sets PrimitiveCount. Assigning the model through the
        /// property fires the refresh event.
        /// </summary>
        private void RegenerateModel()
        {
            this.CreateIndexBuffer();
            this.CreateVertexBuffer();

            // Create mesh
            this.mesh = new Mesh(
                [this.vertexBuffer],
                this.indexBuffer,
                PrimitiveTopology.TriangleList)
            {
                BoundingBox = default,
                PrimitiveCount = 0
            };

            this.Model = new Model("Text3D", this.mesh);
        }

        private void RefreshBoundingBox(Vector3 min, Vector3 max)
        {
            if (this.mesh != null)
            {
                this.mesh.BoundingBox = new BoundingBox(min, max);
                this.Model.RefreshBoundingBox();

                this.ThrowRefreshEvent();
            }
        }    

        private void CreateVertexBuffer()
        {
            this.DisposeVertexBuffer();

            // 4 vertices per char (TL - TR - BL - BR)
            var vertexCount = this.currentDataLength * VERTICES_PER_CHAR;

            // Vertex buffer
            this.vertexBufferData = new VertexPositionTexture[vertexCount];
            // The size in bytes is the vertex struct size times the slot count. Because the CPU
            // has no direct access, data reaches the buffer only through UpdateBufferData.
            var bufferDescription = new BufferDescription((uint)(Unsafe.SizeOf<VertexPositionTexture>() * this.vertexBufferData.Length), BufferFlags.VertexBuffer | BufferFlags.ShaderResource, ResourceUsage.Default, ResourceCpuAccess.None);
            var buffer = this.graphicsContext.Factory.CreateBuffer(ref bufferDescription);
            this.vertexBuffer = new VertexBuffer(buffer, VertexPositionTexture.VertexFormat);
        }

        private void CreateIndexBuffer()
        {
            // The index pattern depends only on capacity, so it is built once per RegenerateModel
            // and never updated during layout.
            this.DisposeIndexBuffer();

            // 16-bit indices can address at most 65,536 vertices, which is 16,384 character slots.
            ushort[] indexData = new ushort[this.currentDataLength * INDICES_PER_CHAR]; // 6 indices per char (TriangleList)

            // Fill index buffer (per character arrangement)
            int indexBase = 0;
            ushort vertexBase = 0;

            while (indexBase < indexData.Length)
            {
                // TL - TR - BL
                indexData[indexBase] = vertexBase;
                indexData[indexBase + 1] = (ushort)(vertexBase + 1);
                indexData[indexBase + 2] = (ushort)(vertexBase + 2);

                // TR - BR - BL
                indexData[indexBase + 3] = (ushort)(vertexBase + 1);
                indexData[indexBase + 4] = (ushort)(vertexBase + 3);
                indexData[indexBase + 5] = (ushort)(vertexBase + 2);

                indexBase += INDICES_PER_CHAR;
                vertexBase += VERTICES_PER_CHAR;
            }

            // Index buffer
            var bufferDescription = new BufferDescription((uint)(sizeof(ushort) * indexData.Length), BufferFlags.IndexBuffer, ResourceUsage.Default, ResourceCpuAccess.None);
            var buffer = this.graphicsContext.Factory.CreateBuffer(indexData, ref bufferDescription);
            this.indexBuffer = new IndexBuffer(buffer, IndexFormat.UInt16, 0);
        }
        
        private void DisposeVertexBuffer()
        {
            // Clears the CPU copy, then frees the underlying GPU buffer before its wrapper, and
            // nulls the field so a second call does nothing.
            this.vertexBufferData = null;
            if (this.vertexBuffer != null)
            {
                this.vertexBuffer?.Buffer?.Dispose();
                this.vertexBuffer.Dispose();
                this.vertexBuffer = null;
            }
        }

        private void DisposeIndexBuffer()
        {
            // Frees the GPU buffer and its wrapper, and clears the field so repeated calls are
            // harmless.
            if (this.indexBuffer != null)
            {
                this.indexBuffer?.Buffer?.Dispose();
                this.indexBuffer.Dispose();
                this.indexBuffer = null;
            }
        }
      
        /// <summary>
        /// Raises Size.Y to one line height for the current font and scale but never lowers it.
        /// With a line height of 0.9, a height of 1.1 stays unchanged and 0.5 becomes 0.9. The
        /// value is written straight to the field, so the Size setter's rebuild does not run.
        /// </summary>
        private void UpdateSizeHeightFromAtlasMetrics()
        {
            Metrics currentMetrics = this.font.Value.AtlasData.metrics;
            float lineHeight = (currentMetrics.lineHeight * 0.75f) * currentMetrics.emSize * this.scaleFactor;

            if (this.size.Y < lineHeight)
            {
                this.size.Y = lineHeight;
            }
        }
    }
}
