/*
 * Signature for filtering activity to a time range, restricted to given user IDs, application IDs
 * and interface types.
 */
using System;
using System.Collections.Generic;

namespace Privitix.Directory.Activity.Presentation
{
    public delegate void FilterActivityEventHandler(DateTime dtStartTime, DateTime dtEndTime, IEnumerable<Int32> arrUserIDs, IEnumerable<Int32> arrApplicationIDs, IEnumerable<InterfaceType> arrInterfaces);
}
