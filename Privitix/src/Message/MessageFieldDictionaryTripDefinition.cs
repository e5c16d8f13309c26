/*
 * Holds one dictionary's trip setting: a trip type, an optional output field, an extended-idle
 * flag, a minimum idle time, and its own ID and its dictionary's ID. It is a mutable struct, so
 * Clear changes the value it is called on, and copies held elsewhere stay as they were. Clear also
 * defines the empty default.
 */
using System;
using Privitix.Serialization;

namespace Privitix.Message
{
    /// <summary>
    /// A Trip Definition
    /// </summary>
    [Serialize]
    public struct MessageFieldDictionaryTripDefinition
    {
        // Default trip definition value
        private const int DEFAULT_MIN_IDLE_TIME = 120;

        private Int32 m_iDictionaryTripId;
        private Int32 m_iDictionaryId;
        private MessageField? m_OutField; 
        private TripDefinitionType m_eType;
        private bool m_bExtendedIdle;
        private Int32 m_iMinIdleTime;


        internal MessageFieldDictionaryTripDefinition(
            Int32 iDictionaryTripId,
            Int32 iDictionaryId,
            MessageField? outField,
            TripDefinitionType type,
            bool bExtendedIdle,
            Int32 minIdleTime
            )
        {
            m_iDictionaryTripId = iDictionaryTripId;
            m_iDictionaryId = iDictionaryId;
            m_OutField = outField;
            m_eType = type;
            m_bExtendedIdle = bExtendedIdle;
            m_iMinIdleTime = minIdleTime;
        }

        /// <summary>
        /// new gives all zeros, so Clear is needed to set both IDs to -1, the type to GpsMovement
        /// and the minimum idle time to 120.
        /// </summary>
        public static MessageFieldDictionaryTripDefinition GetDefaultTripDefinition()
        {
            MessageFieldDictionaryTripDefinition tripDefinition = new MessageFieldDictionaryTripDefinition();
            tripDefinition.Clear();
            return tripDefinition;
        }

        [Serialize]
        public Int32 DictionaryId
        {
            get
            {
                return m_iDictionaryId;
            }
        }

        [Serialize]
        public MessageField? OutMessageField
        {
            get
            {
                return m_OutField;
            }
        }

        /// <summary>
        /// Return the identification number of the TripDefinition.
        /// </summary>
        [Serialize("id")]
        public Int32 ID
        {
            get
            {
                return m_iDictionaryTripId;
            }
            set
            {
                m_iDictionaryTripId = value;
            }
        }

        [Serialize]
        public TripDefinitionType Type
        {
            get
            {
                return m_eType;
            }
        }

        [Serialize]
        public bool ExtendedIdle
        {
            get
            {
                return m_bExtendedIdle;
            }
        }

        [Serialize]
        public Int32 MinimumIdleTime
        {
            get
            {
                return m_iMinIdleTime;
            }
        }

        /// <summary>
        /// The -1 IDs set by Clear make this true. GpsMovement needs no output field, so a
        /// definition with IDs 5 and 3 and no field is not empty, while any other type with no
        /// field is empty.
        /// </summary>
        public Boolean IsNullOrEmpty 
        { 
            get
            {
                if (this.Type == TripDefinitionType.GpsMovement)
                {
                    return ID < 0 || DictionaryId < 0;
                }
                else
                {
                    return ID < 0 || DictionaryId < 0 || !this.OutMessageField.HasValue;
                }
            }
        }

        public void Clear()
        {
            m_iDictionaryTripId = -1;
            m_iDictionaryId = -1;
            m_OutField = null;
            m_bExtendedIdle = false;
            m_iMinIdleTime = DEFAULT_MIN_IDLE_TIME;
            m_eType = TripDefinitionType.GpsMovement;
        }
    }
}
