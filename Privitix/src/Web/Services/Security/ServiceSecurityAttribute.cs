/*
 * Names a validator type and its constructor arguments on a web method. Validate builds a fresh
 * validator on each call, runs it against the request and logs how long it took.
 */
namespace Privitix.Web.Services.Security
{
	using System;
	using System.Diagnostics;
	using System.Collections;
	using System.Web;
	using NLog;

	[AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
	public class ServiceSecurityAttribute : Attribute, ICloneable
	{
		private Type m_validatorType = null;
		/// <summary>
		/// An empty array makes CreateInstance use the parameterless constructor.
		/// </summary>
		private object[] m_strArrValParams = new object[0];
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public ServiceSecurityAttribute()
		{}

		public Type ValidatorType
		{
			get 
			{
				return m_validatorType;
			}
			set 
			{
				m_validatorType = value;
			}
		}
		
		public object[] ValidatorParameters
		{
			get 
			{
				return m_strArrValParams;
			}
			set 
			{
				m_strArrValParams = value;
			}
		}

		#region ICloneable Members

		public object Clone()
		{
			ServiceSecurityAttribute attr	= new ServiceSecurityAttribute();
			attr.ValidatorType				= m_validatorType;
			// The copy refers to the same parameters array as the original.
			attr.ValidatorParameters		= m_strArrValParams;
			return attr;
		}

		#endregion
		
		public bool	Validate(HttpRequest httpRequest, IDictionary validatingParams)
		{
			DateTime dtStart = DateTime.Now;

			bool bValidate = false;
			// The constructor is chosen by the argument types. For example, { "group", "app", true
			// } selects a (string, string, bool) constructor such as PublicGroupValidator's.
			Validator v = (Validator)Activator.CreateInstance(m_validatorType, m_strArrValParams);
			bValidate = v.Validate(httpRequest, validatingParams);

			TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - dtStart.Ticks);
			logger.Debug("Validator = {0} ExecutionTime = {1} Ms", ValidatorType, ts.TotalMilliseconds);

			return bValidate;
		}
	}
}
