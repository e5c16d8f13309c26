/*
 * Wraps a non-null NameValueCollection so scripts can read values by key through get.
 * NameValueCollection.Get returns null for a missing key, and returns the values joined with
 * commas when a key has several.
 */
using System;
using System.Collections.Specialized;

namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// name value collection
	/// </summary>
	[EditorDescription("name value collection")]	
	public class NameValueCollectionExposable : Exposable
	{
		private readonly NameValueCollection m_collection;
		
		public NameValueCollectionExposable(NameValueCollection nameValueCollection)
		{
			if(nameValueCollection == null)
				throw new ArgumentNullException("nameValueCollection");
			
			m_collection = nameValueCollection;
		}
		
		[EditorDescription("Gets the value associated with the specified key.")]
		public string get(string strName)
		{
			return m_collection.Get(strName);
		}

		[HiddenFromEditor]
		public override string toJSON()
		{
			// Keeps the base serialization and only hides the member from the editor.
			return base.toJSON();
		}		
	}
}
