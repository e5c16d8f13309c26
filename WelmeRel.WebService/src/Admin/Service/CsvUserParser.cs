/*
 * Turns CSV rows into ImportUser objects, taking the first row as a header that names the field
 * for each column. Header names are matched without regard to case, and fixed names fill user
 * properties directly. Prefixed names such as device, accumulator, customfield and driver are
 * split apart to reach nested objects or keyed collections. Accumulator columns are handed to
 * m_parseAccumulator, and a row with several such columns for the same accumulator key fills one
 * shared ImportAccumulator. Any bad value, empty row or missing header stops the whole import with
 * a UserImportException, using a localized message where one is looked up.
 */
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System;

namespace WelmeRel.Admin.Service
{
	/// <summary>
	/// Imports users based on CSV.
	/// </summary>
	public class CsvUserParser : WelmeRel.Online.CSV.CsvParser<ImportUser>
	{
		/// <summary>
		/// Wraps <c><see cref="WelmeRel.Online.CSV.CsvParser"/></c> constructor.
		/// </summary>
		public CsvUserParser(Stream stream)
			: base(stream)
		{ }

		/// <summary>
		/// Parses the stream defined in the constructor for <c><see cref="WelmeRel.Admin.Service.ImportUser"/></c> entries.
		/// </summary>
		public override List<ImportUser> Parse()
		{
			List<ImportUser> ret = new List<ImportUser>();
			string[][] vals = GetData();
			// There must be at least one row and the header must have at least one column, or
			// nothing can be mapped and the format error below is thrown.
			if (vals.Length > 0 && vals[0].Length > 0)
			{
				string[] vals0 = vals[0];
				// Starts at 1 because row 0 is the header.
				for (int i = 1; i < vals.Length; i++)
				{
					string[] row = vals[i];
					if (row.Length > 0)
					{
						ImportUser iu = new ImportUser();
						// Columns are read by header position, so row[j] belongs to the field that
						// vals0[j] names.
						for (int j = 0; j < vals0.Length; j++)
						{
							switch (vals0[j].ToLowerInvariant())
							{
								case "username":
									iu.Username = row[j];
									break;
								case "name":
									iu.Name = row[j];
									break;
                                // The user's own phone number comes from "userphonenumber", while
                                // plain "phonenumber" further down goes to the first device.
                                case "userphonenumber":
                                    iu.PhoneNumber = row[j];
                                    break;
								case "surname":
									iu.Surname = row[j];
									break;
								case "email":
									iu.Email = row[j];
									break;
								case "description":
									iu.Description = row[j];
									break;
								case "fuelconsumption":
									try
									{
										// Invariant culture means "7.5" reads as 7.5 whatever the
										// server culture is.
										iu.ExpectedFuelConsumption = Convert.ToDouble(row[j], CultureInfo.InvariantCulture);
									}
									catch (Exception e)
									{
										throw new UserImportException(string.Format(Privitix.Directory.Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Cannot Convert fuel consumption {0}"], row[j]), e);
									}
									break;
                                case "color":
                                    iu.MarkerColor = row[j];
									break;
								case "imei":
									iu.Device1.IMEI = row[j];
									break;
								case "phonenumber": 
									iu.Device1.PhoneNumber = row[j];
									break;
								default:
									if (vals0[j].ToLowerInvariant().StartsWith("device"))
									{
										try
									    {
											// Only the seventh character is read as the device
											// number, so "Device2IMEI" gives 2 and the Device2
											// property is then fetched by reflection. A non-digit
											// character, or a number with no matching property
											// (GetProperty returns null), ends up in the catch
											// below.
											int deviceNumber = Convert.ToInt32(vals0[j].ToLowerInvariant().Substring(6, 1));
											if (vals0[j].ToLowerInvariant().EndsWith("imei"))
										    {
												((ImportUserDevice)iu.GetType().GetProperty("Device" + deviceNumber).GetValue(iu, null)).IMEI = row[j];
										    }
											if (vals0[j].ToLowerInvariant().EndsWith("phonenumber"))
											{
												((ImportUserDevice)iu.GetType().GetProperty("Device" + deviceNumber).GetValue(iu, null)).PhoneNumber = row[j];
											}
									    }
									    catch (Exception e)
										{
										    throw new UserImportException(string.Format(Privitix.Directory.Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Cannot parse device number: {0}"], vals0[j].ToLowerInvariant().Substring(6, 1)), e);
									    }
								    }
								    else if (vals0[j].ToLowerInvariant().StartsWith("accumulator"))
								    {
									    // An accumulator header without a dot is ignored and the
									    // column is skipped.
									    if (vals0[j].Contains("."))
									    {
										    int j1 = vals0[j].IndexOf(".");
										    int j2 = vals0[j].IndexOf(".", j1 + 1);

											if(j1 < 0 || j2 <= j1)
												throw new UserImportException(Privitix.Directory.Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Accumulator format is invalid"]);

											// The key is the text between the first two dots. For
											// example, "Accumulator.3.Value" has dots at 11 and
											// 13, giving key "3", and the value is then parsed
											// because the name ends with "value".
											string accno = vals0[j].Substring(j1 + 1, j2 - j1 - 1);
											ImportAccumulator ia;
											if (iu.Accumulators.TryGetValue(accno, out ia))
											{
												m_parseAccumulator(ia, vals0[j].ToLowerInvariant(), row[j]);
											}
											else
											{
												ia = new ImportAccumulator();
												m_parseAccumulator(ia, vals0[j].ToLowerInvariant(), row[j]);
												iu.Accumulators.Add(accno, ia);
											}
									    }
								    }
									else if (vals0[j].ToLowerInvariant().StartsWith("customfield"))
									{
										// The key is everything after the first dot, in its
										// original case, so "CustomField.Plate" stores the cell
										// under "Plate".
										int i1 = vals0[j].IndexOf(".");
										if(i1 > 0)
										{
											string sKey = vals0[j].Substring(i1 + 1);
											iu.CustomFields.Add(sKey, row[j]);
										}
										else
										{
											throw new UserImportException(Privitix.Directory.Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Custom field requires a name"]);
										}
									}
									else if (vals0[j].ToLowerInvariant().StartsWith("driver"))
									{
										string[] parts = vals0[j].ToLowerInvariant().Split(".".ToCharArray());

										if(parts.Length > 1)
										{
											// Only "driver.id" is accepted. Any other suffix, or a
											// header with no dot, throws.
											if (parts[1].Equals("id", StringComparison.InvariantCultureIgnoreCase))
											{
												iu.DriverInfo.DriverID = row[j];
											}
											else
												throw new UserImportException("Invalid driver setting: " + parts[1]);
										}
										else
											throw new UserImportException("Invalid driver setting: " + vals0[j].ToLowerInvariant());
									}
								    break;
							}
						}
						// The message reports a missing username.
						if (!iu.Valid)
						{
							throw new UserImportException(Privitix.Directory.Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Username is required"]);
						}
						ret.Add(iu);
					}
					else
					{
						throw new UserImportException(string.Format(Privitix.Directory.Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["CSV: Invalid format on line {0}."], i+1));					
					}
				}
			}
			else
			{
				throw new UserImportException(string.Format(Privitix.Directory.Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["CSV: Invalid format."]));
			}
			return ret;
		}

		/// <summary>
		/// Chooses the accumulator property from the end of the lowercased header name. A name
		/// ending in none of the three suffixes leaves acc unchanged.
		/// </summary>
		private ImportAccumulator m_parseAccumulator(ImportAccumulator acc, string variableName, string value)
		{
			if (variableName.EndsWith("value"))
			{
				try
				{
					acc.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				}
				catch (Exception e)
				{
					throw new UserImportException(string.Format(Privitix.Directory.Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Cannot Convert value {0}"], value), e);
				}
			}
			else if (variableName.EndsWith("datetime"))
			{
				try
				{
					// Unlike the numeric fields, this conversion uses the current culture.
					acc.DateTime = Convert.ToDateTime(value);
				}
				catch (Exception e)
				{
					throw new UserImportException(string.Format("Cannot Convert date and time {0}", value), e);
				}
			}
			else if (variableName.EndsWith("factor"))
			{
				try
				{
					acc.Factor = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				}
				catch (Exception e)
				{
					throw new UserImportException(string.Format(Privitix.Directory.Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Cannot Convert factor {0}"], value), e);
				}
			}
			return acc;
		}
	}
}
