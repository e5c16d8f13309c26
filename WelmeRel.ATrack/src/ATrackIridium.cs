/*
 * Recognises Iridium-wrapped messages and extracts their payload. Such a buffer starts with 0x01
 * and has a 51-byte header whose bytes 49 and 50 hold the payload length, high byte first.
 */
using System;

namespace WelmeRel.ATrack
{
    public class ATrackIridium
    {
        public static bool IsIridium(byte[] data)
        {
            if (data.Length != 0 && data[0] == 0x01)
            {
                int payloadLength = GetPayloadLength(data);
                if (payloadLength > 0)
                    return (payloadLength + 51) == (data.Length);
            }
            return false;
        }

        public static byte[] ExtractPayload(byte[] data)
        {
            if (IsIridium(data))
            {
                int payloadLength = GetPayloadLength(data);

                byte[] payload = new byte[payloadLength];
                Array.Copy(data, (51), payload, 0, payloadLength);
                return payload;
            }
            // Anything that fails IsIridium yields null rather than an empty array.
            return null;
        }

        private static int GetPayloadLength(byte[] data)
        {
            // Buffers of 51 bytes or fewer give 0, and IsIridium then rejects them.
            if (data.Length > 51)
                return (data[49] << 8) + data[50];
            return 0;
        }
    }
}
