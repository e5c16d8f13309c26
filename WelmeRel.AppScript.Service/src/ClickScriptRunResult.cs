/*
 * The serializable result of a click script run from the editor. The base class carries the logger
 * output and, through the second constructor, the exception. This class adds the evaluator's
 * captured HTTP status, status message and response, plus the script app test state. The HTTP
 * fields stay "" when the evaluator recorded no HTTP state.
 */
using System;
using Privitix.Serialization;
using WelmeRel.Online.Scripting;

namespace WelmeRel.AppScript.Service
{
    /// <summary>
    /// Represents the result of running a click script from the editor.
    /// </summary>
    [Serialize]
    public class ClickScriptRunResult : ScriptRunResult
    {
        string _strResponse = "";
        string _strStatusCode = "";
        string _strStatusMessage = "";
        string _strState = "";

        public ClickScriptRunResult(EditorScriptLogger logger, ClickScriptEvaluator evaluator)
            : base(logger)
        {
            if (evaluator.CurrentHttpState != null)
            {
                // The numeric status code is exposed as a string, for example 404 becomes "404".
                _strStatusCode = evaluator.CurrentHttpState.statusCode.ToString();
                _strStatusMessage = evaluator.CurrentHttpState.statusMessage;
                _strResponse = evaluator.CurrentHttpState.response;
            }
            // The test state is copied whether or not HTTP state exists, so the editor can carry
            // it into the next run.
            _strState = evaluator.TestScriptAppState;
        }
        /// <summary>
        /// Used when the run threw. The partial HTTP and state data captured before the failure is
        /// still reported.
        /// </summary>
        public ClickScriptRunResult(EditorScriptLogger logger, Exception ex, ClickScriptEvaluator evaluator)
            : base(logger, ex)
        {
            if (evaluator.CurrentHttpState != null)
            {
                _strStatusCode = evaluator.CurrentHttpState.statusCode.ToString();
                _strStatusMessage = evaluator.CurrentHttpState.statusMessage;
                _strResponse = evaluator.CurrentHttpState.response;
            }
            _strState = evaluator.TestScriptAppState;
        }

        [Serialize]
        public string Response
        {
            get { return _strResponse; }
        }
        [Serialize]
        public string StatusCode
        {
            get { return _strStatusCode; }
        }
        [Serialize]
        public string StatusMessage
        {
            get { return _strStatusMessage; }
        }
        [Serialize]
        public string ScriptAppState { get { return _strState; } }
    }
}
