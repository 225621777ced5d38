/*
 * Holds a shader method's name and body plus a Stage flag, which is false both after the
 * constructor and in a default instance.
 */
namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public struct ShaderMethod
    {
        public string Name
        {
            get;
            set;
        }

        public string Body
        {
            get;
            set;
        }

        public bool Stage
        {
            get;
            set;
        }

        public ShaderMethod(string name, string body)
        {
            this.Name = name;
            this.Body = body;
            this.Stage = false;
        }
    }
}
