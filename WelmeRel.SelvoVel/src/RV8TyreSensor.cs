/*
 * Holds one tyre sensor's readings: an identifier string plus four doubles for status, pressure,
 * temperature and battery level.
 */
using System;

using Privitix.Message;


namespace WelmeRel.SelvoVel
{
    /*
        Internal structure data used in|Stars units, for tyre sensor data.
    */
    public class RV8TyreSensor
    {
        /// <summary>
        /// Each property reads and writes its field directly, with no checks. Until set, SensorID
        /// is null and the numeric values are 0.
        /// </summary>
        private String sensorID;
        private double status;
        private double pressure;
        private double temp;
        private double batteryLevel;

        public String SensorID
        {
            get { return sensorID; }
            set { sensorID = value; }
        }


        public double Status
        {
            get { return status; }
            set { status = value; }
        }


        public double Pressure
        {
            get { return pressure; }
            set { pressure = value; }
        }


        public double Temp
        {
            get { return temp; }
            set { temp = value; }
        }


        public double BatteryLevel
        {
            get { return batteryLevel; }
            set { batteryLevel = value; }
        }


    }
}
