// Stands in for the old Jint 0.9 API (how scripts reach .NET objects); hands the work to Jint 2.10.4.
extern alias JintReal;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Jint.Native;
using Arguments = JintReal::Jint.Runtime.Arguments;
using ClrFunctionInstance = JintReal::Jint.Runtime.Interop.ClrFunctionInstance;
using DateInstance = JintReal::Jint.Native.Date.DateInstance;
using Engine = JintReal::Jint.Engine;
using IObjectConverter = JintReal::Jint.Runtime.Interop.IObjectConverter;
using IObjectWrapper = JintReal::Jint.Runtime.Interop.IObjectWrapper;
using JavaScriptException = JintReal::Jint.Runtime.JavaScriptException;
using JsValue = JintReal::Jint.Native.JsValue;
using ObjectInstance = JintReal::Jint.Native.Object.ObjectInstance;
using PropertyDescriptor = JintReal::Jint.Runtime.Descriptors.PropertyDescriptor;
using TypeConverter = JintReal::Jint.Runtime.TypeConverter;

namespace Jint.Legacy
{
	/// <summary>
	/// Converts values between .NET and the scripts of one engine, and calls .NET members for
	/// scripts. .NET to script: null gives null; strings, chars, booleans and numbers (enums as
	/// their number) become script primitives; DateTime a Date (kind Unspecified taken as UTC);
	/// arrays a script array; delegates a function; a JsInstance its script value; any other
	/// object a ClrObject that shows its public instance properties, fields and methods.
	/// Script to .NET (arguments, property values, run results): see ToClr and TryConvert.
	/// Also the object converter of the engine, so that .NET objects Jint 2.10.4 hands to scripts
	/// on its own (e.g. from new System.Text.StringBuilder()) are shown the same way.
	/// </summary>
	internal sealed class ClrBridge : IObjectConverter
	{
		private static readonly ConcurrentDictionary<Type, ClrTypeInfo> s_dicTypes = new ConcurrentDictionary<Type, ClrTypeInfo>();

		internal Engine Engine { get; set; }

		bool IObjectConverter.TryConvert(object value, out JsValue result)
		{
			result = ToJs(value);
			return true;
		}

		internal JsValue ToJs(object value)
		{
			if (value == null || value is DBNull)
				return JsValue.Null;

			JsValue jsValue = value as JsValue;
			if (jsValue != null)
				return jsValue;

			JsInstance instance = value as JsInstance;
			if (instance != null)
				return instance.JsValue;

			ObjectInstance objectInstance = value as ObjectInstance;
			if (objectInstance != null)
				return new JsValue(objectInstance);

			string str = value as string;
			if (str != null)
				return new JsValue(str);

			if (value is Enum)
				return new JsValue(Convert.ToDouble(Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));

			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.Boolean:
					return (bool)value ? JsValue.True : JsValue.False;
				case TypeCode.Char:
					return new JsValue(value.ToString());
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return new JsValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
				case TypeCode.DateTime:
					return new JsValue(NewDate((DateTime)value));
			}

			if (value is DateTimeOffset)
				return new JsValue(Engine.Date.Construct((DateTimeOffset)value));

			Array array = value as Array;
			if (array != null)
			{
				ObjectInstance jsArray = Engine.Array.Construct(Arguments.Empty);
				int i = 0;
				foreach (object element in array)
				{
					jsArray.Put((i++).ToString(CultureInfo.InvariantCulture), ToJs(element), true);
				}
				return new JsValue(jsArray);
			}

			Delegate function = value as Delegate;
			if (function != null)
				return new JsValue(new ClrFunctionInstance(Engine, (thisObject, arguments) => InvokeDelegate(function, arguments)));

			return new JsValue(new ClrObject(Engine, value, this));
		}

		internal DateInstance NewDate(DateTime dt)
		{
			DateTime dtUtc = dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : DateTime.SpecifyKind(dt, DateTimeKind.Utc);
			return Engine.Date.Construct(dtUtc);
		}

		/// <summary>
		/// A script value as .NET sees it where any object is taken: null for undefined and null,
		/// bool, double, string, DateTime (UTC) for a Date, the .NET object of a wrapped one, and a
		/// JsObject (JsArray for arrays) for other script objects and functions.
		/// </summary>
		internal object ToClr(JsValue value)
		{
			if (value == null || value.IsUndefined() || value.IsNull())
				return null;
			if (value.IsBoolean())
				return value.AsBoolean();
			if (value.IsNumber())
				return value.AsNumber();
			if (value.IsString())
				return value.AsString();

			ObjectInstance obj = value.AsObject();
			IObjectWrapper wrapper = obj as IObjectWrapper;
			if (wrapper != null)
				return wrapper.Target;

			DateInstance date = obj as DateInstance;
			if (date != null)
				return date.ToDateTime();

			return JsInstance.Wrap(value);
		}

		/// <summary>
		/// Converts a script value to a parameter type. Undefined and null give null (the default
		/// for value types); JsInstance types get the JsInstance; object gets ToClr; string,
		/// bool, numbers (whole numbers cut toward zero), chars and enums (by name or number) are
		/// converted as the script would; DateTime takes a Date; other types take a wrapped .NET
		/// object of that type. False when the value does not fit.
		/// </summary>
		internal bool TryConvert(JsValue value, Type type, out object result)
		{
			result = null;
			Type plainType = Nullable.GetUnderlyingType(type) ?? type;

			if (value == null || value.IsUndefined() || value.IsNull())
			{
				if (type.IsValueType && plainType == type)
					result = Activator.CreateInstance(type);
				return true;
			}

			if (typeof(JsInstance).IsAssignableFrom(type))
			{
				result = JsInstance.Wrap(value);
				return type.IsInstanceOfType(result);
			}

			object clrValue = ToClr(value);
			if (type == typeof(object) || type.IsInstanceOfType(clrValue))
			{
				result = clrValue;
				return true;
			}

			if (value.IsObject() && value.AsObject() is IObjectWrapper && !(plainType == typeof(string)))
				return false;

			try
			{
				if (plainType == typeof(string))
				{
					result = TypeConverter.ToString(value);
					return true;
				}
				if (plainType == typeof(bool))
				{
					result = TypeConverter.ToBoolean(value);
					return true;
				}
				if (plainType == typeof(char))
				{
					string str = TypeConverter.ToString(value);
					if (str.Length != 1)
						return false;
					result = str[0];
					return true;
				}
				if (plainType.IsEnum)
				{
					result = value.IsString()
						? Enum.Parse(plainType, value.AsString(), true)
						: Enum.ToObject(plainType, (long)TypeConverter.ToInteger(value));
					return true;
				}

				switch (Type.GetTypeCode(plainType))
				{
					case TypeCode.SByte:
					case TypeCode.Byte:
					case TypeCode.Int16:
					case TypeCode.UInt16:
					case TypeCode.Int32:
					case TypeCode.UInt32:
					case TypeCode.Int64:
					case TypeCode.UInt64:
						result = Convert.ChangeType(TypeConverter.ToInteger(value), plainType, CultureInfo.InvariantCulture);
						return true;
					case TypeCode.Single:
					case TypeCode.Double:
					case TypeCode.Decimal:
						result = Convert.ChangeType(TypeConverter.ToNumber(value), plainType, CultureInfo.InvariantCulture);
						return true;
				}
			}
			catch (FormatException)
			{
			}
			catch (OverflowException)
			{
			}
			catch (ArgumentException)
			{
			}
			return false;
		}

		/// <summary>
		/// Calls the method of that name that fits the arguments: one with as many parameters
		/// as arguments first, then ones with more parameters (the missing ones get their default
		/// or null), then ones with fewer (the extra arguments are dropped).
		/// </summary>
		internal JsValue InvokeMethod(object target, string strName, MethodInfo[] methods, JsValue[] arguments)
		{
			foreach (MethodInfo method in methods.OrderBy(m => Rank(m.GetParameters().Length, arguments.Length)))
			{
				object[] clrArguments;
				if (TryConvertArguments(method.GetParameters(), arguments, out clrArguments))
				{
					object result = Call(() => method.Invoke(target, clrArguments));
					return method.ReturnType == typeof(void) ? JsValue.Undefined : ToJs(result);
				}
			}

			throw new JavaScriptException(Engine.TypeError,
				"No method " + target.GetType().Name + "." + strName + " takes the arguments (" + Describe(arguments) + ").");
		}

		internal JsValue InvokeDelegate(Delegate function, JsValue[] arguments)
		{
			MethodInfo invoke = function.GetType().GetMethod("Invoke");
			object[] clrArguments;
			if (!TryConvertArguments(invoke.GetParameters(), arguments, out clrArguments))
			{
				throw new JavaScriptException(Engine.TypeError,
					"The function does not take the arguments (" + Describe(arguments) + ").");
			}

			object result = Call(() => function.DynamicInvoke(clrArguments));
			return invoke.ReturnType == typeof(void) ? JsValue.Undefined : ToJs(result);
		}

		internal ClrTypeInfo GetTypeInfo(Type type)
		{
			return s_dicTypes.GetOrAdd(type, t => new ClrTypeInfo(t));
		}

		/// <summary>
		/// Runs a reflection call and lets the exception of the called member out as it is.
		/// </summary>
		internal static object Call(Func<object> call)
		{
			try
			{
				return call();
			}
			catch (TargetInvocationException ex)
			{
				if (ex.InnerException == null)
					throw;
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}

		private bool TryConvertArguments(ParameterInfo[] parameters, JsValue[] arguments, out object[] clrArguments)
		{
			clrArguments = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				if (i >= arguments.Length && parameters[i].HasDefaultValue)
				{
					clrArguments[i] = parameters[i].DefaultValue;
				}
				else if (!TryConvert(i < arguments.Length ? arguments[i] : JsValue.Undefined, parameters[i].ParameterType, out clrArguments[i]))
				{
					return false;
				}
			}
			return true;
		}

		private static int Rank(int iParameters, int iArguments)
		{
			if (iParameters == iArguments)
				return 0;
			return iParameters > iArguments ? iParameters - iArguments : 1000 + iArguments - iParameters;
		}

		private static string Describe(JsValue[] arguments)
		{
			return string.Join(", ", arguments.Select(a => a.IsObject() ? a.AsObject().Class : a.Type.ToString()).ToArray());
		}
	}

	/// <summary>
	/// The public instance members of a .NET type that scripts can use, looked up once per type.
	/// A member hidden by one of the same name in a derived class is left out.
	/// </summary>
	internal sealed class ClrTypeInfo
	{
		internal readonly Dictionary<string, PropertyInfo> Properties = new Dictionary<string, PropertyInfo>();
		internal readonly Dictionary<string, FieldInfo> Fields = new Dictionary<string, FieldInfo>();
		internal readonly Dictionary<string, MethodInfo[]> Methods = new Dictionary<string, MethodInfo[]>();

		internal ClrTypeInfo(Type type)
		{
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				PropertyInfo known;
				if (property.GetIndexParameters().Length == 0
					&& (!Properties.TryGetValue(property.Name, out known) || Depth(property.DeclaringType) > Depth(known.DeclaringType)))
				{
					Properties[property.Name] = property;
				}
			}

			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				FieldInfo known;
				if (!Fields.TryGetValue(field.Name, out known) || Depth(field.DeclaringType) > Depth(known.DeclaringType))
					Fields[field.Name] = field;
			}

			foreach (IGrouping<string, MethodInfo> group in type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition)
				.GroupBy(m => m.Name))
			{
				Methods[group.Key] = group.ToArray();
			}
		}

		private static int Depth(Type type)
		{
			int iDepth = 0;
			for (Type t = type; t != null; t = t.BaseType)
				iDepth++;
			return iDepth;
		}
	}

	/// <summary>
	/// A .NET object as scripts see it: its public properties and fields read and write as script
	/// properties, its public methods are functions, toString gives ToString() unless the type has
	/// its own toString. Other properties scripts set are kept on the script object.
	/// </summary>
	internal sealed class ClrObject : ObjectInstance, IObjectWrapper
	{
		private readonly object m_target;
		private readonly ClrBridge m_bridge;
		private readonly ClrTypeInfo m_info;

		internal ClrObject(Engine engine, object target, ClrBridge bridge)
			: base(engine)
		{
			m_target = target;
			m_bridge = bridge;
			m_info = bridge.GetTypeInfo(target.GetType());
			Prototype = engine.Object.PrototypeObject;
			Extensible = true;
		}

		public object Target
		{
			get { return m_target; }
		}

		public override string Class
		{
			get { return "Object"; }
		}

		public override PropertyDescriptor GetOwnProperty(string strName)
		{
			PropertyDescriptor descriptor;
			if (Properties.TryGetValue(strName, out descriptor))
				return descriptor;

			descriptor = CreateDescriptor(strName);
			if (descriptor == null)
				return PropertyDescriptor.Undefined;

			Properties[strName] = descriptor;
			return descriptor;
		}

		public override void Put(string strName, JsValue value, bool bThrowOnError)
		{
			ClrMemberDescriptor member = GetOwnProperty(strName) as ClrMemberDescriptor;
			if (member == null)
			{
				base.Put(strName, value, bThrowOnError);
			}
			else if (member.Writable == true)
			{
				member.Value = value;
			}
		}

		private PropertyDescriptor CreateDescriptor(string strName)
		{
			PropertyInfo property;
			if (m_info.Properties.TryGetValue(strName, out property))
			{
				MethodInfo getter = property.GetGetMethod();
				MethodInfo setter = property.GetSetMethod();
				return new ClrMemberDescriptor(m_bridge,
					getter == null ? null : new Func<object>(() => ClrBridge.Call(() => getter.Invoke(m_target, null))),
					setter == null ? null : new Action<object>(v => ClrBridge.Call(() => setter.Invoke(m_target, new[] { v }))),
					property.PropertyType);
			}

			FieldInfo field;
			if (m_info.Fields.TryGetValue(strName, out field))
			{
				return new ClrMemberDescriptor(m_bridge,
					() => field.GetValue(m_target),
					field.IsInitOnly || field.IsLiteral ? null : new Action<object>(v => field.SetValue(m_target, v)),
					field.FieldType);
			}

			MethodInfo[] methods;
			if (m_info.Methods.TryGetValue(strName, out methods))
			{
				return new PropertyDescriptor(new ClrFunctionInstance(Engine,
					(thisObject, arguments) => m_bridge.InvokeMethod(m_target, strName, methods, arguments)), true, false, true);
			}

			if (strName == "toString")
			{
				return new PropertyDescriptor(new ClrFunctionInstance(Engine,
					(thisObject, arguments) => new JsValue(m_target.ToString() ?? "")), true, false, true);
			}

			return null;
		}
	}

	/// <summary>
	/// A property or field of a .NET object: reading calls the getter, writing converts the value
	/// and calls the setter (a value that does not convert throws a TypeError).
	/// </summary>
	internal sealed class ClrMemberDescriptor : PropertyDescriptor
	{
		private readonly ClrBridge m_bridge;
		private readonly Func<object> m_getter;
		private readonly Action<object> m_setter;
		private readonly Type m_type;

		internal ClrMemberDescriptor(ClrBridge bridge, Func<object> getter, Action<object> setter, Type type)
		{
			m_bridge = bridge;
			m_getter = getter;
			m_setter = setter;
			m_type = type;
			Writable = setter != null;
			Enumerable = true;
			Configurable = true;
		}

		public override JsValue Value
		{
			get { return m_getter == null ? JsValue.Undefined : m_bridge.ToJs(m_getter()); }
			set
			{
				if (m_setter == null)
					return;

				object clrValue;
				if (!m_bridge.TryConvert(value, m_type, out clrValue))
					throw new JavaScriptException(m_bridge.Engine.TypeError, "The value does not fit a property of type " + m_type.Name + ".");
				m_setter(clrValue);
			}
		}
	}
}
