/*
 * Carries one user's track-recording settings as a serializable view bag: restart rules, the time,
 * SMS, distance, speed and direction filters, a motion flag, and a lower and upper bound for each
 * numeric setting. The settings are typed doubles and a bool. The bounds are untyped objects,
 * filled by name through SetProperty from whatever the settings store returns.
 */
using Privitix.Serialization;
using Privitix.Validation.Client;
using Privitix.Web;

namespace WelmeRel.Online.Directory.ViewBags
{
    [Serialize]
    public class TrackRecorderBag : ViewBag
    {
        [Serialize]
        [Number]
        public double RestartTime { get; set; }

        [Serialize]
        [Number]
        public double RestartDistance { get; set; }

        [Serialize]
        [Number]
        public double RestartInterval { get; set; }

        [Serialize]
        [Number]
        public double RestartIntervalOffset { get; set; }

        [Serialize]
        [Number]
        public double TimeFilter { get; set; }

        [Serialize]
        [Number]
        public double SmsTimeFilter { get; set; }

        [Serialize]
        [Number]
        public double DistanceFilter { get; set; }

        [Serialize]
        [Number]
        public double SpeedFilter { get; set; }

        [Serialize]
        public bool Motion { get; set; }

        [Serialize]
        [Number]
        public double DirectionFilter { get; set; }

        [Serialize]
        [Number]
        public double DirectionThreshold { get; set; }

        #region Boundaries 

        /// <summary>
        /// The bounds are typed object so that any value read from the settings store can be
        /// assigned through reflection without conversion. Each one stays null unless a setting
        /// with the same name is applied.
        /// </summary>
        [Serialize]
        public object MaxRestartTime { get; set; }

        [Serialize]
        public object MinRestartTime { get; set; }

        [Serialize]
        public object MaxRestartDistance { get; set; }

        [Serialize]
        public object MinRestartDistance { get; set; }

        [Serialize]
        public object MaxRestartInterval { get; set; }

        [Serialize]
        public object MinRestartInterval { get; set; }

        [Serialize]
        public object MaxTimeFilter { get; set; }

        [Serialize]
        public object MinTimeFilter { get; set; }

        [Serialize]
        public object MaxSmsTimeFilter { get; set; }

        [Serialize]
        public object MinSmsTimeFilter { get; set; }

        [Serialize]
        public object MaxDistanceFilter { get; set; }

        [Serialize]
        public object MinDistanceFilter { get; set; }

        [Serialize]
        public object MaxSpeedFilter { get; set; }

        [Serialize]
        public object MinSpeedFilter { get; set; }

        [Serialize]
        public object MaxDirectionFilter { get; set; }

        [Serialize]
        public object MinDirectionFilter { get; set; }

        [Serialize]
        public object MaxDirectionThreshold { get; set; }

        [Serialize]
        public object MinDirectionThreshold { get; set; }
        #endregion

        /// <summary>
        /// Writes a public instance property chosen by its exact, case-sensitive name, so a
        /// settings key such as MaxRestartTime lands on the property with that name.
        /// </summary>
        public void SetProperty(string strKey, object oValue)
        {
            System.Type type = this.GetType();
            System.Reflection.PropertyInfo piProperty = type.GetProperty(strKey, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            // Keys that match no property, and properties without a setter, are skipped silently
            // instead of raising an error.
            if (piProperty != null && piProperty.CanWrite == true)
                piProperty.SetValue(this, oValue, null);
        }
    }
}
