/*
 * Holds track recorder settings as doubles, with a Min and Max bound for every numeric setting
 * except RestartIntervalOffset; all of these are marked for Privitix serialization. SetProperty
 * lets a caller assign any public instance property by its name through reflection.
 */
using System;
using System.Web;
using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Admin.Service.ViewBags
{
	[SerializeAttribute]
	public class TrackRecorderBag : ViewBag
    {
		[Privitix.Serialization.SerializeAttribute]
		[Privitix.Validation.Client.NumberAttribute()]
		public double RestartTime {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		[Privitix.Validation.Client.NumberAttribute()]
		public double RestartDistance {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		[Privitix.Validation.Client.NumberAttribute()]
		public double RestartInterval {get; set;}
		
		/// <summary>
		/// RestartIntervalOffset is the one numeric setting that has no MinRestartIntervalOffset or
		/// MaxRestartIntervalOffset pair below.
		/// </summary>
		[Privitix.Validation.Client.NumberAttribute()]
		[Privitix.Serialization.SerializeAttribute]
		public double RestartIntervalOffset {get; set;}
		
		[Privitix.Validation.Client.NumberAttribute()]
		[Privitix.Serialization.SerializeAttribute]
		public double TimeFilter {get; set;}
		
		[Privitix.Validation.Client.NumberAttribute()]
		[Privitix.Serialization.SerializeAttribute]
		public double SmsTimeFilter {get; set;}
		
		[Privitix.Validation.Client.NumberAttribute()]
		[Privitix.Serialization.SerializeAttribute]
		public double DistanceFilter {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		[Privitix.Validation.Client.NumberAttribute()]
		public double SpeedFilter {get; set;}
		
		/// <summary>
		/// Motion is the only bool here, and the only setting without a Number validation
		/// attribute.
		/// </summary>
		[Privitix.Serialization.SerializeAttribute]
		public bool Motion {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		[Privitix.Validation.Client.NumberAttribute()]
		public double DirectionFilter {get; set;}
		
		[Privitix.Validation.Client.NumberAttribute()]
		[Privitix.Serialization.SerializeAttribute]
		public double DirectionThreshold {get; set;}

		/// <summary>
		/// The Min and Max bounds are typed object, so they can hold values of any type or null,
		/// and nothing in this class checks a setting against its bounds.
		/// </summary>
		[Privitix.Serialization.SerializeAttribute]
		public object MaxRestartTime {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MinRestartTime {get; set;}

		[Privitix.Serialization.SerializeAttribute]
		public object MaxRestartDistance {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MinRestartDistance {get; set;}

		[Privitix.Serialization.SerializeAttribute]
		public object MaxRestartInterval {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MinRestartInterval {get; set;}

		[Privitix.Serialization.SerializeAttribute]
		public object MaxTimeFilter {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MinTimeFilter {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MaxSmsTimeFilter {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MinSmsTimeFilter {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MaxDistanceFilter {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MinDistanceFilter {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MaxSpeedFilter {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MinSpeedFilter {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MaxDirectionFilter {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MinDirectionFilter {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MaxDirectionThreshold {get; set;}
		
		[Privitix.Serialization.SerializeAttribute]
		public object MinDirectionThreshold {get; set;}

        /// <summary>
        /// Lets callers fill settings from key and value pairs, for example
        /// SetProperty("TimeFilter", 5.0) sets TimeFilter to 5. The name match is case-sensitive,
        /// so "timefilter" matches nothing and the call does nothing.
        /// </summary>
        public void SetProperty(string strKey, object oValue)
        {
            // GetType gives the runtime type, so properties of a derived bag are found as well.
            Type t = GetType();
            System.Reflection.PropertyInfo prop = t.GetProperty(strKey, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            // Unknown names and read-only properties are skipped without an error. A value whose
            // type does not fit the property, such as the string "5" for a double, makes SetValue
            // throw instead.
            if (prop != null && prop.CanWrite) {
                prop.SetValue(this, oValue, null);
            }
        }
    }
}
