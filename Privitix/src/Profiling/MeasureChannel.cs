/*
 * Times one measurement: labels added through AddLabel are joined with "+", the clock starts at
 * construction or at the first label, and EndMeasure freezes the elapsed time minus any Waiting
 * value. CalcChannel.AddMeasure then reads Label and Time, and the instance can be reused after
 * EndMeasure.
 */
using System;
using System.Linq;
using System.Text;

namespace Privitix.Profiling
{
	public class MeasureChannel
	{
		private static readonly string SEPARATOR = "+";

		private string _strName;
		private StringBuilder _sbLabel;
		private DateTime _dtStart;
		private TimeSpan _tsEnd;
		private string _strResult = null;
		private TimeSpan? _tsWaiting;

		public MeasureChannel(string strChannel)
		{
			_strName = strChannel;
			_sbLabel = new StringBuilder();
			_dtStart = DateTime.UtcNow;
		}

		public void AddLabel(string strLabel)
		{
			// Once the joined label passes 1024 characters, further labels are dropped, and each
			// label is cut to 512; e.g. at 1000 characters a 600-character label is cut to 512,
			// giving 1513, and later calls return at once.
			if (_sbLabel.Length > 1024)
				return;
			if (strLabel.Length > 512)
				strLabel = strLabel.Substring(0, 512);

			// The first label restarts the clock, so time before the first AddLabel is not
			// measured.
			if (_sbLabel.Length == 0)
				_dtStart = DateTime.UtcNow;
			else
				_sbLabel.Append(SEPARATOR);
			_sbLabel.Append(strLabel);

		}

		public bool IsUsed
		{
			get
			{
				return _sbLabel.Length > 0;
			}
		}

		public void EndMeasure()
		{

			// With 500 ms elapsed and Waiting set to 200 ms, Time becomes 300 ms.
			_tsEnd = DateTime.UtcNow - _dtStart;
			if (_tsWaiting != null)
				_tsEnd -= _tsWaiting.Value;

			_strResult = _sbLabel.ToString();
			// Clearing the builder makes IsUsed false and makes Label return the saved result
			// until a new label starts the next measurement.
			_sbLabel.Length = 0;
			_tsWaiting = null;
		}

		/// <summary>
		/// Gets the name of the profiling channel
		/// </summary>
		public string Name
		{
			get
			{
				return _strName;
			}
		}

		/// <summary>
		/// Gets the profiling label
		/// </summary>
		public string Label
		{
			get
			{
				return _sbLabel.Length == 0 ? _strResult : _sbLabel.ToString();
			}
		}

		/// <summary>
		/// Gets the profiling time
		/// </summary>
		public TimeSpan Time
		{
			get
			{
				return _tsEnd;
			}
		}

		/// <summary>
		/// Sets the current waiting time
		/// </summary>
		public TimeSpan Waiting
		{
			set
			{
				_tsWaiting = value;
			}
		}
	}
}
