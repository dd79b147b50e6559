/*
 * Event data carrying a path, a "real" path and a length, all fixed by the constructor.
 */
using System;

namespace Bribedor.Transfert
{
    public class WorkerArgs : EventArgs
    {
        private string _path;
        private string _realPath;
        private long _length;

        public string Path { get { return _path; } }
        public long Length { get { return _length; } }
        public string RealPath { get { return _realPath; } }

        public WorkerArgs(string path, string realPath, long length)
        {
            _path = path;
            _length = length;
            _realPath = realPath;
        }
    }
}
