/*
 * Event data for finished transfers and for reported failures.
 */
using System;
using Bribedor.Transfert.Enums;

namespace Bribedor.Transfert
{
    /// <summary>
    /// The two paths mean different things per direction. Upload gives the local source and the
    /// remote target; Download gives the remote name and the local target; Copy and Combine give
    /// the source and the target.
    /// </summary>
    public class TransferCompleteEventArgs : EventArgs
    {
        private Direction _direction;
        private string _localFileName;
        private string _fullPath;
        private bool _cancelled;
        private Exception _exception;
        
        public Direction Direction { get { return _direction; } }
        public string LocalFileName { get { return _localFileName; } }
        public string FullPath { get { return _fullPath; } }
        public bool Cancelled { get { return _cancelled; } }
        public Exception Exception { get { return _exception; } }
        

        public TransferCompleteEventArgs(Direction dir, string localFileName, string fullPath )
        {
            _direction = dir;
            _localFileName = localFileName;
            _fullPath = fullPath;
        }

        public void UpdateAbort (bool cancel, Exception ex)
        {
            _cancelled = cancel;
            _exception = ex;
        }
    }

    /// <summary>
    /// Carries the operation label, the file involved, the message and a code, which may be one
    /// CodesErreur value or a Regles sum.
    /// </summary>
    public class ExceptionEventArgs: EventArgs
    {
        private string _function;
        private string _fichier;
        private string _msg;
        private int _codeErreur;

        public string Function { get { return _function; } }
        public string Msg { get { return _msg; } }    
        public string Fichier { get { return _fichier; } }
        public int CodeErreur { get { return _codeErreur; } }

        public ExceptionEventArgs(string fonction, string fichier, string message, int codeErreur)
        {
            _function = fonction;
            _fichier = fichier; 
            _msg = message;
            _codeErreur = codeErreur;
        }

    }
}
