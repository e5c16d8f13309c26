/*
 * Holds a map projection: a type string, an origin given both as easting/northing and as x/y, and
 * six coefficients, all serializable. CreateFromXml fills one from an XmlReader by element name,
 * using m_readDouble for every number.
 */
using System;
using Privitix.Serialization;
using System.Xml;

namespace Privitix.Map
{
    [Serialize]
    public struct Projection
    {
        [Serialize]
        public string Type;

        [Serialize]
        public double OrigoEasting;
        [Serialize]
        public double OrigoNorthing;

        [Serialize]
        public double OrigoX;
        [Serialize]
        public double OrigoY;

        [Serialize]
        public double DeDx;
        [Serialize]
        public double DeDy;
        [Serialize]
        public double DnDx;
        [Serialize]
        public double DnDy;

        [Serialize]
        public double DvDe;
        [Serialize]
        public double DrDn;

        /// <summary>
        /// Assigns each argument to the field named like it, without checks.
        /// </summary>
        public Projection(string type,
                                double origoEasting, double origoNorthing,
                                double origoX, double origoY,
                                double deDx, double deDy, double dnDx, double dnDy,
                                double dvDe, double drDn)
        {
            Type = type;
            OrigoEasting = origoEasting;
            OrigoNorthing = origoNorthing;
            OrigoX = origoX;
            OrigoY = origoY;
            DeDx = deDx;
            DeDy = deDy;
            DnDx = dnDx;
            DnDy = dnDy;
            DvDe = dvDe;
            DrDn = drDn;
        }

        /// <summary>
        /// Reads to the end of the whole reader, not just a projection element; missing elements
        /// leave Type null and numbers 0.0, and a repeated element overwrites the earlier value.
        /// </summary>
        public static Projection CreateFromXml(XmlReader reader)
        {
            Projection projection = new Projection();
            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Names compare upper-cased, so <OrigoE> and <ORIGOE> both reach the ORIGOE
                    // case.
                    switch (reader.Name.ToUpper())
                    {
                        case "TYPE":
                            // ReadElementContent methods move past the end tag themselves, so
                            // these cases skip the extra Read.
                            projection.Type = reader.ReadElementContentAsString();
                            break;
                        case "ORIGOE":
                            projection.OrigoEasting = m_readDouble(reader);
                            break;
                        case "ORIGON":
                            projection.OrigoNorthing = m_readDouble(reader);
                            break;
                        case "ORIGOX":
                            projection.OrigoX = m_readDouble(reader);
                            break;
                        case "ORIGOY":
                            projection.OrigoY = m_readDouble(reader);
                            break;
                        case "DEDX":
                            projection.DeDx = m_readDouble(reader);
                            break;
                        case "DEDY":
                            projection.DeDy = m_readDouble(reader);
                            break;
                        case "DNDX":
                            projection.DnDx = m_readDouble(reader);
                            break;
                        case "DNDY":
                            projection.DnDy = m_readDouble(reader);
                            break;
                        case "DVDE":
                            projection.DvDe = m_readDouble(reader);
                            break;
                        case "DRDN":
                            projection.DrDn = m_readDouble(reader);
                            break;
                        default:
                            // Read steps into an unknown element rather than over it, so matching
                            // elements nested inside, such as under a wrapper element, are still
                            // found.
                            reader.Read();
                            break;
                    }
                }
                else
                {
                    // Text, whitespace and end tags are passed one node at a time.
                    reader.Read();
                }
            }
            return projection;
        }

        /// <summary>
        /// Returns 0.0 whenever the content can't be read as a double; the parse uses XmlConvert
        /// rules, so "1.5" gives 1.5 but "1,5" gives 0.0.
        /// </summary>
        private static double m_readDouble(XmlReader reader)
        {
            double dResult = 0.0;
            try
            {
                dResult = reader.ReadElementContentAsDouble();
            }
            catch { }
            return dResult;
        }
    }
}
