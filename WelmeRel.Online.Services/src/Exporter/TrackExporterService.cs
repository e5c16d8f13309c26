using System;
using System.IO;
using Privitix.Reflection;
using WelmeRel.Online.Net.Http.Rpc;
using WelmeRel.Online.Services.Exporter.Rpc;
using Jayrock.JsonRpc;

namespace WelmeRel.Online.Services.Exporter
{

    /// <summary>
    /// Each JSON-RPC method builds the whole file in memory first, so a failed export raises its
    /// error before any byte reaches the response and no partial file is sent; memory use grows
    /// with the size of the export.
    /// </summary>
    [Loadable(Description = "TrackExporter RPC Service")]
    public class TrackExporterService : FileExportRpcHandler
    {
        [JsonRpcMethod]
        public void ExportTrackToKml
            (int appId,int[] trackInfoId, DateTime from, DateTime to, bool cutTrack, string[] signalFields)
        {
            // Implementation note:
            // To avoid to get a corrupted file in compression is; we need to output whole file in memory
            // to be able to ensure a successful file

            using (MemoryStream payload = new MemoryStream())
            {
                // The facade authorizes, writes the file into payload and returns the download
                // name, which is needed before the header is set.
                String fileName = this.ExportFacade.ExportTrackToKml(
                        appId, trackInfoId, from, to, cutTrack, signalFields, payload);

                // The Content-Disposition header has to be set before the body is written, since
                // headers cannot change once output has started.
                m_setContentDisposition(fileName);

                // ToArray copies the buffer; this holds the file in memory twice for the moment it
                // takes to write it.
                Byte[] data = payload.ToArray();

                OutputStream.Write(data, 0, data.Length);
            }            
        }

        [JsonRpcMethod]
        public void ExportTrackToKmlFiltered
            (int appId, int[] trackInfoId, 
                DateTime from, DateTime to, DateTime timeFilterFrom, DateTime timeFilterTo,
                double speedFilterFrom, double speedFilterTo, double altFilterFrom, double altFilterTo,
                bool cutTrack, string[] signalFields, string kmlLabel, string kmlMarker, string kmlDrawIfField, bool kmlDrawIfValue, int kmlDrawIfCount)
        {
            // Implementation note:
            // To avoid to get a corrupted file in compression is; we need to output whole file in memory
            // to be able to ensure a successful file

            using (MemoryStream payload = new MemoryStream())
            {
                String fileName = this.ExportFacade.ExportTrackToKmlFiltered(
                        appId, trackInfoId, from, to, timeFilterFrom, timeFilterTo, speedFilterFrom, speedFilterTo, altFilterFrom, altFilterTo,
                        cutTrack, signalFields, kmlLabel, kmlMarker, kmlDrawIfField, kmlDrawIfValue, kmlDrawIfCount, payload
                        );

                m_setContentDisposition(fileName);

                Byte[] data = payload.ToArray();

                OutputStream.Write(data, 0, data.Length);
            }
        }

        [JsonRpcMethod]
        public void ExportTrackToCsv
            (int appId, int[] trackInfoId, DateTime from, DateTime to, bool cutTrack, string[] signalFields)
        {
            // Implementation note:
            // To avoid to get a corrupted file in compression is; we need to output whole file in memory
            // to be able to ensure a successful file

            using (MemoryStream payload = new MemoryStream())
            {
                String fileName = this.ExportFacade.ExportTrackToCsv(
                        appId, trackInfoId, from, to, cutTrack, signalFields, payload);

                m_setContentDisposition(fileName);

                Byte[] data = payload.ToArray();

                OutputStream.Write(data, 0, data.Length);
            }            
        }

        /// <summary>
        /// Passes false for bLocalize, so the CSV uses default formatting;
        /// ExportTrackToCsvLocalized is the same call with true.
        /// </summary>
        [JsonRpcMethod]
        public void ExportTrackToCsvFiltered
            (int appId, int[] trackInfoId,
                    DateTime from, DateTime to, DateTime timeFilterFrom, DateTime timeFilterTo,
                    double speedFilterFrom, double speedFilterTo, double altFilterFrom, double altFilterTo,
                    bool cutTrack, string[] signalFields)
        {
            // Implementation note:
            // To avoid to get a corrupted file in compression is; we need to output whole file in memory
            // to be able to ensure a successful file

            using (MemoryStream payload = new MemoryStream())
            {
                // cutTrack is passed along but the filtered export always cuts to from/to.
                String fileName = this.ExportFacade.ExportTrackToCsvFiltered(appId, trackInfoId, from, to, timeFilterFrom, timeFilterTo,
                        speedFilterFrom, speedFilterTo, altFilterFrom, altFilterTo, cutTrack, signalFields, false, payload);

                m_setContentDisposition(fileName);

                Byte[] data = payload.ToArray();

                OutputStream.Write(data, 0, data.Length);
            }            
        }

        [JsonRpcMethod]
        public void ExportTrackToCsvLocalized(int appId, int[] trackInfoId,
                    DateTime from, DateTime to, DateTime timeFilterFrom, DateTime timeFilterTo,
                    double speedFilterFrom, double speedFilterTo, double altFilterFrom, double altFilterTo,
                    bool cutTrack, string[] signalFields)
        {
            // Implementation note:
            // To avoid to get a corrupted file in compression is; we need to output whole file in memory
            // to be able to ensure a successful file

            using (MemoryStream payload = new MemoryStream())
            {
                // Passes true so the CSV is formatted with the caller's session locale.
                String fileName = this.ExportFacade.ExportTrackToCsvFiltered(appId, trackInfoId, from, to, timeFilterFrom, timeFilterTo,
                        speedFilterFrom, speedFilterTo, altFilterFrom, altFilterTo, cutTrack, signalFields, true, payload);

                m_setContentDisposition(fileName);

                Byte[] data = payload.ToArray();

                OutputStream.Write(data, 0, data.Length);
            }
        }

        private ExportFacade _exportFacade = null;
        /// <summary>
        /// Created on first use and then reused for this handler, bound to the SessionID current at
        /// that moment; a later change of SessionID on the same instance is not picked up.
        /// </summary>
        protected ExportFacade ExportFacade
        {
            get
            {
                if (_exportFacade == null)
                {
                    _exportFacade = new WelmeRel.Online.Services.Exporter.Rpc.RpcExporterFacade((int)SessionID);
                }

                return _exportFacade;
            }
        }

        /// <summary>
        /// Name under which these RPC methods are exposed; renaming it breaks existing clients.
        /// </summary>
        public override string Namespace
        {
            get
            {
                return "TrackExporter";
            }
        }

    }
}
