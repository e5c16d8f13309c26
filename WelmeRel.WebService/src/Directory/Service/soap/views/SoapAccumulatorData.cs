/*
 * Flat copy of one AccumulatorData reading, held in public settable properties so it can be
 * serialized for SOAP clients.
 */
using System;
using WelmeRel.Online.Accumulator;

namespace WelmeRel.Directory.Service.soap.views
{
	public class SoapAccumulatorData
	{
		public SoapAccumulatorData () {}

		public SoapAccumulatorData (AccumulatorData accData)
		{
			// accData must not be null, because every property is read from it without a check.
			AccumulatorID = accData.AccumulatorID;
			AccumulatorName = accData.AccumulatorName;
			Value = accData.Value;
			TimeStamp = accData.TimeStamp;
			MeasureKey = accData.MeasureKey;
		}
		
		public int AccumulatorID {get; set;}
		public string AccumulatorName {get; set;}
		public double Value {get; set;}
		public DateTime TimeStamp {get; set;}
		public string MeasureKey {get; set; }
	}
}
