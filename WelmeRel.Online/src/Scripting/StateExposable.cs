/*
 * The script's context object. It reads and writes JSON state for a script expression, sets event
 * variables, and starts and ends events by namespace. In test mode, state and setState use a
 * string held in this instance instead of the expression's custom state. getState, setVariable and
 * the event calls still go to the expression. Event namespaces must be 1 to 16 characters long.
 * Null or blank state strings are replaced by a JSON empty string before they are deserialized.
 */
using System;
using Privitix.Text;
using WelmeRel.Online.Event;
using Jint.Json;
using Jint.Native;

namespace WelmeRel.Online.Scripting
{
	[TopEditorObject("context")]
	public class StateExposable : Exposable
	{
		#region Member declaration
		/// <summary>
		/// Fixed at construction. It decides whether state and setState use the local string or the
		/// expression.
		/// </summary>
		private bool m_bTest = false;
		/// <summary>
		/// Seeded from the constructor. In test mode setState overwrites it, so a later read of
		/// state in the same run sees the new value.
		/// </summary>
		private string m_strTestState = string.Empty;
		private ScriptExpression m_scriptExpression = null;
		private IGlobal m_global = null;
        #endregion

		public StateExposable(ScriptExpression se, IGlobal global, bool bTest, string strTestState)
		{
			m_strTestState = strTestState;
			m_scriptExpression = se;
			m_global = global;
			m_bTest = bTest;
		}
		
		[CustomEditorInputElement(EditorInputElement.TextArea)]
		[EditorDescription("Stores data between separate evaluations.\r\nNote: data is stored in JSON format, which can preserve data only as Number, String, Boolean, Array, Object or null type.",
		                   "Stores data between separate evaluations.\r\n\r\nNote: data is stored in JSON format, which can preserve data only as Number, String, Boolean, Array, Object or null type.\r\nOther types will lose type-specific information.\r\nFor example, if a Date object is saved and then retrieved from the state, it will no longer have functions like .getUTCHours() available.\r\nFor Date objects, this can be solved by recreating a Date object this way:\r\n<i>var retrievedDateString = context.state.storedDate;\r\nvar retrievedActualDate = new Date(retrievedDateString);</i>")]
        public object state
        {
            get
            {
                // The property always reads the default state. Namespaced state is only reachable
                // through getState.
                var strState = m_bTest ? m_strTestState : m_scriptExpression.CustomState;
				if (strState == null || strState.Trim().Length == 0)
				{
					// A null, empty or whitespace-only state becomes the JSON literal "" so that
					// the converter gets valid input.
					strState = "\"\"";
				}
				return (JsObject)JsonConverter.Deserialize(strState, m_global);
            }
        }
		
		[EditorDescription("Returns state object by namespace.\r\nFor more information, see 'state'.")]
		public object getState(string strNamespace)
		{
			// Reads from the expression even in test mode. The local test string is not used here.
			var strState = m_scriptExpression.GetCustomState(strNamespace);
			if (strState == null || strState.Trim().Length == 0)
			{
				strState = "\"\"";
			}
			return (JsObject)JsonConverter.Deserialize(strState, m_global);
		}
		
		[EditorDescription("Saves value or object to state.")]
		public void setState(object valueOrObject, string strNamespace)
		{
			string strState;
			Exposable exp = valueOrObject as Exposable;
			if (exp != null)
			{
				// An Exposable is stored as its own ToString text. Every other value goes through
				// the JSON converter.
				strState = exp.ToString();
			}
			else
			{
				strState = JsonConverter.Serialize(valueOrObject);
			}
			
			if (m_bTest)
			{
				// The namespace is ignored in test mode. Every call replaces the single test
				// string.
				m_strTestState = strState;
			}
			else
			{
				// A null or empty namespace writes the default state, which is the one the state
				// property reads.
				if(String.IsNullOrEmpty(strNamespace))
				{
					// This is the same state the state property reads when not in test mode.
					m_scriptExpression.UpdateCustomState(strState);
				}
				else
				{
    				m_scriptExpression.UpdateCustomState(strState, strNamespace);
				}
			}
		}
		
		[EditorDescription("context.setVariable(name, value [, namespace])\r\nSets an event variable with the specified name and value \r\nin the specified namespace (namespace is optional).", 
		                   "<b>context.setVariable(name, value [, namespace])</b>\r\nSets an event variable with the specified name and value \r\nin the specified namespace (namespace is optional).")]
		public void setVariable(string strName, string strValue, string strNamespace)
		{
			// This does nothing when there is no expression. The value is always stored with type
			// string.
			if (m_scriptExpression != null)
			{
				m_scriptExpression.SetVariable(new TemplateVariable(strName, strValue, typeof(string)), strNamespace);
			}
		}
		
		[EditorDescription("context.startEvent(namespace [, notifierGroup])\r\nStarts a new event with the specified namespace. Use different namespaces to create multiple events.\r\nYou can optionally also specify a notifier group, to only call certain notifiers.", 
		                   "<b>context.startEvent(namespace [, notifierGroup])</b>\r\nStarts a new event with the specified namespace. Use different namespaces to create multiple events.\r\nYou can optionally also specify a notifier group, to only call certain notifiers.")]
		public void startEvent(string strNamespace, string strNotifierGroup)
		{
			if (String.IsNullOrEmpty(strNamespace))
				throw new ScriptingException("Namespace cannot be null or empty");
			// For example, "abcdefghijklmnop" (16 characters) is accepted, and the same text plus
			// one more letter is rejected.
			if (strNamespace.Length > 16)
				throw new ScriptingException("Namespace too long. Maximum 16 characters");
			
			// The notifier group is passed on as given and may be null.
			m_scriptExpression.StartEvent(strNamespace, strNotifierGroup);
		}
		
		[EditorDescription("context.endEvent(namespace)\r\nEnds the event with the specified namespace.", 
		                   "<b>context.endEvent(namespace)</b>\r\nEnds the event with the specified namespace.")]
		public void endEvent(string strNamespace)
		{
			if (String.IsNullOrEmpty(strNamespace))
				throw new ScriptingException("Namespace cannot be null or empty");
			// Same checks as startEvent, so any namespace that can start an event can also be
			// ended.
			if (strNamespace.Length > 16)
				throw new ScriptingException("Namespace too long. Maximum 16 characters");
			
			// Passes false as the second argument, as endAllEvents does.
			m_scriptExpression.EndEvent(strNamespace, false);
		}
		
		[EditorDescription("End all event.")]
		public void endAllEvents()
		{
			m_scriptExpression.EndAllEvents(false);
		}
		
		[HiddenFromEditor]
		public override string toJSON()
		{
			// The json object itself cannot be serialized to JSON
			return null;
		}
	}
}
