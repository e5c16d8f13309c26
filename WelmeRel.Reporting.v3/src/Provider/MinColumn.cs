/*
 * Keeps the smallest value read through the column's DataField since the last Flush or Reset. Peek
 * reports it without clearing it, and Flush reports it and starts again from null. The saved state
 * is just the held value, which RestoreState takes back only if it is IComparable.
 */
using System;
using WelmeRel.Online.Message;
using Privitix.Reflection;
using Privitix.Localization;

namespace WelmeRel.Reporting.v3.Provider
{
  /// <summary>
  /// Keeps the smallest value seen; values must be comparable with the first value kept, or
  /// CompareTo can throw.
  /// </summary>
  [Loadable(Installable = false)]
  public class MinColumn : ComputedColumn
  {
    private IComparable m_Result = null;

    public MinColumn()
    {
    }

    public MinColumn(string strName, string strDescription, DataField field) : base(strName, strDescription, field)
    {
    }

    public override Type[] InputTypes
    {
      get { return new Type[] { typeof(double), typeof(int), typeof(DateTime) }; }
    }

    public override Type OutputType
    {
      // The output follows the DataField's own type, so an int field yields an int minimum.
      get { return this.DataField.DataType; }
    }

    protected override void DoEval(DataFieldResolver fncItemValueProvider)
    {
      object value = fncItemValueProvider.Invoke(this.DataField);

      // For example, the values 4, 2 and 9 leave 2: 4 is kept first, 2 compares smaller and
      // replaces it, and 9 does not.
      if (value != null && value is IComparable)
      {
        // Ties keep the value first seen; nulls and non-comparable values are ignored.
        if (m_Result == null || m_Result.CompareTo(value) > 0)
          m_Result = (IComparable)value;
      }
    }

    public override object Peek()
    {
      return m_Result;
    }

    public override object Flush()
    {
      object objRetVal = Peek();
      m_Result = null;
      return objRetVal;
    }


    public override void Reset()
    {
      m_Result = null;
    }

    public override object SaveState()
    {
      return m_Result;
    }

    public override void RestoreState(object oState)
    {
      m_Result = oState as IComparable;
    }

    public override string TypeDisplayName
    {
      get
      {
        return "Min";
      }
    }
  }
}
