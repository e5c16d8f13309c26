/*
 * Turns a series of fuel-level readings into total consumption. Each nonzero reading extends the
 * current run of falling level. A jump of 25 or more above the last reading closes that run and
 * adds its drop to the banked consumption. Peek reports the banked amount plus the drop of the
 * open run. Flush returns that value and restarts from the latest level.
 */
using System;
using WelmeRel.Online.Message;
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3.Provider
{
  [Loadable(Installable=false)]
  public class FuelColumn : ComputedColumn
  {
    double m_dblStartValue;
    bool m_bStartValueSet;
    double m_dblEndValue;
    double m_dblConsumption;

    public FuelColumn()
    {
    }

    public FuelColumn(string strName, string strDescription, DataField field) : base(strName, strDescription, field)
    {
    }

    public override Type[] InputTypes
    {
      get { return new Type[] {typeof(double)}; }
    }

    public override Type OutputType
    {
      get { return typeof(double); }
    }

    protected override void DoEval(DataFieldResolver fncItemValueProvider)
    { 
      object o = fncItemValueProvider.Invoke(this.DataField);
      
      if (o is double)
      {
        double dblTemp = (double)o;
        if (dblTemp != 0) // zero value might create gap due to GPS loss
        {
          if (!m_bStartValueSet)
          {
            m_dblStartValue = dblTemp;
            m_dblEndValue = dblTemp;
            m_bStartValueSet = true;
          }
          // Example: readings 80, 70, 100, 90. The 100 is 30 above 70, so 80-70=10 is banked and
          // the run restarts at 100. Peek then gives 10 + (100-90) = 20.
          if ((dblTemp - m_dblEndValue) >= 25.0)
          { // we start again...
            m_dblConsumption += m_dblStartValue - m_dblEndValue;
            m_dblStartValue = dblTemp;
          }
          m_dblEndValue = dblTemp;
        }
      }
    }

    public override object Peek()
    {
      // Start minus end is the drop since the run began. It is negative if the level rose by less
      // than 25.
      return m_dblConsumption + (m_dblStartValue - m_dblEndValue);
    }

    public override object Flush()
    {
      double dblRetVal = (double)Peek();
      // The next period starts from the last reading, so no consumption is lost or counted twice
      // across a flush. m_bStartValueSet stays true.
      m_dblStartValue = m_dblEndValue;
      m_dblConsumption = 0;

      return dblRetVal;
    }

    public override void Reset()
    {
      m_dblStartValue = 0.0;
      m_bStartValueSet = false;
      m_dblEndValue = 0.0;
      m_dblConsumption = 0.0;
    }

    public override object SaveState()
    {
      return new object[] { m_bStartValueSet, m_dblStartValue, m_dblEndValue, m_dblConsumption };
    }

    public override void RestoreState(object oState)
    {
      object[] states = oState as object[];

      // Any state that is not a four-element array is ignored and leaves the current state
      // unchanged.
      if (states != null && states.Length == 4)
      {
        if (states[0] is bool)
          m_bStartValueSet = (bool)states[0];
        if (states[1] is double)
          m_dblStartValue = (double)states[1];
        if (states[2] is double)
          m_dblEndValue = (double)states[2];
        if (states[3] is double)
          m_dblConsumption = (double)states[3];
      }
    }

    public override string TypeDisplayName
    {
      get
      {
        return "Fuel Consumption";
      }
    }
  }
}
