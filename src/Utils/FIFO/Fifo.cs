/*
 * Fixed-capacity ring buffer of bytes shared between threads: Write stores one byte at the write
 * index and Read takes the oldest byte from the read index, each index wrapping to 0 at the end of
 * the array. Every change happens under lock(this), and _fullSize plus _freeSize always equals the
 * capacity.
 */
using System;

namespace CommunicationLibrary.Communication.Utils.FIFO
{
    internal class Fifo
    {
        readonly byte[] _data;
        int _writeIndex;
        int _readIndex;
        /// <summary>
        /// The counts, not the indexes, decide full and empty, since the read and write indexes are
        /// equal in both cases.
        /// </summary>
        int _fullSize;
        int _freeSize;

        public Fifo(int fifoSize)
        {
            _data = new byte[fifoSize];
            _writeIndex = 0;
            _readIndex = 0;
            _fullSize = 0;
            _freeSize = fifoSize;
        }
        
        public int GetSize()
        {
            return _data.Length;    
        }

        public int GetFullSize()
        {
            lock (this)
            {
                return _fullSize;
            }
        }
        
        public int GetFreeSize()
        {
            lock (this)
            {
                return _freeSize;
            }
        }

        public void Clear()
        {
            lock (this)
            {
                _writeIndex = 0;
                _readIndex = 0;
                _fullSize = 0;
                _freeSize = _data.Length;
            }
        }

        public Boolean Write(byte dataByte)
        {
            lock (this)
            {
                // A full buffer rejects the byte instead of overwriting old data; e.g. with
                // capacity 3 the fourth write returns false until a byte is read.
                if (_freeSize <= 0) return false;

                _data[_writeIndex] = dataByte;
                _writeIndex++;
                if (_writeIndex >= _data.Length) _writeIndex = 0;

                _fullSize++;
                _freeSize--;
            }
            return true;
        }

        public Boolean Read(out byte dataByte)
        {
            lock (this)
            {
                if (_fullSize > 0)
                {
                    dataByte = _data[_readIndex];
                    _readIndex++;
                    if (_readIndex >= _data.Length) _readIndex = 0;

                    _fullSize--;
                    _freeSize++;

                    return true;
                }

                dataByte = 0;
                return false;
            }
        }
    }
}
