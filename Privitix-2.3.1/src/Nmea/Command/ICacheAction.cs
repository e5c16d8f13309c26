/*
 * Lists cache actions; CLEAR has value 0 and REMOVE has value 1.
 */
using System;

namespace Privitix.Nmea.Command {
	[Flags] public enum ICacheAction{CLEAR=0, REMOVE};
}
