using Privitix.Serialization;
using System;  

namespace Privitix.Map
{
	/// <summary>
    /// A grid coordinate program. 
    /// The datum is used when transforming grid coordinates into Lattitude, Longitude 
    /// and height in the geodetic system.
	/// </summary>
    [Serialize]
	public struct Grid
	{
	    [Serialize]
		public string Name;
        [Serialize]
		public int AlgorithmId;
        [Serialize]
        public double FalseEasting;
        [Serialize]
        public double FalseNorthing;
        [Serialize]
        public double OrigoLongitude;
        [Serialize]
        public double OrigoLatitude;
        [Serialize]
        public double LatitudeSp1;
        [Serialize]
        public double LatitudeSp2;
        [Serialize]
        public double Scale;

        /// <summary>
        /// Create a grid coordinate program
        /// </summary>
        /// <param name="strName">Name of the grid. (For example RT90 2.5 gon V)</param>
        /// <param name="iAlgorithId">Algorithm id to use.</param>
        /// <param name="dFalseEasting">False easting in meters</param>
        /// <param name="dFalseNorthing">False northing in meters</param>
        /// <param name="dOrigoLongitude">Origo longitude in radians</param>
        /// <param name="dOrigoLatitude">Origo latitude in radians</param>
        /// <param name="dLatitudeSp1">Latitude in radians for the first standard parallell</param>
        /// <param name="dLatitudeSp2">Latitude in radians for the second standard parallell</param>
        /// <param name="dScale">The scale</param>
		public Grid(string strName,int iAlgorithId, 
							double dFalseNorthing,
							double dFalseEasting,
							double dOrigoLongitude,
                            double dOrigoLatitude,
							double dLatitudeSp1, 
							double dLatitudeSp2, 
							double dScale
							)
		{
			// The constructor takes false northing before false easting, unlike the field order,
			// so callers must pass them in that order or the two values swap.
			Name = strName;
			AlgorithmId = iAlgorithId;
			FalseEasting = dFalseEasting;
			FalseNorthing = dFalseNorthing;
			// Angles are expected in radians, per the parameter documentation; nothing here
			// converts from degrees.
			OrigoLatitude = dOrigoLatitude;
			OrigoLongitude = dOrigoLongitude;
			LatitudeSp1 = dLatitudeSp1;
			LatitudeSp2 = dLatitudeSp2;
			Scale = dScale;
		}

        /// <summary>
        /// Like Datum.CreateFromXML, this consumes elements until EOF, so give it a subtree reader
        /// on the grid element. The algorithm id is read under the element name ALGORITHM.
        /// </summary>
        public static Grid CreateFromXML(System.Xml.XmlReader reader)
        {
            Grid retVal = new Grid();
            while (!reader.EOF)
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.Name.ToUpper())
                    {
                        case "NAME":
                            retVal.Name = reader.ReadElementContentAsString();
                            break;
                        case "ALGORITHM":
                            // Unlike the double fields, a non-integer algorithm value throws here
                            // instead of falling back to 0.
                            retVal.AlgorithmId = reader.ReadElementContentAsInt();
                            break;
                        case "FALSEEASTING":
                            retVal.FalseEasting = m_readDouble(reader);
                            break;
                        case "FALSENORTHING":
                            retVal.FalseNorthing = m_readDouble(reader);
                            break;
                        case "ORIGOLONGITUDE":
                            retVal.OrigoLongitude = m_readDouble(reader);
                            break;
                        case "ORIGOLATITUDE":
                            retVal.OrigoLatitude = m_readDouble(reader);
                            break;
                        case "LATITUDESP1":
                            retVal.LatitudeSp1 = m_readDouble(reader);
                            break;
                        case "LATITUDESP2":
                            retVal.LatitudeSp2 = m_readDouble(reader);
                            break;
                        case "SCALE":
                            retVal.Scale = m_readDouble(reader);
                            break;
                        default:
                            reader.Read();
                            break;
                    }
                }
                else
                {
                    reader.Read();
                }

            }
            return retVal;
        }

        /// <summary>
        /// A malformed double becomes 0 silently, the same rule as in Datum.
        /// </summary>
        private static double m_readDouble(System.Xml.XmlReader reader)
        {
            double tmp = 0;
            try
            {
                tmp = reader.ReadElementContentAsDouble();
            }
            catch { }
            return tmp;
        }
    }
}
