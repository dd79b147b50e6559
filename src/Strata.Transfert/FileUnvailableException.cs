/*
 * Exception type that passes only a caller-supplied message to its base.
 */
using System;

namespace Bribedor.Transfert
{
    public class FileUnvailableException : Exception
    {
        public FileUnvailableException (string msg) : base(msg)
        {
        }
    }
}
