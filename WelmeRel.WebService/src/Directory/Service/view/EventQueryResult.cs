/*
 * Carries one page of event query results back to a JSON-RPC caller: the events, a handle id, an
 * end-of-stream flag and a next-id watermark. Jayrock export goes through the Privitix serializer,
 * so the JSON keys come from the Serialize attributes.
 */
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Web;

namespace WelmeRel.Directory.Service.view
{
	/// <summary>
	/// Result of an event query.
	/// </summary>
	[Serialize]
	public class EventQueryResult:ViewBag, Jayrock.Json.Conversion.IJsonExportable
	{
		/// <summary>
		/// NextIDWatermark is not set here and stays 0 until a caller assigns it.
		/// </summary>
		public EventQueryResult(int iHandleID, List<WelmeRel.Online.Event.EventBag> events, bool bEOS)
		{
			this.HandleID = iHandleID;
			this.Events = events;
			this.EOS = bEOS;
		}

		int m_iHandleID;
		[Serialize("handleId")]
		public int HandleID
		{
			get
			{
				return this.m_iHandleID;
			}
			set
			{
				this.m_iHandleID = value;
			}
		}


		bool m_bEOS;
		[Serialize("eos")]
		public bool EOS
		{
			get
			{
				return this.m_bEOS;
			}
			set
			{
				this.m_bEOS = value;
			}
		}

        long m_lNextIDWatermark;
        [Serialize("nextIdWatermark")]
        public long NextIDWatermark
        {
            get
            {
                return this.m_lNextIDWatermark;
            }
            set
            {
                this.m_lNextIDWatermark = value;
            }
        }


        List<WelmeRel.Online.Event.EventBag> m_events;
        [Serialize]
        public List<WelmeRel.Online.Event.EventBag> Events
        {
            get
            {
                return this.m_events;
            }
            set
            {
                this.m_events = value;
            }
        }

        /// <summary>
        /// Jayrock calls this when writing the object; the context is ignored, and the fields come
        /// out under handleId, eos and nextIdWatermark.
        /// </summary>
        public void Export(Jayrock.Json.Conversion.ExportContext context, Jayrock.Json.JsonWriter writer)
        {
            Privitix.Serialization.Json.Serialize(this, writer);
        }

	}
}
