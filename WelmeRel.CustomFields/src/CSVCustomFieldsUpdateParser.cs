/*
 * Turns CSV rows into update bags, each keyed by an object name and holding custom-field values.
 * Parse treats the first row as lowercased headers. It takes the column whose header equals the
 * subclass's ObjectName as the key, and reads each column headed customfield.<label> into the
 * bag's CustomFields. Every label it meets is also recorded in a set kept on the instance, so
 * CustomFieldsLabels only reports labels after Parse has run.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Privitix.Parsers;
using NLog;
using WelmeRel.CustomFields.Bags;
using Privitix.Functional.Linq;

namespace WelmeRel.CustomFields
{
    public abstract class CSVCustomFieldsUpdateParser : CsvParser<CustomFieldUpdateBag>
    {
        /// <summary>
        /// Used as a set of labels seen by Parse; every value stored is true.
        /// </summary>
        Dictionary<string, bool> _customFieldsLabels;

        protected abstract string ObjectName {
            get;
        }

        public CSVCustomFieldsUpdateParser (Stream stream) : base (stream)
        {
            _customFieldsLabels = new Dictionary<string, bool> ();
        }

        public List<string> CustomFieldsLabels {
            get { return _customFieldsLabels.Keys.ToList (); }
        }

        public override List<CustomFieldUpdateBag> Parse ()
        {
            var list = new List<CustomFieldUpdateBag> ();
            var data = GetData ();
            
            if (data.Length > 0 && data [0].Length > 0) {
                // Headers are lowercased, so ObjectName only matches if it is lowercase too, and
                // every label comes out lowercase.
                var headers = data [0].ToList ().ConvertAll<string> (p => p.ToLowerInvariant ());
                for (int i = 1; i < data.Length; i++) {
                    var current = data [i];
                    var vehicleData = new CustomFieldUpdateBag ();
                    if (current.Length == 0)
                        continue;
                    for (int j = 0; j < headers.Count; j++) {
                        var key = headers [j];
                        if (key.Equals (ObjectName))
                            vehicleData.Objectname = current [j];
                        else if (key.StartsWith ("customfield")) {
                            var dotPos = key.IndexOf (".", StringComparison.InvariantCultureIgnoreCase);
                            // For customfield.color, dotPos is 11 and the label is color. A
                            // customfield header with no dot throws and ends the whole parse.
                            if (dotPos > 0) {
                                var fieldLabel = headers [j].Substring (dotPos + 1);
                                if (!_customFieldsLabels.ContainsKey (fieldLabel)) {
                                    _customFieldsLabels.Add (fieldLabel, true);     
                                }
                                vehicleData.CustomFields [fieldLabel] = current [j];
                            } else {
                                throw new CsvParserException ("Custom field requires a name");                                
                            }
                        }
                    }
                    // Rows with no object name are left out of the result.
                    if (!string.IsNullOrEmpty (vehicleData.Objectname))
                        list.Add (vehicleData);
                }
            }
            return list;
        }
    }
}
