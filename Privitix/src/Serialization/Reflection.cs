using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using Privitix.Threading;
using Privitix.Collections;
using Privitix.Functional;
using NLog;

namespace Privitix.Serialization
{
	/// <summary>
	/// Static functions to simplify member reflection using 
	/// SerializeAttribute.
	/// </summary>
	/// <example>
	/// [Serializable]
	/// class Qualification {
	///		[Serialize("no")]
	///		public uint EpirbSteadySeconds { get; set; }
	///			
	///	    [Serialize("a")]
	///	    public bool HasC406 { get; set; }
	///	    
	///	    [Serialize]
	///	    public bool HasOkToOpenAlarmNotPanel;
	/// }
	/// 
	/// IEnumerable{KeyValuePair{string,Pair{SerializeAttribute,object}}} valuesAboutClass = Reflection.GetSerializableMemberValues(obj, true);
	/// </example>
	public static class Reflection
	{
		private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Keyed by type and namespace; entries built with camel-cased names live here, and those
		/// with member names as declared live in ms_MemberCache2, so one type can have both forms
		/// cached at once.
		/// </summary>
		static IDictionary<Pair<Type,string>,MemberData> ms_MemberCache1 = 
			new Dictionary<Pair<Type,string>,MemberData>();
		static IDictionary<Pair<Type,string>,MemberData> ms_MemberCache2 = 
			new Dictionary<Pair<Type,string>,MemberData>();


		#region Member reflection
		public struct MemberData
		{
			public IDictionary<string,Pair<SerializeAttribute,FieldInfo>> fields;
			public IDictionary<string,Pair<SerializeAttribute,PropertyInfo>> properties;
			
			public MemberData(IEnumerable<KeyValuePair<string,Pair<SerializeAttribute,FieldInfo>>> fields,
				IEnumerable<KeyValuePair<string,Pair<SerializeAttribute,PropertyInfo>>> properties)
			{
				// Copies the lazy sequences into dictionaries, so the reflection runs once here;
				// two members ending up with the same name would collide at this step.
				this.fields = Factory.CreateDict(fields);
				this.properties = Factory.CreateDict(properties);
			}

			public MemberData(IDictionary<string,Pair<SerializeAttribute,FieldInfo>> fields,
				IDictionary<string,Pair<SerializeAttribute,PropertyInfo>> properties)
			{
				this.fields = fields;
				this.properties = properties;
			}
		}

		/// <summary>
		/// Inspects given type (non static) for serializable fields
		/// and returns a collection of pairs with name as specified 
		/// by the SerializeAttribute and related FieldInfo.
		/// </summary>
		/// <param name="type"></param>
		/// <returns>Pairs of memberName and FieldInfo</returns>
		public static IEnumerable<KeyValuePair<string,Pair<SerializeAttribute,FieldInfo>>> GetSerializableFields(Type type, bool bCamelCase)
		{
			return GetSerializableFields(type, bCamelCase, SerializeAttribute.DefaultNamespace);
		}
		public static IEnumerable<KeyValuePair<string,Pair<SerializeAttribute,FieldInfo>>> GetSerializableFields(Type type, bool bCamelCase, string strNamespace)
		{
			// Only public instance fields are looked at; static and non-public fields are never
			// serialized.
			FieldInfo[] fis = type.GetFields(BindingFlags.Instance 
				| BindingFlags.Public);

			foreach (FieldInfo fi in fis) {
				SerializeAttribute sa = GetSerializeAttribute(fi, strNamespace);

				if (sa != null) {
					// A name given in the attribute is used as is, even with camel case on; only
					// the member's own name is camel-cased, so "EpirbSteadySeconds" becomes
					// "epirbSteadySeconds".
					yield return Factory.MakeKeyValue(bCamelCase ? 
						sa.Name != null ? sa.Name : ToCamelCase(fi.Name)
						: sa.Name != null ? sa.Name : fi.Name, 
						Factory.MakePair(sa, fi)); 
				}
			}
		}

		/// <summary>
		/// Inspects given type (non static) for serializable properties, 
		/// and returns a collection of pairs with name as specified 
		/// by the SerializeAttribute, and the related PropertyInfo.
		/// </summary>
		/// <param name="type"></param>
		/// <returns>Pairs of memberName and PropertyInfo</returns>
		public static IEnumerable<KeyValuePair<string,Pair<SerializeAttribute,PropertyInfo>>> GetSerializableProperties(Type type, bool bCamelCase)
		{
			return GetSerializableProperties(type, bCamelCase, SerializeAttribute.DefaultNamespace);
		}
		public static IEnumerable<KeyValuePair<string,Pair<SerializeAttribute,PropertyInfo>>> GetSerializableProperties(Type type, bool bCamelCase, string strNamespace)
		{
			PropertyInfo[] pis = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

			foreach (PropertyInfo pi in pis) {
				// We cannot serialize if we cannot read a value
				if (!pi.CanRead)
					continue;

				SerializeAttribute sa = GetSerializeAttribute(pi, strNamespace);

				if (sa != null) {
					yield return Factory.MakeKeyValue(bCamelCase ? 
						sa.Name != null ? sa.Name : ToCamelCase(pi.Name)
						: sa.Name != null ? sa.Name : pi.Name, 
						Factory.MakePair(sa, pi)); 
				}
			}
		}

		/// <summary>
		/// Inspects the given type and returns the serializable fields and properties it has.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static MemberData GetSerializableMembers(Type type, bool bCamelCase)
		{
			return GetSerializableMembers(type, bCamelCase, SerializeAttribute.DefaultNamespace);
		}
		public static MemberData GetSerializableMembers(Type type, bool bCamelCase, string strNamespace)
		{
			return new MemberData(GetSerializableFields(type, bCamelCase, strNamespace), 
				GetSerializableProperties(type, bCamelCase, strNamespace));
		}

		public static MemberData GetSerializableMembersCached(Type type, bool bCamelCase)
		{
			return GetSerializableMembersCached(type, bCamelCase, SerializeAttribute.DefaultNamespace);
		}
		/// <summary>
		/// The lookup and the write are locked but the build runs outside the lock, so two threads can both
		/// miss and build the same entry; the later write replaces the earlier one with equal data.
		/// </summary>
		public static MemberData GetSerializableMembersCached(Type type, bool bCamelCase, string strNamespace)
		{
			MemberData memberData;
			bool bFound;
			var key = new Pair<Type,string>(type, strNamespace);
			
			// The two name styles need separate caches because the same key maps to different
			// member names in each.
			if (bCamelCase) {
				using (TimedLock.Lock(ms_MemberCache1)) {
					bFound = ms_MemberCache1.TryGetValue(key, out memberData);
				}
				if (!bFound) {
					memberData = GetSerializableMembers(type, bCamelCase, strNamespace);
					
					using (TimedLock.Lock(ms_MemberCache1)) {
						ms_MemberCache1[key] = memberData;
					}
				}
			}
			else {
				using (TimedLock.Lock(ms_MemberCache2)) {
					bFound = ms_MemberCache2.TryGetValue(key, out memberData);
				}
				if (!bFound) {
					memberData = GetSerializableMembers(type, bCamelCase, strNamespace);
					
					using (TimedLock.Lock(ms_MemberCache2)) {
						ms_MemberCache2[key] = memberData;
					}
				}
			}

			return memberData;
		}

		public static object GetMemberValue(object obj, FieldInfo fi)
		{
			return fi.GetValue(obj);
		}

		public static object GetMemberValue(object obj, PropertyInfo pi)
		{
			return pi.GetValue(obj, null);
		}

		/// <summary>
		/// Any member that is neither a property nor a field yields null instead of throwing.
		/// </summary>
		public static object GetMemberValue(object obj, MemberInfo mi)
		{
			if (mi is PropertyInfo)
				return GetMemberValue(obj, (PropertyInfo)mi);
			else if (mi is FieldInfo)
				return GetMemberValue(obj, (FieldInfo)mi);
			else
				return null;
		}

		/// <summary>
		/// Returns a dictionary of members with their respective name and value.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>Dictionary with names and values of data to serialize</returns>
		public static IEnumerable<KeyValuePair<string,Pair<SerializeAttribute,object>>> GetSerializableMemberValues(
			object obj, bool bCamelCase)
		{
			return GetSerializableMemberValues(obj, bCamelCase, SerializeAttribute.DefaultNamespace);
		}
		/// <summary>
		/// The result is lazy: member values are read when the sequence is enumerated, not when
		/// this is called, so changes to obj before then show up. Fields come before properties.
		/// </summary>
		public static IEnumerable<KeyValuePair<string,Pair<SerializeAttribute,object>>> GetSerializableMemberValues(
			object obj, bool bCamelCase, string strNamespace)
		{
			Type type = obj.GetType();
			return 
			  View.Join(
				View.Map(GetSerializableFields(type, bCamelCase, strNamespace), nameField  =>
					Factory.MakeKeyValue(nameField.Key, 
						Factory.MakePair(nameField.Value.First, 
							GetMemberValue(obj, nameField.Value.Second)))),
				View.Map(GetSerializableProperties(type, bCamelCase, strNamespace), nameProperty =>
					Factory.MakeKeyValue(nameProperty.Key, 
						Factory.MakePair(nameProperty.Value.First, 
							GetMemberValue(obj, nameProperty.Value.Second))))
			  );

		}

		/// <summary>
		/// Returns a dictionary of members with their respective name and value.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>Dictionary with names and values of data to serialize</returns>
		public static IEnumerable<KeyValuePair<string,Pair<SerializeAttribute,object>>> GetMemberValues(
			object obj, MemberData memberData)
		{
			// Reads values through the dictionaries in memberData, so no reflection over
			// attributes happens per call.
			return 
			  View.Join(
				View.Map(memberData.fields, nameField  =>
					Factory.MakeKeyValue(nameField.Key, 
						Factory.MakePair(nameField.Value.First, 
							GetMemberValue(obj, nameField.Value.Second)))),
				View.Map(memberData.properties, nameProperty =>
					Factory.MakeKeyValue(nameProperty.Key, 
						Factory.MakePair(nameProperty.Value.First, 
							GetMemberValue(obj, nameProperty.Value.Second))))
			  );
		}

		/// <summary>
		/// Returns a dictionary of members with their respective name and value.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>Dictionary with names and values of data to serialize</returns>
		public static IEnumerable<KeyValuePair<string,Pair<SerializeAttribute,object>>> GetMemberValues(
			object obj, bool bCamelCase)
		{
			return GetMemberValues(obj, bCamelCase, SerializeAttribute.DefaultNamespace);
		}
			public static IEnumerable<KeyValuePair<string,Pair<SerializeAttribute,object>>> GetMemberValues(
				object obj, bool bCamelCase, string strNamespace)
		{
			return GetMemberValues(obj, GetSerializableMembersCached(obj.GetType(), bCamelCase, strNamespace));
		}
		#endregion

		/// <summary>
		/// Lowers only the first character with the invariant culture, so results do not depend on
		/// the thread's culture; an empty name throws.
		/// </summary>
		private static string ToCamelCase(string methodName)
		{
			return methodName.Substring(0, 1).ToLower(CultureInfo.InvariantCulture) + methodName.Substring(1);
		}

		static IDictionary<Pair<MemberInfo,string>,SerializeAttribute> ms_AttributeCache = 
			new Dictionary<Pair<MemberInfo,string>,SerializeAttribute>();

		public static SerializeAttribute GetSerializeAttribute(MemberInfo info)
		{
			return GetSerializeAttribute(info, SerializeAttribute.DefaultNamespace);
		}
		public static SerializeAttribute GetSerializeAttribute(MemberInfo info, string strNamespace)
		{
			// With inherit true, attributes on overridden members of base types are also found.
			object[] attributes = info.GetCustomAttributes(typeof(SerializeAttribute), true);
			SerializeAttribute res = null;

			foreach (object obj in attributes) {
				SerializeAttribute sa = obj as SerializeAttribute;

				// For a type, the first attribute is taken whatever its namespace; for fields and
				// properties it must match strNamespace exactly.
				if (info.MemberType == MemberTypes.TypeInfo || sa.Namespace == strNamespace) {
					res = sa;
					break;
				}
			}

			if (res == null)
				return null;
			else {
				// If the member is a type and has no name assigned, name the attribute after the type
				if (info is Type && res.Name == null)
					res.Name = info.Name;
				
				return res;
			}
		}

		public static SerializeAttribute GetSerializeAttributeCached(MemberInfo info)
		{
			return GetSerializeAttributeCached(info, SerializeAttribute.DefaultNamespace);
		}
		public static SerializeAttribute GetSerializeAttributeCached(MemberInfo info, string strNamespace)
		{
			SerializeAttribute sa = null;
			var key = new Pair<MemberInfo,string>(info, strNamespace);

			// Null results are cached too, so members without a matching attribute are not looked
			// up again.
			bool bFound;
			using (TimedLock.Lock(ms_AttributeCache)) {
				bFound = ms_AttributeCache.TryGetValue(key, out sa);
			}
			if ( !bFound) {
				sa = GetSerializeAttribute(info, strNamespace);

				using (TimedLock.Lock(ms_AttributeCache)) {
					ms_AttributeCache[key] = sa;
				}
			}
		
			return sa;
		}

		/// <summary>
		/// Unlike the lookups above, this ignores namespaces and inherited attributes; when several
		/// attributes carry a name, the last one wins, and it is always camel-cased.
		/// </summary>
		public static string GetMemberName(MemberInfo mi)
		{
			string memberName = ToCamelCase(mi.Name);
			object[] attributes = mi.GetCustomAttributes(typeof(SerializeAttribute), false);

			foreach (SerializeAttribute sa in attributes) {
				if (!String.IsNullOrEmpty(sa.Name)) {
					memberName = ToCamelCase(sa.Name);
				}
			}

			return memberName;
		}
	}
}
