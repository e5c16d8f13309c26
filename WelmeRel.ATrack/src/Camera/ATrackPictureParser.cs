/*
 * Reassembles a camera packet that may arrive split over several reads. TryParse starts collecting
 * when a chunk begins with '@R' and appends each later chunk to a 4096-byte buffer. Once the
 * expected length is reached, it builds an ATrackBinaryPictureData from the buffer. Bytes beyond
 * that length are parsed again as the start of a new chunk. An idle chunk that does not start with
 * '@R' yields IsCameraData false and no packet.
 */
using System;

namespace WelmeRel.ATrack.Camera
{
    class ATrackPictureParser
    {
        private int bufferSize = 4096;
        private byte[] _buffer = null;
        private bool _active = false;
        private int _bufferPos = 0;
        private int _pkgLen = 0;

        public struct Result
        {
            public ATrackBinaryPictureData PicturePacket;
            public bool IsCameraData;
        }

        public Result TryParse(byte[] arr)
        {
            Result r = new Result();
            if (!_active)
            {
                if (arr.Length >= 6 && arr[0] == '@' && arr[1] == 'R')
                {
                    // The expected total is the 16-bit length at offset 4 plus 6, so a length of
                    // 1000 means collecting until 1006 bytes have arrived.
                    _pkgLen = ATrackBinaryParser.ParseUInt16(arr, 4) + 6; // Allways followed by an two bytes CRC
                    _active = true;
                    if (_pkgLen > bufferSize)
                        throw new InvalidOperationException("Small buffer.");

                    if (_buffer == null)
                        _buffer = new byte[bufferSize];
                }
            }

            if (_active)
            {
                r.IsCameraData = true;
                // The chunks together may not exceed 4096 bytes, even when the excess belongs to
                // the next packet.
                if (_bufferPos + arr.Length > bufferSize)
                    throw new InvalidOperationException("Small buffer..");

                Buffer.BlockCopy(arr, 0, _buffer, _bufferPos, arr.Length);
                _bufferPos += arr.Length;
                if (_bufferPos >= _pkgLen)
                {
                    int pkgLen = _pkgLen;
                    int extra = _bufferPos - _pkgLen;
                    Reset();
                    r.PicturePacket = new ATrackBinaryPictureData(_buffer, pkgLen);
                    if (extra > 0)
                    {
                        byte[] rest = new byte[extra];
                        Buffer.BlockCopy(_buffer, pkgLen, rest, 0, extra);
                        // Dropping the reference makes the next packet allocate a new array
                        // instead of overwriting the one the returned packet still reads.
                        _buffer = null;
                        TryParse(rest);
                    }
                }
            }

            return r;
        }

        public void Reset()
        {
            _active = false;
            _bufferPos = 0;
            _pkgLen = 0;
        }
    }
}
