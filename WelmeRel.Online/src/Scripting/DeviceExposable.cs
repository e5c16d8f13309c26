/*
 * Describes a device to scripts by id, IMEI and phone number, all settable properties. The phone
 * number is kept as its raw string, or null when the MSISDN is empty.
 */
using Jint.Native;
using Privitix.Geo;
using Privitix.Message;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// <para>Instance Properties:</para>
    /// <para>id: number</para>
    /// <para>imei: string</para>
    /// </summary>
    [EditorDescription("Instance Properties:\r\nid: number\r\nimei: string\r\n")]
    public class DeviceExposable : Exposable
    {
        private IGlobal _global;

        /// <summary>
        /// Callers without a known phone number chain here with MSISDN.Empty, which leaves msisdn
        /// null.
        /// </summary>
        public DeviceExposable(int id, string imei, IGlobal global)
            :this(id, imei, MSISDN.Empty, global)
        {
        }

        public DeviceExposable(int id, string imei, MSISDN msisdn, IGlobal global)
        {
            this._global = global;
            this.id = id;
            this.imei = imei;
            // An empty MSISDN maps to null rather than its raw value, so scripts and the JSON
            // output see a missing number as null.
            this.msisdn = msisdn.IsEmpty() ? null : msisdn.Raw;
        }

        /// <summary>
        /// id of the current device
        /// </summary>
        [CustomEditorInputElement(EditorInputElement.None)]
        [EditorDescription("id of the current device")]
        public int id { get; set; }

        /// <summary>
        /// IMEI
        /// </summary>
        [CustomEditorInputElement(EditorInputElement.Input)]
        [EditorDescription("IMEI")]
        public string imei { get; set; }

        /// <summary>
        /// Phone number
        /// </summary>
        [CustomEditorInputElement(EditorInputElement.Input)]
        [EditorDescription("Phone number")]
        public string msisdn { get; set; }
    }
}
