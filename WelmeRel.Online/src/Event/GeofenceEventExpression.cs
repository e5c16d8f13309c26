/*
 * Decides whether a tracked position is inside or outside any geofence carrying a configured tag,
 * according to the configured Action, and remembers between evaluations which geofence was last
 * matched. That memory travels through CustomState as the text form of the nested State class.
 * Evaluate parses it at the start, updates it from the current position and writes it back with
 * UpdateCustomState at the end. When a message has no valid position, the stored inside/outside
 * flag alone decides the result. Resolve reads the same stored geofence ID to fill template
 * variables, and export/import carry the tag as a context GUID reference plus the action.
 */
using System;
namespace WelmeRel.Online.Event {
    [Privitix.Reflection.Loadable(
        Description = "Expression evaluating geofence",
        Installable = true)]
    public class GeofenceEventExpression : EventExpression {
        /// <summary>
        /// ToString and Create are inverses: GeofenceID 17 with IsInside true becomes "17;True",
        /// which parses back to the same values. A null part becomes empty text, so a fresh state
        /// serializes as ";".
        /// </summary>
        class State {
            public int? GeofenceID;
            public bool? IsInside = null;
            
            public void Reset() {
                GeofenceID = null;
                IsInside = null;
            }
            
            public override string ToString() {
                return (GeofenceID.HasValue ? GeofenceID.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty)
                    + ";"
                    + (IsInside.HasValue ? IsInside.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty);
            }
            
            public static State Create(string customstate) {
                State state = new State();
                if (!string.IsNullOrEmpty(customstate)) {
                    // Parts that fail to parse are left null. "abc" yields neither ID nor flag,
                    // and text without ';' can yield at most an ID.
                    string[] content = customstate.Split(new char[] { ';' });

                    int intval;
                    if (int.TryParse(content[0], out intval)) {
                        state.GeofenceID = intval;
                    }

                    bool boolVal;
                    if (content.Length >= 2) {
                        if (bool.TryParse(content[1], out boolVal)) {
                            state.IsInside = boolVal;
                        }
                    }
                }
                return state;
            }
        }

        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Name and inside flag of the geofence matched by the latest Evaluate; both are cleared at
        /// the start of each Evaluate and read by SupportedVariables.
        /// </summary>
        private string m_strGeofenceName = "";
        private bool m_bIsInside = false;

        private System.Collections.Generic.List<Privitix.Text.TemplateVariable> m_listSupportedVariables = null;

        private WelmeRel.Online.Geofence.GeofenceCollection m_reader = new WelmeRel.Online.Geofence.GeofenceCollection();
        /// <summary>
        /// Cached result of IsGeofenceTagNotEmpty. It is null until first asked and then kept for
        /// the life of this instance.
        /// </summary>
        private bool? m_geofenceTagNotEmpty = null;

        /// <summary>
        /// Tag loaded lazily by TryGetGeofenceTag and reused afterwards.
        /// </summary>
        private WelmeRel.Online.Directory.GeofenceTag _tag = null;

        public GeofenceEventExpression() {
            // The DAO set here backs GeofenceTagID and Action through DAO_GEE.
            this.SetDaoObject(WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetGeofenceEventExpressionDAO());
        }

        public override String Name {
            get { return "Geofence Expression"; }
        }

        public int GeofenceTagID {
            get { return DAO_GEE.GeofenceTagID; }
            set { DAO_GEE.GeofenceTagID = value; }
        }

        public WelmeRel.Online.Geofence.GeofenceAction Action {
            get { return DAO_GEE.Action; }
            set { DAO_GEE.Action = value; }
        }

        /// <summary>
        /// The virtualpath to the user control needed to edit/show this subexpression
        /// </summary>
        public override string VirtualASCXFilePath {
            get { return "~/WebControls/EventExpressions/GeofenceExpressionControl.ascx"; }
        }

        public override bool Evaluate(WelmeRel.Online.Message.GateMessage currentGateMessage) {
            bool bResult = false;
            m_bIsInside = false;
            m_strGeofenceName = "";
            // Missing or empty CustomState gives a State with both fields null.
            State state = State.Create(CustomState);
            if (currentGateMessage.TrackPoint != null && currentGateMessage.TrackPoint.Valid)
            {
                Privitix.Geo.Position pos = currentGateMessage.TrackPoint.Position;
                // Looks up the geofences that carry the tag and contain the position, and takes
                // the first bag; a null bag is treated below as being outside every such geofence.
                WelmeRel.Online.Geofence.GeofenceBag gfb = Privitix.Collections.Enumerable.First<WelmeRel.Online.Geofence.GeofenceBag>(WelmeRel.Online.Geofence.GeofenceCache.GetGeofenceCache().FindByTag(pos, GeofenceTagID));

                // The flag is stored whatever the Action, so a later message without a valid
                // position can fall back on it.
                state.IsInside = gfb != null;

                if (gfb != null)
                {
                    m_strGeofenceName = gfb.Name;
                    m_bIsInside = true;
                    if (Action == WelmeRel.Online.Geofence.GeofenceAction.Inside)
                        bResult = true;
                    state.GeofenceID = gfb.ID;
                }
                else
                {
                    // Outside every geofence, with no event yet and Action Inside: the remembered
                    // geofence is dropped, so there is nothing stale to resolve.
                    if (this.Context.LastEvent == null && Action == WelmeRel.Online.Geofence.GeofenceAction.Inside)
                    {
                        state.Reset();
                    }
                }

                // For Action Outside, being inside now gives false. Being outside with a
                // remembered ID on a start expression gives true if there is no event or only a
                // pending one and that geofence still exists with the tag. If the geofence is gone
                // or has lost the tag, the memory is cleared and the result is whether the tag has
                // any geofence at all. Once an event is past pending, the result is simply true.
                if (Action == WelmeRel.Online.Geofence.GeofenceAction.Outside)
                {
                    if (m_bIsInside)
                    {
                        bResult = false;
                    }
                    else
                    {
                        if (state.GeofenceID.HasValue && !IsEndExpression)
                        {
                            if (Context.LastEvent == null || Context.LastEvent.IsStage(EventStage.Pending))
                            {
                                WelmeRel.Online.Geofence.GeofenceBag gfBag;
                                if (this.m_TryGetGeofenceFormState(out gfBag, GeofenceTagID, state))
                                {
                                    bResult = true;
                                }
                                else
                                {
                                    state.Reset();
                                    bResult = m_reader.GetGeofenceCount(GeofenceTagID) != 0;
                                }
                            }
                            else
                            {
                                bResult = true;
                            }
                        }
                        else
                        {
                            // Without a remembered geofence, or for the end expression, being
                            // outside counts only if the tag has at least one geofence, so an
                            // empty tag never fires Outside.
                            bResult = this.IsGeofenceTagNotEmpty();
                        }
                    }
                }
            }
            else
            {
                // No valid position: a start expression repeats the last known answer from
                // State.IsInside. With no stored flag, or for the end expression, the result stays
                // false.
                if (state.IsInside.HasValue && !IsEndExpression)
                {
                    if (Action == WelmeRel.Online.Geofence.GeofenceAction.Inside && state.IsInside.Value)
                    {
                        bResult = true;
                    }
                    else if (Action == WelmeRel.Online.Geofence.GeofenceAction.Outside && !state.IsInside.Value && this.IsGeofenceTagNotEmpty())
                    {
                        bResult = true;
                    }
                }
            }
            // The state is written back on both the valid-position and fallback paths, so it holds
            // the latest geofence or the reset.
            this.UpdateCustomState(state.ToString());

            return bResult;
        }

        /// <summary>
        /// Looks up the geofence remembered in state in the geofence cache and succeeds only if it
        /// still exists and still carries the given tag. If the ID is no longer in the cache, the
        /// state is reset and persisted at once, so Resolve calls also clear a vanished geofence. A
        /// geofence that exists but has lost the tag leaves the state untouched and returns false.
        /// </summary>
        private bool m_TryGetGeofenceFormState(out WelmeRel.Online.Geofence.GeofenceBag geofence, int iTagID, State state)
        {
            if (state == null) throw new ArgumentNullException("state");

            geofence = null;
            if (state.GeofenceID.HasValue)
            {
                WelmeRel.Online.Geofence.GeofenceBag gf = WelmeRel.Online.Geofence.GeofenceCache.GetGeofenceCache().GetByID(state.GeofenceID.Value);
                if (gf == null)
                {
                    state.Reset();
                    this.UpdateCustomState(state.ToString());
                }

                if (gf != null && gf.HasTag(iTagID))
                    geofence = gf;
            }
            return geofence != null;
        }
        /// <summary>
        /// Returns wether the tag list has an item.
        /// </summary>
        /// <returns></returns>
        private bool IsGeofenceTagNotEmpty()
        {
            if (!m_geofenceTagNotEmpty.HasValue)
            {
                // Counted once; later changes to GeofenceTagID or to the tag's geofences are not
                // read again by this instance.
                m_geofenceTagNotEmpty = m_reader.GetGeofenceCount(GeofenceTagID) > 0;
            }
            return m_geofenceTagNotEmpty.Value;
        }

        public override int GetHashCode()
        {
            // Example: Action Inside with tag 12 hashes the string "Inside12".
            string strCode = Action.ToString() + GeofenceTagID.ToString();
            return strCode.GetHashCode();
        }

        protected DAO.GeofenceEventExpressionDAOSQL DAO_GEE
        {
            // Typed view of the DAO object set in the constructor.
            get {return (DAO.GeofenceEventExpressionDAOSQL)DaoBaseObject;}
        }

        public override System.Collections.Generic.List<Privitix.Text.TemplateVariable> SupportedVariables
        {
            get
            {
                // The list is built once, on first access. The GF_ACTION_ entry, for example
                // GF_ACTION_OUTSIDE for Action Outside, is added only if m_bIsInside matched
                // Action at that moment, and later evaluations do not change the list.
                if (m_listSupportedVariables == null)
                {
                    m_listSupportedVariables = new System.Collections.Generic.List<Privitix.Text.TemplateVariable>();
               
                    m_listSupportedVariables.Add(new Privitix.Text.TemplateVariable("GEOFENCE_NAME", "", typeof(string), "The name of the Geofence.", "GF_ACTION_" + this.Action.ToString().ToUpperInvariant()));
                    m_listSupportedVariables.Add(new Privitix.Text.TemplateVariable("GEOFENCE_ID", "", typeof(int), "ID of the Geofence."));

                    if ((m_bIsInside && Action == WelmeRel.Online.Geofence.GeofenceAction.Inside) ||
                        (!m_bIsInside && Action == WelmeRel.Online.Geofence.GeofenceAction.Outside))
                    {
                        m_listSupportedVariables.Add(new Privitix.Text.TemplateVariable("GF_ACTION_" + this.Action.ToString().ToUpperInvariant(), "", typeof(string), string.Empty));
                    } 

                    m_listSupportedVariables.Add(new Privitix.Text.TemplateVariable("GEOFENCE_TAG_NAME", "", typeof(string), "The name of the Geofence tag."));
                    m_listSupportedVariables.Add(new Privitix.Text.TemplateVariable("GEOFENCE_TAG_DESCRIPTION", "", typeof(string), "The description of the Geofence tag."));
                    m_listSupportedVariables.Add(new Privitix.Text.TemplateVariable("GEOFENCE_TAG_ID", "", typeof(int), "The description of the Geofence tag."));
                }
                return m_listSupportedVariables;
            }
        }

        public override Privitix.Text.TemplateVariable Resolve(Privitix.Text.TemplateParser p, string strVariable)
        {
            // An end expression with no event to close resolves nothing.
            if (IsEndExpression && Context.LastEvent == null)
                return null;
            
            // Only keys present in SupportedVariables are resolved, matched case-insensitively;
            // anything else ends as null.
            Privitix.Text.TemplateVariable var =  this.SupportedVariables.Find(
                delegate(Privitix.Text.TemplateVariable templateVar)
                {
                    return templateVar.Key.Equals(strVariable, StringComparison.InvariantCultureIgnoreCase);
                }
            );
            
            if (var != null && strVariable.Equals("GEOFENCE_NAME",System.StringComparison.InvariantCultureIgnoreCase) )
            {
                WelmeRel.Online.Geofence.GeofenceBag gfBag;
                // Geofence values come from the ID that the last Evaluate stored in CustomState,
                // not from the current message. If the lookup fails, the placeholder from
                // SupportedVariables is kept, and its empty value makes it drop out at the end.
                if (m_TryGetGeofenceFormState(out gfBag,GeofenceTagID,State.Create(CustomState)))
                {
                    var = new Privitix.Text.TemplateVariable(strVariable, gfBag.Name, typeof(string));
                }
            }
            else if (var != null && strVariable.Equals("GEOFENCE_ID", System.StringComparison.InvariantCultureIgnoreCase))
            {
                WelmeRel.Online.Geofence.GeofenceBag gfBag;
                if (m_TryGetGeofenceFormState(out gfBag, GeofenceTagID, State.Create(CustomState)))
                {
                    var = new Privitix.Text.TemplateVariable(strVariable, gfBag.ID);
                }
            }
            else if (var != null && strVariable.StartsWith("GF_ACTION_", System.StringComparison.InvariantCultureIgnoreCase))
            {
                WelmeRel.Online.Geofence.GeofenceBag gfBag;
                // GF_ACTION_ resolves to the remembered geofence's name under the key for the
                // current Action.
                if (m_TryGetGeofenceFormState(out gfBag, GeofenceTagID, State.Create(CustomState)))
                {
                    var = new Privitix.Text.TemplateVariable("GF_ACTION_" + this.Action.ToString().ToUpperInvariant(), gfBag.Name, typeof(string), string.Empty);
                }
            }
            else if (var != null && strVariable.Equals("GEOFENCE_TAG_NAME", System.StringComparison.InvariantCultureIgnoreCase))
            {
                WelmeRel.Online.Directory.GeofenceTag tag;
                // Tag values come from a tag that is loaded once and then cached.
                if (this.TryGetGeofenceTag(out tag))
                {
                    var = new Privitix.Text.TemplateVariable(strVariable, tag.Name, typeof(string));
                }
            }
            else if (var != null && strVariable.Equals("GEOFENCE_TAG_DESCRIPTION", System.StringComparison.InvariantCultureIgnoreCase))
            {
                WelmeRel.Online.Directory.GeofenceTag tag;
                if (this.TryGetGeofenceTag(out tag))
                {
                    var = new Privitix.Text.TemplateVariable(strVariable, tag.Description, typeof(string));
                }
            }
            else if (var != null && strVariable.Equals("GEOFENCE_TAG_ID", System.StringComparison.InvariantCultureIgnoreCase))
            {
                WelmeRel.Online.Directory.GeofenceTag tag;
                if (this.TryGetGeofenceTag(out tag))
                {
                    var = new Privitix.Text.TemplateVariable(strVariable, tag.ID);
                }
            }

            // Entries with a null or empty value, including placeholders that were never resolved,
            // are reported as unresolved by returning null.
            return (var != null && !string.IsNullOrEmpty(var.Value)) ? var : null;
        }

        /// <summary>
        /// Try to retrieve the geofence tag.
        /// </summary>
        /// <returns>True, on success</returns>
        private bool TryGetGeofenceTag(out WelmeRel.Online.Directory.GeofenceTag tag)
        {
            // Load errors are swallowed and _tag stays null, so the next call tries again; a
            // successful load is reused for the life of this instance.
            if (this._tag == null)
            {
                try
                {
                    WelmeRel.Online.Directory.GeofenceTagWriter writer = new Directory.GeofenceTagWriter();
                    writer.LoadByID(GeofenceTagID);

                    _tag = writer.ToTag();
                }
                catch
                {
                    //Do nothing
                }
            }

            tag = _tag;

            return tag != null;
        }

        /// <summary>
        /// Perform the data export for this expression
        /// </summary>
        /// <param name="writer">a stream set to the node of this expression</param>
        /// <param name="context">export context</param>
        public override void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);

            // The tag is exported as a GUID reference obtained from the export context rather than
            // as a raw ID.
            Guid g = context.GetGuid(this.GeofenceTagID, typeof(WelmeRel.Online.Directory.GeofenceTagWriter).FullName);
            writer.WriteValue("GeofenceTagIDRef", g);

            writer.WriteValue("Action", this.Action);
        }

        /// <summary>
        /// Perform the data import ofr this expression
        /// </summary>
        /// <param name="node">the node of this expression</param>
        /// <param name="context">import context</param>
        public override void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);

            // Mirrors the export: the GUID reference is turned back into a tag object through the
            // import context, and that object's ID becomes GeofenceTagID.
            WelmeRel.Online.Directory.GeofenceTagWriter item = (WelmeRel.Online.Directory.GeofenceTagWriter)context.GetRef(new Guid(node.ReadValue<string>("GeofenceTagIDRef")),true);
            GeofenceTagID = item.ID;

            Action = node.ReadValue<WelmeRel.Online.Geofence.GeofenceAction>("Action");
        }
    }
}
