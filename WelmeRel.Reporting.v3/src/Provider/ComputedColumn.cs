/*
 * Abstract layer between Column and columns that compute their value from row data; it adds no
 * members and only passes its constructor arguments on to Column.
 */
using Privitix.Reflection ;
using WelmeRel.Reporting.v3;

namespace WelmeRel.Reporting.v3.Provider
{
    public abstract class ComputedColumn : Column
    {
        #region Constructor & Destructor
        public ComputedColumn()
        {
        }

        public ComputedColumn(string strName, string strDescription, DataField dataField) :
            base(strName, strDescription, dataField)
        {
        }

        #endregion
    }
}
