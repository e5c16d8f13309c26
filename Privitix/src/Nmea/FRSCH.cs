using System;

namespace Privitix.Nmea
{
	/// <summary>
	/// Defines the type of a FRSCH sentence
	/// </summary>
	public enum FRSCHType
	{
		Unknown = -1,
		ColumnNames = 0,
		ColumnTypes = 1,
	}

	/// <summary>
	/// A class for handling FRSCHs
	/// </summary>
	public class FRSCH : NmeaBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="arrNames"></param>
		public FRSCH(string[] arrNames)
		{
			m_arrNames = arrNames;
			m_schType = FRSCHType.ColumnNames;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="arrTypes"></param>
		public FRSCH(Type[] arrTypes)
		{
			m_arrType = arrTypes;
			m_schType = FRSCHType.ColumnTypes;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		public FRSCH(Sentence sentence) : base(sentence)
		{
		}

		/// <summary>
		/// static check if sentence is a FRSCH.
		/// </summary>
		/// <param name="sentence"></param>
		/// <returns>true if sentece is $FRSCH, false otherwise.</returns>
		public static bool IsFRSCH(Sentence sentence)
		{
			//FRSCH => $FRSCH,0,column1,..,columnN
			return sentence != null ? sentence.GetCommand() == "$FRSCH" : false;
		}

		/// <summary>
		/// Returns the type of FRSCH sentence
		/// </summary>
		public FRSCHType FRSCHType
		{
			get { return m_schType; }
		}

		/// <summary>
		/// Returns the number of columns in the schema
		/// </summary>
		public int ColumnCount
		{
			// Field 0 is the command and field 1 the schema type, so two fields are not columns.
			get { return ToSentence().FieldCount - 2; }
		}

		/// <summary>
		/// Returns the index of the column, or -1 if it is not found. The type must be column name.
		/// </summary>
		/// <param name="strColumnName"></param>
		/// <returns>The column index</returns>
		public int GetColumnIndex(string strColumnName)
		{
			if (m_schType != FRSCHType.ColumnNames)
			{
				throw new InvalidOperationException("This FRSCH sentence is not of ColumnName type");
			}
			// FindField searches the whole sentence, so the command or type field could also match
			// a name.
			int iIndex = ToSentence().FindField(strColumnName);
			if (iIndex != -1)
			{
				// Subtracting two turns a sentence field index into a column index, e.g. field 2
				// becomes column 0.
				iIndex -= 2;
			}
			return iIndex;
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <returns></returns>
		protected override Sentence BuildSentence()
		{
			SentenceBuilder builder = new SentenceBuilder();
			builder.SetCommand("$FRSCH");
			
			if (m_arrNames != null)
			{
				builder.SetField(1, "0");
				for (int i = 0; i < m_arrNames.Length; i++)
				{
					builder.SetField(i + 2, m_arrNames[i]);
				}
			}
			// If both arrays were set the type fields would overwrite the names; each constructor
			// sets only one.
			if (m_arrType != null)
			{
				builder.SetField(1, "1");
				for (int i = 0; i < m_arrType.Length; i++) 
				{
					// Types are written by their full type name, as Type.ToString gives it.
					builder.SetField(i + 2, m_arrType[i].ToString());
				}
			}
			return builder.ToSentence();
		}

		/// <summary>
		///  <see cref="NmeaBase"/>
		/// </summary>
		/// <param name="sentence"></param>
		protected override void ParseSentence(Sentence sentence)
		{
			if (!IsFRSCH(sentence))
			{
				throw new NmeaFormatException("Not a FRSCH sentence");
			}

			// Only the type flag is parsed; column names stay in the stored sentence and are read
			// from it on demand.
			switch (sentence.GetField(1)) {
				case "0": m_schType = FRSCHType.ColumnNames; break;
				case "1": m_schType = FRSCHType.ColumnTypes; break;
				// Any flag other than "0" or "1" leaves the type Unknown, and GetColumnIndex will
				// then throw.
				default: m_schType = FRSCHType.Unknown; break;
			}
		}

		private string[] m_arrNames = null;
		private Type[] m_arrType = null;
		private FRSCHType m_schType = FRSCHType.Unknown;

	}
}
