/*
 * Progress data for one transfer, which ClientSFTP reuses and updates in place across callbacks.
 */
using System;
using Bribedor.Transfert.Enums;

namespace Bribedor.Transfert
{
    public class ProgressEventArgs : EventArgs
    {
        Direction _direction;
        long _totalSize;
        long _position;
        long _startPosition;
        double _speed;
        double _percent;

        public Direction Direction { get { return _direction; } } 
        public long TotalSize { get { return _totalSize; } }
        public long Position { get { return _position; } }
        public long StartPosition { get { return _startPosition; } }
        /// <summary>
        /// Scales the fraction and truncates it: 0.456 gives 45.
        /// </summary>
        public int Percent { get { return (int)(_percent * 100); } }
        public double Speed { get { return _speed; } }

        public ProgressEventArgs(Direction direction, long position, long totalSize)
        {
            _direction = direction;
            _position = position;
            _totalSize = totalSize;
        }

        /// <summary>
        /// percent is a 0–1 fraction, and the position is derived from it: a total of 1,000 at
        /// 0.456 gives 456.
        /// </summary>
        public void UpdatePercent(double percent)
        {
            _position = (long)(_totalSize * percent);
            _percent = percent; 
        }

        public void InitializeStartPosition(long startposition)
        {
            _startPosition = startposition;
        }

        public void UpdateSpeed (double speed)
        {
            _speed = speed; 
        }

    }
    
}
