/*
 * Parses a CSV of device updates into one BatchDevicesUpdateBag per non-empty data row. The first
 * row is the header, and its lowercased names decide how each cell is used. A "username" column
 * sets the bag's user. Columns starting with "device" carry a slot digit and end in "imei" or
 * "phonenumber". Any other column is ignored.
 */
using System.Collections.Generic;

using System.IO;
using WelmeRel.Online.Batch.Bags;
using Privitix;
using Privitix.Parsers;
using Privitix.Functional.Linq;

namespace WelmeRel.Online.Batch.Parser
{
	public class CsvUserDevicesUpdateParser : CsvParser<BatchDevicesUpdateBag>
	{
		public CsvUserDevicesUpdateParser(Stream stream)
			: base(stream)
		{
		}

		public override List<BatchDevicesUpdateBag> Parse()
		{
			var values = new List<BatchDevicesUpdateBag>();

			var data = GetData();

			// first line contains the list of variables
			if (data.Length > 0)
			{
                if (data[0].Length > 0)
			    {
				    // Only the header is lowercased, so column matching ignores case while cell
				    // values are kept as written.
				    var variables = data[0].ToList().ConvertAll(p => p.ToLowerInvariant());

				    // all the rest of the lines contains values for each variable
				    for (int i = 1; i < data.Length; ++i)
				    {
					    var aValues = data[i];
                        // Empty rows produce no bag. A header-only file returns an empty list.
                        if (aValues.Length == 0)
                            continue;

					    var updateBag = new BatchDevicesUpdateBag();

					    for (int j = 0; j < variables.Count; ++j)
					    {
                            string var = variables[j];

						    if (var == "username")
							    updateBag.Username = aValues[j];
						    else if (var.StartsWith("device"))
						    {
                                try
                                {
                                    // The slot is the single character after "device". For
                                    // example, "device2imei" gives slot 2 as an IMEI, and
                                    // "device12imei" reads slot 1. A device column ending in
                                    // neither suffix is parsed for its digit but otherwise
                                    // ignored.
                                    int i_num = System.Convert.ToInt32(var.Substring(6, 1));

                                    if (var.EndsWith("imei"))
                                        updateBag.AddDeviceIMEI(i_num, aValues[j]);
                                    else if (var.EndsWith("phonenumber"))
                                        updateBag.AddDevicePhoneNumber(i_num, aValues[j]);
                                }
                                catch (System.Exception ex)
                                {
                                    // Every exception in the try block is rewrapped with the slot
                                    // text, including any exception thrown by the bag's add
                                    // methods.
                                    throw new System.Exception("Cannot parse device number: " + var.Substring(6, 1), ex);
                                }
                            }
					    }

					    values.Add(updateBag);
				    }
                }
            }

			return values;
		}
	}
}
