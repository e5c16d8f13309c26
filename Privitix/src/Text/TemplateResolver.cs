/*
 * Adapts a TemplateParser to IVariableResolver by parsing a lone [key] template and reading the
 * parser's resolved list; built-in names and event handlers both count.
 */
namespace Privitix.Text
{
    public class TemplateResolver : IVariableResolver
    {
        private readonly TemplateParser parser;

        public TemplateResolver(TemplateParser parser)
        {
            this.parser = parser;
        }

        public TemplateVariable this[string key]
        {
            get 
            {                               
                parser.Parse("[" + key + "]");
                // Throws when nothing resolved, so callers check ContainsKey first.
                return parser.ResolvedVariables[0]; 
            }            
        }

        public bool ContainsKey(string key)
        {
            parser.Parse("[" + key + "]");
            return parser.ResolvedVariables.Count > 0;
        }
    }
}
