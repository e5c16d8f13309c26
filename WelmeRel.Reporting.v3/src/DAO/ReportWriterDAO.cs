/*
 * Reads and writes one report row together with its parameter and recipient child rows, which live
 * in one DataSet joined by report_id. LoadByID fills the report table, and OnLoaded then fills
 * both child tables for the loaded ID. The Parameters and Recipients setters only stage values.
 * Update reconciles those staged values against the stored child rows, deleting, updating and
 * adding rows, before base.Update persists everything. The getters read DataSet rows, not staged
 * values, so a get right after a set returns stored data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Privitix.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
	class ReportWriterDAO : DAOItem
	{
		private const string TABLE = "reportv3_report";
		private const string PARAMETER_TABLE = "reportv3_report_parameter";
		private const string RECIPIENT_TABLE = "reportv3_report_recipient";

		#region Static members

		/// <summary>
		/// Maps a stored parameter class name to its loaded Type, shared by every instance and
		/// guarded by a lock on itself.
		/// </summary>
		private static readonly IDictionary<string, Type> m_nameToType = new Dictionary<string, Type>();

		#endregion

		/// <summary>
		/// Staged values for Update. Both start empty, so calling Update without setting Parameters
		/// or Recipients deletes every stored parameter or recipient row of the report.
		/// </summary>
		private ParameterValues m_parameters = new ParameterValues();
		private List<int> m_recipients = new List<int>();

		public ReportWriterDAO()
			: base( TABLE )
		{
			AddTable( PARAMETER_TABLE );
			AddTable( RECIPIENT_TABLE );

			DataColumn reportColumn = DataSet.Tables[TABLE].Columns["report_id"];
			DataColumn reportParameterColumn = DataSet.Tables[PARAMETER_TABLE].Columns["report_id"];
			DataColumn reportRecipientColumn = DataSet.Tables[RECIPIENT_TABLE].Columns["report_id"];
			
			DataSet.Relations.Add( "report_relation", reportColumn, reportParameterColumn );
			DataSet.Relations.Add( "report_recipients_relation", reportColumn, reportRecipientColumn );

			DataColumn parameterIDColumn = DataSet.Tables[PARAMETER_TABLE].Columns["report_parameter_id"];
			parameterIDColumn.AutoIncrement = true;
			// A seed and step of -1 give new rows temporary keys -1, -2 and so on, kept apart from
			// the positive keys of stored rows.
			parameterIDColumn.AutoIncrementSeed = -1;
			parameterIDColumn.AutoIncrementStep = -1;

			DataColumn recipientIDColumn = DataSet.Tables[RECIPIENT_TABLE].Columns["report_recipient_id"];
			recipientIDColumn.AutoIncrement = true;
			recipientIDColumn.AutoIncrementSeed = -1;
			recipientIDColumn.AutoIncrementStep = -1;
		}

		#region DAOItem implementation
		public override void LoadByID( int iID )
		{
			// Clearing first stops child rows of a previously loaded report from lingering in the
			// DataSet.
			DataSet.Tables[PARAMETER_TABLE].Clear();
			DataSet.Tables[RECIPIENT_TABLE].Clear();
			Fill( string.Format( "SELECT * FROM {0} WHERE report_id = {1}", TABLE, iID ), TABLE );
			if ( IsBaseEmpty )
			{
				throw new Privitix.DAO.NotFoundException( "Report ID = " + iID + " does not exist" );
			}
		}

		protected override void OnLoaded( string strTableName )
		{
			base.OnLoaded( strTableName );

			// Only the report table's load starts the child loads. The child tables are filled
			// with the ID that was just loaded.
			if ( strTableName == TABLE )
			{
				// Load parameters
                string strSqlCommand = string.Format("SELECT * FROM {0} WHERE report_id = {1}", PARAMETER_TABLE, ID);
				Fill( strSqlCommand, PARAMETER_TABLE );

                // Load recipients
                strSqlCommand = string.Format("SELECT * FROM {0} WHERE report_id = {1}", RECIPIENT_TABLE, ID);
                Fill(strSqlCommand, RECIPIENT_TABLE);
			}
		}
		#endregion

		#region Public properties
		public string Name
		{
			get { return GetString( "name" ); }
			set { SetString( "name", value ); }
		}

		public string Description
		{
			get { return GetString( "description" ); }
			set { SetString( "description", value ); }
		}

		public int ReportDefinitionID
		{
			get { return GetInteger( "report_definition_id" ); }
			set { SetInteger( "report_definition_id", value ); }
		}

        public int ApplicationID
        {
            get { return GetInteger("application_id"); }
            set { SetInteger("application_id", value); }
        }

        public string GetApplicationType()
        {
           string strSQL = string.Format( "SELECT bo_type FROM applications WHERE application_id = {0}", ApplicationID );
           object obj = ExecuteScalar( strSQL );
           // Convert.ToString turns a null or DBNull result into an empty string, so an unknown
           // application gives "" rather than an exception.
           return Convert.ToString( obj );
        }

		public int RendererID
		{
			get { return GetInteger( "renderer_id" ); }
			set { SetInteger( "renderer_id", value ); }
		}

		public bool ShowParameters
		{
			get { return GetBool( "show_parameters" ); }
			set { SetBool( "show_parameters", value ); }
		}

		public string FileName
		{
			get { return GetString( "file_name" ); }
            set { SetString("file_name", value); }
		}

		public ReportDeliveryTransport DeliveryTransport
		{
			get { return ( ReportDeliveryTransport ) GetInteger( "delivery_transport" ); }
			set { SetInteger( "delivery_transport", ( int ) value ); }
		}

		public ParameterValues Parameters
		{
			set
			{
				m_parameters = value;
			}

			get
			{
				// Builds a fresh collection from the parameter rows on every read, loading each
				// class through the shared cache the same way ReportReaderDAO does.
				ParameterValues parameters = new ParameterValues();
				foreach ( DataRow parameterRow in DataSet.Tables[PARAMETER_TABLE].Rows )
				{
					string strData = GetString( "data", parameterRow );
					string strClassName = GetString( "type", parameterRow );
					string strName = GetString( "name", parameterRow );
					bool visible = GetBool( "visible", parameterRow );

					Type paramType = null;
					lock ( m_nameToType )
					{
						if ( !m_nameToType.TryGetValue( strClassName, out paramType ) )
						{
							AssemblyName assemblyName = new AssemblyName( GetString( "assembly_name", parameterRow ) );
							Assembly assemblyToLoad = Assembly.Load( assemblyName );
							m_nameToType[strClassName] = paramType = assemblyToLoad.GetType( strClassName );
						}
					}

					XmlSerializer deserializer = new XmlSerializer( paramType );
					using ( Stream inputStream = new MemoryStream( UTF8Encoding.UTF8.GetBytes( strData ) ) )
					{
						WelmeRel.Online.Reporting.ReportParameter parameter = ( WelmeRel.Online.Reporting.ReportParameter ) deserializer.Deserialize( inputStream );
						parameter.Visible = visible;
						parameters.AddParameter( strName, parameter );
					}
				}

				return parameters;
			}
		}

		public IEnumerable<int> Recipients
		{
			get
			{
				foreach ( DataRow recipientRow in DataSet.Tables[RECIPIENT_TABLE].Rows )
				{
					int iTagID = GetInteger( "tag_id", recipientRow );
					yield return iTagID;
				}
			}

			set
			{
				// Copies the sequence into a new list, so later changes to the caller's collection
				// do not affect what Update writes.
				m_recipients = new List<int>( value );
			}
		}

		public bool IgnoreSendingBlank
		{
			get { return GetBool( "ignore_send_blank" ); }
			set { SetBool( "ignore_send_blank", value ); }
		}
		#endregion

		#region DAOItem implementation
		public override void Update()
		{
			// A new report row is attached to its table before the child tables are reconciled
			// against it.
			if ( IsBaseNew )
				DataSet.Tables[TABLE].Rows.Add( BaseDataRow );

			// Skips child reconciliation when the report row is marked deleted.
			if(BaseDataRow.RowState != DataRowState.Deleted)
			{
                string strSQL = string.Format("SELECT * FROM {0} WHERE report_id = {1}", PARAMETER_TABLE, ID);
				Fill( strSQL, PARAMETER_TABLE );

				DataTable parameterTable = DataSet.Tables[PARAMETER_TABLE];
				foreach ( DataRow parameterRow in parameterTable.Rows )
				{
					string strName = GetString( "name", parameterRow );
					if ( !m_parameters.ContainsParameter( strName ) )
					{
						parameterRow.Delete();
					}
					else
					{
						var parameter = m_parameters[strName];
						m_setParameterValues( parameterRow, strName, parameter );
					}

					// Each processed name is removed from the staged set, so only names with no
					// stored row are left for the add step. With stored {A, B} and staged {B, C},
					// A is deleted, B is updated and C is added.
					m_parameters.RemoveParameter( strName );
				}

				// New parameter rows receive the negative temporary keys set up in the
				// constructor.
				m_parameters.ForEach( delegate( string name, WelmeRel.Online.Reporting.ReportParameter parameter )
				{
					DataRow parameterRow = parameterTable.NewRow();
					m_setParameterValues( parameterRow, name, parameter );

					parameterTable.Rows.Add( parameterRow );
				} );

                strSQL = string.Format("SELECT * FROM {0} WHERE report_id = {1}", RECIPIENT_TABLE, ID);
				Fill( strSQL, RECIPIENT_TABLE );

				foreach ( DataRow row in DataSet.Tables[RECIPIENT_TABLE].Rows )
				{
					// Stored tags that are not staged are deleted. With stored {10, 11} and staged
					// {11, 12}, tag 10 is deleted here.
					if ( !m_recipients.Contains( GetInteger( "tag_id", row ) ) )
					{
						row.Delete();
					}
				}

				foreach ( int iTagID in m_recipients )
				{
					// Existing tags are left as they are and only missing tags get a new row. In
					// the same example only 12 is added.
					DataRow row = FindRow( RECIPIENT_TABLE, delegate( DataRow dr ) { return GetInteger( "tag_id", dr ) == iTagID; } );
					if ( row == null )
					{
						row = DataSet.Tables[RECIPIENT_TABLE].NewRow();

						SetInteger( row, "report_id", this.ID );
						SetInteger( row, "tag_id", iTagID );

						DataSet.Tables[RECIPIENT_TABLE].Rows.Add( row );
					}
				}
			}

			base.Update();
		}

		private void m_setParameterValues( DataRow row, string strParameterName, WelmeRel.Online.Reporting.ReportParameter parameter )
		{
			SetInteger( row, "report_id", this.ID );
			SetString( row, "name", strParameterName );

			SetBool( row, "visible", parameter.Visible );

			XmlSerializer serializer = new XmlSerializer( parameter.GetType() );
			XmlWriterSettings settings = new XmlWriterSettings();
			// No byte order mark, matching the encoding used by the layout revision writer.
			settings.Encoding = new UTF8Encoding( false );
			using ( MemoryStream outputStream = new MemoryStream() )
			{
				using ( XmlWriter writer = XmlWriter.Create( outputStream, settings ) )
				{
					serializer.Serialize( writer, parameter );
					SetString( row, "data", UTF8Encoding.UTF8.GetString( outputStream.ToArray() ) );
				}
			}

			// The full class name and the simple assembly name are what the readers pass to
			// Assembly.Load and GetType to rebuild this parameter.
			SetString( row, "type", parameter.GetType().FullName );
			SetString( row, "assembly_name", parameter.GetType().Assembly.GetName().Name );
		}
		#endregion
	}
}
