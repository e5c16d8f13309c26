/*
 * Gives scripts a JSON object whose stringify and parse delegate to the Jint JSON converter. parse
 * needs the global, which the constructor requires to be non-null, so parsed results are built as
 * script values.
 */
using System;
using Jint.Native;
using Jint.Json;

namespace WelmeRel.Online.Scripting
{
	[TopEditorObject("JSON")]
	[EditorDescription("The JSON object contains methods for parsing JavaScript Object Notation (JSON) and converting values to JSON.")]
	public class JSONExposable : Exposable
	{
		private IGlobal m_global;

		public JSONExposable(IGlobal global)
		{
			if(global == null)
				throw new ArgumentNullException("global");
			
			m_global = global;
		}

		[EditorDescription("Converts a value to JSON")]
		public string stringify(object o)
		{
			return JsonConverter.Serialize(o);
		}

		[EditorDescription("Parses a string as JSON")]
		public object parse(string strJson)
		{
			// The global is passed so that objects and arrays are created as script objects.
			return JsonConverter.Deserialize(strJson, m_global);
		}

		[HiddenFromEditor]
		public override string toJSON()
		{
			// Keeps the base serialization and only hides the member from the editor.
			return base.toJSON();
		}
	}
}
