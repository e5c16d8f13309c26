/*
 * Holds a cleanup period as separate year, month and day counts, parsed from or printed to a
 * "y-M-d h:m:s" string. ToDateTime turns the period into a cutoff by subtracting those counts from
 * the current UTC time. Equality and ordering compare the three counts field by field.
 */
using System;
using System.Text.RegularExpressions;

namespace WelmeRel.Cleanup.Providers
{
  public class PeriodHelper : IComparable
  {
    private int m_iYear  = 0;
    private int m_iMonth = 0;
    private int m_iDay   = 0;

    public PeriodHelper( string strPeriod )
    {
      if( !String.IsNullOrEmpty( strPeriod ) )
      {
        // The text must include a time part for the match to succeed, and the time groups are then
        // ignored. On null, empty or unmatched input all three counts stay 0, so IsEmpty is true.
        Match m = Regex.Match( strPeriod, @"(?<y>\d+)-(?<M>\d+)-(?<d>\d+) (?<h>\d+):(?<m>\d+):(?<s>\d+)" );
        if( m.Success )
        {
          m_iYear  = Convert.ToInt32( m.Groups[ "y" ].Value );
          m_iMonth = Convert.ToInt32( m.Groups[ "M" ].Value );
          m_iDay   = Convert.ToInt32( m.Groups[ "d" ].Value );
        }
      }
    }

    public PeriodHelper( int iYear, int iMonth, int iDay )
    {
      m_iYear  = iYear ;
      m_iMonth = iMonth;
      m_iDay   = iDay  ;
    }

    public int Year
    {
      get { return m_iYear; }
    }

    public int Month
    {
      get { return m_iMonth; }
    }

    public int Day
    {
      get { return m_iDay; }
    }

    public bool IsEmpty
    {
      get { return Year <= 0 && Month <= 0 && Day <= 0; }
    }

    public DateTime ToDateTime()
    {
      DateTime dt = DateTime.UtcNow;

      // Years are subtracted first, then months, then days. For example, a period of 0-1-2 taken
      // on 31 March gives 28 or 29 February after the month step, then two days earlier.
      dt = dt.AddYears ( -Year  );
      dt = dt.AddMonths( -Month );
      dt = dt.AddDays  ( -Day   );
      return dt;
    }

    public override string ToString()
    {
      // The output matches the constructor's pattern, so ToString and the string constructor
      // round-trip the three counts.
      return String.Format( "{0}-{1}-{2} 0:0:0", Year, Month, Day );
    }

    public override bool Equals( object obj )
    {
      if( obj == null )
        return false;

      PeriodHelper peerID = obj as PeriodHelper;
      return Equals( peerID );
    }

    public bool Equals( PeriodHelper b )
    {
      if( b == null )
        return false;
      return Year == b.Year && Month == b.Month && Day == b.Day;
    }

    public override int GetHashCode()
    {
      return Year ^ Month ^ Day;
    }

    public int CompareTo( Object obj )
    {
      PeriodHelper b = obj as PeriodHelper;
      if( b == null )
        return 1;
      // Comparison is by component, not by total length: 0-0-40 sorts before 0-1-0 because the
      // months differ first.
      if( Year == b.Year )
      {
        if( Month == b.Month )
        {
          if( Day == b.Day )
          {
            return 0;
          }
          else
          {
            return Day - b.Day;
          }
        }
        else
        {
          return Month - b.Month;
        }
      }
      else
      {
        return Year - b.Year;
      }
    }

    public static PeriodHelper Min( PeriodHelper a, PeriodHelper b )
    {
      // On a tie, a is returned.
      if( b.CompareTo( a ) < 0 )
      {
        return b;
      }
      else
      {
        return a;
      }
    }

    public static PeriodHelper Empty
    {
      get { return new PeriodHelper( 0, 0, 0 ); }
    }

    public static PeriodHelper MinAllowed
    {
      get { return new PeriodHelper( 0, 0, 1); }
    }
  }
}
