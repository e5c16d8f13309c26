namespace Privitix.Buffer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Byte ring buffer over a fixed capacity. The start and end indexes only grow and are reduced
    /// modulo the capacity on each access, so the used count is simply end minus start. Reads that
    /// consume the last byte reset both indexes to zero and give the storage back to the per-thread
    /// pool.
    /// </summary>
    public class Circular
    {
        /// <summary>
        /// ThreadStatic makes each thread keep its own pool, so no locking is needed. The
        /// initializer runs only on the first thread, which is why every use checks for null and
        /// creates the dictionary lazily. The pool holds at most one array per length.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<int, byte[]> _bufPool = null;
        private byte[] _buffer = null;
        private int _iEndIndex = 0;
        private int _iStartIndex = 0;
        /// <summary>
        /// Wrapping must use this value rather than the array length, because every index is
        /// reduced modulo it.
        /// </summary>
        private int _iLength = 0; // could be _buffer.Length but we cant have that because some pooled _buffer could be longer then the desired

        /// <summary>
        /// Called before writing. It takes a pooled array of exactly the capacity or allocates a
        /// new one, and removes the pooled entry so that two instances on one thread never share an
        /// array.
        /// </summary>
        private void _ResolveBuffer()
        {
            if (_buffer == null) // no local buffer, check pool
            {
                if (_bufPool == null) _bufPool = new Dictionary<int, byte[]>();
                // Arrays come back from the pool with whatever bytes they held, which is harmless
                // because only positions between start and end are ever read.
                if (!_bufPool.TryGetValue(_iLength, out _buffer))
                {
                    _buffer = new byte[_iLength]; // add new
                }
                else
                {
                    _bufPool.Remove(_iLength); // take ownership of buffer
                }
            }
        }
        /// <summary>
        /// Gives the array back to this thread's pool. If an array of that length is already
        /// pooled, this one is just dropped for the collector.
        /// </summary>
        private void _ReleaseBuffer()
        {
            if (_buffer != null)
            {
                if (_bufPool == null) _bufPool = new Dictionary<int, byte[]>();
                if (!_bufPool.ContainsKey(_iLength)) // first time?
                {
                    _bufPool[_iLength] = _buffer; // place it in the pool
                }
                _buffer = null; // release ownership
            }
        }
        /// <summary>
        /// Reports only on the calling thread's pool.
        /// </summary>
        public bool IsPooled(int iLength)
        {
            return _bufPool != null && _bufPool.ContainsKey(iLength);
        }
        public void ClearPool()
        {
            if (_bufPool != null) _bufPool.Clear();
        }

        /// <summary>
        /// No storage is allocated until the first write. The capacity must be greater than zero,
        /// since every index access divides by it.
        /// </summary>
        public Circular(int iLength)
        {
            _iLength = iLength;
        }

        /// <summary>
        /// Get how much space is used in the buffer
        /// </summary>
        public int UsedLength
        {
            // Both indexes are reset to zero whenever the buffer empties, so they grow only while
            // data stays in it.
            get
            {
                return _iEndIndex - _iStartIndex;
            }
        }

        /// <summary>
        /// Get how much space is left in the buffer
        /// </summary>
        public int EmptyLength
        {
            get
            {
                return _iLength - UsedLength;
            }
        }
        /// <summary>
        /// Get the length of the 'buffer'
        /// </summary>
        public int Length
        {
            get
            {
                return _iLength;
            }
        }
        /// <summary>
        /// Completely remove all data in buffer
        /// </summary>
        public void Reset()
        {
            _iStartIndex = 0;
            _iEndIndex = 0;
            // After this the instance has no array until the next Write resolves one.
            _ReleaseBuffer(); // place back in pool
        }

        /// <summary>
        /// Same as Reset
        /// </summary>
        public void Clear()
        {
            Reset();
        }

        /// <summary>
        /// Write to buffer
        /// </summary>
        /// <param name="arrData">Source data to write</param>
        /// <param name="iStartIndex">Offset in source data array</param>
        /// <param name="iLength">Length of data to read from source array</param>
        /// <returns>Length of bytes stored in buffer, could be less then the "iLength" param if buffer is full</returns>
        public int Write(byte[] arrData, int iStartIndex, int iLength)
        {
            // A null source writes nothing and returns zero. A short or full buffer truncates the
            // write to the free space, so for example a 10 byte write into 4 free bytes stores the
            // first 4 and returns 4.
            if (arrData == null)
            {
                iLength = 0;
            }
            else
            {
                //Resolve our internal buffer
                _ResolveBuffer();
                //Check how much space we got left in the internal buffer
                iLength = (iLength > EmptyLength) ? EmptyLength : iLength;
                //Write length
                for (int i = iStartIndex; i < iLength + iStartIndex; i++)
                {
                    // The source range is not checked against the array length, so an out of range
                    // offset throws partway through and leaves the bytes already copied in the
                    // buffer.
                    _buffer[_iEndIndex % _iLength] = arrData[i];
                    _iEndIndex++;
                }
            }
            return iLength;
        }

        /// <summary>
        /// Write to buffer
        /// </summary>
        /// <param name="arrData">Source data to write</param>
        /// <returns>Length of bytes stored in buffer, could be less then the "iLength" param if buffer is full</returns>
        public int Write(byte[] arrData)
        {
            return (arrData != null) ? Write(arrData, 0, arrData.Length) : 0;
        }
        /// <summary>
        /// Read and appends to given buffer
        /// </summary>
        /// <param name="iLength">Number of bytes to read</param>
        /// <param name="arrAppend">Buffer to append to</param>
        /// <returns>Buffer with read data appended after the data in arrAppend</returns>
        public byte[] ReadAndAppend(int iLength, byte[] arrAppend)
        {
            return ReadAndAppend(iLength, arrAppend, false);
        }

        /// <summary>
        /// Read and appends to given buffer
        /// </summary>
        /// <param name="iLength">Number of bytes to read</param>
        /// <param name="arrAppend">Buffer to append to</param>
        /// <param name="bPeek">True to not remove read bytes from buffer</param>
        /// <returns>Buffer with read data appended after the data in arrAppend</returns>
        public byte[] ReadAndAppend(int iLength, byte[] arrAppend, bool bPeek)
        {
            // The read bytes come first and the arrAppend contents follow at offset iLength. If
            // less data is available than requested, the gap before the appended bytes stays zero
            // filled.
            byte[] b = new byte[iLength + arrAppend.Length];
            Read(b, 0, iLength, bPeek);
            for (int i = 0; i < arrAppend.Length; i++)
            {
                b[iLength + i] = arrAppend[i];
            }
            return b;
        }
        /// <summary>
        /// Read from buffer
        /// </summary>
        /// <param name="iLength">Length of data to read from buffer</param>
        /// <returns>Array with read data, could be less then iLength if buffer does not contain specified amount of data</returns>
        public byte[] Read(int iLength)
        {
            return Read(iLength, false);
        }

        /// <summary>
        /// Read from buffer
        /// </summary>
        /// <param name="iLength">Length of data to read from buffer</param>
        /// <param name="bPeek">True to not remove read bytes from buffer</param>
        /// <returns>Array with read data, could be less then iLength if buffer does not contain specified amount of data</returns>
        public byte[] Read(int iLength, bool bPeek)
        {
            // The request is clamped to the data available, so the returned array can be shorter
            // than asked for.
            iLength = (iLength > UsedLength) ? UsedLength : iLength;
            byte[] b = new byte[iLength];
            for (int i = 0; i < iLength; i++)
            {
                b[i] = _buffer[(_iStartIndex + i) % _iLength];
            }
            if (!bPeek) _iStartIndex += iLength;
            // This check also runs for peeks. It resets and pools the storage when the buffer is
            // already empty, for example when zero bytes are read from an empty buffer.
            if (_iStartIndex == _iEndIndex)
            {
                Reset();
            }
            return b;
        }
        /// <summary>
        /// Read from buffer
        /// </summary>
        /// <param name="arrData">Array to put data in</param>
        /// <param name="iOffset">Offset in target array</param>
        /// <param name="iLength">Length of data to read from buffer</param>
        /// <returns>Length of data that was read</returns>
        public int Read(byte[] arrData, int iOffset, int iLength)
        {
            return Read(arrData, iOffset, iLength, false);
        }

        /// <summary>
        /// Read from buffer
        /// </summary>
        /// <param name="arrData">Array to put data in</param>
        /// <param name="iOffset">Offset in target array</param>
        /// <param name="iLength">Length of data to read from buffer</param>
        /// <param name="bPeek">True to not remove read bytes from buffer</param>
        /// <returns>Length of data that was read</returns>
        public int Read(byte[] arrData, int iOffset, int iLength, bool bPeek)
        {
            // Same clamping as the array returning Read. The caller's array must have room for the
            // clamped count from iOffset.
            iLength = (iLength > UsedLength) ? UsedLength : iLength;
            for (int i = 0; i < iLength; i++)
            {
                arrData[iOffset + i] = _buffer[(_iStartIndex + i) % _iLength];
            }
            if (!bPeek) _iStartIndex += iLength;
            if (_iStartIndex == _iEndIndex)
            {
                Reset();
            }
            return iLength;
        }


        /// <summary>
        /// Read a byte as a integer
        /// </summary>
        /// <param name="bBigEndian">True for big endian</param>
        /// <returns>Integer as a signed 32 bit value</returns>
        public int ReadInteger(bool bBigEndian)
        {
            int i = 0;
            if (UsedLength < 4)
            {
                throw new IndexOutOfRangeException("Must be at least 4 bytes left in buffer");
            }
            byte[] b = Read(4);
            if (bBigEndian)
            {
                // The result is built from four bytes. If the top byte is 0x80 or more, the shift
                // overflows unchecked into a negative int, for example bytes 0xFF 0xFF 0xFF 0xFE
                // read as big endian give -2.
                i = (b[0] << 24) + (b[1] << 16) + (b[2] << 8) + (b[3] << 0);
            }
            else
            {
                i = (b[3] << 24) + (b[2] << 16) + (b[1] << 8) + (b[0] << 0);
            }
            return i;
        }

        /// <summary>
        /// REad a 16-bit value
        /// </summary>
        /// <param name="bBigEndian">True for big endian</param>
        /// <returns>Integer representation, will never return negative values</returns>
        public int ReadShort(bool bBigEndian)
        {
            int i = 0;
            if (UsedLength < 2)
            {
                throw new IndexOutOfRangeException("Must be at least 2 bytes left in buffer");
            }
            byte[] b = Read(2);
            if (bBigEndian)
            {
                // The result is always between 0 and 65535, for example bytes 0x12 0x34 read big
                // endian give 0x1234, which is 4660.
                i = (b[0] << 8) + (b[1] << 0);
            }
            else
            {
                i = (b[1] << 8) + (b[0] << 0);
            }
            return i;
        }
        /// <summary>
        /// Read the next byte in the buffer
        /// </summary>
        /// <returns>Value between 0-255 if successful or -1 if no data in buffer</returns>
        public int ReadByte()
        {
            int i = -1;
            if (UsedLength > 0)
            {
                // _buffer is non-null here, because a used count above zero means a write has
                // resolved an array.
                i = _buffer[_iStartIndex % _iLength];
                _iStartIndex++;
                if (_iStartIndex == _iEndIndex)
                {
                    Reset();
                }
            }
            return i;
        }
        /// <summary>
        /// Get the next byte in the buffer
        /// </summary>
        /// <returns>Value between 0-255 if successful or -1 if no data in buffer</returns>
        public int PeekByte()
        {
            int i = -1;
            if (UsedLength > 0)
            {
                i = _buffer[(_iStartIndex) % _iLength];
            }
            return i;
        }

        /// <summary>
        /// Peek in buffer without removing data
        /// </summary>
        /// <param name="iStartIndex">Start index </param>
        /// <param name="iLength">Length to peek </param>
        /// <returns>Data</returns>
        public byte[] Peek(int iStartIndex, int iLength)
        {
            byte[] b = null;
            // Returns null, not an empty array, when the requested range runs past the stored
            // data. iStartIndex is relative to the current read position.
            if (iStartIndex + iLength <= UsedLength)
            {
                b = new byte[iLength];
                for (int i = 0; i < iLength; i++)
                {
                    b[i] = _buffer[(_iStartIndex + iStartIndex + i) % _iLength];
                }
            }
            return b;

        }
        /// <summary>
        /// Removes data from buffer
        /// </summary>
        /// <param name="iOffset">Number of bytes to remove</param>
        public void Seek(int iOffset)
        {
            if (iOffset < 0)
            {
                throw new IndexOutOfRangeException();
            }
            // Skipping past the end does not throw. It clears the buffer instead.
            _iStartIndex += iOffset;
            if (_iStartIndex >= _iEndIndex)
            {
                Reset();
            }
        }
        /// <summary>
        /// Search for data patterns
        /// </summary>
        /// <param name="arrPatternList">Array of pattern arrays to search for</param>
        /// <returns>Start index of where the data was found or -1 if non of the data was found</returns>
        public int FindData(byte[][] arrPatternList)
        {
            return FindData(arrPatternList, 0);
        }
        /// <summary>
        /// Search for data patterns
        /// </summary>
        /// <param name="arrPatternList">Array of pattern arrays to search for</param>
        /// <param name="iOffset">Start index, to search from</param>
        /// <returns>Start index of where the data was found or -1 if non of the data was found</returns>
        public int FindData(byte[][] arrPatternList, int iOffset)
        {
            // Each pattern is searched on its own, and the smallest hit position is kept, so the
            // earliest match wins no matter where it sits in the list.
            int i = -1;  //Init pos to -1   
            //Iterate trough pattern list
            for (int j = 0; j < arrPatternList.Length; j++)
            {
                byte[] b = arrPatternList[j];
                int k = FindData(b, false, iOffset);
                if (k != -1)
                {
                    if (i == -1) //First hit
                    {
                        i = k;
                    }
                    else
                    {
                        if (i > k) //Found a pattern that had lower index                        
                        {
                            i = k;
                        }
                    }
                }
            }
            return i;
        }
        /// <summary>
        /// Search for data patterns
        /// </summary>
        /// <param name="bytePattern">Single byte to search for</param>
        /// <returns>Start index of where the data was found or -1 if non of the data was found</returns>
        public int FindData(byte bytePattern)
        {
            return FindData(bytePattern, 0);
        }
        /// <summary>
        /// Search for data patterns
        /// </summary>
        /// <param name="bytePattern">Single byte to search for</param>
        /// <param name="iOffset">Start index, to search from</param>
        /// <returns>Start index of where the data was found or -1 if non of the data was found</returns>
        public int FindData(byte bytePattern, int iOffset)
        {
            int i = -1;  //Init pos to -1   
            // Offsets and results are relative to the read position, not the storage array. An
            // offset past the data gives -1.
            for (int j = _iStartIndex + iOffset; j < _iEndIndex; j++)
            {
                if (_buffer[j % _iLength] == bytePattern)
                {
                    i = j - _iStartIndex;
                    break;
                }
            }
            return i;
        }

        /// <summary>
        /// Search for data patterns
        /// </summary>
        /// <param name="arrData">Array of data to search for</param>
        /// <param name="bFindAny">Find any bytes within the array?</param>
        /// <returns>Start index of where the data was found or -1 if non of the data was found</returns>
        public int FindData(byte[] arrData, bool bFindAny)
        {
            return FindData(arrData, bFindAny, 0);
        }
        /// <summary>
        /// Search for data patterns
        /// </summary>
        /// <param name="arrData">Array of data to search for</param>
        /// <param name="bFindAny">Find any bytes within the array?</param>
        /// <param name="iOffset">Start index, to search from</param>
        /// <returns>Start index of where the data was found or -1 if non of the data was found</returns>
        public int FindData(byte[] arrData, bool bFindAny, int iOffset)
        {
            int i = -1;  //Init pos to -1   
            if (!bFindAny)
            {
                // With bFindAny false the whole array must match as one contiguous sequence.
                i = FindData(arrData, iOffset);
            }
            else
            {
                int iPos = -1;
                //Iterate trough pattern list
                for (int j = 0; j < arrData.Length; j++)
                {
                    // With bFindAny true this returns the earliest position of any single byte in
                    // the array.
                    iPos = FindData(arrData[j], iOffset);
                    if (iPos != -1)
                    {
                        if (i == -1) //First hit
                        {
                            i = iPos;
                        }
                        else if (iPos < i) //Found a pattern that had lower index
                        {
                            i = iPos;
                        }
                    }
                }
            }
            return i;
        }



        /// <summary>
        /// Search for data patterns
        /// </summary>
        /// <param name="arrPattern">Array of data to search for</param>
        /// <returns>Start index of where the data was found or -1 if non of the data was found</returns>
        public int FindData(byte[] arrPattern)
        {
            return FindData(arrPattern, 0);
        }
        /// <summary>
        /// Search for data patterns
        /// </summary>
        /// <param name="arrPattern">Array of data to search for</param>
        /// <param name="iOffset">Start index, to search from</param>
        /// <returns>Start index of where the data was found or -1 if non of the data was found</returns>
        public int FindData(byte[] arrPattern, int iOffset)
        {
            int i = -1;  //Init pos to -1   
            // A null or empty pattern always returns -1.
            if (arrPattern == null || arrPattern.Length == 0)
            {
                //Could not search for null or empty array
            }
            else
            {
                int iMatchCount = arrPattern.Length; //Current match, done searching for
                int iCurMatchPos = 0;//position in arrPattern that we are looking for
                int j = 0;
                int k = 0;
                j = _iStartIndex + iOffset;
                // The last start tried is the one where the pattern just fits before the end. A
                // mismatch moves on by one byte with no skip table, so the cost is up to used
                // length times pattern length.
                while (j <= _iEndIndex - iMatchCount)
                {
                    iCurMatchPos = 0;
                    for (k = j; k < j + iMatchCount; k++)
                    {
                        if (_buffer[k % _iLength] == arrPattern[iCurMatchPos])
                        {
                            //Hit on pattern byte, move to next match item
                            iCurMatchPos++;
                        }
                        else
                        {
                            //Mismatch, stop search trough this part of the buffer
                            break;
                        }
                        if (iCurMatchPos == iMatchCount) //Done matching the content here!, hits
                        {
                            i = j - _iStartIndex;
                            break;
                        }

                    }
                    if (i != -1) //Stop search if we have match
                    {
                        break;
                    }
                    j++;
                }

            }

            return i;
        }



        /// <summary>
        /// Helper for coping data out of an array 
        /// </summary>
        /// <param name="arrSource">Source byte array</param>
        /// <param name="iStartIndex">Start position</param>
        /// <param name="iLength">Length of the new array</param>
        /// <returns>Extracted array</returns>
        public static byte[] CopyArray(byte[] arrSource, int iStartIndex, int iLength)
        {
            byte[] b = null;
            if (arrSource != null)
            {
                // A null source gives null. The range is not checked, so an out of bounds range
                // throws.
                b = new byte[iLength];
                for (int i = 0; i < iLength; i++)
                {
                    b[i] = arrSource[iStartIndex + i];
                }
            }
            return b;
        }

        /// <summary>
        /// Helper for converting a string to a byte array
        /// </summary>
        /// <param name="strData">The string to convert</param>
        /// <returns>Array with data</returns>
        public static byte[] StringToByteArray(string strData)
        {
            //Get chars
            char[] c = strData.ToCharArray();
            int iLength = c.Length;
            //Create buffer
            byte[] b = new byte[iLength];
            //Iterate trough buffer
            for (int i = 0; i < iLength; i++)
            {
                // Each UTF-16 char is truncated to its low byte, so chars above 255 lose
                // information. This is not a text encoding. A null string throws.
                b[i] = (byte)c[i];
            }
            return b;
        }

        public override string ToString()
        {
            return String.Format("UsedLength: {0}", UsedLength);
        }
    }
}
