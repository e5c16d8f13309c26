/*
 * Splits a text stream into rows of trimmed fields for subclasses whose Parse builds typed objects
 * from GetData. The first line is a header that fixes each row's width. Semicolons count as
 * commas, and a doubled quote inside a quoted field becomes one quote.
 */
using System.Collections.Generic;
using System.IO;

using System;
using System.Text;
using System.Xml.Schema;

namespace Privitix.Parsers
{
    public abstract class CsvParser<T>
    {
        private Stream m_stream;

        public abstract List<T> Parse();

        public CsvParser( Stream stream )
        {
            m_stream = stream;
        }

        protected string[][] GetData()
        {
            List<string[]> parsedLines = new List<string[]>();

            // Disposing the reader also closes the stream, so GetData works once per parser.
            using( StreamReader readFile = new StreamReader( m_stream, true ) )
            {
                string line = readFile.ReadLine();
                // An empty stream or a blank first line yields no rows at all.
                if( !String.IsNullOrEmpty( line ) )
                {
                    // The replacement reaches quoted text too, so the line "a;b",c gives the
                    // fields a,b and c.
                    line = line.Replace( ';', ',' );
                    List<string> header = new List<string>();
                    // The field reader leaves i on the separating comma and the loop's ++i steps
                    // past it, so a trailing comma adds no empty field: a,b, gives two fields.
                    for( int i = 0; i < line.Length; ++i )
                    {
                        string strField = m_ReadCsvField( line, ref i );
                        strField = strField.Trim();
                        header.Add( strField );
                    }
                    parsedLines.Add( header.ToArray() );

                    while( ( line = readFile.ReadLine() ) != null )
                    {
                        // Fields beyond the header's count are dropped; missing fields stay null.
                        string[] fields = new string[header.Count];
                        // Blank data lines are skipped rather than added as empty rows.
                        if( !String.IsNullOrEmpty( line ) )
                        {
                            int currentField = 0;
                            line = line.Replace( ';', ',' );
                            for( int i = 0; i < line.Length; ++i )
                            {
                                string strField = m_ReadCsvField( line, ref i );
                                if( currentField < fields.Length )
                                    fields[currentField++] = strField.Trim();
                            }
                            parsedLines.Add( fields );
                        }
                    }
                }
            }

            return parsedLines.ToArray();
        }

        private string m_ReadCsvField( string strLine, ref int i )
        {
            StringBuilder field = new StringBuilder();
            bool bQuoted = false;

            while( i < strLine.Length )
            {
                if( strLine[i] == ',' && !bQuoted )
                    break;

                if( strLine[i] == '\"' )
                {
                    // Inside quotes, a doubled quote with at least one more character after it
                    // appends one quote, so "x""y" reads as x"y.
                    if( bQuoted && ( i + 2 < strLine.Length ) && ( strLine[i + 1] == '\"' ) )
                    {
                        ++i;
                    }
                    else
                    { 
                        bQuoted = !bQuoted;
                        ++i;
                        continue;
                    }
                }

                field.Append( strLine[i] );
                ++i;
            }

            return field.ToString();
        }
    }

    public class CsvParserException : Exception
    {
		public CsvParserException( string strMessage )
            : base( strMessage ) { }
    }
}
