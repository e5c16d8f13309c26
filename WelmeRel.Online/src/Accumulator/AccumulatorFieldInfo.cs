using System;

namespace WelmeRel.Online.Accumulator
{
    public class AccumulatorFieldInfo
    {
        public AccumulatorFieldInfo(int iApplicationID, int iMsgFieldID)
        {
            MsgFieldID = iMsgFieldID;
            // The application ID argument is stored in AccumulatorID, so the parameter name and
            // the property name do not agree.
            AccumulatorID = iApplicationID;
        }
        
        /// <summary>
        /// Gets the <see cref="AccumulatorType"/> ID that this field was found in.
        /// </summary>
        public Int32 AccumulatorID { get; private set; }

        /// <summary>
        /// Gets the MsgField Id of this field.
        /// </summary>
        public Int32 MsgFieldID { get; private set; }
    }
}
