/*
 * Exposes the event rule's variable resolution to scripts as the "context" object. resolve()
 * parses a template with a localized parser whose variables are looked up by the rule. In a test
 * run the text is returned as is.
 */
using Privitix.Localization;
using WelmeRel.Online.Event;
using Jint.Native;
using NLog;

namespace WelmeRel.Online.Scripting
{    
    /// <summary>
    /// EventRule context
    /// </summary>
    [TopEditorObject("context")]
    [EditorDescription("EventRule context")]
    public class EventRuleContextExposable : Exposable
    {
        private readonly LocalizedTemplateParser _parser;
        private readonly bool _isTestRun;
        private readonly EventExpressionEvaluator _rule;

        public EventRuleContextExposable(EventExpressionEvaluator rule, bool isTestRun)
        {
            _rule = rule;
            _isTestRun = isTestRun;

            _parser = new LocalizedTemplateParser();
        }

        [EditorDescription(
            "Returns the resolved value based on variables defined in the Event Rule, just like in Event Rule Notifiers." +
            "\r\nWhen testing from the editor, it will return the specified value itself instead.")]
        public string resolve(string value)
        {
            // In a test run the rule is never consulted, e.g. resolve("{speed}") returns
            // "{speed}".
            if (_isTestRun)
                return value;

            // The rule's Resolve is subscribed to the parser's ResolveVariable event before
            // parsing, on every call.
            _parser.ResolveVariable += _rule.Resolve;
            return _parser.Parse(value);
        }

        [HiddenFromEditor]
        public override string toJSON()
        {
            return null;
        }
    }
}
