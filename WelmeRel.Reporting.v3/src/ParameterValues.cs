using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Privitix.Reflection;
using WelmeRel.Online.Reporting;
using Privitix.Directory;
using WelmeRel.Online.Directory;


namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// Keeps named report parameters, an index of them by kind (users, event rules, tags or a
	/// system query name) and the list of sets merged into this one.
	/// </summary>
	public class ParameterValues
	{
		/// <summary>
		/// Values the parameters will be sorted by types. For example users.
		/// </summary>
		public enum TypedParameters
		{
			Users,
			EventRules,
			Tags,
			ApplicationID
		}

		bool m_bIsTyped = false;
		IDictionary<string, WelmeRel.Online.Reporting.ReportParameter> m_parameters = new Dictionary<string, WelmeRel.Online.Reporting.ReportParameter>();
		IDictionary<string, List<KeyValuePair<string, WelmeRel.Online.Reporting.ReportParameter>>> m_types = new Dictionary<string, List<KeyValuePair<string, WelmeRel.Online.Reporting.ReportParameter>>>();
		List<ParameterValues> m_sets = new List<ParameterValues>();


		#region temporary caching variables
		/// <summary>
		/// Built once by GetUsersInParameters and never reset, so parameters added or removed
		/// afterwards do not change the cached user ids.
		/// </summary>
		List<int> m_lstUsersInParameters = null;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterValues"/> class.
		/// </summary>
		public ParameterValues()
		{
			// Every instance is its own first set, so ParameterSets yields at least this instance.
			m_sets.Add(this);
		}

		/// <summary>
		/// Adds the parameter to the collection.
		/// </summary>
		/// <param name="strName">Identifier of the parameter</param>
		/// <param name="parameter">Value of the parameter.</param>
		/// <param name="type">The Type of the parameter set.</param>
		public void AddParameter(string strName, ReportParameter parameter, TypedParameters type)
		{
			// Passing null or an empty name throws here, before any type entry is recorded.
			AddParameter(strName, parameter);

			// Each parameter is filed under the name of its own type.
			string strType = type.ToString();


			if (!m_types.ContainsKey(strType))
			{
				m_types[strType] = new List<KeyValuePair<string, ReportParameter>>();
			}

			// The entry holds the parameter object as stored now; overwriting the name later
			// through AddParameter does not update this typed entry.
			m_types[strType].Add(new KeyValuePair<string, WelmeRel.Online.Reporting.ReportParameter>(strName, this[strName]));
		}

		/// <summary>
		/// Adds the parameter.
		/// 
		/// If paramter name already exists it will be overwritte.
		/// 
		/// Parameter name must not be null or empty string.
		/// </summary>
		/// <param name="strName">Name of the parameter.</param>
		/// <param name="parameter">The parameter.</param>
		public void AddParameter(string strName, ReportParameter parameter)
		{
			if (string.IsNullOrEmpty(strName))
				throw new ArgumentException("strName is null or empty.", "strName");


			if (parameter == null)
				throw new ArgumentNullException("parameter", "parameter is null.");

			// An existing name is replaced without error, so the last value wins.
			m_parameters[strName] = parameter;

		}

		/// <summary>
		/// Gets the keys.
		/// </summary>
		/// <value>The keys.</value>
		public IEnumerable<string> Keys
		{
			get
			{
				return m_parameters.Keys;
			}
		}

		/// <summary>
		/// Gets the set of parameters in in the report as mulitple sets
		/// </summary>
		/// <value>The parameter sets.</value>
		public IEnumerable<ParameterValues> ParameterSets
		{
			get
			{
				foreach (var parameterSet in m_sets)
				{
					yield return parameterSet;
				}
			}
		}

		#region members

		#region public members
		/// <summary>
		/// Merges the specified parameter values
		/// </summary>
		/// <param name="values">The values.</param>
		public void Merge(ParameterValues values)
		{
			// Only the set list grows; the merged parameters are not copied into m_parameters and
			// do not affect lookups, typing or id extraction on this instance.
			m_sets.Add(values);
		}


		/// <summary>
		/// Gets the <see cref="WelmeRel.Online.Reporting.ReportParameter"/> with the specified key.
		/// </summary>
		/// <value></value>
		public WelmeRel.Online.Reporting.ReportParameter this[string strKey]
		{
			get
			{
				// Missing names throw rather than return null; call ContainsParameter first when a
				// parameter is optional.
				if (!m_parameters.ContainsKey(strKey))
				{
					throw new ArgumentException(string.Format("Parameter named '{0}' not found", strKey));
				}


				return m_parameters[strKey];

			}
		}

		/// <summary>
		/// Withes the parameter type.
		/// </summary>
		/// <param name="report">The report.</param>
		/// <returns></returns>
		public ParameterValues WithParameterType(Report report)
		{
			return WithParameterType(report == null ? null : report.Query);
		}

		/// <summary>
		/// Withes the parameter type.
		/// </summary>
		/// <param name="reportQuery">The report query.</param>
		/// <returns></returns>
		public ParameterValues WithParameterType(Query reportQuery)
		{
			if (reportQuery == null)
				return this;

			// Typing runs once per instance; later calls with another query return this unchanged,
			// and repeating it would add duplicate entries to the typed lists.
			if (!m_bIsTyped)
			{
				WelmeRel.Reporting.v3.QueryReader qlQueryLoader = new QueryReader();

				foreach (ReportSqlParameter reportParam in reportQuery.GetAllParametersIncludingDependent())
				{
					// Only data-scope parameters marked as event rules are typed; the fetched
					// query is not used in that branch.
					if (reportParam is WelmeRel.Reporting.v3.DataScopeReportSqlParameter)
					{
						WelmeRel.Reporting.v3.DataScopeReportSqlParameter userParam = reportParam as WelmeRel.Reporting.v3.DataScopeReportSqlParameter;

						var queryType = qlQueryLoader.GetQuery(userParam.Query, reportQuery.ScopeID);

						if (userParam.TypedParameter == ParameterValues.TypedParameters.EventRules.ToString())
						{

							if (!m_types.ContainsKey(userParam.TypedParameter))
							{
								m_types[userParam.TypedParameter] = new List<KeyValuePair<string, ReportParameter>>();
							}

							// Parameters declared by the report but without a value are skipped.
							if (ContainsParameter(reportParam.Name))
								m_types[userParam.TypedParameter].Add(new KeyValuePair<string, WelmeRel.Online.Reporting.ReportParameter>(reportParam.Name, this[reportParam.Name]));

						}


					}
					else if (reportParam is WelmeRel.Reporting.v3.QueryReportSqlParameter)
					{
						WelmeRel.Reporting.v3.QueryReportSqlParameter queryParam = (WelmeRel.Reporting.v3.QueryReportSqlParameter)reportParam;

						Query qPotentialQuery = qlQueryLoader.GetQuery(queryParam.Query, reportQuery.ScopeID);

						// A user query is resolved to the query that supplies its value field, so
						// the kind becomes the name of the underlying system query.
						if (qPotentialQuery is UserQuery)
						{
							// the source of this UserQuery is the class Query. Find the class query
							qPotentialQuery = qPotentialQuery.FindFieldSource(queryParam.ValueField);
						}

						if (qPotentialQuery != null && qPotentialQuery is SystemQuery)
						{
							// Here, unlike the event-rule branch, parameters without a value are
							// skipped instead of throwing.
							if (ContainsParameter(reportParam.Name))
							{
								if (!m_types.ContainsKey(qPotentialQuery.Name))
								{
									m_types[qPotentialQuery.Name] = new List<KeyValuePair<string, ReportParameter>>();
								}
								m_types[qPotentialQuery.Name].Add(new KeyValuePair<string, WelmeRel.Online.Reporting.ReportParameter>(reportParam.Name, this[reportParam.Name]));
							}
						}

					}
				}

				m_bIsTyped = true;
			}

			return this;
		}


		/// <summary>
		/// The type name matches case-insensitively; an unknown type yields nothing.
		/// </summary>
		public IEnumerable<ReportParameter> GetParameterByType(string strType)
		{
			foreach (var typedParameters in m_types)
			{
				foreach (var typedParam in typedParameters.Value)
				{
					// The key test sits in the inner loop, so every entry is visited even for
					// types that do not match.
					if (String.Compare(typedParameters.Key, strType, StringComparison.InvariantCultureIgnoreCase) == 0)
						yield return typedParam.Value;
				}
			}
		}

        /// <summary>
        /// Returns all parameter names of a given type
        /// </summary>
        /// <param name="strType">Type of parameter</param>
        /// <returns>Names of the parameters</returns>
        public IEnumerable<string> GetParameterNamesByType(string strType)
        {
            foreach (var typedParameters in m_types)
            {
                foreach (var typedParam in typedParameters.Value)
                {
                    if (String.Compare(typedParameters.Key, strType, StringComparison.InvariantCultureIgnoreCase) == 0)
                        yield return typedParam.Key;
                }
            }
        }
		/// <summary>
		/// Determines whether the specified parameter name contains parameter.
		/// </summary>
		/// <param name="strKey">The string key.</param>
		/// <returns>
		/// 	<c>true</c> if [contains parameter] [the specified string key]; otherwise, <c>false</c>.
		/// </returns>
		public bool ContainsParameter(string strKey)
		{
			if (string.IsNullOrEmpty(strKey))
				throw new ArgumentException("strKey is null or empty.", "strKey");

			return m_parameters.ContainsKey(strKey);

		}

		/// <summary>
		/// True when user or tag parameters exist but resolve to no user ids, or event-rule
		/// parameters exist but hold no ids; callers use this to tell "nothing selected" from "no
		/// restriction".
		/// </summary>
		public bool ContainsEmptyTypedParameters()
		{
			if ((GetParameterByType(TypedParameters.Users.ToString()).Count() > 0 || GetParameterByType(TypedParameters.Tags.ToString()).Count() > 0) && GetUsersInParameters().Count == 0)
			{
				return true;
			}
			else if (GetParameterByType(TypedParameters.EventRules.ToString()).Count() > 0 && GetEventRulesInParameters().Count == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes the parameter.
		/// </summary>
		/// <param name="strName">Name of the STR.</param>
		/// <returns></returns>
		public bool RemoveParameter(string strName)
		{
			if (string.IsNullOrEmpty(strName))
				throw new ArgumentException("strName is null or empty.", "strName");


			// Only the value is removed; entries in the typed index stay, so GetParameterByType
			// still returns the removed parameter.
			return m_parameters.Remove(strName);
		}



		/// <summary>
		/// Doing action for each parameter in this instance.
		/// </summary>
		/// <param name="action">The action.</param>
		public void ForEach(ParameterValues.Action action)
		{
			if (action == null)
				throw new ArgumentNullException("action", "action is null.");

			// The action must not add or remove parameters, because changing the dictionary while
			// enumerating its keys throws.
			foreach (string strKey in m_parameters.Keys)
			{
				action(strKey, m_parameters[strKey]);
			}
		}

		/// <summary>
		/// Gets the number of parameters inside this instance.
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			get { return m_parameters.Count; }
		}

		/// <summary>
		/// Gets the users in parameters.
		/// </summary>
		/// <returns>A list of user ids</returns>
		public List<int> GetUsersInParameters()
		{

			if (m_lstUsersInParameters == null)
			{
				// User ids come first, then users found through the tags are appended without
				// duplicates. Example: users [4, 7] plus tag members [7, 9] give [4, 7, 9].
				m_lstUsersInParameters = new List<int>(GetUsersFromUserParameters());

				List<int> lstTagIds = new List<int>(GetTagsFromTagParameters());

				if (lstTagIds.Count > 0)
				{
					// Fetched only when tag ids exist, so a report with no tag parameters makes no
					// directory call.
					foreach (WelmeRel.Online.Directory.GateUserBag user in new WelmeRel.Online.Directory.GateUserReader().GetUsersInTags(lstTagIds, 0, -1))
					{
						if (!m_lstUsersInParameters.Contains(user.Id))
						{
							m_lstUsersInParameters.Add(user.Id);
						}
					}
				}
			}
			// The cached list itself is returned; callers that sort or add to it change what later
			// calls see.
			return m_lstUsersInParameters;
		}

		/// <summary>
		/// Gets the event rules from parameters.
		/// </summary>
		/// <returns></returns>
		public List<int> GetEventRulesInParameters()
		{
			List<int> lstIDs = new List<int>();

			foreach (WelmeRel.Online.Reporting.ReportParameter param in GetParameterByType(TypedParameters.EventRules.ToString()))
			{
				lstIDs = extractIDs(param, lstIDs);
			}

			return lstIDs;
		}

		/// <summary>
		/// Gets the tags from the parameters.
		/// </summary>
		/// <returns></returns>
		public List<int> GetTagsFromTagParameters()
		{
			List<int> lstIDs = new List<int>();

			foreach (WelmeRel.Online.Reporting.ReportParameter param in GetParameterByType(TypedParameters.Tags.ToString()))
			{
				lstIDs = extractIDs(param, lstIDs);
			}

			return lstIDs;
		}


		/// <summary>
		/// Gets the users from user parameters.
		/// </summary>
		/// <returns></returns>
		public List<int> GetUsersFromUserParameters()
		{
			List<int> lstIDs = new List<int>();

			foreach (WelmeRel.Online.Reporting.ReportParameter param in GetParameterByType(TypedParameters.Users.ToString()))
			{
				lstIDs = extractIDs(param, lstIDs);
			}
			return lstIDs;
		}

		/// <summary>
		/// Collects integer ids from array or single-value parameters into lstIDs without
		/// duplicates; other value types, including strings of digits, add nothing.
		/// </summary>
		internal List<int> extractIDs(ReportParameter param, List<int> lstIDs)
		{
			if (lstIDs == null)
				lstIDs = new List<int>();


			if (param is WelmeRel.Online.Reporting.ArrayReportParameter)
			{
				WelmeRel.Online.Reporting.ArrayReportParameter arrayParameter = (WelmeRel.Online.Reporting.ArrayReportParameter)param;

				// Only the first element's type is checked, so an array that starts with a number
				// is converted as a whole.
				if (arrayParameter.Value.Length > 0 &&
					(arrayParameter.Value[0] is short ||
					 arrayParameter.Value[0] is int ||
					 arrayParameter.Value[0] is long))
				{
					foreach (int iID in arrayParameter.ToList<int>())
					{
						if (!lstIDs.Contains(iID))
						{
							lstIDs.Add(iID);
						}
					}
				}
			}

			if (param is WelmeRel.Online.Reporting.GenericReportParameter)
			{
				WelmeRel.Online.Reporting.GenericReportParameter genericParameter = (WelmeRel.Online.Reporting.GenericReportParameter)param;

				if (genericParameter.Value is short ||
					genericParameter.Value is int ||
					genericParameter.Value is long)
				{
					// Convert.ToInt32 throws OverflowException for a long outside the int range.
					int iValue = Convert.ToInt32(genericParameter.Value);

					if (!lstIDs.Contains(iValue))
					{
						lstIDs.Add(iValue);
					}
				}
			}
			return lstIDs;
		}

		/// <summary>
		/// XOR of per-parameter hashes, so the result does not depend on parameter order, but two
		/// equal parameters cancel each other.
		/// </summary>
		public int CalculateHash()
		{
			int iHash = 0;

			ForEach(
				delegate(string name, ReportParameter parameter)
				{
					iHash ^= calculateHash(name, parameter);
				}
				);
			return iHash;
		}


		/// <summary>
		/// Shallow copy: the parameter objects are shared and the type index, merged sets and user
		/// cache are not carried over.
		/// </summary>
		public ParameterValues Copy()
		{
			ParameterValues parameters = new ParameterValues();

			ForEach(
				delegate(string name, ReportParameter param)
				{
					parameters.AddParameter(name, param);
				}
				);
			return parameters;
		}
		#endregion

		#region private members



		static int calculateHash(string name, ReportParameter param)
		{
			if (param is WelmeRel.Online.Reporting.PeroidicalParameter)
			{
				WelmeRel.Online.Reporting.PeroidicalParameter peroidical = param as WelmeRel.Online.Reporting.PeroidicalParameter;

				// The period hash ignores the name, so two period parameters with the same range
				// cancel each other in CalculateHash.
				return peroidical.PeriodStart.GetHashCode() ^ peroidical.PeriodEnd.GetHashCode();

			}
			else if (param is WelmeRel.Online.Reporting.GenericReportParameter)
			{
				WelmeRel.Online.Reporting.GenericReportParameter genericParameter = param as WelmeRel.Online.Reporting.GenericReportParameter;

				return name.GetHashCode() ^ genericParameter.Value.GetHashCode();
			}
			else if (param is WelmeRel.Online.Reporting.ArrayReportParameter)
			{
				WelmeRel.Online.Reporting.ArrayReportParameter arrayParameter = param as WelmeRel.Online.Reporting.ArrayReportParameter;

				int iTempHash = name.GetHashCode();

				foreach (object obj in arrayParameter.Value)
				{
					// Each element is XORed into the name hash, so arrays with the same values in
					// any order hash alike, and a value that appears twice drops out.
					iTempHash ^= obj.GetHashCode();
				}

				return iTempHash;
			}
			else
			{
				return param.GetHashCode();
			}
		}


		#endregion

		#region static members

		/// <summary>
		/// Gets the eligible parameter values.
		/// Eligible parameter values contains new or extends the sets of tag or user parameters if it contains
		/// any value already in users or tags
		/// </summary>
		/// <param name="report">The report.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns></returns>
		public static ParameterValues GetEligibleParameterValues(Report report, ParameterValues parameters)
		{
			// Builds from a copy so the passed-in parameters keep their values; they do, however,
			// get their user cache filled.
			ParameterValues eligibleParameters = parameters.Copy();

			List<int> lstUsers = parameters.GetUsersInParameters();

			List<int> lstTags = parameters.GetTagsFromTagParameters();

			List<int> lstEligibleTags = new List<int>();

			if (lstUsers.Count > 0)
			{
				// This sorts the cached list of parameters in place; BinarySearch below needs it
				// in ascending order.
				lstUsers.Sort();
				//search for them
				foreach (Privitix.Directory.UserTag userTag in new Privitix.Directory.UserTagReader().GetByApplication(report.ApplicationID))
				{
					if (!lstTags.Contains(userTag.ID))
					{
						var bIsTagOk = true;

						// A tag qualifies only when all of its users are already selected; a tag
						// with no users always qualifies.
						foreach (int iUserID in userTag.UsersIDs)
						{
							if (lstUsers.BinarySearch(iUserID) < 0)
							{
								bIsTagOk = false;
								break;
							}
						}

						if (bIsTagOk)
							lstEligibleTags.Add(userTag.ID);
					}
				}
			}

			// Extra tags are added only to tag parameters that already hold a value; the ids are
			// boxed ints next to whatever values were there.
			if (lstEligibleTags.Count > 0)
			{

				foreach (string strParameterName in parameters.GetParameterNamesByType(TypedParameters.Tags.ToString()))
				{
					List<object> lstParams = new List<object>();

					if (parameters[strParameterName] is WelmeRel.Online.Reporting.ArrayReportParameter)
					{
						lstParams = (parameters[strParameterName] as WelmeRel.Online.Reporting.ArrayReportParameter).ToList<object>();
					}
					else if (parameters[strParameterName] is WelmeRel.Online.Reporting.GenericReportParameter)
					{
						lstParams.Add((parameters[strParameterName] as WelmeRel.Online.Reporting.GenericReportParameter).Value);
					}

					if (lstParams.Count > 0)
					{
						lstParams.AddRange(lstEligibleTags.ConvertAll(delegate(int _i) { return (object)_i; }));
						eligibleParameters.AddParameter(strParameterName, new ArrayReportParameter(lstParams.ToArray()));
					}
				}
			}


			if (lstUsers.Count > 0)
			{
				foreach (string strParameterName in parameters.GetParameterNamesByType(TypedParameters.Users.ToString()))
				{
					List<object> lstParams = new List<object>();

					if (parameters[strParameterName] is WelmeRel.Online.Reporting.ArrayReportParameter)
					{
						lstParams = (parameters[strParameterName] as WelmeRel.Online.Reporting.ArrayReportParameter).ToList<object>();
					}
					else if (parameters[strParameterName] is WelmeRel.Online.Reporting.GenericReportParameter)
					{
						lstParams.Add((parameters[strParameterName] as WelmeRel.Online.Reporting.GenericReportParameter).Value);
					}

					// Every user resolved from users and tags is merged into each user parameter,
					// so a single value turns into an array.
					foreach (int iUserID in lstUsers)
					{
						if (!lstParams.Contains(iUserID))
							lstParams.Add(iUserID);
					}
					eligibleParameters.AddParameter(strParameterName, new ArrayReportParameter(lstParams.ConvertAll<object>(delegate(object _iUserID) { return _iUserID; }).ToArray()));
				}
			}


			// The copy is untyped, so typing is done here again against the report's query before
			// it is returned.
			eligibleParameters = eligibleParameters.WithParameterType(report);

			return eligibleParameters;
		}

		#endregion

		#endregion


		public delegate void Action(string strName, WelmeRel.Online.Reporting.ReportParameter parameter);
	}
}
