/*
 * Applies one of four batch user updates to an application from an uploaded multipart form; the
 * "batchoperation" parameter picks which one. The first uploaded file is copied into a memory
 * stream and handed to an RpcUserFacade bound to the current session. The facade's result is
 * wrapped under "result". For device updates, extra form fields are first gathered into a
 * BatchDevicesUpdateInfoBag covering up to three device slots.
 */
using static Privitix.Web.HttpMultipartFormParser;
using System;
using System.Collections.Generic;
using System.IO;
using WelmeRel.Online.Net.Http.Rpc;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Batch;
using WelmeRel.Online.Batch.Bags;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Services.Directory.Rpc
{
    /// <summary>
    /// Batch update users using a csv-file.
    /// </summary>
    [Loadable(Description = "Batch User Update Service", Installable = false)]
    public class BatchUpdateUsersService : FileImportRpcHandler
    {
        /// <summary>
        /// Returns name space of the class.
        /// </summary>
        public override string Namespace
        {
            get { return "BatchUpdateUsers"; }
        }

        ///<inheritdoc />
        protected override object ProcessFileForm(HttpForm form)
        {
            // A form with no files is rejected before any parameter is read; when several files
            // are sent, only the first is used.
            if (form.Files.Count == 0)
            {
                throw new Exception(Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["No file found."]);
            }

            int appId = Convert.ToInt32(form.Parameters["appId"]);
            // Parsing ignores case, so "devices" selects Devices. An unknown name throws from
            // Enum.Parse, while a numeric string such as "9" parses to an undefined value that
            // reaches the default branch.
            BatchUpdateOperation batchoperation = (BatchUpdateOperation)Enum.Parse(typeof(BatchUpdateOperation), form.Parameters["batchoperation"],true);
           
            var facade = new RpcUserFacade((int)this.SessionID);

            var formfile = form.Files[0];
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(formfile.FileContents, 0, formfile.FileContents.Length);
                // Rewinds after the copy so the facade reads the file from its first byte.
                ms.Position = 0;

                switch (batchoperation)
                {
                    case BatchUpdateOperation.CustomFields:
                        return new SerializationWrapper(facade.BatchUpdateUsersCustomFields(appId, ms), "result");
                    case BatchUpdateOperation.Properties:
                        return new SerializationWrapper(facade.BatchUpdateUsersProperties(appId, ms), "result");
                    case BatchUpdateOperation.Devices:
                        var b  = m_getDevicesInfo(form.Parameters);
                        return new SerializationWrapper(facade.BatchUpdateUsersDevices(appId, b, ms), "result");
                    case BatchUpdateOperation.UserTags:
                        return new SerializationWrapper(facade.BatchUpdateUsersTags(appId, ms), "result");
                    default:
                        throw new NotSupportedException(batchoperation + " operation is not supported.");
                }
            }
        }

        private static BatchDevicesUpdateInfoBag m_getDevicesInfo(IDictionary<string, string> parameters)
        {
            string[] keys = new string[]{
                "dev{0}Checked", 
                "devDef{0}", 
                "devMap{0}",   
                "dev{0}Profile" };
            
            var batchDevicesUpdateInfo =  new BatchDevicesUpdateInfoBag() ;
            // Slots 1 to 3 are read from keys such as "dev2Checked", "devDef2", "devMap2" and
            // "dev2Profile". A slot is passed to Set only when its Checked key is present and
            // converts to true.
            for (int i = 1; i <= 3; i++)
            {
                if (parameters.ContainsKey(string.Format(keys[0], i)) && Convert.ToBoolean(parameters[string.Format(keys[0], i)]))
                {
                    int devDef, devMap=0, devProfile=0;
                    // devDef is looked up without a ContainsKey check, and a value that fails to
                    // parse leaves 0. Missing or unparseable map and profile values also stay 0;
                    // e.g. dev1Checked=true and devDef1=5 with no other slot-1 keys give Set(1, 5,
                    // 0, 0).
                    int.TryParse(parameters[string.Format(keys[1], i)], out devDef);
                    if (parameters.ContainsKey(string.Format(keys[2], i)))
                        int.TryParse(parameters[string.Format(keys[2], i)], out devMap);
                    if (parameters.ContainsKey(string.Format(keys[3], i))) 
                        int.TryParse(parameters[string.Format(keys[3], i)],out devProfile);
                    batchDevicesUpdateInfo.Set(i, devDef, devMap, devProfile);
                }
            }

            return batchDevicesUpdateInfo ;
        }
    }
}
