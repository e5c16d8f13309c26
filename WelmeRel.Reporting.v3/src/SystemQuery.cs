/*
 * Builds the built-in reporting queries as SQL text and passes each one, together with a fixed
 * GUID, to a QueryWriter when the component is installed or upgraded. Install and Upgrade both
 * turn the loadable type's old and new version strings into Version values and call
 * InstallSystemQueries. That method does its work only when the runtime type is exactly
 * SystemQuery. Which definitions are written depends on the old version alone. Locations is
 * written for old versions up to 4.0.0.1013; for old versions below 4.0.0.5198, existing queries
 * get a template update and the remaining queries are then written in a fixed order. Most queries
 * are filtered by an [ApplicationID] placeholder whose name matches their parameter.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using NLog;
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3
{
    [Loadable(Installable = true)]

    public class SystemQuery : Query
    {

        /// <summary>
        /// Fixed identifiers that go to QueryWriter alongside a query; where a query name is
        /// handled both by the UpdateTemplate pass and by a new Update below, the same GUID is used
        /// for both calls.
        /// </summary>
        static readonly Guid GUID_GEOFENCE = new Guid("{1CDFDAFB-E3D0-43fc-93D1-46685EAA46B8}");

        static readonly Guid GUID_TAGS = new Guid("{068F47B9-5513-4d64-A15B-B1BE57D50DB9}");
        static readonly Guid GUID_TAGUSERS = new Guid("{9C9FBF6B-491A-4f44-A978-3C3BDA1DB752}");

        static readonly Guid GUID_APPLICATIONS = new Guid("{606A00F4-97DD-4dbc-A3C3-98D54F69AF2F}");

        static readonly Guid GUID_USERS = new Guid("{40135C56-CCE4-447d-8FC7-B7EE52E1DBE6}");
        static readonly Guid GUID_EVENTRULES = new Guid("{A9D9E67A-0E78-4bff-9754-498EFE8D96E0}");
        /// <summary>
        /// Goes with the only query here that is built from two query texts.
        /// </summary>
        static readonly Guid GUID_CURRENT_SIGNALS = new Guid("{B12781F1-7DC2-433b-8832-FEB926A931FD}");
        static readonly Guid GUID_DRIVERS = new Guid("{32C509FA-9DE3-4d6e-B279-4457CBABDE3D}");
        static readonly Guid GUID_GEOFENCETAGS = new Guid("{24360DC6-B72F-4431-8136-F8ED84D4CF2D}");
        static readonly Guid GUID_TAGGEOFENCES = new Guid("{FDBFDBE7-E212-4912-8D68-04B2AA25C918}");
        static readonly Guid GUID_LOCATIONS = new Guid("{E639A1A9-ADD5-44B4-A786-A82FF1E749EA}");
        static readonly Guid GUID_CUSTOM_FIELDS = new Guid("{EE257D02-5AF5-4271-B37B-1E2D4E2FDB85}");
        static readonly Guid GUID_ACCUMULATOR_TYPES = new Guid("{87EE9BE4-901A-49E0-BCCA-7424417BC1A3}");
        static readonly Guid GUID_NOTES = new Guid("{63069F92-CEEC-4531-8A8B-241289886B75}");

        /// <summary>
        /// One static logger for the class; only the Info call that records the version step writes
        /// to it.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();


        public SystemQuery()
        {

        }
        /// <summary>
        /// Chains to the six-argument constructor with ID -1, no parameters, bInternal false and no
        /// BOItemIDField.
        /// </summary>
        public SystemQuery(String strName, QueryTexts queryText)
            : this(-1, strName, queryText, null, false, null)
        {
        }

        /// <summary>
        /// Same as the previous overload, but keeps the given BOItemIDField.
        /// </summary>
        public SystemQuery(string strName, QueryTexts queryText, BOItemIDField boItemReference)
            : this(-1, strName, queryText, null, false, boItemReference)
        {
        }

        /// <summary>
        /// Passes null as the second base argument, so every SystemQuery built through these
        /// constructors reaches the base with that argument null.
        /// </summary>
        public SystemQuery(int iID, String strName, QueryTexts queryText, IEnumerable<ReportSqlParameter> param, bool bInternal)
            : base(iID, null, strName, queryText, param, bInternal, null)
        {
        }

        public SystemQuery(int iID, String strName, QueryTexts queryText, IEnumerable<ReportSqlParameter> param, bool bInternal, BOItemIDField boItemRef)
            : base(iID, null, strName, queryText, param, bInternal, boItemRef)
        {
        }

        /// <summary>
        /// Installs a set of system queries
        /// </summary>
        /// <param name="loadableType">Contains version different information</param>
        public override void Install(Privitix.Reflection.LoadableType loadableType)
        {
            // Create system queries
            InstallSystemQueries(new Version(loadableType.OldVersion), new Version(loadableType.Version));
        }

        /// <summary>
        /// Does the same as Install, so an upgrade reruns the version-gated steps based on
        /// loadableType.OldVersion; the Version constructor throws if either string is null or
        /// malformed, and in that case no query is written.
        /// </summary>
        public override void Upgrade(Privitix.Reflection.LoadableType loadableType)
        {
            // Create system queries
            InstallSystemQueries(new Version(loadableType.OldVersion), new Version(loadableType.Version));
        }

        /// <summary>
        /// Virtual so a derived type can supply its own steps; newVersion is used only in the log
        /// line, so the blocks that run depend on oldVersion alone.
        /// </summary>
        protected virtual void InstallSystemQueries(Version oldVersion, Version newVersion)
        {
            // Exact type comparison rather than an is check: a subclass that inherits Install or
            // Upgrade without overriding this method reaches this point and writes nothing.
            if (this.GetType().Equals(typeof(SystemQuery)))
            {
                m_nlog.Info("Upgrade/Install {0} --> {1}", oldVersion, newVersion);
                // Inclusive bound: an old version of 4.0.0.1013 still writes Locations, while
                // 4.0.0.1014 does not; an old version such as 4.0.0.1000 also passes the next
                // check, so both blocks run in order.
                if (oldVersion <= new Version("4.0.0.1013"))
                {
                    SystemQuery locations = new SystemQuery(
                       -1,
                       "Locations",
                       new QueryTexts("SELECT l.location_id AS LocationID, l.lon AS Longitude, l.lat AS Latitude, l.address AS Address, " +
                           "l.point_of_interest AS POIName, l.description AS Description, l.location_category_id AS CategoryID FROM location l"),
                       new QueryReportSqlParameter[0],
                       false);

                    QueryWriter locationsWriter = new QueryWriter(locations, GUID_LOCATIONS);
                    // The writer was built from a query named Locations, and its own Name is
                    // changed before Update is called.
                    locationsWriter.Name = "JobLocations";
                    locationsWriter.Update();
                }

                // Strict bound: an old version of 4.0.0.5198 skips this whole block, while
                // 4.0.0.5197 runs it. Inside, TagUsers is written first, then existing queries get
                // UpdateTemplate, then the remaining queries are written with Update.
                if (oldVersion < new Version("4.0.0.5198"))
                {
                    // Joins tags to their users through tag_users and keeps only user tags of the
                    // selected application; no BOItemIDField is given.
                    SystemQuery tagUsers = new SystemQuery(-1, "TagUsers",
                        new QueryTexts("SELECT tu.user_id AS UserID, t.tag_id AS TagID, t.tag_name AS Name, t.tag_description AS Description FROM tag t JOIN tag_users tu ON tu.tag_id = t.tag_id WHERE bo_type = 'Privitix.Directory.UserTagWriter' AND t.application_id = [ApplicationID]"),
                        new QueryReportSqlParameter[] { new QueryReportSqlParameter("ApplicationID", false, typeof(System.Int32), "Applications", "Name", "ApplicationID") },
                        false, null);
                    // Written before the UpdateTemplate pass below, so if the reader returns this
                    // query there, the TagUsers case applies to it as well.
                    new QueryWriter(tagUsers, GUID_TAGUSERS).Update();

                    // Walks every query the reader returns and, on an exact name match, calls
                    // UpdateTemplate with that name's GUID. Unlisted names are left alone, and
                    // there is no early exit, so several queries sharing a name are each updated.
                    foreach (Query q in new QueryReader().GetAll())
                    {
                        switch (q.Name)
                        {
                            case "Applications":
                                new QueryWriter(q, GUID_APPLICATIONS).UpdateTemplate();
                                break;
                            case "Users":
                                new QueryWriter(q, GUID_USERS).UpdateTemplate();
                                break;
                            case "TagUsers":
                                new QueryWriter(q, GUID_TAGUSERS).UpdateTemplate();
                                break;
                            case "Geofences":
                                new QueryWriter(q, GUID_GEOFENCE).UpdateTemplate();
                                break;
                        }
                    }
                    // Geofences
                    SystemQuery geofences = new SystemQuery(
                        -1,
                        "Geofences",
                        new QueryTexts("SELECT geofence_name AS Name, geofence_description AS Description, geofence_id AS GeofenceID FROM geofence WHERE application_id = [ApplicationID]"),
                        new QueryReportSqlParameter[] { new QueryReportSqlParameter("ApplicationID", false, typeof(System.Int32), "Applications", "Name", "ApplicationID") },
                        false,
                        new BOItemIDField()
                            {
                                FieldAlias = "GeofenceID",
                                IDColumnName = "geofence_id",
                                BaseTableName = "geofence"
                            });
                    // Geofences and most queries below carry a BOItemIDField that names the row
                    // ID's alias, column and base table; the alias matches the SELECT, here
                    // GeofenceID taken from geofence_id.
                    new QueryWriter(geofences, GUID_GEOFENCE).Update();

                    //Tags (custom)

                    SystemQuery tags = new SystemQuery(
                        -1,
                        "Tags",
                        new QueryTexts("SELECT t.tag_id AS TagID, t.tag_name AS Name, t.tag_description AS Description FROM tag t " +
                            "WHERE t.bo_type = 'Privitix.Directory.UserTagWriter' AND t.application_id = [ApplicationID] AND (t.role_tag_kind = 0 OR t.role_tag_kind IS NULL)"),
                        new QueryReportSqlParameter[] { new QueryReportSqlParameter("ApplicationID", false, typeof(System.Int32), "Applications", "Name", "ApplicationID") },
                        false,
                        new BOItemIDField()
                        {
                            FieldAlias = "TagID",
                            IDColumnName = "tag_id",
                            BaseTableName = "tag"
                        });
                    // Tags keeps only user tags whose role_tag_kind is 0 or NULL, so tags of any
                    // other kind are left out.
                    new QueryWriter(tags, GUID_TAGS).Update();

                    // Takes no parameters (null) and is marked internal. It lists only
                    // applications that have a template row that is neither readonly nor partial,
                    // matched on object_id and on object_type against bo_type.
                    SystemQuery applications = new SystemQuery(-1, "Applications", new QueryTexts("SELECT a.application_id AS ApplicationID, a.name as Name, a.description as Description FROM applications a JOIN template t ON t.object_id = a.application_id AND t.object_type = a.bo_type WHERE t.readonly = 0 AND t.partial = 0"), null, true,
                         new BOItemIDField()
                         {
                             FieldAlias = "ApplicationID",
                             IDColumnName = "application_id",
                             BaseTableName = "applications"
                         });
                   new QueryWriter(applications, GUID_APPLICATIONS).Update();

                    // Joins tags of the geofence tag writer type to tag_geofences, so a tag linked
                    // to three geofences yields three rows; the tab only separates the two
                    // concatenated SQL pieces.
                    SystemQuery geoFenceTags = new SystemQuery(-1, "GeofenceTags", new QueryTexts("SELECT tag.tag_id AS TagID, tag_name AS TagName, tag_geofences.geofence_id as GeofenceID, application_id as ApplicationID FROM tag INNER JOIN tag_geofences ON tag_geofences.tag_id = tag.tag_id WHERE bo_type='WelmeRel.Online.Directory.GeofenceTagWriter'" +
                                    "\tAND application_id = [ApplicationID]"), new QueryReportSqlParameter[] { new QueryReportSqlParameter("ApplicationID", false, typeof(System.Int32), "Applications", "Name", "ApplicationID") }, false,
                         new BOItemIDField()
                         {
                             FieldAlias = "TagID",
                             IDColumnName = "tag_id",
                             BaseTableName = "tag"
                         });
                    new QueryWriter(geoFenceTags, GUID_GEOFENCETAGS).Update();



                    // The only query here that takes a period parameter instead of ApplicationID.
                    // It keeps driver tracks whose sampling span overlaps the period: a track from
                    // 08:00 to 10:00 is kept for a 09:00–12:00 period, while one ending at 07:00
                    // is not.
                    SystemQuery drivers = new SystemQuery(-1, "Drivers", new QueryTexts("SELECT parent_owner_id AS VehicleUserID, users_vehicle.name AS VehicleName, users_vehicle.description AS VehicleDescription, owner_id AS DriverUserID, users_driver.name AS DriverName, users_driver.description AS DriverDescription, min_time_stamp AS SamplingStart, max_time_stamp AS SamplingEnd FROM track_info " +
                                    "JOIN users as users_driver ON users_driver.user_id = track_info.owner_id " +
                                    "JOIN users as users_vehicle ON users_vehicle.user_id = track_info.parent_owner_id " +
                                    "WHERE track_category_id = '_driver' AND max_time_stamp >= [PeriodStart] AND min_time_stamp <= [PeriodEnd]"), new ReportSqlParameter[] { new PeriodReportSqlParameter() }, false, null);
                    new QueryWriter(drivers, GUID_DRIVERS).Update();

                    // Joins each evaluator to its template and drops hidden or deleted rows,
                    // counting NULL in either flag as not set; the template GUID comes back in the
                    // GUID column.
                    SystemQuery eventRules = new SystemQuery(-1, "EventRules", new QueryTexts("SELECT gate_event_expression_evaluator_id AS EventRuleID, Name, Description, t.template_guid AS GUID FROM gate_event_expression_evaluator e JOIN template t ON t.object_id = e.gate_event_expression_evaluator_id AND t.object_type = 'WelmeRel.Online.Event.EventExpressionEvaluatorWriter' " +
                                   "AND (t.hidden IS NULL OR t.hidden = 0) AND (e.deleted IS NULL OR e.deleted = 0) WHERE application_id = [ApplicationID]"), new QueryReportSqlParameter[] { new QueryReportSqlParameter("ApplicationID", false, typeof(System.Int32), "Applications", "Name", "ApplicationID") }, false,
                        new BOItemIDField()
                        {
                            FieldAlias = "EventRuleID",
                            IDColumnName = "gate_event_expression_evaluator_id",
                            BaseTableName = "gate_event_expression_evaluator"
                        });
                    new QueryWriter(eventRules, GUID_EVENTRULES).Update();

                    // The LEFT JOIN keeps template items that have no stored value; for those, the
                    // CASE returns the item's default_value and ObjectID is NULL. DISTINCT removes
                    // duplicate rows produced by the joins.
                    string customFieldQuery = "SELECT DISTINCT "
                        + " di.field_label AS Name, "
                        + " CASE WHEN v.custom_field_value_id IS NULL THEN ti.default_value ELSE v.value END AS Value, "
                        + " d.namespace AS Namespace, "
                        + " v.object_id AS ObjectID"
                        + " FROM custom_field_designer d "
                        + " JOIN custom_field_designer_item di ON di.designer_id = d.designer_id "
                        + " JOIN custom_field_template t ON t.designer_id = d.designer_id "
                        + " JOIN custom_field_template_item ti ON ti.template_id = t.template_id AND ti.designer_item_id = di.designer_item_id "
                        + " LEFT JOIN custom_field_value v ON v.template_item_id = ti.template_item_id"
                        +" WHERE d.application_id = [ApplicationID]";
                    SystemQuery customFields = new SystemQuery(-1, "CustomFields", 
                         new QueryTexts(customFieldQuery),
                        new QueryReportSqlParameter[] { new QueryReportSqlParameter("ApplicationID", false, typeof(System.Int32), "Applications", "Name", "ApplicationID") },
                        false);

                    new QueryWriter(customFields, GUID_CUSTOM_FIELDS).Update();

                    // Matches accumulator types of application 0 as well as the selected one, so
                    // with ApplicationID 7 the rows of applications 0 and 7 are returned; the
                    // query is marked internal.
                    string queryText = "SELECT accumulator_type_id AS AccumulatorTypeID, name as Name FROM accumulator_type at WHERE at.application_id = 0 OR at.application_id = [ApplicationID]";
                    SystemQuery accumulatorTypes = new SystemQuery(-1, "AccumulatorTypes", new QueryTexts(queryText),
                        new QueryReportSqlParameter[] { new QueryReportSqlParameter("ApplicationID", false, typeof(System.Int32), "Applications", "Name", "ApplicationID") },
                        true, new BOItemIDField()
                        {
                            FieldAlias = "AccumulatorTypeID",
                            IDColumnName = "accumulator_type_id",
                            BaseTableName = "accumulator_type"
                        });
                    new QueryWriter(accumulatorTypes, GUID_ACCUMULATOR_TYPES).Update();
                    if (oldVersion > new Version("0.0.0.0"))
                    {
                        // The reader's results are copied into a list before the loop. The first
                        // SystemQuery named AccumulatorTypes gets UpdateTemplate(true) and the
                        // loop stops, so any later query with that name is not updated.
                        foreach (SystemQuery systemQuery in new List<SystemQuery>(new QueryReader().GetAll<SystemQuery>()))
                        {
                            if (systemQuery.Name == "AccumulatorTypes")
                            {
                                new QueryWriter(systemQuery, GUID_ACCUMULATOR_TYPES).UpdateTemplate(true);
                                break;
                            }
                        }
                    }
                    
                    // Picks the first non-null of data_bool, data_double and data_text; the
                    // trailing comma and space let it fill the {0} slot ahead of the time_stamp
                    // column.
                    string signalValue =
                                   "CASE WHEN gmr.data_bool IS NOT NULL THEN gmr.data_bool "
                                   +"WHEN gmr.data_double IS NOT NULL THEN gmr.data_double "
                                   +"WHEN gmr.data_text IS NOT NULL THEN gmr.data_text END AS Value, ";
                    // Makes the same choice, but converts each branch to NVARCHAR(MAX), so Value
                    // has one text type whichever column held the data.
                    string signalValueAsText =
                                   "CASE WHEN gmr.data_bool IS NOT NULL THEN CONVERT(NVARCHAR(MAX), gmr.data_bool) "
                                   +"WHEN gmr.data_double IS NOT NULL THEN CONVERT(NVARCHAR(MAX), gmr.data_double) "
                                   +"WHEN gmr.data_text IS NOT NULL THEN CONVERT(NVARCHAR(MAX), gmr.data_text) "
                                   +"END AS Value, ";

                    // {0} is the only brace pair in the text, so String.Format only inserts the
                    // value expression. The subquery keeps users who belong to any group of the
                    // selected application.
                    string commands =
                                   "SELECT mf.name as ValueName, {0} gmr.time_stamp as Time, gmr.user_id AS UserID "
                                   +"FROM gate_record_latest_v2 gmr "
                                   +"INNER JOIN msg_field mf ON mf.msg_field_id = gmr.msg_field_id "
                                   +"WHERE gmr.user_id IN (SELECT DISTINCT user_id FROM user_groups ug JOIN groups g ON g.group_id = ug.group_id WHERE g.application_id = "
                                   +"[ApplicationID]) ";
                    string queryTextWithValue = String.Format(commands, signalValue);
                    string queryTextWithValueAsText = String.Format(commands, signalValueAsText);
                    // The raw-value text is passed first and the text-converted one second.
                    SystemQuery currentSignals = new SystemQuery(-1, "CurrentSignals",
                        new QueryTexts(queryTextWithValue, queryTextWithValueAsText),
                        new QueryReportSqlParameter[] { new QueryReportSqlParameter("ApplicationID", false, typeof(System.Int32), "Applications", "Name", "ApplicationID")},
                        false);
                    new QueryWriter(currentSignals, GUID_CURRENT_SIGNALS).Update();

                    // Keeps only active users in groups of the selected application; DISTINCT
                    // stops a user who is in two such groups from appearing twice.
                    SystemQuery users = new SystemQuery(-1, "Users",
                        new QueryTexts("SELECT DISTINCT "
+"u.user_id AS UserID, "
+"u.username as Username, "
+"u.name as Name, "
+"u.description as Description, "
+"u.Surname as Surname, "
+"email as Email, driver_id as IButton "
+"FROM users u JOIN user_groups ug ON u.user_id = ug.user_id JOIN groups g ON g.group_id = ug.group_id AND g.application_id = [ApplicationID] AND u.active = 1"),
                        new QueryReportSqlParameter[] { new QueryReportSqlParameter("ApplicationID", false, typeof(System.Int32), "Applications", "Name", "ApplicationID") },
                        false,
                         new BOItemIDField()
                        {
                            FieldAlias = "UserID",
                            IDColumnName = "user_id",
                            BaseTableName = "users"
                        });
                    new QueryWriter(users, GUID_USERS).Update();

                    // Keeps only notes whose deleted flag is exactly 0, so unlike EventRules a
                    // NULL flag is dropped; a note with several note_text rows yields one row per
                    // text.
                    SystemQuery notes = new SystemQuery(
                        -1,
                        "Notes",
                        new QueryTexts("SELECT n.note_id AS NoteID, n.application_id AS ApplicationID, nt.user_id AS UserID, n.note_subject AS Subject, nt.note_text AS Text, nt.note_timestamp AS Timestamp FROM Note AS n JOIN note_text AS nt ON n.note_id = nt.note_id WHERE n.deleted = 0 and n.application_id = [ApplicationID];"),
                        new QueryReportSqlParameter[] { new QueryReportSqlParameter("ApplicationID", false, typeof(System.Int32), "Applications", "Name", "ApplicationID") },
                        false,
                        new BOItemIDField()
                        {
                            FieldAlias = "NoteID",
                            IDColumnName = "note_id",
                            BaseTableName = "note"
                        });
                    new QueryWriter(notes, GUID_NOTES).Update();



                }


            }
        }


    }
}
