/*
 * Pairs an analyzer status code with a line number and a message.
 */
namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public struct AnalyzerResult
    {
        public Codes Code;
        public int Line;
        public string Message;
    }
}
