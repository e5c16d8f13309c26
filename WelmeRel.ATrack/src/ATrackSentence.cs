namespace WelmeRel.ATrack
{
	public class ATrackSentence : Privitix.Nmea.Sentence
	{
		public ATrackSentence(byte[] arrData)
			: base(arrData, null, new string[] { "\r\n" }) //ATrack sentences end with \r\n, this differs from other NMEA messages
		{
		}

        /// <summary>
        /// The IMEI is field 4, present only when the sentence has a sequence header.
        /// </summary>
        public string IMEI
        {
            get
            {
				// Is part of the sequence if the sequence lenght is not 0
                return (SeqLength != 0) ?  GetField(4) : null;
            }
        }

		public int SeqLength
		{
			get
			{
				int seqLength = 0;

				// If sequence is present
				if (!string.IsNullOrEmpty(this.GetField(0)) && this.GetField(0).Substring(0, 1) == "@")
				{
					// Sequence header is detected by a leading '@'; field 2 then holds the length
					// and must be an integer or this throws.
					seqLength = int.Parse(this.GetField(2));
				}
				
				return seqLength;
			}
		}

		public int CalcLength
		{
			get
			{
				// Calculated length contains all leadig parts of the messages including header and sequence
				int calcLength = ToByteArray().Length;

				// Is parts of a sequence if the sequence lenght is not 0
				if (SeqLength != 0)
				{
					// Subtracts the first three fields and their separators so the length counts
					// only the data after the length field.
					calcLength = (calcLength - this.GetField(0).Length - 1 - this.GetField(1).Length - 1 - this.GetField(2).Length);
				}
				
				return calcLength;
			}
		}
		
		/// <summary>
		/// Returns -1 when the sentence has no '@' sequence header.
		/// </summary>
		public int SeqID
		{
			get
			{
				// In case of unavailable sequence number
				int seqId = -1;

				if (!string.IsNullOrEmpty(this.GetField(0)) && this.GetField(0).Substring(0, 1) == "@")
				{
					seqId = int.Parse(this.GetField(3));
				}
				
				return seqId;
			}
		}
	}
}
