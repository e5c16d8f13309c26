/*
 * Lets outside code run this DistanceColumn's evaluation for a row and read or overwrite its
 * accumulated distance field directly through IExposedDistance.
 */
using WelmeRel.Online.Message;

namespace WelmeRel.Reporting.v3.Provider
{
  public class ExposedDistanceColumn : DistanceColumn, IExposedDistance
  {
    public ExposedDistanceColumn()
    {
    }

    #region IExposedDistance Members

    public void EvaluateDistance(DataFieldResolver fncItemValueProvider)
    {
      base.DoEval(fncItemValueProvider);
    }

    public double CurrentDistance
    {
      set { m_dblDistance = value; }
      get { return m_dblDistance; }
    }

    #endregion IExposedDistance Members

  }
}
