using System;
using System.Collections.Generic;
using System.Data;
using Privitix.Reflection;
using Privitix.Geo;
using Privitix.Text;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Templating;
using WelmeRel.Online.Message;
using WelmeRel.Online.Event;
using WelmeRel.PointsOfInterest.DAO;

namespace WelmeRel.PointsOfInterest.EventExpression
{
	using EventExpression = WelmeRel.Online.Event.EventExpression;
	/// <summary>
	/// An event expression checking whether a position enters or exits a point of interest.
	/// </summary>
	[LoadableAttribute(Installable = true, Description = "Expression checking POI")]
	public class PointOfInterestEventExpression : EventExpression
	{
		#region Init

		// Nullable bool, by default null so the 
		// property must read the value from the database on the first call.
		bool? m_bReadOnlyUI = null;
		/// <summary>
		/// Built on first use by SupportedVariables and reused for the life of this instance.
		/// </summary>
		List<TemplateVariable> m_lstSupportedVariables = null;
		/// <summary>
		/// Holds at most one location, refilled on every Evaluate call and read afterwards by
		/// Resolve to fill message variables.
		/// </summary>
		List<Location> m_lstLocations = new List<Location>();

		/// <summary>
		/// Constructor.
		/// </summary>
		public PointOfInterestEventExpression()
		{
			// Set the Data Access Object, responsible for loading and saving.
			SetDaoObject(PointsOfInterestDAOFactory.GetDAOFactory().GetPointOfInterestEventExpressionDAO());
		}

		#endregion

		/// <summary>
		/// The name of this event expression instance.
		/// </summary>
		public override string Name { get { return "Points Of Interest"; } }

		/// <summary>
		/// Web UI usercontrol for this event expression. The usercontrol must be precompiled
		/// into the application itself.
		/// </summary>
		public override string VirtualASCXFilePath
		{
			get
			{
				return "~/Resources/ScriptPlugins/com.WelmeRel/PointsOfInterest/Controls/EventExpression/PointsOfInterestExpressionControl.ascx";
			}
		}

		/// <summary>
		/// Event expressions can require application privileges to be set before they can be used
		/// </summary>
        public override bool ReadOnlyUI
		{
			get
			{
				// The privilege lookup runs once per instance; later calls return the cached
				// result even if the session's privileges change.
				if (m_bReadOnlyUI == null)
				{
					// Default to true as this is the less privilaged state
					m_bReadOnlyUI = true;

					// Get the id of the plugin this expression relies on
					object objPluginID = this.DAO.ExecuteScalar("SELECT script_plugin_id FROM script_plugin WHERE name = 'PointsOfInterest' AND deleted = 0");

					// With no matching plugin row, the UI stays read-only.
					if (!(objPluginID is DBNull))
					{
						// Lookup permission for plugin.
						m_bReadOnlyUI = !Session.CurrentSession.CheckApplicationPrivilege("_UsePlugin", Convert.ToInt32(objPluginID));
					}
				}

				// Return state.
				return m_bReadOnlyUI.Value;
			}
		}

		/// <summary>
		/// Evaluate
		/// </summary>
		/// <param name="gmToProcess"></param>
		/// <returns></returns>
		public override bool Evaluate(GateMessage gmToProcess)
		{
			bool bResult = false;

			// Clear the last list of the last nearest location.
			m_lstLocations.Clear();

			// Check for a valid track point object
			if (gmToProcess.TrackPoint != null && gmToProcess.TrackPoint.Valid)
			{
				// A tolerance of zero or below falls back to 100 meters.
				double dMetersTolerance = (Tolerance > 0) ? Tolerance : 100;

				// Convert the categories list to an array because it is what is expected by the Find function.
				int[] arrCategories = Categories.ToArray();

				// The Find call below searches the shared POI cache, so only the first location
				// found is kept.
				POICache poicache = POICache.GetCache();

				// Retrieve zero or one location geo objects. Loop through them.
				foreach (Location locActiveLocation in poicache.Find(gmToProcess.TrackPoint.Position, dMetersTolerance, arrCategories))
				{
					// Save that geo object in the locations list
					m_lstLocations.Add(locActiveLocation);
					bResult = true;

					// Only the first match matters; the rest of the results are not enumerated.
					break;
				}

				// Enter, save custom state and Re-evaluate after evaluation is done, 
				// and only if new location has previous location.
				if (Action == PointOfInterestAction.Enter)
				{
					if (m_lstLocations.Count > 0)
					{
						// The location ID is kept as a string in CustomState so the next
						// evaluation can compare it, for example "42".
						string strNewID = m_lstLocations[0].ID.ToString();

						// Check if we have previously had a Location set.
						if (!String.IsNullOrEmpty(base.CustomState) &&
							strNewID.Equals(base.CustomState, StringComparison.InvariantCultureIgnoreCase) == false)
						{
							// Moving straight from one location into another gives false for this
							// message and asks for a second pass, so the new location's enter can
							// be raised on its own.
							base.Context.Evaluator.ReEvaluate();
							bResult = false;
						}

						// Stored after the comparison above, so the comparison sees the previous
						// location and not the new one.
						base.UpdateCustomState(strNewID);
					}
					else
					{
						// Reset the location when not inside any location, so if the current custom state 
						// is set then the next time an Exit is to occur then it will occur. 

						// Now we got the ID of the location that this expression is waiting on to exit, and the current position 
						// is not inside any location, so pull that location object from the POI cache (Language selection independant)
						long idLocation = 0;
						// A CustomState of null, empty, non-numeric or zero adds nothing to the
						// list, and the state is still reset below.
						if (long.TryParse(base.CustomState, out idLocation) && idLocation > 0)
						{
							// Retrieve location object from the POI cache or if does not exist, create one from the database, 
							// which will cache it for consequent checks.
							Location loc = poicache.GetByID(idLocation) ?? new LocationReader().GetByID(idLocation);

							// Add it to the return list.
							m_lstLocations.Add(loc);
						}

						// Leaving every location clears the state, so the next location entered
						// counts as a fresh enter and does not trigger a re-evaluation.
						base.UpdateCustomState(null);
					}
				}
				// Exit, save custom state
				else if (Action == PointOfInterestAction.Exit)
				{
					// For Exit, the list is emptied and refilled only when an exit actually
					// happens, so Resolve sees the location being left.
					Location loc = (m_lstLocations.Count > 0) ? m_lstLocations[0] : null;

					// Clear the return list.
					m_lstLocations.Clear();

					if (loc != null)
					{
						// Currently inside a location, remember.
						string strLocationID = loc.ID.ToString();
						// While inside a location the state tracks its ID; moving directly between
						// locations overwrites it without raising an exit.
						base.UpdateCustomState(strLocationID);

						// Exit will not occur !
						bResult = false;
					}
					else if (!String.IsNullOrEmpty(base.CustomState))
					{
						// We got the ID of the location that this expression is waiting on to exit, 
						// and the current position is not inside any location, so pull that location 
						// object (Language selection independant)
						long idLocation = 0;
						// The state is not cleared here, so once outside, every later position
						// keeps returning true until a location is entered again.
						if (long.TryParse(base.CustomState, out idLocation) && idLocation > 0)
						{
							// Retrieve location object from the POI cache or if does not exist, create one from the database, 
							// which will cache it for consequent checks.
							loc = poicache.GetByID(idLocation) ?? new LocationReader().GetByID(idLocation);

							// Add it to the return list.
							m_lstLocations.Add(loc);

							// Exit occurs.
							bResult = true;
						}
					}
				}
			}
			else
			{
				// Continue processing until at least one event has been done.
				if (base.Context.LastEvent != null)
				{
					// We are the start expression
					bResult = (!base.IsEndExpression);
				}
			}

			// Without a valid track point, the result is true only for a start expression after at
			// least one event.
			return bResult;
		}

		public override List<TemplateVariable> SupportedVariables
		{
			get
			{
				// The list instance is shared with callers, so changes made to it persist on this
				// expression.
				if (m_lstSupportedVariables == null)
				{
					m_lstSupportedVariables = new List<TemplateVariable>(new TemplateVariable[] {
						new TemplateVariable("POI_ID", "", typeof(long)),
						new TemplateVariable("POI_NAME", "", typeof(string)),
						new TemplateVariable("POI_DESCRIPTION", "", typeof(string)),
						new TemplateVariable("POI_CATEGORY_NAME", "", typeof(string)),
						new TemplateVariable("POI_CATEGORY_DESCRIPTION", "", typeof(string)),
						new TemplateVariable("POI_CUSTOM_ID", "", typeof(string))
					});
				}
				return m_lstSupportedVariables;
			}
		}

		public override TemplateVariable Resolve(TemplateParser p, string strVariable)
		{
			TemplateVariable tvResult = null;
			if (strVariable != null)
			{
				// Pick the first location if one exists, then fall back to get the location
				// from the CustomState variable.
				Location primaryLocation = (m_lstLocations.Count > 0) ? m_lstLocations[0] : null;

				if (primaryLocation == null && !String.IsNullOrEmpty(base.CustomState))
				{
					int customstate = 0;
					// Parsed as int here, while Evaluate parses the same state as long; an ID
					// beyond int range is not resolved here.
					if (int.TryParse(base.CustomState, out customstate))
					{
						// Only the cache is consulted, with no database fallback, and the result
						// may be null.
						primaryLocation = POICache.GetCache().GetByID(customstate);
					}
				}

				// If a location was found then create the variables.
				if (primaryLocation != null)
				{
					// Variable names match case-insensitively; an unknown name or no location
					// gives a null result.
					if (String.Compare(strVariable, "POI_ID", StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						tvResult = new TemplateVariable(strVariable, Convert.ToString(primaryLocation.ID), typeof(long));
					}
					else if (String.Compare(strVariable, "POI_NAME", StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						tvResult = new TemplateVariable(strVariable, primaryLocation.FormattedResult, typeof(string));
					}
					else if (String.Compare(strVariable, "POI_DESCRIPTION", StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						tvResult = new TemplateVariable(strVariable, primaryLocation.Description, typeof(string));
					}
					else if (String.Compare(strVariable, "POI_CATEGORY_NAME", StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						// Retrieve the category object from the location and apply the data.
						LocationCategoryBag objCategory = m_GetCategory(primaryLocation.CategoryID);
						// m_GetCategory returns a bag even for an unknown ID, holding whatever
						// LoadByID left in it.
						tvResult = new TemplateVariable(strVariable, objCategory.Name, typeof(string));
					}
					else if (String.Compare(strVariable, "POI_CATEGORY_DESCRIPTION", StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						// Retrieve the category object from the location and apply the data.
						LocationCategoryBag objCategory = m_GetCategory(primaryLocation.CategoryID);
						tvResult = new TemplateVariable(strVariable, objCategory.Description, typeof(string));
					}
					else if (String.Compare(strVariable, "POI_CUSTOM_ID", StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						// Retrieve the import reference of the location and apply its custom ID.
						WelmeRel.Import.ImportRefReader refReader = new WelmeRel.Import.ImportRefReader();
						// Looks up the import reference that ties this location to its imported
						// source, keyed by the location's type name.
						tvResult = new TemplateVariable(strVariable, refReader.GetByIDAndRefBOType(primaryLocation.ID, typeof(Location).FullName).CustomID, typeof(string));
					}
				}
			}

			return tvResult;
		}

		/// <summary>
		/// Creates and loads a fresh writer on every call, so each category variable costs one
		/// database read.
		/// </summary>
		private LocationCategoryBag m_GetCategory(int iCategoryID)
		{
			LocationCategoryWriter cat = new LocationCategoryWriter();
			cat.LoadByID(iCategoryID);
			return cat.ToBag();
		}

		/// <summary>
		/// Gets the language key for the message field. Not supported by this expression.
		/// </summary>
		public override string MessageFieldLocaleKey
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public List<int> Categories
		{
			get
			{
				return this.DAO.Categories;
			}
		}

		public PointOfInterestAction Action
		{
			get
			{
				return this.DAO.Action;
			}
			set
			{
                this.DAO.Action = value;
			}
		}

		public int Tolerance
		{
			get
			{
				return this.DAO.Tolerance;
			}
			set
			{
                this.DAO.Tolerance = value;
			}
		}

		protected PointOfInterestEventExpressionDAOSQL DAO
		{
			get
			{
				return ((PointOfInterestEventExpressionDAOSQL)(base.DaoBaseObject));
			}
		}

		#region Equals & HashCode

		/// <summary>
		/// Equals
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Equality rests only on the hash of tolerance, action and raw categories, so two
			// expressions with the same hash compare as equal.
			return obj is PointOfInterestEventExpression && obj.GetHashCode().Equals(this.GetHashCode());
		}

		/// <summary>
		/// HashCode
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// XOR lets different settings collide, for example tolerance 1 with action 0 and
			// tolerance 0 with action 1.
			return this.Tolerance ^ ((Int32)this.Action) ^ this.DAO.RawCategories.GetHashCode();
		}

		#endregion

		/// <summary>
		/// Export all data to the serializer
		/// </summary>
		/// <param name="writer">Object that handles the export write operations</param>
		/// <param name="context">Export context to let the class produce unique ref IDs and so on.</param>
		public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
		{
			// Always call base first
			base.ExportObjectDataXML(writer, context);

			// Categories
			writer.WriteStartElement("Categories");
			foreach (int categoryID in this.Categories)
			{
				LocationCategoryWriter category = new LocationCategoryWriter();
				category.LoadByID(categoryID);
				// Categories that cannot be loaded (ID of 0 or below) are left out of the export.
				if (category.ID > 0)
				{
					// A GUID reference is written instead of the database ID, since IDs differ
					// between installations.
					Guid categoryRef = context.GetGuid(category.ID, ((object)category).GetType().FullName);
					writer.WriteValue("CategoryRef", categoryRef);
				}
			}
			writer.WriteEndElement();

			// Action
			writer.WriteValue("Action", this.Action);

			// Tolerance
			writer.WriteValue("Tolerance", this.Tolerance);
		}

		/// <summary>
		/// Import data from the serializer
		/// </summary>
		/// <param name="node">The serialized object that contains data to import</param>
		/// <param name="context">Import context to let the class help out by resolving any refs</param>
		public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
		{
			// Always call base first
			base.ImportObjectDataXML(node, context);

			// Import references

			// Categories
			foreach (TemplateXmlNode category in node.SelectNodes("ggs:Categories/ggs:CategoryRef"))
			{
				// Categories the import context cannot resolve are skipped; resolved IDs are added
				// to the existing list, not in place of it.
				LocationCategoryWriter writer = (LocationCategoryWriter)context.GetRef(new Guid(category.ReadValue<string>()));
				if (writer != null)
				{
					this.Categories.Add(writer.ID);
				}
			}

			// Action
			this.Action = (PointOfInterestAction)Enum.Parse(typeof(PointOfInterestAction), node.ReadValue<string>("Action"));

			// Tolerance
			this.Tolerance = node.ReadValue<int>("Tolerance");
		}
	}
}
