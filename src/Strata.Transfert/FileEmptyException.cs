/*
 * Exception type that passes only a caller-supplied message to its base.
 */
using System;

namespace Bribedor.Transfert
{
    public class FileEmptyException : Exception
    {
        public FileEmptyException (string msg) : base(msg) 
        {
        }
    }
}
