/*
 * Parses an effect source, a text of bracketed section tags wrapped around HLSL, into data for
 * shader compilation. ReadSource splits the text into numbered lines, and DivideInSections sorts
 * them into a resource layout, passes, a library section and loose global lines. The Read methods
 * then pull out resources, directive groups, structs, pass settings and blocks of conditional
 * code. Preprocess and PreProcess later rebuild the HLSL lines for one pass or for the library
 * from those blocks and a set of active directives, merging in included libraries. Problems are
 * recorded in one shared AnalyzerResult, and the per-pass flags are instance fields, so reads on
 * one instance are not independent. ReadSource must run before the preprocessing, combination and
 * input layout methods.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Helpers.BoolEvaluation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    /// <summary>
    /// Shader Analyzer
    /// </summary>
    public class ShaderAnalyzer
    {
        #region Constants
        /// <summary>
        /// Keyword for dependencies section in the Directives section
        /// </summary>
        protected const string IncludeKeyword = "Include_Library";

        /// <summary>
        /// Keyword for start ResourceLayout section
        /// </summary>
        protected const string BeginResourceLayoutKeyword = "Begin_ResourceLayout";

        /// <summary>
        /// Keyword for end ResourceLayout section
        /// </summary>
        protected const string EndResourceLayoutKeyword = "End_ResourceLayout";

        /// <summary>
        /// Keyword for start Pass section
        /// </summary>
        protected const string BeginPassKeyword = "Begin_Pass";

        /// <summary>
        /// Keyword for end Pass section
        /// </summary>
        protected const string EndPassKeyword = "End_Pass";

        /// <summary>
        /// Keyword for start Library section
        /// </summary>
        protected const string BeginLibraryKeyword = "Begin_Library";

        /// <summary>
        /// Keyword for end Library section
        /// </summary>
        protected const string EndLibraryKeyword = "End_Library";

        /// <summary>
        /// Effect type
        /// </summary>
        public enum EffectTypes
        {
            /// <summary>
            /// GetEffectType returns this when at least one pass has no compute entry point, which
            /// includes a pass whose entry points were never set.
            /// </summary>
            Graphics,
            /// <summary>
            /// Returned when there is no library section and every pass names a compute entry
            /// point; a source with zero passes and no library also gets this value.
            /// </summary>
            Compute,
            /// <summary>
            /// Returned whenever a library section exists, whatever passes are present.
            /// </summary>
            Library
        }

        #endregion

        #region Public members

        /// <summary>
        /// Code lines
        /// </summary>
        public LineInfo[] CodeLines;

        /// <summary>
        /// Include libraries
        /// </summary>
        public HashSet<IncludeLibrary> Includes;

        /// <summary>
        /// ResourceLayout section
        /// </summary>
        public ResourceLayoutSection ResourceLayoutSection;

        /// <summary>
        /// Global section
        /// </summary>
        public GlobalSection GlobalSection;

        /// <summary>
        /// Pass sections
        /// </summary>
        public List<PassSection> PassSections;

        /// <summary>
        /// Library section
        /// </summary>
        public LibrarySection LibrarySection;

        /// <summary>
        /// External library resolver
        /// </summary>
        public Func<IncludeLibrary, (LibrarySection, HashSet<IncludeLibrary>)> ExternalLibraryResolver;

        /// <summary>
        /// Pass names
        /// </summary>
        public string[] PassesNames
        {
            // Copies names in PassSections order. Unnamed passes carry the generated names from
            // DivideInSections, so the second pass of a file without names reads Pass2.
            get
            {
                var passNames = new string[this.PassSections.Count];
                for (int i = 0; i < this.PassSections.Count; i++)
                {
                    PassSection pass = this.PassSections[i];
                    passNames[i] = pass.Name;
                }

                return passNames;
            }
        }

        /// <summary>
        /// Resource layout info
        /// </summary>
        public GraphicsResourceInfo[] ResourceLayoutInfo
        {
            // Returns a new array copy of the layout list, or an empty array when there is no
            // resource layout section, as in a library effect. Callers therefore never receive
            // null from this property.
            get
            {
                return this.ResourceLayoutSection?.ResourceLayoutInfo.ToArray() ?? Array.Empty<GraphicsResourceInfo>();
            }
        }

        /// <summary>
        /// Complete structs info with structs of the includes
        /// </summary>
        public List<StructInfo> StructsInfo
        {
            // Rebuilt on every read: the library's own structs when a library section exists,
            // otherwise the resource layout's structs, then the structs of every include. With
            // neither section present, this getter throws because ResourceLayoutSection is null.
            get
            {
                var structs = new List<StructInfo>();

                if (this.LibrarySection != null)
                {
                    structs.AddRange(this.LibrarySection.StructsInfo);
                }
                else
                {
                    structs.AddRange(this.ResourceLayoutSection.StructsInfo);
                }

                // Include structs come after the local ones. Every include is resolved again on
                // each access, so reading this property in a loop repeats that work.
                structs.AddRange(this.CollectIncludeStructs());

                return structs;
            }
        }

        /// <summary>
        /// Complete directives groups with directives of the includes
        /// </summary>
        public List<DirectivesGroup> DirectivesGroups
        {
            // Rebuilt on every read, in the same way as StructsInfo: local groups from the library
            // or the resource layout first, then the groups of all includes. It throws when
            // neither section exists.
            get
            {
                var directives = new List<DirectivesGroup>();

                if (this.LibrarySection != null)
                {
                    directives.AddRange(this.LibrarySection.DirectivesGroups);
                }
                else
                {
                    directives.AddRange(this.ResourceLayoutSection.DirectivesGroups);
                }

                // Include groups are appended after local groups, so a linear search such as
                // DirectiveExists finds a locally declared directive before an include's directive
                // of the same name.
                directives.AddRange(this.CollectIncludeDirectives());

                return directives;
            }
        }
        #endregion

        #region Private fields

        /// <summary>
        /// Sections keywords
        /// </summary>
        private SectionKeywords[] sectionsKeywords;

        /// <summary>
        /// Profile defined flag
        /// </summary>
        private bool profileDefined;

        /// <summary>
        /// Mode defined flag
        /// </summary>
        private bool modeDefined;

        /// <summary>
        /// Entry points defined flag
        /// </summary>
        private bool entryPointsDefined;

        /// <summary>
        /// Required with defined flag
        /// </summary>
        private bool requiredWithDefined;

        /// <summary>
        /// Num Threads defined flag
        /// </summary>
        private bool numThreadsDefined;

        /// <summary>
        /// Used directives defined flag
        /// </summary>
        private bool usedDirectivesDefined;

        /// <summary>
        /// Analyzer result
        /// </summary>
        private AnalyzerResult analyzerResult;

        #endregion

        #region Patterns
        /// <summary>
        /// Group 1 captures the struct name and group 2 the body. The body match is lazy and ends
        /// at the first closing brace, so a struct whose body holds nested braces is cut at the
        /// inner one.
        /// </summary>
        private readonly string structPattern = @"\bstruct\s+(\w+)\s*{([\s\S]*?)};?";

        /// <summary>
        /// Group 1 is the buffer name, group 3 the optional bN register slot, group 5 the optional
        /// register space and group 6 the body. The body character class has no braces, so the body
        /// ends at the first closing brace.
        /// </summary>
        private readonly string constantBufferPattern = @"\bcbuffer\s+(\w+)(\s*:\s*register\s*\(b(\d+)(,\s*space(\d+))?\))?\s*{([\s.\w-+:,;\/\[\]()]*)};?";

        /// <summary>
        /// Group 1 is a type that starts with Texture, group 3 the optional template element type
        /// and group 5 the variable name. Group 7 is the tN slot, group 9 the space and group 11
        /// the bracketed attribute text after the semicolon.
        /// </summary>
        private readonly string texturePattern = @"\b(Texture\w+)(\s*<(\w+)(,\s*\d+)?>\s*)?\s+(\w+)(\s*:\s*register\(t(\d+)(,\s*space(\d+))?\))?;(\s*\[(.*)\])?";

        /// <summary>
        /// Group 1 is the element type in angle brackets, group 2 the variable name, group 4 the tN
        /// slot and group 6 the register space.
        /// </summary>
        private readonly string structuredBufferPattern = @"\bStructuredBuffer\s*<(\w+)>\s*(\w+)(\s*:\s*register\s*\(t(\d+)(,\s*space(\d+))?\))?\s*;";

        /// <summary>
        /// Group 1 is the sampler keyword, group 2 the name, group 4 the sN slot and group 6 the
        /// register space.
        /// </summary>
        private readonly string samplerPattern = @"\b(SamplerState|SamplerComparisonState|sampler)\s+(\w+)(\s*:\s*register\(s(\d+)(,\s*space(\d+))?\))?;";

        /// <summary>
        /// Group 1 is the read-write kind, group 2 the angle-bracket argument and group 3 the
        /// identifier after it. Group 5 is the uN slot, group 7 the space and group 9 the bracketed
        /// attribute text.
        /// </summary>
        private readonly string unorderedAccessPattern = @"\b(RWStructuredBuffer|RWTexture1D|RWTexture1DArray|RWTexture2D|RWTexture2DArray|RWTexture3D|RWByteAddressBuffer|RWBuffer|AppendStructuredBuffer|ConsumeStructuredBuffer)\s*<(\w+)>\s*(\w+)(\s*:\s*register\s*\(u(\d+)(,\s*space(\d+))?\))?\s*;(\s*\[(.*)\])?";
        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="ShaderAnalyzer"/> class.
        /// </summary>
        public ShaderAnalyzer()
        {
            this.Includes = new HashSet<IncludeLibrary>();
            this.PassSections = new List<PassSection>();

            // The array is sized by the number of SectionTypes values, and each keyword pair is
            // stored at its enum value cast to int. DivideInSections scans it in that index order
            // and uses the first begin keyword that matches.
            int size = Enum.GetValues(typeof(SectionKeywords.SectionTypes)).Length;
            this.sectionsKeywords = new SectionKeywords[size];
            this.sectionsKeywords[(int)SectionKeywords.SectionTypes.ResourceLayout] = new SectionKeywords(ShaderAnalyzer.BeginResourceLayoutKeyword, ShaderAnalyzer.EndResourceLayoutKeyword, SectionKeywords.SectionTypes.ResourceLayout);
            this.sectionsKeywords[(int)SectionKeywords.SectionTypes.Pass] = new SectionKeywords(ShaderAnalyzer.BeginPassKeyword, ShaderAnalyzer.EndPassKeyword, SectionKeywords.SectionTypes.Pass);
            this.sectionsKeywords[(int)SectionKeywords.SectionTypes.Library] = new SectionKeywords(ShaderAnalyzer.BeginLibraryKeyword, ShaderAnalyzer.EndLibraryKeyword, SectionKeywords.SectionTypes.Library);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Read a source code
        /// </summary>
        /// <param name="source">Source code</param>
        /// <returns>Analyzer result</returns>
        public AnalyzerResult ReadSource(string source)
        {
            // Warning and Error write into this shared result while reading. Creating a new result
            // on each call keeps problems from an earlier source out of this one.
            this.analyzerResult = new AnalyzerResult
            {
                Code = Codes.Ok,
            };

            try
            {
                // Read all lines
                var lines = source.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                // LineNumber is one-based, so the numbers in warnings and errors match the lines
                // as a text editor shows them.
                this.CodeLines = new LineInfo[lines.Length];
                for (int i = 0; i < lines.Length; i++)
                {
                    // Every line gets a line break back, so joining the lines with LineToString
                    // rebuilds the text with its breaks. A null source already throws at Split,
                    // and the catch below turns that into an Error result.
                    lines[i] += Environment.NewLine;
                    this.CodeLines[i] = new LineInfo
                    {
                        Text = lines[i],
                        LineNumber = i + 1,
                    };
                }

                // Divide source code in sections
                this.DivideInSections(this.CodeLines);

                // A resource layout marks a graphics or compute effect. It is read before the
                // passes because GenerateBlocks asks ResourceLayoutSection which #if directives
                // are known. A source with neither section goes to the library branch with a null
                // section, and the exception that follows is reported by the catch.
                if (this.ResourceLayoutSection != null)
                {
                    // Read ResourceLayout section and fill HLSL code and references
                    this.ReadResourceLayoutSection(this.ResourceLayoutSection);

                    // Read Pass sections and fill HLSL code for every pass
                    for (int i = 0; i < this.PassSections.Count; i++)
                    {
                        PassSection pass = this.PassSections[i];
                        // Passes are read in file order. ReadPassSection resets the once-per-pass
                        // tag flags itself, so each pass may declare its own Profile, Mode and
                        // entry points.
                        this.ReadPassSection(pass);
                    }
                }
                else
                {
                    // Read Library section
                    this.ReadLibrarySection(this.LibrarySection);
                }

                // Global lines are read last, when the directive groups of the layout or the
                // library are already known, so #if blocks outside any section can be recognised
                // as directive conditions.
                if (this.GlobalSection != null)
                {
                    // Read the global section
                    this.ReadGlobalSection(this.GlobalSection);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while reading becomes an Error result carrying the
                // exception text instead of reaching the caller. This covers the slot-order and
                // duplicate-buffer checks in GetHLSLResourceLayout and unresolved libraries.
                this.analyzerResult.Code = Codes.Error;
                this.analyzerResult.Message = "Analyzer exception: " + ex.Message;
            }

            // Code stays Ok only if no Warning or Error call happened during this read.
            return this.analyzerResult;
        }

        /// <summary>
        /// Find pass by name
        /// </summary>
        /// <param name="passName">Pass name</param>
        /// <returns>Pass section</returns>
        public PassSection FindPass(string passName)
        {
            // Returns the first pass whose name is exactly equal, case included, or null; null
            // entries in the list are skipped. DivideInSections uses a null result to accept a new
            // pass name.
            PassSection foundPass = null;
            for (int i = 0; i < this.PassSections.Count; i++)
            {
                PassSection pass = this.PassSections[i];
                if (pass != null)
                {
                    PassSection tempPass = pass;
                    if (tempPass.Name == passName)
                    {
                        foundPass = tempPass;
                        break;
                    }
                }
            }

            return foundPass;
        }

        /// <summary>
        /// Preprocess pass
        /// </summary>
        /// <param name="passName">Pass name</param>
        /// <param name="activeDirectives">Active directives</param>
        /// <returns>Preprocessed shader information</returns>
        public PreprocessShader Preprocess(string passName, string[] activeDirectives)
        {
            // Do not call this method for libraries
            if (this.GetEffectType() == EffectTypes.Library)
            {
                // Library effects have no passes. The overload without a pass name, PreProcess,
                // handles them.
                throw new Exception("Preprocess with pass name is only supported on Graphics and Compute effects");
            }

            // Stays default when there is no resource layout or when no pass has the given name,
            // so an unknown pass gives an empty result instead of an exception.
            PreprocessShader preprocessShader = default;
            PassSection foundPass = this.FindPass(passName);

            // HLSL Preprocess
            if (this.ResourceLayoutSection != null && foundPass != null)
            {
                // The pass's blocks are filtered by the active directives and merged with global,
                // include and layout lines. Stage inference then runs on the ShaderCode of that
                // result, using the entry points that the pass tags supplied.
                preprocessShader = this.HLSLPreprocess(foundPass.Blocks, activeDirectives);
                preprocessShader.ResourceLayoutUsage = this.InferStagesUsedByResource(foundPass, preprocessShader.ShaderCode);
            }

            // Return the preprocessesd shader
            return preprocessShader;
        }

        /// <summary>
        /// PreProcess library
        /// </summary>
        /// <param name="activeDirectives">Active directives to include</param>
        /// <returns>Preprocessed shader information</returns>
        public PreprocessShader PreProcess(string[] activeDirectives)
        {
            // Do not call this method for effects
            if (this.GetEffectType() != EffectTypes.Library)
            {
                // Graphics and compute effects must name a pass, through Preprocess, because each
                // pass has its own blocks and entry points.
                throw new Exception("Preprocess without pass name is only supported on library effects");
            }

            // Stays default if no library section exists, although GetEffectType has already
            // confirmed one here.
            PreprocessShader preprocessShader = default;

            // HLSL Preprocess
            if (this.LibrarySection != null)
            {
                // Resource usage is not inferred for libraries, since they have no entry points to
                // trace.
                preprocessShader = this.HLSLPreprocess(this.LibrarySection.Blocks, activeDirectives);
            }

            // Return the preprocessesd shader
            return preprocessShader;
        }

        /// <summary>
        /// Get input layout from Preprocessed Shader
        /// </summary>
        /// <param name="passName">Pass name</param>
        /// <param name="cleanSource">Preprocessed shader</param>
        /// <returns>Input layout</returns>
        public InputLayouts GetInputLayout(string passName, PreprocessShader cleanSource)
        {
            // passName must name an existing pass. FindPass returns null otherwise, and reading
            // EntryPoints from that null throws.
            PassSection passActivated = this.FindPass(passName);
            if (!string.IsNullOrEmpty(passActivated.EntryPoints?.VertexShader))
            {
                // The input layout comes from the struct type of the vertex entry point's single
                // parameter, found in the preprocessed code.
                return this.GetHLSLInputLayout(cleanSource, passActivated.EntryPoints.VertexShader);
            }

            // A pass without a vertex entry point, such as a compute pass, has no input layout and
            // gets null.
            return null;
        }

        /// <summary>
        /// Generate all directive combinations.
        /// Why we left EffectAnalyzer.GeneratePassAndDirectiveCombination ? This one is oriented in PassAndDirective combination
        /// and this method is not necessary, because this combination is made in the preprocess step.
        /// </summary>
        /// <returns>All posible directive combinations.</returns>
        public List<string[]> GenerateAllDirectivesCombination()
        {
            // Starting from an empty array lets CombinationBetweenTwoGroup return the first
            // group's combinations unchanged on the first turn of the loop.
            DirectivesCombination[] combinations = new DirectivesCombination[0];
            // The property rebuilds local and include groups on each read, so it is taken once
            // here instead of inside the loop.
            List<DirectivesGroup> directivesGroups = this.DirectivesGroups;
            for (int i = 0; i < directivesGroups.Count; i++)
            {
                DirectivesGroup group = directivesGroups[i];
                string[] directives = group.Directives;
                DirectivesCombination[] groupCombinations = new DirectivesCombination[directives.Length];
                for (int j = 0; j < directives.Length; j++)
                {
                    string directive = directives[j];
                    // Each directive becomes a combination of one element, tagged with its group
                    // ID.
                    groupCombinations[j] = new DirectivesCombination(new Directive(group.ID, directive));
                }

                // Builds the cross product group by group. Groups {FOG_OFF, FOG_ON} and {L1, L2,
                // L3} give 2 × 3 = 6 combinations, ordered FOG_OFF+L1, FOG_OFF+L2, FOG_OFF+L3,
                // then FOG_ON with each of L1 to L3.
                combinations = this.CombinationBetweenTwoGroup(combinations, groupCombinations);
            }

            List<string[]> combinationsList = new List<string[]>(combinations.Length);
            for (int i = 0; i < combinations.Length; i++)
            {
                // Drops every name that contains _OFF anywhere. FOG_OFF+L2 becomes just ["L2"],
                // and a combination made only of _OFF names becomes an empty array that is still
                // added to the list.
                var combinationsString = combinations[i].Combination.Where(x => !x.Name.Contains("_OFF")).Select(x => x.Name).ToArray();
                combinationsList.Add(combinationsString);
            }

            return combinationsList;
        }

        /// <summary>
        /// Generate all possible pass and directives
        /// </summary>
        /// <returns>List of passes</returns>
        public PassCombination[] GenerateAllPassAndDirectivesCombination()
        {
            // Generate only for graphics or compute effects
            if (this.ResourceLayoutSection == null)
            {
                // A library effect has no resource layout and no passes to combine, so it gets
                // null rather than an empty array.
                return null;
            }

            // Same cross product as GenerateAllDirectivesCombination, but names are kept as
            // Directive values with their group IDs and nothing is filtered out.
            DirectivesCombination[] combinations = new DirectivesCombination[0];
            List<DirectivesGroup> directivesGroups = this.DirectivesGroups;
            for (int i = 0; i < directivesGroups.Count; i++)
            {
                DirectivesGroup group = directivesGroups[i];
                string[] directives = group.Directives;
                DirectivesCombination[] groupCombinations = new DirectivesCombination[directives.Length];
                for (int j = 0; j < directives.Length; j++)
                {
                    string directive = directives[j];
                    groupCombinations[j] = new DirectivesCombination(new Directive(group.ID, directive));
                }

                combinations = this.CombinationBetweenTwoGroup(combinations, groupCombinations);
            }

            // With 2 passes and 6 combinations the result holds 12 entries. When there are no
            // directive groups, the product is 0 and the array falls back to one entry per pass.
            int passSize = combinations.Length * this.PassSections.Count;
            PassCombination[] passes = new PassCombination[passSize > 0 ? passSize : this.PassSections.Count];

            for (int i = 0; i < this.PassSections.Count; i++)
            {
                var passName = this.PassSections[i].Name;
                if (combinations.Length == 0)
                {
                    // No directive groups: each pass appears once, with no combination attached.
                    passes[i] = new PassCombination(passName);
                }
                else
                {
                    for (int c = 0; c < combinations.Length; c++)
                    {
                        // Pass-major layout: pass i fills indices i × count through i × count +
                        // count − 1, so with 6 combinations pass 1 occupies indices 6 to 11.
                        int index = i * combinations.Length + c;
                        passes[index] = new PassCombination(passName, combinations[c]);
                    }
                }
            }

            return passes;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Divide code lines in sections
        /// </summary>
        /// <param name="lines">Code lines</param>
        protected void DivideInSections(LineInfo[] lines)
        {
            // Includes, passes and global lines are cleared so that a second ReadSource on the
            // same instance starts again for these three.
            this.Includes.Clear();
            this.PassSections.Clear();
            this.GlobalSection = null;

            // beginSection tells whether the scan is inside a section. sectionKeywordIndex selects
            // the end keyword to look for, and section collects raw lines until that keyword is
            // found.
            bool beginSection = false;
            int sectionKeywordIndex = -1;
            Section section = null;

            for (int i = 0; i < lines.Length; i++)
            {
                LineInfo line = lines[i];
                var trimmedLine = line.Text.Trim();

                // If is commentary line continue
                if (trimmedLine.StartsWith("//"))
                {
                    // Line comments are dropped both inside and outside sections, so they never
                    // reach RawLines or any later HLSL output.
                    continue;
                }

                if (!beginSection)
                {
                    if (string.IsNullOrEmpty(trimmedLine))
                    {
                        // Blank lines outside sections are dropped. Inside a section they are kept
                        // as raw lines.
                        continue;
                    }

                    // Read include libraries
                    if (trimmedLine.StartsWith($"[{IncludeKeyword}"))
                    {
                        // Include tags are read only outside sections. Inside a section a line
                        // with this text is just a raw line.
                        var includeLibrary = this.ReadInclude(trimmedLine, line.LineNumber);
                        if (includeLibrary.HasValue)
                        {
                            // HashSet.Add returns false when an equal include is already in the
                            // set, and that is reported as a duplicated library name.
                            if (this.Includes.Add(includeLibrary.Value) == false)
                            {
                                this.Error(line.LineNumber, $"The library {includeLibrary.Value.Name} name is duplicated");
                            }
                        }
                        else
                        {
                            // A tag whose name or GUID does not parse records an error, but the
                            // scan continues with the next line.
                            this.Error(line.LineNumber, "The library effect could not be resolved");
                        }

                        continue;
                    }

                    // Find sections
                    for (int j = 0; j < this.sectionsKeywords.Length; j++)
                    {
                        // Begin of a section
                        SectionKeywords key = this.sectionsKeywords[j];
                        // Matching is by prefix, so the begin tag may carry a suffix such as
                        // :Name. The tag line itself is not stored in the new section.
                        if (trimmedLine.StartsWith($"[{key.BeginKeyword}"))
                        {
                            beginSection = true;
                            sectionKeywordIndex = j;
                            switch (key.Type)
                            {
                                case SectionKeywords.SectionTypes.ResourceLayout:
                                    section = new ResourceLayoutSection();
                                    break;

                                case SectionKeywords.SectionTypes.Pass:

                                    // Create unique name by pass
                                    string name = null;
                                    // The group count is three whenever this pattern matches, so
                                    // name becomes the captured word, or an empty string for a
                                    // bare [Begin_Pass].
                                    var nameMatch = Regex.Match(trimmedLine, @"\[" + key.BeginKeyword + @"(:(\w+))?");
                                    if (nameMatch.Success && nameMatch.Groups.Count == 3)
                                    {
                                        name = nameMatch.Groups[2].Value;
                                    }

                                    // An empty name is looked up as well. Generated names are
                                    // never empty, so an unnamed pass is always treated as new.
                                    if (this.FindPass(name) == null)
                                    {
                                        // The generated name counts the passes already stored.
                                        // After two passes, named or not, an unnamed pass becomes
                                        // Pass3.
                                        section = new PassSection(string.IsNullOrEmpty(name) ? $"Pass{this.PassSections.Count + 1}" : name);
                                    }
                                    else
                                    {
                                        this.Warning(line.LineNumber, "Only can be exists a pass with the same name");
                                        // A repeated pass name records a warning and ends the
                                        // whole division, so no later line is assigned to any
                                        // section.
                                        return;
                                    }

                                    break;

                                case SectionKeywords.SectionTypes.Library:
                                    section = new LibrarySection();
                                    break;
                            }

                            // Only the first keyword pair that matches is used; the outer line
                            // loop then continues.
                            break;
                        }
                    }

                    // Read global commands
                    if (section == null)
                    {
                        // Only allow include command
                        if (this.GlobalSection == null)
                        {
                            // The global section is created on the first line that lies outside
                            // every section, so a file with no such line keeps GlobalSection null.
                            this.GlobalSection = new GlobalSection();
                        }

                        // Lines that are neither includes nor section starts are kept as global
                        // code.
                        this.GlobalSection.RawLines.Add(line);
                    }
                }
                else if (trimmedLine.StartsWith($"[{this.sectionsKeywords[sectionKeywordIndex].EndKeyword}"))
                {
                    // End of a section
                    beginSection = false;
                    // Only the end keyword of the open section closes it. Any other tag, including
                    // another begin keyword, is stored as a raw line of the open section.
                    if (section is ResourceLayoutSection)
                    {
                        // A second resource layout or library section replaces the one stored
                        // before it.
                        this.ResourceLayoutSection = section as ResourceLayoutSection;
                    }
                    else if (section is LibrarySection)
                    {
                        this.LibrarySection = section as LibrarySection;
                    }
                    else
                    {
                        // Passes are appended in file order, which is the order PassesNames and
                        // the combination methods use.
                        this.PassSections.Add(section as PassSection);
                    }

                    // Resetting both values lets the next begin keyword of any type open a new
                    // section.
                    section = null;
                    sectionKeywordIndex = -1;
                }
                else if (section != null)
                {
                    // Read raw line inside section
                    section.RawLines.Add(line);
                }
            }
        }

        /// <summary>
        /// Read include section
        /// </summary>
        /// <param name="line">Include line</param>
        /// <param name="lineNumber">Include line number</param>
        /// <returns>Read include information</returns>
        protected IncludeLibrary? ReadInclude(string line, int lineNumber)
        {
            IncludeLibrary? includeLibrary = null;
            // Expects the tag, whitespace, a name without spaces, whitespace, then a GUID made
            // only of lowercase hex digits and hyphens. Guid.TryParse must also accept that text,
            // otherwise null is returned.
            var match = Regex.Match(line, @"\[Include_Library\s+(\S+)\s+([a-z0-9-]+)\]");

            if (match.Success && Guid.TryParse(match.Groups[2].Value, out Guid guid))
            {
                // The tag's line number becomes the base line number of all of this library's code
                // during preprocessing, and it is used in duplicate-library errors.
                includeLibrary = new IncludeLibrary
                {
                    Name = match.Groups[1].Value,
                    Guid = guid,
                    LineNumber = lineNumber,
                };
            }

            return includeLibrary;
        }

        /// <summary>
        /// Read ResourceLayoutSection
        /// </summary>
        /// <param name="section">ResourceLayoutSection section</param>
        protected void ReadResourceLayoutSection(ResourceLayoutSection section)
        {
            // All layout parsing happens in GetHLSLResourceLayout. That includes the directive
            // groups that the pass sections check their #if lines against.
            this.GetHLSLResourceLayout(section);
        }

        /// <summary>
        /// Infer used stages by resource
        /// </summary>
        /// <param name="passSection">Pass section info</param>
        /// <param name="code">Shader code</param>
        /// <returns>List of GraphicsResourceUsage</returns>
        private GraphicsResourceUsage[] InferStagesUsedByResource(PassSection passSection, string code)
        {
            // Finds function definitions: a newline, an optional inline, a return type, a name and
            // parentheses holding at least one character, then a brace-balanced body. Group 3 is
            // the name and group 5 the body. Balancing groups on c keep nested braces inside one
            // body.
            var regexFunctions = new Regex(@"(?<header>\n(\t|\s)*(inline\s+)?\w*\s+(\w*)\([^)]+\)\s*(:\sSV_Target\d?\s*)?)(?<context>(\{(?>\{(?<c>)|[^{}]+|\}(?<-c>))*(?(c)(?!))\}))", RegexOptions.IgnoreCase);
            var matches = regexFunctions.Matches(code);
            if (matches.Count == 0)
            {
                // Code without a recognisable function gives null, and Preprocess stores that null
                // as ResourceLayoutUsage.
                return null;
            }

            var methods = new List<ShaderMethod>(matches.Count);
            for (int i = 0; i < matches.Count; i++)
            {
                var match = matches[i];
                var methodName = match.Groups[3].Value;
                // Group 5 is the outer braced block inside the context group, that is, the whole
                // function body including its braces.
                var body = match.Groups[5].Value;

                methods.Add(new ShaderMethod(methodName, body));
            }

            var graphicsResources = this.ResourceLayoutSection.ResourceLayoutInfo;
            // One usage object per resource, at the same index. The loops below depend on that
            // alignment between graphicsResources and graphicsResourcesUsage.
            GraphicsResourceUsage[] graphicsResourcesUsage = this.CreateGraphicsResourcesUsage(ref graphicsResources);

            // Every shader stage is checked, but only stages with an entry point in the pass tags
            // are searched.
            foreach (var stage in Evergine.Common.Graphics.ShaderStagesHelpers.ShaderStagesArray)
            {
                string entryPoint = passSection.EntryPoints?.GetEntryPoint(stage);
                if (!string.IsNullOrEmpty(entryPoint))
                {
                    // Besides the entry point function, this returns every function listed before
                    // it in the code. The resource search uses both.
                    if (!this.FindMethodByName(entryPoint, ref methods, out ShaderMethod stageMethod, out List<ShaderMethod> aboveMethods))
                    {
                        // An entry point named in the tags that has no matching function in the
                        // preprocessed code stops inference with an exception.
                        throw new Exception($"InferStagesUsedByResource fail finding entryPoint {entryPoint} in ShaderAnalyzer");
                    }

                    // Each resource starts with no stages and gains a stage flag for every entry
                    // point whose code mentions it.
                    for (int i = 0; i < graphicsResources.Count; i++)
                    {
                        GraphicsResourceInfo graphicsResource = graphicsResources[i];
                        GraphicsResourceUsage graphicsResourceUsage = graphicsResourcesUsage[i];

                        if (graphicsResource.Type == GraphicsResourceInfo.ResourceTypes.ConstantBuffer)
                        {
                            var constantBufferInfo = graphicsResource as ConstantBufferInfo;
                            var constantBufferUsage = graphicsResourceUsage as ConstantBufferUsage;
                            for (int parameterIndex = 0; parameterIndex < constantBufferInfo.Parameters.Length; parameterIndex++)
                            {
                                var parameterInfo = constantBufferInfo.Parameters[parameterIndex];
                                var parameterUsage = constantBufferUsage.Parameters[parameterIndex];
                                // Constant buffers are searched by parameter name. The buffer
                                // gains the stage as soon as one parameter name appears, and each
                                // matching parameter is marked IsUsed.
                                if (this.SearchResourceInStageCode(constantBufferUsage, parameterInfo.Name, stageMethod, aboveMethods, stage))
                                {
                                    parameterUsage.IsUsed = true;
                                }
                            }
                        }
                        else
                        {
                            // Other resources are searched by their own name. The result is not
                            // needed because the stage is already stored on the usage object.
                            this.SearchResourceInStageCode(graphicsResourceUsage, graphicsResource.Name, stageMethod, aboveMethods, stage);
                        }
                    }
                }
            }

            return graphicsResourcesUsage;
        }

        /// <summary>
        /// Find method by name
        /// </summary>
        /// <param name="name">Method name</param>
        /// <param name="methods">Refernece of methods</param>
        /// <param name="foundMethod">Method found</param>
        /// <param name="aboveMethods">Above methods</param>
        /// <returns>True if method is found</returns>
        private bool FindMethodByName(string name, ref List<ShaderMethod> methods, out ShaderMethod foundMethod, out List<ShaderMethod> aboveMethods)
        {
            // Returns false with a default method when no function has the name, and aboveMethods
            // then holds every function.
            bool found = false;
            foundMethod = default;
            aboveMethods = new List<ShaderMethod>();
            for (int j = 0; j < methods.Count; j++)
            {
                var method = methods[j];
                if (method.Name == name)
                {
                    // The Stage mark is stored back into the list, which is shared by all stages
                    // of the same pass.
                    method.Stage = true;
                    methods[j] = method;
                    foundMethod = method;
                    found = true;
                    break;
                }
                else
                {
                    // Collects every function before the entry point in code order, whether or not
                    // the entry point calls it. Functions after the entry point are never
                    // searched.
                    aboveMethods.Add(method);
                }
            }

            return found;
        }

        /// <summary>
        /// Create graphics resource usage
        /// </summary>
        /// <param name="resources">List of graphics resources</param>
        /// <returns>Array with graphics resource usage</returns>
        private GraphicsResourceUsage[] CreateGraphicsResourcesUsage(ref List<GraphicsResourceInfo> resources)
        {
            // Built in the same order as the resource list, so index i of the result belongs to
            // resource i.
            var usages = new GraphicsResourceUsage[resources.Count];

            for (int i = 0; i < usages.Length; i++)
            {
                var resource = resources[i];
                if (resource.Type == GraphicsResourceInfo.ResourceTypes.ConstantBuffer)
                {
                    // Constant buffers get a usage type that also tracks each parameter, which
                    // InferStagesUsedByResource marks one by one.
                    usages[i] = new ConstantBufferUsage(resource as ConstantBufferInfo);
                }
                else
                {
                    usages[i] = new GraphicsResourceUsage(resource);
                }
            }

            return usages;
        }

        /// <summary>
        /// Sesarch resource usage in shader stage
        /// </summary>
        /// <param name="resource">Graphics resource usage</param>
        /// <param name="name">Shader resource name</param>
        /// <param name="stageMethod">Shader stage method</param>
        /// <param name="aboveMethods">Shader stage above methods</param>
        /// <param name="stage">Shader stage</param>
        /// <returns>True if resource name is used in shader stage</returns>
        private bool SearchResourceInStageCode(GraphicsResourceUsage resource, string name, ShaderMethod stageMethod, List<ShaderMethod> aboveMethods, Evergine.Common.Graphics.ShaderStages stage)
        {
            // This is a plain substring test. A resource named Color also matches a body that only
            // mentions BaseColor, and a name that appears only inside a comment counts as well.
            if (stageMethod.Body.Contains(name))
            {
                SetResourceStage(resource, stage);
                return true;
            }
            else
            {
                // Falls back to every function listed above the entry point. A hit in any of them
                // marks the stage, even if the entry point never calls that function.
                for (int i = 0; i < aboveMethods.Count; i++)
                {
                    if (aboveMethods[i].Body.Contains(name))
                    {
                        SetResourceStage(resource, stage);
                        return true;
                    }
                }
            }

            return false;
        }

        private static void SetResourceStage(GraphicsResourceUsage resource, Evergine.Common.Graphics.ShaderStages stage)
        {
            // Does nothing when the stage bit is already set. Otherwise Undefined is replaced and
            // any other value gains the bit, so Vertex and then Pixel give Vertex | Pixel.
            if ((resource.Stages & stage) != stage)
            {
                if (resource.Stages == Evergine.Common.Graphics.ShaderStages.Undefined)
                {
                    resource.Stages = stage;
                }
                else
                {
                    resource.Stages |= stage;
                }
            }
        }

        /// <summary>
        /// Read a pass section
        /// </summary>
        /// <param name="section">Pass section</param>
        protected void ReadPassSection(PassSection section)
        {
            // GenerateBlocks works on this array copy of RawLines and replaces the text of
            // recognised tag lines in it.
            var lines = section.RawLines.ToArray();

            // Pass can have only one of this directives
            this.profileDefined = false;
            // These flags are instance fields shared by every pass. Resetting them lets each pass
            // declare its tags once without clashing with the pass read before it.
            this.modeDefined = false;
            this.entryPointsDefined = false;
            this.requiredWithDefined = false;
            this.numThreadsDefined = false;
            this.usedDirectivesDefined = false;

            // GenerateBlocks fills this with each known directive that appears in an #if or #elif
            // expression of this pass.
            var usedDirectives = new List<string>();
            section.Blocks = this.GenerateBlocks(section, lines, usedDirectives);

            // Get all the directives used (declared directives + including directives)
            if (!this.usedDirectivesDefined)
            {
                // Without an explicit [UsedDirectives] tag, the list also gains every include
                // directive whose name does not end in _OFF, with no duplicates.
                foreach (var directiveGroup in this.CollectIncludeDirectives())
                {
                    for (int j = 0; j < directiveGroup.Directives.Length; j++)
                    {
                        string directive = directiveGroup.Directives[j];
                        if (!directive.EndsWith("_OFF") && !usedDirectives.Contains(directive))
                        {
                            usedDirectives.Add(directive);
                        }
                    }
                }

                // When the tag was present, the list that ReadPassSettings set from the tag is
                // kept and the collected names are discarded.
                section.UsedDirectives = usedDirectives.ToArray();
            }
        }

        /// <summary>
        /// Splits lines into Text blocks and Condition blocks. A Condition block begins at an #if
        /// whose expression names a known directive and ends at the matching #endif. Its first
        /// branch stays on the block, and #elif or #else branches go into AdditionalConditions. A
        /// branch that holds a nested #if is parsed again by a recursive call into ChildBlocks.
        /// Directive lines are left out of every block. Setting tags are consumed on the way.
        /// </summary>
        private List<CodeBlock> GenerateBlocks(Section section, LineInfo[] lines, List<string> usedDirectives)
        {
            List<CodeBlock> generatedBlocks = new List<CodeBlock>();
            // True while a directive #if block is open. Only then are #elif, #else and #endif
            // examined.
            bool condition = false;
            bool multilineComment = false;
            int linesStart = 0;
            // Counts nested #if lines inside the open block, so that their #elif, #else and #endif
            // lines are left for the recursive parse.
            int condtionEnd = 0;
            // Records that the current branch contains a nested #if, which makes the branch's text
            // be parsed again into ChildBlocks when it closes.
            bool shaderGenerated = false;
            // Counts branches after the first. Zero means the text being closed belongs to the
            // block's own #if expression.
            int numAdictionalConditions = 0;
            // The branch being built; additionalConditions keeps the branches that are already
            // finished.
            var additionalCondition = default(AdditionalCondition);
            var additionalConditions = new List<AdditionalCondition>();
            var overridedRenderLayerProperties = new List<OverridedRenderLayerProperty>();
            CodeBlock newCodeBlock = default;
            // Blocks start as Text. The current block's lines run from linesStart up to the line
            // before the next directive line that splits them.
            newCodeBlock.BlockType = CodeBlock.Type.Text;

            PassSection passSection = section as PassSection;
            // At most one cast succeeds. A global section leaves both null, so tags in global code
            // are not consumed as settings.
            LibrarySection librarySection = section as LibrarySection;

            for (int i = 0; i < lines.Length; i++)
            {
                string trimLine = lines[i].Text.Trim();
                // Blank lines and line comments are not examined, but they stay inside whichever
                // block range covers them.
                if (!string.IsNullOrEmpty(trimLine))
                {
                    // If is commentary line continue
                    if (!trimLine.StartsWith("//"))
                    {
                        if (!multilineComment)
                        {
                            if (trimLine.StartsWith("/*"))
                            {
                                if (!trimLine.EndsWith("*/"))
                                {
                                    multilineComment = true;
                                }

                                continue;
                            }

                            // Get passSettings properties
                            if (trimLine.StartsWith("[") && trimLine.EndsWith("]"))
                            {
                                if (passSection != null)
                                {
                                    // A recognised pass setting is replaced by a bare line break
                                    // in this array, so the tag text is not emitted as HLSL, while
                                    // the line still takes up its slot in the ranges.
                                    if (this.ReadPassSettings(passSection, trimLine, lines[i].LineNumber, ref overridedRenderLayerProperties))
                                    {
                                        trimLine = Environment.NewLine;
                                        lines[i].Text = trimLine;
                                    }
                                }
                                else if (librarySection != null && this.ReadLibrarySettings(librarySection, trimLine, lines[i].LineNumber))
                                {
                                    // Library [Profile] and [Directives] tags are blanked in the
                                    // same way. New directive groups are added as they are met, so
                                    // they only count for #if lines that come after them.
                                    trimLine = Environment.NewLine;
                                    lines[i].Text = trimLine;
                                }
                            }

                            // With no block open, only #if is examined. #elif, #else and #endif at
                            // this level stay as plain text.
                            if (!condition)
                            {
                                // Find conditions
                                if (trimLine.StartsWith("#if"))
                                {
                                    var regex = new Regex(@"^\s*#if\s+(.*)", RegexOptions.None);
                                    var condMatch = regex.Match(trimLine);
                                    if (condMatch.Success)
                                    {
                                        string expresion = condMatch.Groups[1].Value.Trim();
                                        // Only an #if whose expression names a directive of the
                                        // layout, the library or an include opens a block. Any
                                        // other #if stays in the text unchanged, to be handled as
                                        // normal preprocessor code.
                                        if (RecopileDirectivesUsed(expresion, usedDirectives))
                                        {
                                            additionalConditions.Clear();
                                            numAdictionalConditions = 0;
                                            additionalCondition = default;

                                            // The lines before the #if close into a Text block
                                            // when there are any. Two adjacent condition blocks
                                            // produce no empty block between them.
                                            int length = i - linesStart;
                                            if (length > 0)
                                            {
                                                var text = new LineInfo[length];
                                                this.ArrayCopy(lines, linesStart, out text, text.Length);
                                                newCodeBlock.Lines = text;

                                                generatedBlocks.Add(newCodeBlock);
                                            }

                                            // The #if line itself is not copied anywhere. Its
                                            // expression is stored on the new block, and
                                            // ConcatCode evaluates it later.
                                            condition = true;

                                            // Clean code block
                                            newCodeBlock = default;
                                            newCodeBlock.BlockType = CodeBlock.Type.Condition;
                                            newCodeBlock.ConditionExpression = expresion;

                                            // Find conditions
                                            linesStart = i + 1;
                                            // Branch text starts after the #if line. Depth and the
                                            // nested flag start again for this block.
                                            condtionEnd = 0;
                                            shaderGenerated = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Find elif of the if conditions
                                var regex = new Regex(@"^\s*#elif\s+(.*)", RegexOptions.None);
                                var elifMatch = regex.Match(trimLine);
                                // Only an #elif at depth zero splits the block. An #elif whose
                                // expression names no known directive stays inside the current
                                // branch's text.
                                if (condtionEnd == 0 && elifMatch.Success)
                                {
                                    string expresion = elifMatch.Groups[1].Value.Trim();
                                    if (RecopileDirectivesUsed(expresion, usedDirectives))
                                    {
                                        // The lines since the previous split, with no directive
                                        // lines, become the branch that has just ended.
                                        int length = i - linesStart;
                                        var text = new LineInfo[length];

                                        this.ArrayCopy(lines, linesStart, out text, text.Length);

                                        if (numAdictionalConditions == 0)
                                        {
                                            if (shaderGenerated)
                                            {
                                                // The first branch held a nested #if, so it is
                                                // parsed again and stored as child blocks instead of
                                                // flat lines.
                                                newCodeBlock.ChildBlocks = this.GenerateBlocks(section, text, usedDirectives);
                                                shaderGenerated = false;
                                            }
                                            else
                                            {
                                                // Cache the first condition
                                                newCodeBlock.Lines = text;
                                            }
                                        }
                                        else
                                        {
                                            // Cache the last condition
                                            if (shaderGenerated)
                                            {
                                                additionalCondition.ChildBlocks = this.GenerateBlocks(section, text, usedDirectives);
                                                shaderGenerated = false;
                                            }
                                            else
                                            {
                                                additionalCondition.Lines = text;
                                            }

                                            // The branch that has just ended is finished and kept.
                                            // Its expression was set when its own #elif or #else
                                            // was read.
                                            additionalConditions.Add(additionalCondition);
                                        }

                                        // The new branch's expression is stored now, and its lines
                                        // are attached when the next #elif, #else or #endif
                                        // arrives.
                                        additionalCondition = new AdditionalCondition
                                        {
                                            Expression = expresion,
                                        };
                                        numAdictionalConditions++;
                                        linesStart = i + 1;
                                    }
                                }
                                else
                                {
                                    var regexElse = new Regex(@"^\s*#else", RegexOptions.None);
                                    var elseMatch = regexElse.Match(trimLine);
                                    // Like #elif, an #else only splits at depth zero. Nested #else
                                    // lines remain in the branch text for the recursive parse.
                                    if (condtionEnd == 0 && elseMatch.Success)
                                    {
                                        int length = i - linesStart;
                                        var text = new LineInfo[length];
                                        this.ArrayCopy(lines, linesStart, out text, text.Length);

                                        if (numAdictionalConditions == 0)
                                        {
                                            if (shaderGenerated)
                                            {
                                                newCodeBlock.ChildBlocks = this.GenerateBlocks(section, text, usedDirectives);
                                                shaderGenerated = false;
                                            }
                                            else
                                            {
                                                // Cache the first condition
                                                newCodeBlock.Lines = text;
                                            }
                                        }
                                        else
                                        {
                                            // Cache the last condition
                                            if (shaderGenerated)
                                            {
                                                additionalCondition.ChildBlocks = this.GenerateBlocks(section, text, usedDirectives);
                                                shaderGenerated = false;
                                            }
                                            else
                                            {
                                                additionalCondition.Lines = text;
                                            }

                                            additionalConditions.Add(additionalCondition);
                                        }

                                        // A default branch has no expression, and ConcatCode
                                        // treats an empty expression as always true.
                                        additionalCondition = default;
                                        numAdictionalConditions++;
                                        linesStart = i + 1;
                                    }
                                    else
                                    {
                                        var regexEnd = new Regex(@"^\s*#endif", RegexOptions.None);
                                        var endMatch = regexEnd.Match(trimLine);
                                        if (endMatch.Success)
                                        {
                                            if (condtionEnd > 0)
                                            {
                                                // A nested #endif only closes a nested #if. The text
                                                // stays in the branch.
                                                condtionEnd--;
                                            }
                                            else
                                            {
                                                // Worked trace: #if A, x, #else, y, #endif at
                                                // indices 0 to 4. x became the first branch at index
                                                // 2; here y, index 3, becomes the #else branch. The
                                                // block is then added, and linesStart moves to 5.
                                                int length = i - linesStart;
                                                var text = new LineInfo[length];
                                                this.ArrayCopy(lines, linesStart, out text, text.Length);

                                                if (numAdictionalConditions == 0)
                                                {
                                                    if (shaderGenerated)
                                                    {
                                                        newCodeBlock.ChildBlocks = this.GenerateBlocks(section, text, usedDirectives);
                                                        shaderGenerated = false;
                                                    }
                                                    else
                                                    {
                                                        // Cache the first condition
                                                        newCodeBlock.Lines = text;
                                                    }
                                                }
                                                else
                                                {
                                                    // Cache the last condition
                                                    if (shaderGenerated)
                                                    {
                                                        additionalCondition.ChildBlocks = this.GenerateBlocks(section, text, usedDirectives);
                                                        shaderGenerated = false;
                                                    }
                                                    else
                                                    {
                                                        additionalCondition.Lines = text;
                                                    }

                                                    additionalConditions.Add(additionalCondition);
                                                    // AdditionalConditions is only set when an #elif or
                                                    // #else was found. Otherwise it keeps its default,
                                                    // which ConcatCode checks for.
                                                    newCodeBlock.AdditionalConditions = additionalConditions.ToArray();
                                                }

                                                // The block is added only now, after all of its
                                                // branches are known. The next lines start a new
                                                // Text block.
                                                condition = false;
                                                generatedBlocks.Add(newCodeBlock);

                                                // Clean code block
                                                newCodeBlock = default;
                                                newCodeBlock.BlockType = CodeBlock.Type.Text;
                                                linesStart = i + 1;
                                            }
                                        }
                                        else
                                        {
                                            var regexIf = new Regex(@"^\s*#if\s+(.*)", RegexOptions.None);
                                            var ifMatch = regexIf.Match(trimLine);
                                            if (ifMatch.Success)
                                            {
                                                // Inside, find childs conditions
                                                condtionEnd++;
                                                // Any nested #if raises the depth, whether or not it
                                                // names a directive, so its #endif is matched with
                                                // it and not with the outer block.
                                                shaderGenerated = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (trimLine.Contains("*/"))
                        {
                            multilineComment = false;
                        }
                    }
                }
            }

            if (passSection != null)
            {
                // Recursive calls for branches each assign their own list, but they finish first.
                // The outermost call assigns last, so its list is the one kept.
                passSection.OverridedRenderLayerProperties = overridedRenderLayerProperties.ToArray();
            }

            // Last block of code
            if (lines.Length > linesStart)
            {
                // The remaining lines form the final block. If an #if never got its #endif, this
                // block keeps the Condition type and takes every remaining line as its first
                // branch.
                int length = lines.Length - linesStart;
                if (length > 0)
                {
                    var text = new LineInfo[length];
                    this.ArrayCopy(lines, linesStart, out text, text.Length);
                    newCodeBlock.Lines = text;

                    generatedBlocks.Add(newCodeBlock);
                }
            }

            return generatedBlocks;
        }

        /// <summary>
        /// Read pass settings
        /// </summary>
        /// <param name="section">Pass section</param>
        /// <param name="line">Line</param>
        /// <param name="lineNumber">Line number</param>
        /// <param name="overridedProperties">Overrided render layer properties</param>
        /// <returns>True if it's a pass settings property</returns>
        protected bool ReadPassSettings(PassSection section, string line, int lineNumber, ref List<OverridedRenderLayerProperty> overridedProperties)
        {
            // The result tells GenerateBlocks whether to blank the line. A [numthreads] tag and a
            // rejected render-state tag leave it false.
            bool isPassSettingsLine = false;
            // The line is lowered and also compared with case ignored, so tags match in any letter
            // case. The readers receive the original line.
            string lowerLine = line.ToLowerInvariant();
            if (lowerLine.StartsWith("[Profile", true, CultureInfo.InvariantCulture))
            {
                if (!this.profileDefined)
                {
                    // Only the first [Profile] of a pass is read. A repeat records an error but is
                    // still blanked from the code.
                    section.CompilerParameters.Profile = this.ReadProfile(line, lineNumber);
                    this.profileDefined = true;
                }
                else
                {
                    this.Error(lineNumber, "Only single [Profile ...] line is allowed");
                }

                isPassSettingsLine = true;
            }
            else if (lowerLine.StartsWith("[Mode", true, CultureInfo.InvariantCulture))
            {
                if (!this.modeDefined)
                {
                    section.CompilerParameters.CompilationMode = this.ReadMode(line, lineNumber);
                    this.modeDefined = true;
                }
                else
                {
                    this.Error(lineNumber, "Only single [Mode ...] line is allowed");
                }

                isPassSettingsLine = true;
            }
            else if (lowerLine.StartsWith("[Entrypoints", true, CultureInfo.InvariantCulture))
            {
                if (!this.entryPointsDefined)
                {
                    // [Entrypoints] must come before [numthreads] and render-state tags in a pass,
                    // because those branches read section.EntryPoints.
                    section.EntryPoints = this.ReadEntryPoints(line, lineNumber);
                    this.entryPointsDefined = true;
                }
                else
                {
                    this.Error(lineNumber, "Only single [Entrypoints ...] line is allowed");
                }

                isPassSettingsLine = true;
            }
            else if (lowerLine.StartsWith("[RequireWith", true, CultureInfo.InvariantCulture))
            {
                if (!this.requiredWithDefined)
                {
                    // The tag keyword is RequireWith; every directive listed in it must already be
                    // known, or ReadRequiredWith returns null.
                    section.RequiredWith = this.ReadRequiredWith(line, lineNumber);
                    this.requiredWithDefined = true;
                }
                else
                {
                    this.Error(lineNumber, "Only single [RequiredWith ...] line is allowed");
                }

                isPassSettingsLine = true;
            }
            else if (lowerLine.StartsWith("[numthreads", true, CultureInfo.InvariantCulture))
            {
                // This branch never sets isPassSettingsLine, even on success, so the
                // [numthreads(...)] line stays in the HLSL, where the compute entry point carries
                // it. A repeat is ignored without an error.
                if (!this.numThreadsDefined)
                {
                    // [numthreads(,,)] is only allowed on Compute shaders
                    if (string.IsNullOrEmpty(section.EntryPoints.ComputeShader))
                    {
                        // A pass without a compute entry point rejects the tag. The false result
                        // also leaves the line in place.
                        this.Error(lineNumber, "[numthreads(,,)] tag is only allowed on Compute Shaders");
                        return false;
                    }

                    this.ReadNumThreads(section, line, lineNumber);
                    this.numThreadsDefined = true;
                }
            }
            else if (lowerLine.StartsWith("[UsedDirectives", true, CultureInfo.InvariantCulture))
            {
                if (!this.usedDirectivesDefined)
                {
                    // An explicit list replaces the collection from #if expressions that
                    // ReadPassSection does otherwise.
                    section.UsedDirectives = this.ReadUsedDirectives(line, lineNumber);
                    this.usedDirectivesDefined = true;
                }
                else
                {
                    this.Error(lineNumber, "Only single [UsedDirective ...] line is allowed");
                }

                isPassSettingsLine = true;
            }
            else
            {
                // Other bracketed lines are checked against the pass's render-layer property
                // names. Item2 marks a property that has already been overridden in this pass.
                for (int i = 0; i < section.RenderLayerProperties.Length; i++)
                {
                    (string, bool) stateProperty = section.RenderLayerProperties[i];
                    // Matched by prefix, so a property name that begins another, longer name can
                    // capture that tag if it comes first in the array.
                    if (lowerLine.StartsWith($"[{stateProperty.Item1}", true, CultureInfo.InvariantCulture))
                    {
                        // RenderState tags are only used in Graphics shaders
                        if (!string.IsNullOrEmpty(section.EntryPoints.ComputeShader))
                        {
                            // Render-state tags are rejected in passes with a compute entry point;
                            // the false result leaves the line in the code.
                            this.Error(lineNumber, "RenderState tags only doesn't allow on Compute Shaders");
                            return false;
                        }

                        if (!stateProperty.Item2)
                        {
                            // The value is captured from the lowered line, so [Name Value] is
                            // recorded with the value value in lower case. A tag with no space and
                            // value after the name is not recorded, but it is still blanked.
                            var match = Regex.Match(lowerLine, @"\[" + stateProperty.Item1 + @"\s+(.*)\]", RegexOptions.IgnoreCase);
                            if (match.Success)
                            {
                                stateProperty.Item2 = true;
                                section.RenderLayerProperties[i] = stateProperty;
                                overridedProperties.Add(new OverridedRenderLayerProperty(stateProperty.Item1, match.Groups[1].Value));
                            }
                        }
                        else
                        {
                            // A second tag for the same property records an error, and the first
                            // value stays.
                            this.Error(lineNumber, "Only single [" + stateProperty.Item1 + " ...] line is allowed");
                        }

                        isPassSettingsLine = true;
                        break;
                    }
                }
            }

            return isPassSettingsLine;
        }

        /// <summary>
        /// Read Num Threads tag
        /// </summary>
        /// <param name="section">Pass section to store info</param>
        /// <param name="line">Code line with Num threads tag</param>
        /// <param name="lineNumber">Code line number</param>
        private void ReadNumThreads(PassSection section, string line, int lineNumber)
        {
            // Accepts forms such as [numthreads(8, 8, 1)], with spaces allowed around the numbers.
            // Other text, such as a constant name in place of a number, leaves ThreadGroupSize
            // unset.
            var match = Regex.Match(line, @"\[numthreads\s*\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*\)\]", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                // A match always has four groups, the whole match plus three captures, so this
                // test always passes once the pattern matches.
                if (match.Groups?.Count == 4)
                {
                    bool succeed0 = uint.TryParse(match.Groups[1].Value, out uint size0);
                    bool succeed1 = uint.TryParse(match.Groups[2].Value, out uint size1);
                    bool succeed2 = uint.TryParse(match.Groups[3].Value, out uint size2);

                    // The captures are digits only, so a parse fails only above the uint range,
                    // and a failed value stays 0. [numthreads(8, 8, 1)] gives {8, 8, 1}.
                    if (succeed0 || succeed1 || succeed2)
                    {
                        section.ThreadGroupSize = new uint[3];
                        section.ThreadGroupSize[0] = size0;
                        section.ThreadGroupSize[1] = size1;
                        section.ThreadGroupSize[2] = size2;
                    }
                }
            }
        }
        #endregion

        #region Static read methods

        /// <summary>
        /// Read graphics API profile
        /// </summary>
        /// <param name="line">Line with profile</param>
        /// <param name="lineNumber">Line where the profile is</param>
        /// <returns>Graphics API profile</returns>
        protected GraphicsProfile ReadProfile(string line, int lineNumber)
        {
            // Level_11_0 is the result when the tag does not match the pattern, for example
            // [Profile 11] without an underscore part.
            GraphicsProfile profile = GraphicsProfile.Level_11_0;
            var match = Regex.Match(line, @"\[Profile\s+(\d+_\d)\]", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                var profileName = match.Groups[1].Value;
                // [Profile 10_1] becomes Level_10_1 and is parsed with case ignored. A name that
                // is not in GraphicsProfile records an error and keeps Level_11_0.
                if (!Enum.TryParse<GraphicsProfile>($"Level_{profileName}", true, out GraphicsProfile readProfile))
                {
                    this.Error(lineNumber, "Error reading graphics profile from shader");
                }
                else
                {
                    profile = readProfile;
                }
            }

            return profile;
        }

        /// <summary>
        /// Read compilation mode
        /// </summary>
        /// <param name="line">Line with mode</param>
        /// <param name="lineNumber">Line number where the mode is</param>
        /// <returns>Compilation mode</returns>
        protected CompilationMode ReadMode(string line, int lineNumber)
        {
            CompilationMode compilationMode = CompilationMode.None;
            // Only None, Debug or Release, in any case, match. Anything else returns None without
            // an error.
            var match = Regex.Match(line, @"\[Mode\s+(None|Debug|Release)\]", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                if (!Enum.TryParse<CompilationMode>(match.Groups[1].Value, true, out CompilationMode readCompilationMode))
                {
                    this.Error(lineNumber, "Error reading compilation mode from shader.");
                }
                else
                {
                    compilationMode = readCompilationMode;
                }
            }

            return compilationMode;
        }

        /// <summary>
        /// Read EntryPoints tag
        /// </summary>
        /// <param name="line">EntryPoints tag</param>
        /// <param name="lineNumber">Line number</param>
        /// <returns>EntryPoints object</returns>
        protected Evergine.Framework.Graphics.Effects.Models.EntryPoints ReadEntryPoints(string line, int lineNumber)
        {
            // Matches every word=word pair anywhere in the tag, so [EntryPoints VS=VertexMain
            // PS=PixelMain] sets the vertex and pixel functions.
            var regexTags = @"\s*(\w+)\s*=\s*(\w+)\s*";
            var tags = Regex.Matches(line, regexTags);
            var entrypoints = new Models.EntryPoints();

            for (int i = 0; i < tags.Count; i++)
            {
                // Keys are compared case-sensitively, so vs=Main records an error instead of
                // setting the vertex shader.
                switch (tags[i].Groups[1].Value)
                {
                    case "VS":
                        entrypoints.VertexShader = tags[i].Groups[2].Value;
                        break;
                    case "HS":
                        entrypoints.HullShader = tags[i].Groups[2].Value;
                        break;
                    case "DS":
                        entrypoints.DomainShader = tags[i].Groups[2].Value;
                        break;
                    case "GS":
                        entrypoints.GeometryShader = tags[i].Groups[2].Value;
                        break;
                    case "PS":
                        entrypoints.PixelShader = tags[i].Groups[2].Value;
                        break;
                    case "CS":
                        entrypoints.ComputeShader = tags[i].Groups[2].Value;
                        break;
                    default:
                        // An unknown key records an error, but the remaining pairs are still read.
                        this.Error(lineNumber, "Error reading entrypoints from shader");
                        break;
                }
            }

            return entrypoints;
        }

        /// <summary>
        /// Read required with directives
        /// </summary>
        /// <param name="line">RequiredWith line</param>
        /// <param name="lineNumber">Line number</param>
        /// <returns>Required With directives list</returns>
        protected string[] ReadRequiredWith(string line, int lineNumber)
        {
            // The pattern needs whitespace after RequireWith. A tag without any returns null and
            // records no error.
            MatchCollection matches = Regex.Matches(line, @"\[RequireWith\s+(.*)\]", RegexOptions.IgnoreCase);
            if (matches.Count > 0)
            {
                List<string> requiredWith = new List<string>();
                string directivesString = matches[0].Groups[1].Value;
                // [RequireWith ] with only a space leaves the capture empty, which is reported as
                // an error.
                if (string.IsNullOrEmpty(directivesString))
                {
                    this.Error(lineNumber, "Any required directive found!");
                    return null;
                }

                // Split on single spaces; the empty entries from repeated spaces are skipped
                // below.
                string[] directives = directivesString.Split(' ');
                foreach (string directive in directives)
                {
                    if (!string.IsNullOrEmpty(directive))
                    {
                        // DirectiveExists searches local and include groups, so directives from
                        // included libraries are accepted.
                        if (this.DirectiveExists(directive, out Guid _))
                        {
                            requiredWith.Add(directive);
                        }
                        else
                        {
                            this.Error(lineNumber, $"Directive {directive} not defined!");
                            // One unknown directive discards the whole list and records an error.
                            return null;
                        }
                    }
                }

                return requiredWith.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Read used directives
        /// </summary>
        /// <param name="line">UsedDirective line</param>
        /// <param name="lineNumber">Line number</param>
        /// <returns>Used Directives list</returns>
        protected string[] ReadUsedDirectives(string line, int lineNumber)
        {
            // Same rules as ReadRequiredWith: a space is needed after the keyword, an empty list
            // is an error, and one unknown directive discards the whole list.
            MatchCollection matches = Regex.Matches(line, @"\[UsedDirectives\s+(.*)\]", RegexOptions.IgnoreCase);
            if (matches.Count > 0)
            {
                List<string> usedDirective = new List<string>();
                string directivesString = matches[0].Groups[1].Value;
                if (string.IsNullOrEmpty(directivesString))
                {
                    this.Error(lineNumber, "Any used directive found!");
                    return null;
                }

                string[] directives = directivesString.Split(' ');
                foreach (string directive in directives)
                {
                    if (!string.IsNullOrEmpty(directive))
                    {
                        if (this.DirectiveExists(directive, out Guid _))
                        {
                            usedDirective.Add(directive);
                        }
                        else
                        {
                            this.Error(lineNumber, $"Directive {directive} not defined!");
                            return null;
                        }
                    }
                }

                return usedDirective.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Evaluate expression with directives
        /// </summary>
        /// <param name="expression">Expression</param>
        /// <param name="directives">Directives</param>
        /// <returns>True if expression is valid</returns>
        protected bool Evaluate(string expression, string[] directives)
        {
            string evaluation = expression;
            // Each word in the expression is replaced by true or false according to whether it is
            // in directives. With active ["A"], A && !B becomes " true  && ! false ", which
            // Interpreter evaluates to true.
            foreach (Match match in Regex.Matches(evaluation, @"\w+"))
            {
                var directive = match.Value;
                // Any word not in the list turns into false, including numbers and function-like
                // names, so such text in an expression evaluates as false.
                var directiveBool = string.IsNullOrEmpty(Array.Find(directives, (d) => d != null && d.Equals(directive))) ? "false" : "true";
                evaluation = Regex.Replace(evaluation, "\\b" + directive + "\\b", " " + directiveBool + " ");
            }

            var interpreter = new Interpreter();
            return interpreter.Eval(evaluation);
        }

        /// <summary>
        /// Copy array of LineInfo
        /// </summary>
        /// <param name="source">Source array</param>
        /// <param name="codeIndex">Code index</param>
        /// <param name="destination">Destination array</param>
        /// <param name="length">Length</param>
        protected void ArrayCopy(LineInfo[] source, int codeIndex, out LineInfo[] destination, int length)
        {
            // Always allocates a new array of the given length. Callers that pass a preallocated
            // array get it replaced, and indices past the end of source throw.
            destination = new LineInfo[length];
            int k = 0;
            for (int j = codeIndex; j < codeIndex + length; j++)
            {
                destination[k++] = source[j];
            }
        }

        /// <summary>
        /// Preprocess HLSL Shader
        /// </summary>
        /// <param name="codeBlocks">Code blocks</param>
        /// <param name="activeDirectives">Directives active</param>
        /// <returns>Preprocess shader information</returns>
        protected PreprocessShader HLSLPreprocess(List<CodeBlock> codeBlocks, string[] activeDirectives)
        {
            // Only LineInfos is filled here. Preprocess reads ShaderCode from the result
            // afterwards.
            PreprocessShader preprocessShader = default;

            // Merge all lines in a list
            // HLSL does not depend of the order of declaration. Anyway, declaring of includes first is better for the declaration throught the shader.
            var linesList = new List<LineInfo>();
            if (this.GlobalSection != null)
            {
                // Global lines are added raw rather than through their blocks, so directive
                // conditions in global code are not filtered at this stage.
                linesList.AddRange(this.GlobalSection.RawLines);
            }

            // Merge includes
            if (this.Includes.Count > 0)
            {
                int order = 0;
                foreach (var include in this.Includes)
                {
                    // Each top-level include gets its enumeration position as its order and a
                    // fresh visited list. Cycles are therefore detected per branch of the
                    // dependency tree.
                    this.PreprocessInclude(linesList, include, include.LineNumber, 1, order++, activeDirectives, new List<Guid>());
                }
            }

            // Merge resource layout lines
            if (this.ResourceLayoutSection != null)
            {
                // These lines had their directive and attribute tags stripped by
                // GetHLSLResourceLayout during ReadSource.
                linesList.AddRange(this.ResourceLayoutSection.RawLines);
            }

            // Merge section lines
            // Preprocess hlsl code to remove if not used code
            linesList.AddRange(this.ConcatCode(codeBlocks, activeDirectives));

            if (this.GetEffectType() == EffectTypes.Library)
            {
                // Library code gets a fixed pixel function named PS with the largest possible line
                // number. Its text is also a complete single line.
                linesList.Add(new LineInfo()
                {
                    LineNumber = int.MaxValue,
                    Text = "float4 PS(float4 input : SV_Position) : SV_Target {return float4(1,0,0,1); }",
                });
            }

            var linesArray = linesList.ToArray();
            // The sort uses LineInfo's own comparison. PreprocessInclude has set LineNumber, Deep
            // and LibraryOrder on the library lines for this step.
            Array.Sort(linesArray);

            preprocessShader.LineInfos = linesArray;

            return preprocessShader;
        }

        /// <summary>
        /// Preprocess incliude
        /// </summary>
        /// <param name="lines">Lines</param>
        /// <param name="include">Include</param>
        /// <param name="baseIncludeLine">Line of the base include</param>
        /// <param name="deep">Include library deep</param>
        /// <param name="order">Include library order</param>
        /// <param name="activeDirectives">Active directives</param>
        /// <param name="visitedLibraries">Libraries included previously in the dependency tree</param>
        protected void PreprocessInclude(List<LineInfo> lines, IncludeLibrary include, int baseIncludeLine, int deep, int order, string[] activeDirectives, List<Guid> visitedLibraries)
        {
            // visitedLibraries holds only the current path of includes. A library reached again on
            // the same path is a cycle and throws, while one reached through two separate paths is
            // merged twice.
            if (visitedLibraries.Contains(include.Guid))
            {
                throw new Exception($"Cross reference detected with the included library:{include.Name}");
            }

            visitedLibraries.Add(include.Guid);

            // ExternalLibraryResolver, when set, replaces the include's own resolution. Item1 is
            // the library section and Item2 its own includes.
            var library = this.ExternalLibraryResolver != null ? this.ExternalLibraryResolver(include) : include.ResolveLibrary();

            if (library.Item1 == null)
            {
                throw new Exception($"The library effect {include.Name} could not be resolved");
            }

            // Preprocess dependencies
            if (library.Item2.Count > 0)
            {
                int subOrder = 0;
                foreach (var dependency in library.Item2)
                {
                    // Dependencies are emitted before the library's own lines, one level deeper,
                    // each numbered by its position among its siblings.
                    this.PreprocessInclude(lines, dependency, baseIncludeLine, deep + 1, subOrder++, activeDirectives, visitedLibraries);
                }
            }

            // The GUID leaves the path once the dependencies are done, so sibling branches may
            // include the same library.
            visitedLibraries.Remove(include.Guid);

            // Preprocess include
            var blocks = this.ConcatCode(library.Item1.Blocks, activeDirectives);
            for (int j = 0; j < blocks.Count; j++)
            {
                var lineInfo = blocks[j];
                lineInfo.IncludeLineNumber = lineInfo.LineNumber;
                lineInfo.LineNumber = baseIncludeLine;
                lineInfo.Deep = deep;
                lineInfo.LibraryOrder = order;

                blocks[j] = lineInfo;
                lines.Add(lineInfo);
            }
        }

        /// <summary>
        /// Concatenated code with directives
        /// </summary>
        /// <param name="codeBlocks">Code blocks</param>
        /// <param name="directives">Directives</param>
        /// <returns>Concatenated lines</returns>
        protected List<LineInfo> ConcatCode(List<CodeBlock> codeBlocks, string[] directives)
        {
            // Worked case: a block for #if A with an #elif B branch and an #else branch. With
            // ["B"] active, A is false and the B branch is taken. With no directives, the #else
            // branch, which has an empty expression, is taken.
            List<LineInfo> concatenatedLines = new List<LineInfo>();
            foreach (CodeBlock block in codeBlocks)
            {
                if (block.BlockType == CodeBlock.Type.Condition)
                {
                    if (this.Evaluate(block.ConditionExpression, directives))
                    {
                        // Child blocks win over flat lines, because a branch with a nested #if was
                        // parsed into children by GenerateBlocks.
                        if (block.ChildBlocks != null && block.ChildBlocks.Count > 0)
                        {
                            concatenatedLines.AddRange(this.ConcatCode(block.ChildBlocks, directives));
                        }
                        else if (block.Lines != null)
                        {
                            concatenatedLines.AddRange(block.Lines);
                        }
                    }
                    else
                    {
                        if (block.AdditionalConditions != null && block.AdditionalConditions.Length > 0)
                        {
                            for (int i = 0; i < block.AdditionalConditions.Length; i++)
                            {
                                AdditionalCondition additional = block.AdditionalConditions[i];
                                var expression = additional.Expression;
                                // Branches are tried in order and only the first true one is used.
                                // An empty expression marks #else, which is always taken.
                                if (string.IsNullOrEmpty(expression) || this.Evaluate(expression, directives))
                                {
                                    if (additional.ChildBlocks != null && additional.ChildBlocks.Count > 0)
                                    {
                                        concatenatedLines.AddRange(this.ConcatCode(additional.ChildBlocks, directives));
                                    }
                                    else if (additional.Lines != null)
                                    {
                                        concatenatedLines.AddRange(additional.Lines);
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Text blocks are always copied, whatever the directives.
                    concatenatedLines.AddRange(block.Lines);
                }
            }

            return concatenatedLines;
        }

        /// <summary>
        /// Collect include directives
        /// </summary>
        /// <returns>List of directives groups</returns>
        protected List<DirectivesGroup> CollectIncludeDirectives()
        {
            // Groups are collected depth-first in include order. The lists of groups are
            // concatenated, so a group reached twice appears twice.
            var directives = new List<DirectivesGroup>();
            if (this.Includes.Count > 0)
            {
                foreach (var include in this.Includes)
                {
                    if (this.CollectDirectivesRecursive(include, directives, new List<Guid>()))
                    {
                        // A cycle found under any include stops the whole collection. Groups
                        // gathered up to that point are still returned.
                        break;
                    }
                }
            }

            return directives;
        }

        /// <summary>
        /// Collect the directives recursively
        /// </summary>
        /// <param name="include">Include</param>
        /// <param name="directives">List of directives</param>
        /// <param name="visitedLibraries">Libraries included previously in the dependency tree</param>
        /// <returns>Cross reference detected?</returns>
        protected bool CollectDirectivesRecursive(IncludeLibrary include, List<DirectivesGroup> directives, List<Guid> visitedLibraries)
        {
            if (visitedLibraries.Contains(include.Guid))
            {
                // Returning true reports a cycle: this GUID is already on the current path.
                return true;
            }
            else
            {
                visitedLibraries.Add(include.Guid);
            }

            var library = this.ExternalLibraryResolver != null ? this.ExternalLibraryResolver(include) : include.ResolveLibrary();
            // An include that cannot be resolved is skipped silently here, unlike in
            // PreprocessInclude, which throws.
            if (library.Item1 != null)
            {
                directives.AddRange(library.Item1.DirectivesGroups);

                if (library.Item2.Count > 0)
                {
                    foreach (var dependency in library.Item2)
                    {
                        if (this.CollectDirectivesRecursive(dependency, directives, visitedLibraries))
                        {
                            return true;
                        }
                    }
                }
            }

            // Removing the GUID after the subtree is done lets another branch visit the same
            // library without being taken for a cycle.
            visitedLibraries.Remove(include.Guid);

            return false;
        }

        /// <summary>
        /// Collect include structs. Include structs override the parent structs.
        /// </summary>
        /// <returns>List of structs</returns>
        protected List<StructInfo> CollectIncludeStructs()
        {
            // Structs are collected with the same walk as the directive groups: depth-first,
            // stopping entirely at the first cycle.
            var structs = new List<StructInfo>();
            if (this.Includes.Count > 0)
            {
                foreach (var include in this.Includes)
                {
                    if (this.CollectStructsRecursive(include, structs, new List<Guid>()))
                    {
                        break;
                    }
                }
            }

            return structs;
        }

        /// <summary>
        /// Collect the structs recursively
        /// </summary>
        /// <param name="include">Include</param>
        /// <param name="structs">List of structs</param>
        /// <param name="visitedLibraries">Libraries included previously in the dependency tree</param>
        /// <returns>Cross reference detected?</returns>
        protected bool CollectStructsRecursive(IncludeLibrary include, List<StructInfo> structs, List<Guid> visitedLibraries)
        {
            if (visitedLibraries.Contains(include.Guid))
            {
                return true;
            }
            else
            {
                visitedLibraries.Add(include.Guid);
            }

            var library = this.ExternalLibraryResolver != null ? this.ExternalLibraryResolver(include) : include.ResolveLibrary();
            if (library.Item1 != null)
            {
                // The library's structs are added before those of its dependencies.
                structs.AddRange(library.Item1.StructsInfo);

                if (library.Item2.Count > 0)
                {
                    foreach (var dependency in library.Item2)
                    {
                        if (this.CollectStructsRecursive(dependency, structs, visitedLibraries))
                        {
                            return true;
                        }
                    }
                }
            }

            visitedLibraries.Remove(include.Guid);

            return false;
        }

        /// <summary>
        /// Combination Between Two Groups
        /// </summary>
        /// <param name="combinations1">First array of Directive combinations</param>
        /// <param name="combinations2">Second array of Directive combinations</param>
        /// <returns>Directive combinations of the both combinations.</returns>
        protected DirectivesCombination[] CombinationBetweenTwoGroup(DirectivesCombination[] combinations1, DirectivesCombination[] combinations2)
        {
            // Sized before the empty checks. When either side is empty the other array is returned
            // as it is, so an empty side acts as an identity instead of giving zero combinations.
            DirectivesCombination[] resultCombination = new DirectivesCombination[combinations1.Length * combinations2.Length];

            if (combinations1.Length == 0)
            {
                return combinations2;
            }

            if (combinations2.Length == 0)
            {
                return combinations1;
            }

            for (int i = 0; i < combinations1.Length; i++)
            {
                for (int j = 0; j < combinations2.Length; j++)
                {
                    // Index i × |combinations2| + j keeps the first group's order outermost. With
                    // 2 × 3 inputs, i = 1, j = 2 lands at index 5, the last slot.
                    int index = (i * combinations2.Length) + j;
                    Directive[] combination1 = combinations1[i].Combination;
                    Directive[] combination2 = combinations2[j].Combination;
                    // Each result concatenates the two directive arrays, first group's directives
                    // first.
                    Directive[] resultArray = new Directive[combination1.Length + combination2.Length];

                    int combinationIndex = 0;
                    for (int k = 0; k < combination1.Length; k++)
                    {
                        resultArray[combinationIndex++] = combination1[k];
                    }

                    for (int k = 0; k < combination2.Length; k++)
                    {
                        resultArray[combinationIndex++] = combination2[k];
                    }

                    resultCombination[index] = new DirectivesCombination(resultArray);
                }
            }

            return resultCombination;
        }

        /// <summary>
        /// Gets the HLSL ResourceLayout.
        /// </summary>
        /// <param name="section">HLSL Shader</param>
        protected void GetHLSLResourceLayout(ResourceLayoutSection section)
        {
            // Resources are appended by kind: constant buffers, textures, structured buffers,
            // samplers, then read-write buffers. That order becomes the order of
            // ResourceLayoutInfo.
            var resourceLayout = new List<GraphicsResourceInfo>();

            // The patterns work on one joined string, so declarations may span lines, but line
            // numbers are lost for these checks.
            var sections = this.LineToString(section.RawLines.ToArray());

            // Write necessary directives
            section.DirectivesGroups.Clear();
            // [Directives:Fog FOG_OFF FOG_ON] gives a group Fog with both names. The list is
            // cleared first, so reading again does not double it.
            var directivesMatch = Regex.Matches(sections, @"\[Directives(:(\w+))?\s+(.*)\]", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            for (int i = 0; i < directivesMatch.Count; i++)
            {
                Match directivesMatched = directivesMatch[i];
                var name = directivesMatched.Groups[2].Value;
                var directiveMatches = Regex.Matches(directivesMatched.Groups[3].Value, @"(\w+)");
                var directivesArray = new string[directiveMatches.Count];
                for (int j = 0; j < directiveMatches.Count; j++)
                {
                    directivesArray[j] = directiveMatches[j].Groups[1].Value;
                }

                // Unnamed groups are named after their position among the directives tags, so the
                // third unnamed tag becomes Group2.
                if (string.IsNullOrEmpty(name))
                {
                    name = $"Group{i}";
                }

                section.DirectivesGroups.Add(new DirectivesGroup(name, directivesArray));
            }

            // Find all structs
            var structsMatch = Regex.Matches(sections, this.structPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            var structs = new List<StructInfo>();
            for (int i = 0; i < structsMatch.Count; i++)
            {
                var name = structsMatch[i].Groups[1].Value;
                var attributes = structsMatch[i].Groups[2].Value;
                // Each struct receives the list of structs found before it.
                structs.Add(new StructInfo(name, attributes, structs));
            }

            section.StructsInfo = structs;
            // section.StructsInfo must be assigned first, because this property reads it and adds
            // include structs for the constant buffer parsing below.
            var structList = this.StructsInfo;

            // Constant Buffer
            var constantBufferMatches = Regex.Matches(sections, this.constantBufferPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // Highest slot seen. The check after the loop compares it with the buffer count.
            int lastConstantIndex = 0;
            for (int i = 0; i < constantBufferMatches.Count; i++)
            {
                var constantName = constantBufferMatches[i].Groups[1].Value;
                var slot = constantBufferMatches[i].Groups[3].Value;
                var constantSet = constantBufferMatches[i].Groups[5].Value;
                var constantAttributes = constantBufferMatches[i].Groups[6].Value;

                // At this point the list holds only constant buffers, so the name check is among
                // them alone.
                for (int j = 0; j < resourceLayout.Count; j++)
                {
                    if (resourceLayout[j].Name == constantName)
                    {
                        throw new Exception($"Two constant buffers with same name {constantName}");
                    }
                }

                var constanBuffer = new ConstantBufferInfo(constantName, slot, constantSet, constantAttributes, structList);
                resourceLayout.Add(constanBuffer);
                if (lastConstantIndex < constanBuffer.Slot)
                {
                    lastConstantIndex = constanBuffer.Slot;
                }
            }

            var constantLenght = constantBufferMatches.Count;
            // Slots must run from 0 with no gap: three buffers at b0, b1 and b2 have highest slot
            // 2 and pass, while b0, b2 and b3 give highest slot 3 against a count of 3 and throw.
            if (constantLenght > 0 && constantLenght != lastConstantIndex + 1)
            {
                throw new Exception("Constant Buffers must be define with consecutives slots");
            }

            // Textures
            var textureBufferMatches = Regex.Matches(sections, this.texturePattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            int lastTextureIndex = 0;
            // Textures and read-only structured buffers share the t registers, so one highest slot
            // covers both kinds.
            int lastSRVIndex = 0;
            for (int i = 0; i < textureBufferMatches.Count; i++)
            {
                var textureType = textureBufferMatches[i].Groups[1].Value;
                var textureName = textureBufferMatches[i].Groups[5].Value;
                var slot = textureBufferMatches[i].Groups[7].Value;
                var textureSet = textureBufferMatches[i].Groups[9].Value;
                var textureAttributes = textureBufferMatches[i].Groups[11].Value;

                var textureBuffer = new TextureInfo(textureName, textureType, slot, textureSet, textureAttributes);
                resourceLayout.Add(textureBuffer);
                if (lastSRVIndex < textureBuffer.Slot)
                {
                    lastSRVIndex = textureBuffer.Slot;
                }
            }

            lastTextureIndex += textureBufferMatches.Count;

            // Read-Only Structured Buffers
            var structuredBufferMatches = Regex.Matches(sections, this.structuredBufferPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            for (int i = 0; i < structuredBufferMatches.Count; i++)
            {
                var bufferName = structuredBufferMatches[i].Groups[2].Value;
                var structuredBufferType = structuredBufferMatches[i].Groups[1].Value;
                var slot = structuredBufferMatches[i].Groups[4].Value;
                var attributes = structuredBufferMatches[i].Groups[6].Value;

                var structuredBuffer = new StructuredBufferInfo(bufferName, structuredBufferType, slot, attributes);
                resourceLayout.Add(structuredBuffer);

                if (lastSRVIndex < structuredBuffer.Slot)
                {
                    lastSRVIndex = structuredBuffer.Slot;
                }
            }

            lastTextureIndex += structuredBufferMatches.Count;
            // Example: two textures at t0 and t1 plus one structured buffer at t2 give a count of
            // 3 and a highest slot of 2, which passes. Leaving out t1 would throw.
            if (lastTextureIndex > 0 && lastTextureIndex != lastSRVIndex + 1)
            {
                throw new Exception("Textures and StructuredBuffers must be defined with consecutives slots");
            }

            // Samplers
            var samplerMatches = Regex.Matches(sections, this.samplerPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // Samplers follow the same rule with the s registers: the count must equal the highest
            // slot plus one.
            int lastSamplerIndex = 0;
            for (int i = 0; i < samplerMatches.Count; i++)
            {
                var samplerName = samplerMatches[i].Groups[2].Value;
                var slot = samplerMatches[i].Groups[4].Value;
                var attributes = samplerMatches[i].Groups[6].Value;

                var sampler = new SamplerInfo(samplerName, slot, attributes);
                resourceLayout.Add(sampler);
                if (lastSamplerIndex < sampler.Slot)
                {
                    lastSamplerIndex = sampler.Slot;
                }
            }

            var samplersLength = samplerMatches.Count;
            if (samplersLength > 0 && samplersLength != lastSamplerIndex + 1)
            {
                throw new Exception("StructuredBuffers must be define with consecutives slots");
            }

            // read-write buffers
            var unorderedAccessBufferMatches = Regex.Matches(sections, this.unorderedAccessPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            int lastUAIndex = 0;
            // The lowest slot is tracked as well, so that the single gap at u0 allowed below can
            // be detected.
            int firstUAIndex = int.MaxValue;
            for (int i = 0; i < unorderedAccessBufferMatches.Count; i++)
            {
                var bufferType = unorderedAccessBufferMatches[i].Groups[1].Value;
                var texelFormat = unorderedAccessBufferMatches[i].Groups[3].Value;
                var bufferName = unorderedAccessBufferMatches[i].Groups[2].Value;
                var slot = unorderedAccessBufferMatches[i].Groups[5].Value;
                var set = unorderedAccessBufferMatches[i].Groups[7].Value;
                var attributes = unorderedAccessBufferMatches[i].Groups[9].Value;

                var unorderedAccessTexture = new UnorderedAccessBufferInfo(bufferType, texelFormat, bufferName, slot, set, attributes);
                resourceLayout.Add(unorderedAccessTexture);

                lastUAIndex = Math.Max(lastUAIndex, unorderedAccessTexture.Slot);
                firstUAIndex = Math.Min(firstUAIndex, unorderedAccessTexture.Slot);
            }

            var unorderedAccessLength = unorderedAccessBufferMatches.Count;
            if (unorderedAccessLength > 0 && unorderedAccessLength != lastUAIndex + 1)
            {
                // A graphics effect whose read-write resources begin at u1 with no other gap, such
                // as u1 and u2, passes, and an RWTexture2D entry built from SV_Target and float4
                // at slot 0 is added to fill u0.
                if (this.GetEffectType() == EffectTypes.Graphics && firstUAIndex == 1 && unorderedAccessLength == lastUAIndex)
                {
                    // If it's a vertex + pixel shader and starts in the slot 1, we allow declare
                    // the pixel shader output before because RenderTarget0 is a valid UA image.
                    var uaTexture = new UnorderedAccessBufferInfo(UnorderedAccessBufferInfo.UnorderedAccessBufferType.RWTexture2D, "SV_Target", "float4", 0, 0, string.Empty);
                    resourceLayout.Add(uaTexture);
                }
                else
                {
                    throw new Exception("UABuffers and UATextures must be define with consecutives slots");
                }
            }

            // Generate the shader resource layout string without:
            // - Directives
            // - Attributes
            var outputRawLines = section.RawLines;
            // Changes go back into section.RawLines, which HLSLPreprocess later emits, so the tags
            // are removed from the generated HLSL too.
            for (int i = 0; i < outputRawLines.Count; i++)
            {
                var lineInfo = outputRawLines[i];
                var outputChar = lineInfo.Text.TrimStart();

                if (outputChar.StartsWith("[Directives", true, CultureInfo.InvariantCulture))
                {
                    // Directives tags only feed the analyzer, so the line keeps its slot as a bare
                    // line break.
                    lineInfo.Text = Environment.NewLine;
                }
                else if (outputChar.Contains("["))
                {
                    var semanticParameters = Enum.GetNames(typeof(ParameterInfo.ParameterSemantic));
                    var parameterSemanticsChooices = string.Join("|", semanticParameters, 1, semanticParameters.Length - 1);
                    // Strips [Default(...)] and every ParameterSemantic name except the first enum
                    // name. The greedy (.*) inside Default can run to the last closing parenthesis
                    // on the line.
                    outputChar = Regex.Replace(outputChar, @"\[(Default\((.*)\)|" + parameterSemanticsChooices + @")\]", string.Empty);

                    var semanticTextures = Enum.GetNames(typeof(TextureInfo.TextureSemantic));
                    var semanticTexturesChooices = string.Join("|", semanticTextures, 1, semanticTextures.Length - 1);
                    // Texture semantic tags may carry a number, so a texture semantic name
                    // followed by digits is removed as one tag.
                    outputChar = Regex.Replace(outputChar, @"\[(" + semanticTexturesChooices + @")(\d*)\]", string.Empty);

                    outputChar = Regex.Replace(outputChar, @"\[Output\((.*)\)]", string.Empty);
                    lineInfo.Text = outputChar;
                }

                outputRawLines[i] = lineInfo;
            }

            section.ResourceLayoutInfo = resourceLayout;
        }

        /// <summary>
        /// Gets the HLSL input layout.
        /// </summary>
        /// <param name="source">HLSL source code</param>
        /// <param name="vertexEntryPoint">Vertex entry point function.</param>
        /// <returns>The HLSL input layout.</returns>
        protected InputLayouts GetHLSLInputLayout(PreprocessShader source, string vertexEntryPoint)
        {
            string inputCode = source.ShaderCode;
            string inputStructCode = this.GetHLSLInputStructCode(inputCode, vertexEntryPoint);
            if (string.IsNullOrEmpty(inputStructCode))
            {
                return new InputLayouts();
            }

            // A field such as float3 Position : POSITION0; gives format float3, semantic POSITION
            // and index 0. Only a single digit is captured as the index.
            var matches = Regex.Matches(inputStructCode, @"\s*(\w+)\s+\w+\s*:\s*([A-Za-z]+)(\d)?\s*;", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (matches.Count == 0)
            {
                return new InputLayouts();
            }

            // Every element goes into one per-vertex layout in buffer slot 0.
            LayoutDescription layoutDescriptor = new LayoutDescription(VertexStepFunction.PerVertexData, 0);
            for (int i = 0; i < matches.Count; i++)
            {
                if (matches[i].Groups.Count > 2)
                {
                    try
                    {
                        string format = matches[i].Groups[1].Value;
                        string semantic = matches[i].Groups[2].Value;
                        string layoutIndex = matches[i].Groups[3].Value;
                        ElementFormat elementFormat = this.HLSLToElementFormat(format);
                        ElementSemanticType semanticType = this.HLSLToElementSemanticType(semantic);
                        // A missing digit means index 0.
                        uint semanticIndex = string.IsNullOrEmpty(layoutIndex) ? 0 : uint.Parse(layoutIndex);
                        ElementDescription elementDesc = new ElementDescription(elementFormat, semanticType, semanticIndex);
                        layoutDescriptor.Add(elementDesc);
                    }
                    catch (Exception)
                    {
                        // Any field whose type or semantic cannot be mapped makes the whole layout
                        // null, not just that element.
                        return null;
                    }
                }
            }

            InputLayouts inputLayouts = new InputLayouts();
            inputLayouts.Add(layoutDescriptor);

            return inputLayouts;
        }

        /// <summary>
        /// Gets the HLSL input structure code.
        /// </summary>
        /// <param name="source">HLSL source code.</param>
        /// <param name="vertexEntryPoint">The vertex entry point function.</param>
        /// <returns>The HLSL input struct code.</returns>
        protected string GetHLSLInputStructCode(string source, string vertexEntryPoint)
        {
            // Find the input structure name from the vertex shader entry point.
            // The family type is argument1 of the entyPoint method.
            string regexEntryPoint = @"^\s*\w+\s+" + vertexEntryPoint + @"\s*\(\s*(\w+)\s+\w+\s*\)";
            // The entry point must take exactly one parameter of the form type name with nothing
            // after it, for example VSOutput VS(VSInput input), or no match is found and an
            // exception follows.
            var matches = Regex.Matches(source, regexEntryPoint, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (matches.Count == 0)
            {
                throw new Exception("Function " + vertexEntryPoint + " was not located");
            }

            string familyType = matches[0].Groups[1].Value;
            if (string.IsNullOrEmpty(familyType))
            {
                return string.Empty;
            }

            // Captures the struct body after struct VSInput {, and stops at the first character
            // outside letters, digits, whitespace, dots, colons, slashes and semicolons, such as }
            // or (.
            string regexStructDeclaration = "struct\\s+" + familyType + @"\s+{\s*([.\s\w:\/;]*)";
            matches = Regex.Matches(source, regexStructDeclaration, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            string structCode = string.Empty;
            if (matches.Count > 0)
            {
                // Only the first declaration of that name is used; a missing struct gives an empty
                // string.
                structCode = matches[0].Groups[1].Value;
            }

            return structCode;
        }

        /// <summary>
        /// Convert HLSL Semantic type to ElementSemanticType enumeration.
        /// </summary>
        /// <param name="semantic">HLSL semantic.</param>
        /// <returns>The ElementSemanticType.</returns>
        protected ElementSemanticType HLSLToElementSemanticType(string semantic)
        {
            // Enum values are tried in declaration order, and the first whose lowercase name
            // occurs anywhere in the semantic wins. A short name listed early can therefore
            // capture a longer semantic.
            string semanticLower = semantic.ToLowerInvariant();
            Array enumValues = Enum.GetValues(typeof(ElementSemanticType));
            for (int i = 0; i < enumValues.Length; i++)
            {
                ElementSemanticType type = (ElementSemanticType)enumValues.GetValue(i);
                string enumSemantic = type.ToString().ToLowerInvariant();
                if (semanticLower.Contains(enumSemantic))
                {
                    return type;
                }
            }

            throw new Exception(semantic + ": Element Semantic type not found");
        }

        /// <summary>
        /// Convert HLSL Format to ElementFormat enumeration.
        /// </summary>
        /// <param name="format">HLSL format to convert.</param>
        /// <returns>The ElementFormat.</returns>
        protected ElementFormat HLSLToElementFormat(string format)
        {
            // Unlike the semantic lookup, this needs the HLSL type to equal an ElementFormat name
            // with case ignored. Any other type throws, and GetHLSLInputLayout turns that into
            // null.
            string formatLower = format.ToLowerInvariant();
            Array enumValues = Enum.GetValues(typeof(ElementFormat));
            for (int i = 0; i < enumValues.Length; i++)
            {
                ElementFormat type = (ElementFormat)enumValues.GetValue(i);
                string enumFormat = type.ToString().ToLowerInvariant();
                if (formatLower == enumFormat)
                {
                    return type;
                }
            }

            throw new Exception(format + ": Element Format not found");
        }

        /// <summary>
        /// Convert the lines array to string.
        /// </summary>
        /// <remarks>
        /// The line number is lost in the result string.
        /// </remarks>
        /// <param name="lines">Lines array.</param>
        /// <returns>The united lines as string.</returns>
        protected string LineToString(LineInfo[] lines)
        {
            // Lines from ReadSource already end in a line break, so no separator is added between
            // them.
            StringBuilder builder = new StringBuilder();
            foreach (LineInfo line in lines)
            {
                builder.Append(line.Text);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Create a warning.
        /// </summary>
        /// <param name="line">Line number.</param>
        /// <param name="msg">Warning message.</param>
        protected void Warning(int line, string msg)
        {
            // Takes effect only when the current code compares at or below Warning, so a recorded
            // error keeps its line and message.
            if (this.analyzerResult.Code <= Codes.Warning)
            {
                this.analyzerResult.Code = Codes.Warning;
                this.analyzerResult.Line = line;
                this.analyzerResult.Message = "Analyzer Warning: " + msg;
            }
        }

        /// <summary>
        /// Create an error.
        /// </summary>
        /// <param name="line">Line number.</param>
        /// <param name="msg">Error message.</param>
        protected void Error(int line, string msg)
        {
            // Each new error replaces the line and message of an earlier one as long as the code
            // does not compare above Error, so the last error read is the one reported.
            if (this.analyzerResult.Code <= Codes.Error)
            {
                this.analyzerResult.Code = Codes.Error;
                this.analyzerResult.Line = line;
                this.analyzerResult.Message = "Analyzer Error: " + msg;
            }
        }

        /// <summary>
        /// Recopile the directives used
        /// </summary>
        /// <param name="expresion">Expresion</param>
        /// <param name="usedDirectives">Used directives</param>
        /// <returns>Returns if any directive is found in ResourceLayout or in Includes</returns>
        private bool RecopileDirectivesUsed(string expresion, List<string> usedDirectives)
        {
            // Returns false at once for an empty expression, so #if with no expression never opens
            // a block.
            bool existDirective = false;

            if (string.IsNullOrEmpty(expresion))
            {
                return existDirective;
            }

            // Every word of the expression is checked, so in A && B, both A and B can be added to
            // usedDirectives.
            var regex = new Regex(@"(\w+)", RegexOptions.IgnoreCase);
            MatchCollection directiveExpresion = regex.Matches(expresion);
            for (int i = 0; i < directiveExpresion.Count; i++)
            {
                var expresionDirective = directiveExpresion[i].Groups[1].Value;
                if (this.ResourceLayoutSection != null)
                {
                    // The layout is checked before the includes. A known name is added to
                    // usedDirectives once.
                    if (this.ResourceLayoutSection.DirectiveExists(expresionDirective, out _))
                    {
                        if (!usedDirectives.Contains(expresionDirective))
                        {
                            usedDirectives.Add(expresionDirective);
                        }

                        existDirective = true;
                    }
                    else
                    {
                        // For a word that is not in the layout, the flag takes the result of the
                        // include search for that word.
                        existDirective = this.RecopileDirectivesInIncludes(this.Includes, expresionDirective, usedDirectives);
                    }
                }
                else if (this.LibrarySection != null)
                {
                    // Library sources check their own groups. These are only the groups from
                    // Directives tags read so far by GenerateBlocks.
                    if (this.LibrarySection.DirectiveExists(expresionDirective, out _))
                    {
                        if (!usedDirectives.Contains(expresionDirective))
                        {
                            usedDirectives.Add(expresionDirective);
                        }

                        existDirective = true;
                    }
                    else
                    {
                        existDirective = this.RecopileDirectivesInIncludes(this.Includes, expresionDirective, usedDirectives);
                    }
                }
            }

            return existDirective;
        }

        /// <summary>
        /// Recopile the directives used
        /// </summary>
        /// <param name="includes">Libraries included</param>
        /// <param name="expresionDirective">Expresion with directive</param>
        /// <param name="usedDirectives">Used directives</param>
        /// <returns>Returns if any directive is found includes</returns>
        private bool RecopileDirectivesInIncludes(HashSet<IncludeLibrary> includes, string expresionDirective, List<string> usedDirectives)
        {
            // IncludeLibraries defines directives
            if (includes.Count > 0)
            {
                // Includes are searched in set order. Each one is resolved again here, and an
                // unresolved one throws.
                foreach (var include in includes)
                {
                    var library = this.ExternalLibraryResolver != null ? this.ExternalLibraryResolver(include) : include.ResolveLibrary();

                    if (library.Item1 == null)
                    {
                        throw new Exception($"The library effect {include.Name} could not be resolved");
                    }

                    if (library.Item1.DirectiveExists(expresionDirective, out _))
                    {
                        if (!usedDirectives.Contains(expresionDirective))
                        {
                            usedDirectives.Add(expresionDirective);
                        }

                        // The first include that declares the directive ends the search and
                        // records the name once.
                        return true;
                    }
                    else
                    {
                        if (library.Item2.Count > 0)
                        {
                            // An include that is not matched directly is followed into its
                            // dependencies; if they do not declare the directive, later top-level
                            // includes are still searched.
                            if (this.RecopileDirectivesInIncludes(library.Item2, expresionDirective, usedDirectives))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Read LibrarySection
        /// </summary>
        /// <param name="section">LibrarySection section</param>
        protected void ReadLibrarySection(LibrarySection section)
        {
            // Only the Profile flag is reset, as ReadLibrarySettings checks no other flag.
            var lines = section.RawLines.ToArray();
            this.profileDefined = false;

            var usedDirectives = new List<string>();
            // ReadLibrarySettings runs inside this call and adds directive groups as their tags
            // are met, so a Directives tag must come before the #if lines that use it.
            section.Blocks = this.GenerateBlocks(section, lines, usedDirectives);
            // Unlike passes, libraries have no UsedDirectives tag; only directives from #if and
            // #elif expressions are listed.
            section.UsedDirectives = usedDirectives.ToArray();

            // Find all structs
            var sections = this.LineToString(lines);
            // Structs are found in all library lines, including lines inside conditional branches.
            var structsMatch = Regex.Matches(sections, this.structPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            var structs = new List<StructInfo>();
            for (int i = 0; i < structsMatch.Count; i++)
            {
                var name = structsMatch[i].Groups[1].Value;
                var attributes = structsMatch[i].Groups[2].Value;
                structs.Add(new StructInfo(name, attributes, structs));
            }

            // CollectStructsRecursive reads this list when another effect includes the library.
            section.StructsInfo = structs;
        }

        /// <summary>
        /// Read library settings
        /// </summary>
        /// <param name="section">Library section</param>
        /// <param name="line">Line</param>
        /// <param name="lineNumber">Line number</param>
        /// <returns>True if it's a library settings property</returns>
        protected bool ReadLibrarySettings(LibrarySection section, string line, int lineNumber)
        {
            // Only [Profile] and [Directives] are library settings. Other bracketed lines return
            // false and stay in the code.
            bool isLibrarySettingsLine = false;
            string lowerLine = line.ToLowerInvariant();
            if (lowerLine.StartsWith("[Profile", true, CultureInfo.InvariantCulture))
            {
                if (!this.profileDefined)
                {
                    section.CompilerParameters.Profile = this.ReadProfile(line, lineNumber);
                    this.profileDefined = true;
                }
                else
                {
                    this.Error(lineNumber, "Only single [Profile ...] line is allowed");
                }

                isLibrarySettingsLine = true;
            }
            else if (lowerLine.StartsWith("[Directives", true, CultureInfo.InvariantCulture))
            {
                // Directives tags may repeat, and each adds its own group.
                section.DirectivesGroups.Add(this.ReadDirective(line, lineNumber));
                isLibrarySettingsLine = true;
            }

            return isLibrarySettingsLine;
        }

        /// <summary>
        /// Read Directive tag
        /// </summary>
        /// <param name="line">Directives tag</param>
        /// <param name="lineNumber">Line number</param>
        /// <returns>Directives group</returns>
        protected DirectivesGroup ReadDirective(string line, int lineNumber)
        {
            // A tag that does not match yields default(DirectivesGroup), which ReadLibrarySettings
            // still adds to the list.
            var directives = default(DirectivesGroup);
            var directiveMatch = Regex.Match(line, @"\[Directives(:(\w+))?\s+(.*)\]", RegexOptions.IgnoreCase);
            if (directiveMatch.Success)
            {
                var name = directiveMatch.Groups[2].Value;
                // Split on single spaces with empty entries removed, so [Directives:Fog FOG_OFF
                // FOG_ON] gives exactly two names.
                var directiveArray = directiveMatch.Groups[3].Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (string.IsNullOrEmpty(name))
                {
                    name = $"Group{lineNumber}";
                }

                directives = new DirectivesGroup(name, directiveArray);
            }

            return directives;
        }

        /// <summary>
        /// Gets the effect type
        /// </summary>
        /// <returns>Effect type</returns>
        public ShaderAnalyzer.EffectTypes GetEffectType()
        {
            // The library check comes first, so a library section decides the type even when pass
            // sections exist.
            if (this.LibrarySection != null)
            {
                return ShaderAnalyzer.EffectTypes.Library;
            }

            for (int i = 0; i < this.PassSections.Count; i++)
            {
                // One pass without a compute entry point is enough to make the effect Graphics. A
                // null EntryPoints also counts as having none.
                if (this.PassSections[i].EntryPoints?.ComputeShader == null)
                {
                    return ShaderAnalyzer.EffectTypes.Graphics;
                }
            }

            return ShaderAnalyzer.EffectTypes.Compute;
        }

        /// <summary>
        /// Read global section
        /// </summary>
        /// <param name="section">Global section</param>
        protected void ReadGlobalSection(GlobalSection section)
        {
            // Settings tags are not consumed here, because GenerateBlocks only reads them for pass
            // and library sections.
            var lines = section.RawLines.ToArray();

            var usedDirectives = new List<string>();
            // Global blocks and their directives are stored on the section, but HLSLPreprocess
            // emits the raw global lines.
            section.Blocks = this.GenerateBlocks(section, lines, usedDirectives);
            section.UsedDirectives = usedDirectives.ToArray();
        }

        /// <summary>
        /// Directive exists
        /// </summary>
        /// <param name="directive">Directive</param>
        /// <param name="id">Id</param>
        /// <returns>True if directive exist</returns>
        public bool DirectiveExists(string directive, out Guid id)
        {
            // Reading the property rebuilds the list, and every include is resolved again, on each
            // loop test and each access in the body.
            for (int i = 0; i < this.DirectivesGroups.Count; i++)
            {
                var directivesGroup = this.DirectivesGroups[i];
                for (int j = 0; j < directivesGroup.Directives.Length; j++)
                {
                    if (directivesGroup.Directives[j] == directive)
                    {
                        // Gives the ID of the first group that holds the name. Local groups come
                        // before include groups.
                        id = directivesGroup.ID;
                        return true;
                    }
                }
            }

            // An unknown directive gives the default Guid and false.
            id = default;
            return false;
        }
        #endregion
    }
}
