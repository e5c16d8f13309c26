using System;
using System.Data;
using System.IO;
using System.Text;
using Privitix.Configuration;
using Privitix.Serialization;
using NLog;

namespace Privitix.Localization
{
    /// <summary>
    /// Handles a TimeZone file
    /// </summary>
    /// 
    public class TimeZoneFile : ILocaleResourceFile<TimeZone>
    {
        private readonly static Logger m_nlog = LogManager.GetCurrentClassLogger();
        private ZoneDescription m_zoneDescription;

        /// <summary>
        /// Initializes a new instance of the TimeZoneFile class.
        /// </summary>
        public TimeZoneFile()
            : this(new ZoneDescription())
        {

        }

        /// <summary>
        /// Initializes a new instance of the TimeZoneFile class.
        /// </summary>
        /// <param name="zoneDescription">Zone description for timezone retrieval</param>
        public TimeZoneFile(ZoneDescription zoneDescription)
        {
            m_zoneDescription = zoneDescription;
        }

        #region ILocaleResource Members

        /// <summary>
        /// Reads the version 1 part of a binary zone file with big-endian 32-bit fields. A stream
        /// without the magic yields the default UTC zone; the reader closes the stream either way.
        /// </summary>
        public TimeZone LoadResource(Stream stream)
        {
            TimeZone dblInfo = new TimeZone();
            
            /*
            honestly refer to this - http://lxr.mozilla.org/mozilla/source/js/tests/ecma_3/Date/timezone-tzinfo.js
             */

            using (BinaryReader br = new BinaryReader(stream))
            {
                // read tzfile magic and verify
                if (Encoding.ASCII.GetString(br.ReadBytes(4)) == "TZif")
                {
                    // skip the unused part of the header and the tzh_ttisgmtcnt and tzh_ttisstdcnt counts
                    br.BaseStream.Position = 28;

                    // start reading info

                    // 1) tzh_leapcnt
                    Int32 iNumLeaps = BitConverter.ToInt32(ReadBigEndianBytes(4, br), 0);
                    // 2) tzh_timecnt
                    Int32 iNumTrans = BitConverter.ToInt32(ReadBigEndianBytes(4, br), 0);
                    // 3) tzh_typecnt
                    Int32 iNumTypes = BitConverter.ToInt32(ReadBigEndianBytes(4, br), 0);
                    // 4) tzh_charcnt
                    Int32 iNumChars = BitConverter.ToInt32(ReadBigEndianBytes(4, br), 0);

                    // 5) transition times (32 bit ints) 
                    Int32[] arrTransitTimes = new Int32[iNumTrans];
                    for (Int32 i = 0; i < iNumTrans; i++)
                    {
                        arrTransitTimes[i] = BitConverter.ToInt32(ReadBigEndianBytes(4, br), 0);
                    }

                    // 6) transition types, map time to record types from above 
                    Byte[] arrTimeTypes = new Byte[iNumTrans];
                    // One type index per transition time, in the same order.
                    br.Read(arrTimeTypes, 0, arrTimeTypes.Length);

                    // 7) record types, 6 byte groups 
                    Int32[] arrGMTOffsets = new Int32[iNumTypes];
                    Byte[] arrIsDST = new Byte[iNumTypes];
                    Byte[] arrAbbrIndexes = new Byte[iNumTypes];

                    for (Int32 i = 0; i < iNumTypes; i++)
                    {
                        arrGMTOffsets[i] = BitConverter.ToInt32(ReadBigEndianBytes(4, br), 0);
                        arrIsDST[i] = br.ReadByte();
                        arrAbbrIndexes[i] = br.ReadByte();
                    }

                    // 8) array of abbreviations 
                    Byte[] arrAbrreviations = new Byte[iNumChars];
                    br.Read(arrAbrreviations, 0, arrAbrreviations.Length);

                    // create TimeType array with abbreviations and from above
                    TZType[] arrTZ = new TZType[iNumTypes];

                    for (Int32 i = 0; i < iNumTypes; i++)
                    {
                        // index of name
                        int iNameIndex = arrAbbrIndexes[i];
                        int iEnd = iNameIndex;

                        // search for string termination byte
                        while (arrAbrreviations[iEnd] != 0)
                            ++iEnd;

                        // create a new TimeType and store it
                        arrTZ[i] = new TZType(Encoding.ASCII.GetString(arrAbrreviations, iNameIndex, iEnd - iNameIndex),
                                   arrGMTOffsets[i], arrIsDST[i] != 0);
                    }

                    // read the leap second records, 8 bytes a time
                    Int32[] arrLeaps = new Int32[iNumLeaps * 2];

                    // Leap records are read only to advance the stream; the values are not used.
                    for (Int32 i = 0; iNumLeaps > 0; --iNumLeaps)
                    {
                        arrLeaps[i++] = BitConverter.ToInt32(ReadBigEndianBytes(4, br), 0);
                        arrLeaps[i++] = BitConverter.ToInt32(ReadBigEndianBytes(4, br), 0);
                    }

                    // determine the last standard "west" time (STD)
                    int iNormal = 0;

                    // The DST test runs before the bound test, so a table of only DST types throws
                    // past the end.
                    while (arrTZ[iNormal].IsDST && iNormal < arrTZ.Length)
                    {
                        iNormal++;
                    }

                    TZType tzNormal = arrTZ[iNormal];
                    //TZ type name is "$REGION/$SUBREGION
                    string strSubRegion = m_zoneDescription.ZonePath;
                    string strRegion = string.Empty;
                    if (m_zoneDescription.ZonePath != null)
                    {
                        // A path with exactly one slash splits into region and subregion; any
                        // other path is kept whole as the subregion.
                        string[] s = m_zoneDescription.ZonePath.Split('/');
                        
                        if (s.Length == 2)
                        {
                            strRegion = s[0];
                            strSubRegion = s[1];
                        }
                    }


                    dblInfo = new TimeZone(strSubRegion, strRegion, arrTransitTimes, arrTimeTypes, arrTZ, tzNormal);

                }
            }
            

            return dblInfo;
        }

        public TimeZone LoadResource(string strFilePath)
        {
            using (FileStream fs = new FileStream(strFilePath,FileMode.Open,FileAccess.Read))
            {
                return LoadResource(fs);
            }
        }
        #endregion

        
        /// <summary>
        /// Reverses bytes into little-endian order for BitConverter, which this assumes matches the
        /// machine.
        /// </summary>
        private static byte[] ReadBigEndianBytes(int iCount, BinaryReader br)
        {
            byte[] arrArr = new byte[iCount];

            for (int i = iCount - 1; i >= 0; i--)
            {
                arrArr[i] = br.ReadByte();
            }

            return arrArr;
        }
    }
}
