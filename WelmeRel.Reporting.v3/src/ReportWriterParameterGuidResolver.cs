/*
 * Rewrites the parameters of one imported report when a guid they refer to becomes resolvable.
 * Resolve finds the archived object for RequiredGuid, loads it by its type and ID, and finds the
 * report through the template with guid AskerGuid. Generic parameters holding that guid are
 * replaced by the object's ID; in array parameters the guid's pairs are removed and the ID is
 * added. The report is then saved. Resolve returns false only when the object does not load; it
 * also returns true when the template no longer exists.
 */
using System;
using System.Collections.Generic;
using Privitix.Archiving;
using Privitix.Collections;
using Privitix.DAO;
using Privitix.Templating;
using WelmeRel.Online.Reporting;

namespace WelmeRel.Reporting.v3
{
    public class ReportWriterParameterGuidResolver : BOType, IGuidResolver
    {
        #region IGuidResolver Members

        /// <summary>
        /// The guid that report parameters refer to; the archive maps it to an object type and ID.
        /// </summary>
        public Guid RequiredGuid
        {
            get;set;
        }
        
        /// <summary>
        /// Template guid of the report whose parameters are waiting for RequiredGuid.
        /// </summary>
        public Guid AskerGuid
        {
            get;set;
        }

        public bool Resolve()
        {
            ArchiveObject archiveObj = new ArchiveObjectManager().GetByGuid(RequiredGuid);
            BOItem bo = (BOItem)BOBase.CreateObject(archiveObj.ObjectType);

            try
            {
                // A NotFoundException is swallowed, and the ID test below then decides between
                // fixing the report and returning false.
                bo.LoadByID(archiveObj.ObjectID);
            }
            catch (NotFoundException)
            {
            }

            if (bo.ID > 0)
            {
                TemplateManager templateManager = new TemplateManager();
                //load to fix
                TemplateBag tb = templateManager.GetTemplateByGuid(AskerGuid);

                // Without the report's template there is nothing to fix, and the guid still counts
                // as resolved.
                if (tb == null)
                    return true;

                ReportWriter reportWriterToUpdate = new ReportWriter();
                reportWriterToUpdate.LoadByID(tb.ObjectID);

                Dictionary<string, Type> dicParamsToFix = new Dictionary<string, Type>();

                // Names are collected first and the parameters are changed after ForEach ends, so
                // the collection is not modified while it is being walked.
                reportWriterToUpdate.Parameters.ForEach(delegate(string name, ReportParameter parameter)
                                                        {
                                                            GenericReportParameter param = parameter as GenericReportParameter;

                                                            if (param != null && param.Guid.HasValue && param.Guid.Value == RequiredGuid)
                                                            {
                                                                dicParamsToFix[name] = typeof (GenericReportParameter);
                                                            }
                                                            else
                                                            {
                                                                ArrayReportParameter aparam = parameter as ArrayReportParameter;

                                                                if (aparam != null && aparam.Guids != null &&
                                                                    aparam.Guids.Count > 0 &&
                                                                    aparam.Guids.Exists(delegate(Pair<int, Guid> x) { return x.Second == RequiredGuid; }))
                                                                {
                                                                    dicParamsToFix[name] = typeof (ArrayReportParameter);
                                                                }
                                                            }
                                                        });

                ParameterValues reportParams = reportWriterToUpdate.Parameters;
                foreach (KeyValuePair<string, Type> kvp in dicParamsToFix)
                {
                    if (kvp.Value == typeof (GenericReportParameter))
                    {
                        // Only a generic parameter whose Guid is RequiredGuid gets this object's ID.
                        reportParams.AddParameter(kvp.Key, new GenericReportParameter(archiveObj.ObjectID));
                    }
                    else if (kvp.Value == typeof (ArrayReportParameter))
                    {
                        // Every pair with RequiredGuid is removed, and the object's ID is added
                        // unless Value already holds it. For example, Value {5}, Guids [(12, g)]
                        // and object ID 40 give Guids [] and Value {5, 40}.
                        ArrayReportParameter aparam = reportParams[kvp.Key] as ArrayReportParameter;

                        if (aparam.Guids != null && aparam.Guids.Count > 0)
                        {
                            aparam.Guids.RemoveAll(delegate(Pair<int, Guid> x) { return x.Second == RequiredGuid; });

                            List<object> listVals = new List<object>(aparam.Value);
                            if (!listVals.Contains(archiveObj.ObjectID))
                            {
                                listVals.Add(archiveObj.ObjectID);
                            }
                            aparam.Value = listVals.ToArray();

                            reportParams.AddParameter(kvp.Key, aparam);
                        }
                    }
                }

                reportWriterToUpdate.Parameters = reportParams;


                // Stores the rewritten parameters through ReportWriter.Update.
                reportWriterToUpdate.Update();


                return true;
            }

            return false;
        }

        #endregion
    }
}
