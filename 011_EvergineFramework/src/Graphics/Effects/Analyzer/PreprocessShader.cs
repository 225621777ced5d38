/*
 * Holds preprocessed shader lines, maps an index in LineInfos back to that entry's stored
 * LineNumber, and builds the full code text on demand.
 */
using System.Text;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public struct PreprocessShader
    {
        private string shaderCode;

        public LineInfo[] LineInfos;
        public GraphicsResourceUsage[] ResourceLayoutUsage;

        public string ShaderCode
        {
            get
            {
                // The text is built once and then cached, so LineInfos changed later are not
                // reflected, while an empty result is rebuilt on every access.
                if (string.IsNullOrEmpty(this.shaderCode))
                {
                    this.shaderCode = this.LineToString(this.LineInfos);
                }

                return this.shaderCode;
            }
        }

        public int TranslateLineShader(int lineNumber)
        {
            // Out-of-range indices return 0. With 10 lines, index 10 or -1 gives 0, while index 3
            // gives LineInfos[3].LineNumber.
            if (lineNumber < 0 || lineNumber > this.LineInfos.Length - 1)
            {
                return 0;
            }

            return this.LineInfos[lineNumber].LineNumber;
        }

        private string LineToString(LineInfo[] lines)
        {
            var builder = new StringBuilder();
            foreach (var line in lines)
            {
                // The texts are appended with no separator added between them.
                builder.Append(line.Text);
            }

            return builder.ToString();
        }
    }
}
