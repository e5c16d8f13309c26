using System;

namespace Privitix.DAO {

    /// <summary>
    /// Class that handles dependencies for V6
    /// </summary>
    public class TPKeyV6 {

        /// <summary>
        /// TrackInfoID Copy
        /// </summary>
        public readonly int TrackInfoID;

        /// <summary>
        /// Sequence Copy
        /// </summary>
        public readonly int Sequence;

        /// <summary>
        /// The base key of v6
        /// </summary>
        private const long _baseKey = 0x1000000000000;

        /// <summary>
        /// The max sequence of v6
        /// </summary>
        private const int _maxSequence = 0x7fff;    // 2^15 - 1

        #region Constructor(s)

        /// <summary>
        /// Constructor with two arguments
        /// v6: Creates a new positions object with the specified parameters.
        /// </summary>
        /// <param name="iTrackInfoID">The TrackInfo ID be greater than 0</param>
        /// <param name="iSequence">The sequence that be greater than 0</param>
        private TPKeyV6(int iTrackInfoID, int iSequence) {

            // These are the same limits as CreateID, so every key ParseID accepts maps back to the
            // same ID.
            if (!(iTrackInfoID > 0)) throw new ArgumentException("TrackInfoID must be greater than 0.");
            if (!(iSequence > 0)) throw new ArgumentException("Sequence must be greater than 0.");
            if (iSequence > _maxSequence) throw new ArgumentException("Sequence limit exceeded.");

            TrackInfoID = iTrackInfoID;
            Sequence = iSequence;

        }

        #endregion

        #region Create(s) and Parse(s)

        /// <summary>
        /// Creates a ID for the new TrackDataId in V6
        /// </summary>
        /// <param name="iTrackInfoID">Must be greater than 0</param>
        /// <param name="iSequence">Mus be greater than 0</param>
        /// <returns>a long key</returns>
        public static long CreateID(int iTrackInfoID, int iSequence) {

            // Argument checks
            if (!(iTrackInfoID > 0))
                throw new ArgumentException("TrackInfoId must be greater than 0.");
            if (!(iSequence > 0))
                throw new ArgumentException("Sequence must be greater than 0.");
            if (iSequence > _maxSequence)
                throw new ArgumentException("Sequence limit exceeded.");

            // Layout: bit 48 marks a V6 key, TrackInfoID starts at bit 16, and Sequence sits in
            // the low 16 bits. E.g. (1, 2) gives 0x1000000010002. A positive int shifted by 16
            // reaches at most bit 46, so the sum never touches the marker bit.
            long lResultingKey = _baseKey;
            lResultingKey += ((long)iTrackInfoID) << 16;
            lResultingKey += ((long)iSequence);
            return lResultingKey;
        }

        /// <summary>
        /// Parses information about a passed TrackDataId in V6
        /// </summary>
        /// <param name="lTrackDataID">The track data id to be passed</param>
        /// <returns>A positionsv6 instance</returns>
        public static TPKeyV6 ParseID(long lTrackDataID) {

            // Check valid key
            if (IsV6Key(lTrackDataID) == false)
                throw new ArgumentException("TrackDataId does not belong to v6.");

            // The 16-bit mask lets through zero and values above 0x7fff; the constructor rejects
            // those with ArgumentException.
            var iSequence = (int)(lTrackDataID & 0xffff);
            // The 32-bit mask drops the marker bit, which is bit 32 after the shift. Values with
            // bit 31 set become negative and are rejected by the constructor.
            var iTrackInfoID = (int)((lTrackDataID >> 16) & 0xffffffff);

            return new TPKeyV6(iTrackInfoID, iSequence);
        }
        #endregion
        #region V6 Util

        /// <summary>
        /// Gets a value determining if this is a V6 key
        /// </summary>
        /// <param name="lTrackDataID">TrackDataID</param>
        /// <returns>True if v6, otherwise false</returns>
        public static bool IsV6Key(long lTrackDataID) {
            // Only bit 48 is tested. Higher bits are not checked here, and ParseID discards them.
            return (lTrackDataID & _baseKey) > 0;
        }
        #endregion
    }
}
