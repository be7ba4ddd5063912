/*
 * Exposes a list of SPI flash ranges as one forward-only, read-only stream. Callers add ranges
 * with AddRangeList, which also adds each length to Length, then read. Each Read asks the driver's
 * ReadSpi for at most the rest of the current range, steps to the next range when one is used up,
 * and returns 0 after the last. Seeking, SetLength, writing and setting Position throw
 * NotSupportedException. Disposing closes the driver only when the stream was built with
 * closeDriver true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torritix.TrustedDevice.TorritixBVInterface.Interfaces;

namespace Torritix.TrustedDevice.TorritixBVInterface
{
    /// <summary>
    ///     A range of SPI flash addresses.
    /// </summary>
    public class SpiStreamRangeDescriptor
    {
        public SpiStreamRangeDescriptor(uint start, uint length)
        {
            Start = start;
            Length = length;
        }

        public uint Start { get; }

        public uint Length { get; }
    }

    /// <summary>
    ///     A read-only stream of the SPI flash ranges, read one after another through the driver.
    /// </summary>
    public class SpiStream : Stream
    {
        private readonly IDriver _driver;
        private readonly bool _closeDriver;
        private readonly List<SpiStreamRangeDescriptor> _ranges = new List<SpiStreamRangeDescriptor>();
        /// <summary>
        /// Together with _rangeOffset, marks the next byte to read: which range, and how far into
        /// it.
        /// </summary>
        private int _rangeIndex;
        private uint _rangeOffset;
        /// <summary>
        /// Kept as long, so a sum of several uint lengths cannot overflow.
        /// </summary>
        private long _length;
        private long _position;

        public SpiStream(IDriver driver, bool closeDriver)
        {
            _driver = driver;
            _closeDriver = closeDriver;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => _length;

        public override long Position
        {
            get => _position;
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Ranges are appended, and Read checks Count on each call, so ranges added after the
        /// stream ends are read next.
        /// </summary>
        public void AddRangeList(List<SpiStreamRangeDescriptor> ranges)
        {
            foreach (var range in ranges)
            {
                _ranges.Add(range);
                _length += range.Length;
            }
        }

        /// <summary>
        ///     Reads from the current range only; returns 0 after the last range.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Skips used-up ranges, and zero-length ones too, because their offset 0 already
            // equals their length. For example, ranges of lengths 0 and 10 start reading at the
            // second.
            while (_rangeIndex < _ranges.Count && _rangeOffset == _ranges[_rangeIndex].Length)
            {
                _rangeIndex++;
                _rangeOffset = 0;
            }
            if (_rangeIndex == _ranges.Count)
            {
                return 0;
            }

            var range = _ranges[_rangeIndex];
            // A read never crosses into the next range, so callers must loop. With 100 bytes left
            // and count 4096, this returns 100.
            var read = (int)Math.Min(count, range.Length - _rangeOffset);
            _driver.ReadSpi(range.Start + _rangeOffset, buffer, offset, read);
            _rangeOffset += (uint)read;
            _position += read;
            return read;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stream.Dispose and Close both arrive here with disposing true, so either one closes the
        /// driver when asked.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _closeDriver)
            {
                _driver.Close();
            }
            base.Dispose(disposing);
        }
    }
}
