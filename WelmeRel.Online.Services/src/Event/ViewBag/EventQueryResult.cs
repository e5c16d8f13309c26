/*
 * Holds one page of event query results: the handle ID, end-of-stream flag, ID watermark, events
 * and their arguments keyed by event ID. The same [Serialize] names are used both by Privitix
 * serialization and, through Export, by Jayrock JSON output.
 */
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Functional.Linq;
using Privitix.Serialization;

namespace WelmeRel.Online.Services.Event.ViewBag
{
  [Serialize]
  public class EventQueryResult : Privitix.Web.ViewBag, Jayrock.Json.Conversion.IJsonExportable
  {
    /// <summary>
    /// NextIDWatermark isn't set here. It stays 0 unless a caller assigns it, as GetOpenEventsChunk
    /// does.
    /// </summary>
    public EventQueryResult(int iHandleID, List<WelmeRel.Online.Event.EventBag> events, bool bEOS, Dictionary<long, List<WelmeRel.Online.Event.EventArgument>> dictArguments)
    {
      HandleID = iHandleID;
      Events = events;
      EOS = bEOS;
      Arguments = dictArguments;
    }

    [Serialize("handleId")]
    public int HandleID
    {
      get;
      set;
    }

    [Serialize("eos")]
    public bool EOS
    {
      get;
      set;
    }

    [Serialize("nextIdWatermark")]
    public long NextIDWatermark { get; set; }

    [Serialize]
    public List<WelmeRel.Online.Event.EventBag> Events { get; set; }

    [Serialize]
    public Dictionary<long, List<WelmeRel.Online.Event.EventArgument>> Arguments { get; set; }

    /// <summary>
    /// Delegates to the Privitix serializer, so Jayrock output uses the [Serialize] names such as
    /// "handleId", "eos" and "nextIdWatermark".
    /// </summary>
    public void Export(Jayrock.Json.Conversion.ExportContext context, Jayrock.Json.JsonWriter writer)
    {
      Privitix.Serialization.Json.Serialize(this, writer);
    }

  }
}
