/*
 * Stores the points-of-interest part of an event expression in a location_event_expression row,
 * linked to the parent expression by gate_event_expression_id. The MySQL and MSSQL classes add
 * nothing to the shared SQL base. Categories are parsed lazily from a semicolon-separated column
 * and cached, and Update writes them back through RawCategories before saving.
 */
using System;
using System.Text;
using System.Data.Common;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Threading;
using Privitix.Directory;
using WelmeRel.Online;
using WelmeRel.Online.Event;
using WelmeRel.Online.Event.DAO;
using WelmeRel.PointsOfInterest.EventExpression;

namespace WelmeRel.PointsOfInterest.DAO
{
	public class PointOfInterestEventExpressionDAOMySQL : PointOfInterestEventExpressionDAOSQL
	{
	}


	public class PointOfInterestEventExpressionDAOMSSQL : PointOfInterestEventExpressionDAOSQL
	{
	}


	public abstract class PointOfInterestEventExpressionDAOSQL : EventExpressionDAOSQL
	{
		/// <summary>
		/// Null until Categories is first read; after that, changes to this list are what Update
		/// saves.
		/// </summary>
		List<int> m_ListCategories = null;

		public PointOfInterestEventExpressionDAOSQL() : base(true)
		{
			AddTable("location_event_expression");
		}

		public List<int> Categories
		{
			get
			{
				if (m_ListCategories == null)
				{
					string strCategories = GetString("location_event_expression", "categories");
					if (string.IsNullOrEmpty(strCategories))
						m_ListCategories = new List<int>();
					else
						m_ListCategories = new List<int>(Array.ConvertAll<string, int>(strCategories.Split(';'), strIn => {return int.Parse(strIn);}));
				}

				return m_ListCategories;
			}
		}

		public PointOfInterestAction Action
		{
			get { return (PointOfInterestAction) GetInteger("location_event_expression", "action"); }
			set { SetInteger("location_event_expression", "action", (int) value); }
		}

		public int Tolerance
		{
			get { return GetInteger("location_event_expression", "tolerance"); }
			set { SetInteger("location_event_expression", "tolerance", value); }
		}

		public string RawCategories
		{
			get
			{
				StringBuilder strBuilder = new StringBuilder();
				foreach (int iCategory in Categories)
				{
					strBuilder.Append(iCategory);
					strBuilder.Append(';');
				}

				// Drops the trailing separator, so [1, 4, 7] gives "1;4;7" and an empty list gives
				// an empty string.
				if (strBuilder.Length > 0)
					strBuilder.Length--;

				return strBuilder.ToString();
			}
		}

		protected override void OnRowInserted(RowUpdatedEventArgs e)
		{
			base.OnRowInserted(e);
			// The child row can get the parent's ID only once the parent row has been inserted,
			// because that is when the ID exists.
			if (e.Row.Table.TableName == PARENT_TABLE_NAME)
				SetInteger("location_event_expression", "gate_event_expression_id", ID);
		}

		protected override void OnLoaded(string strLoadedTableName)
		{
			if (strLoadedTableName == PARENT_TABLE_NAME)
			{
				Fill("SELECT * FROM location_event_expression WHERE gate_event_expression_id = " + ID,
					"location_event_expression");

				// If no child row exists yet, setting the link column creates one for Update to
				// save.
				if (IsDerivedTableEmpty("location_event_expression"))
					SetInteger("location_event_expression", "gate_event_expression_id", ID);
			}

			base.OnLoaded(strLoadedTableName);
		}

		public override void Update()
		{
			SetString("location_event_expression", "categories", RawCategories);
			base.Update();
		}
	}
}
