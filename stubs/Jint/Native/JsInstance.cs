// Stands in for the old Jint 0.9 API (Jint.Native script values); hands the work to Jint 2.10.4.
extern alias JintReal;

using System;
using System.Collections.Generic;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using ArrayInstance = JintReal::Jint.Native.Array.ArrayInstance;
using DateInstance = JintReal::Jint.Native.Date.DateInstance;
using IObjectWrapper = JintReal::Jint.Runtime.Interop.IObjectWrapper;
using JsValue = JintReal::Jint.Native.JsValue;
using TypeConverter = JintReal::Jint.Runtime.TypeConverter;

namespace Jint.Native
{
	/// <summary>
	/// A script value seen from .NET code. Script values reach .NET as one of these where a
	/// member asks for JsInstance, JsObject, JsArray, JsDate or JsNumber, or takes object and gets a
	/// script object or array.
	/// </summary>
	public abstract class JsInstance : IJsonExportable
	{
		private readonly JsValue m_value;

		internal JsInstance(JsValue value)
		{
			m_value = value;
		}

		internal JsValue JsValue
		{
			get { return m_value; }
		}

		/// <summary>
		/// The .NET value: double for a number, string, bool, DateTime (UTC) for a date, the .NET
		/// object for a wrapped one, and null for other script objects, arrays and functions.
		/// </summary>
		public virtual object Value
		{
			get
			{
				if (m_value.IsNumber())
					return m_value.AsNumber();
				if (m_value.IsString())
					return m_value.AsString();
				if (m_value.IsBoolean())
					return m_value.AsBoolean();
				if (IsClr)
					return ((IObjectWrapper)m_value.AsObject()).Target;
				return null;
			}
		}

		/// <summary>
		/// True when this is a .NET object made reachable to scripts.
		/// </summary>
		public bool IsClr
		{
			get { return m_value.IsObject() && m_value.AsObject() is IObjectWrapper; }
		}

		/// <summary>
		/// The value as a whole number (the script's ToInt32: the fraction is dropped, e.g. 3.7 gives 3).
		/// </summary>
		public int ToInteger()
		{
			return TypeConverter.ToInt32(m_value);
		}

		/// <summary>
		/// The value as the script's String() gives it.
		/// </summary>
		public override string ToString()
		{
			return TypeConverter.ToString(m_value);
		}

		/// <summary>
		/// Writes the value as JSON when Jayrock meets it inside other objects (see JsonConverter).
		/// </summary>
		void IJsonExportable.Export(ExportContext context, JsonWriter writer)
		{
			Jint.Json.JsonConverter.ExportValue(this, writer, new List<object>());
		}

		/// <summary>
		/// The JsInstance for a script value; null for undefined and null.
		/// </summary>
		internal static JsInstance Wrap(JsValue value)
		{
			if (value == null || value.IsUndefined() || value.IsNull())
				return null;
			if (value.IsNumber())
				return new JsNumber(value);
			if (value.IsObject())
			{
				ArrayInstance array = value.AsObject() as ArrayInstance;
				if (array != null)
					return new JsArray(array);
				DateInstance date = value.AsObject() as DateInstance;
				if (date != null)
					return new JsDate(date);
			}
			return new JsObject(value);
		}
	}

	/// <summary>
	/// Any script value other than undefined and null: object, function, string, boolean or
	/// wrapped .NET object; JsArray, JsDate and JsNumber for arrays, dates and numbers.
	/// </summary>
	public class JsObject : JsInstance
	{
		internal JsObject(JsValue value)
			: base(value)
		{
		}
	}

	/// <summary>
	/// A script number.
	/// </summary>
	public class JsNumber : JsObject
	{
		internal JsNumber(JsValue value)
			: base(value)
		{
		}
	}

	/// <summary>
	/// A script array.
	/// </summary>
	public class JsArray : JsObject
	{
		private readonly ArrayInstance m_array;

		internal JsArray(ArrayInstance array)
			: base(new JsValue(array))
		{
			m_array = array;
		}

		/// <summary>
		/// Sets element i; a null value sets the script's null.
		/// </summary>
		public void put(int i, JsInstance value)
		{
			m_array.Put(i.ToString(System.Globalization.CultureInfo.InvariantCulture),
				value == null ? JsValue.Null : value.JsValue, true);
		}

		/// <summary>
		/// The elements from index 0 to length - 1; null for undefined and null elements.
		/// </summary>
		public IEnumerable<JsInstance> GetValues()
		{
			uint iLength = TypeConverter.ToUint32(m_array.Get("length"));
			for (uint i = 0; i < iLength; i++)
			{
				yield return Wrap(m_array.Get(i.ToString(System.Globalization.CultureInfo.InvariantCulture)));
			}
		}
	}

	/// <summary>
	/// A script date; Value is the DateTime (kind Utc).
	/// </summary>
	public class JsDate : JsObject
	{
		private readonly DateInstance m_date;

		internal JsDate(DateInstance date)
			: base(new JsValue(date))
		{
			m_date = date;
		}

		public override object Value
		{
			get { return m_date.ToDateTime(); }
		}
	}
}
