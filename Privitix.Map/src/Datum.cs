using Privitix.Serialization;
using System;  

namespace Privitix.Map
{
    /// <summary>
    /// A class to transfrom grid positions into geodetic. (Lattitude, Longitude and height) 
    /// </summary>
    [Serialize]
    public struct Datum
    {
        /// <summary>
        /// Fields are public and serialized so the struct round-trips as a plain value; a default
        /// instance has every number at zero and a null name.
        /// </summary>
        [Serialize]
        public string Name;
        [Serialize]
        public double SemiMajorAxis;
        [Serialize]
        public double E2;
        [Serialize]
        public double DeltaX;
        [Serialize]
        public double DeltaY;
        [Serialize]
        public double DeltaZ;
        [Serialize]
        public double RotX;
        [Serialize]
        public double RotY;
        [Serialize]
        public double RotZ;
        [Serialize]
        public double Scale;

        /// <summary>
        /// Create a datum program
        /// </summary>
        /// <param name="strName">Datum name</param>
        /// <param name="dSemiMajorAxis">Earth's semimajor axis in meters</param>
        /// <param name="dE2">  Earth's square of eccentricity</param>
        /// <param name="dDeltaX">Datum X shift from WGS 84</param>
        /// <param name="dDeltaY">Datum Y shift from WGS 84</param>
        /// <param name="dDeltaZ">Datum Z shift from WGS 84</param>
        /// <param name="dRotX">Datum X rotation from WGS 84 (in arcsecs)</param>
        /// <param name="dRotY">Datum Y rotation from WGS 84 (in arcsecs)</param>
        /// <param name="dRotZ">Datum Z rotation from WGS 84 (in arcsecs)</param>
        /// <param name="dScale">Datum Scale differences from WGS 84 (in parts per million)</param>
		public Datum(string strName, double dSemiMajorAxis, double dE2, double dDeltaX,
								double  dDeltaY,
								double  dDeltaZ,
								double  dRotX,
								double  dRotY,
								double dRotZ,
								double dScale)
		{
			// Assignment order is irrelevant here; each parameter maps to the field of the same
			// suffix.
			this.Name = strName;
			this.SemiMajorAxis = dSemiMajorAxis;
			this.E2 = dE2;
			this.DeltaX = dDeltaX;
			this.DeltaY = dDeltaY;
			this.DeltaZ = dDeltaZ;
			this.RotX = dRotX;
			this.RotY = dRotY;
			this.RotZ = dRotZ;
			this.Scale = dScale;
		}

        /// <summary>
        /// Reads sibling elements until the reader hits EOF, so pass a subtree reader positioned on
        /// the datum element; a full document reader would consume every later element too. Element
        /// names match case-insensitively, and missing elements leave their fields at zero or null.
        /// </summary>
        public static Datum CreateFromXML(System.Xml.XmlReader reader)
        {
            Datum retVal = new Datum();
            while (!reader.EOF)
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    // Handled cases advance the reader through ReadElementContent, so only the
                    // default branch and non-element nodes need an explicit Read to avoid looping
                    // forever on the same node.
                    switch (reader.Name.ToUpper())
                    {
                        case "NAME":
                            retVal.Name = reader.ReadElementContentAsString();
                            break;
                        case "SEMIMAJORAXIS":
                            retVal.SemiMajorAxis = m_readDouble(reader);
                            break;
                        case "E2":
                            retVal.E2 = m_readDouble(reader);
                            break;
                        case "DELTAX":
                            retVal.DeltaX = m_readDouble(reader);
                            break;
                        case "DELTAY":
                            retVal.DeltaY = m_readDouble(reader);
                            break;
                        case "DELTAZ":
                            retVal.DeltaZ = m_readDouble(reader);
                            break;
                        case "ROTX":
                            retVal.RotX = m_readDouble(reader);
                            break;
                        case "ROTY":
                            retVal.RotY = m_readDouble(reader);
                            break;
                        case "ROTZ":
                            retVal.RotZ = m_readDouble(reader);
                            break;
                        case "SCALE":
                            retVal.Scale = m_readDouble(reader);
                            break;
                        default:
                            // Unknown elements, including the enclosing datum element itself, are
                            // stepped into rather than skipped, so their children are still
                            // examined by name.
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
        /// Any element whose content is not a valid double yields 0 instead of throwing, so a
        /// malformed value is indistinguishable from a real zero.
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
