/*
 * Wraps one WinSCP SFTP session. Every public operation opens it, does its work and closes it
 * again, so no connection is held between calls. Failures are caught, the session is closed, and
 * the failure is reported through the Exception event with a CodesErreur value instead of being
 * thrown. Upload and Download set the progress args, file info and stopwatch that the session's
 * progress callback reads. They raise TransferComplete only after closing the session, so handlers
 * can reopen it; the managers do this to move an uploaded file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WinSCP;
using Bribedor.Transfert.Enums;

namespace Bribedor.Transfert
{
    public class ClientSFTP
    {
        /// <summary>
        /// Created by Upload or Download before the transfer starts and updated in place by every
        /// progress callback, so listeners receive the same instance repeatedly.
        /// </summary>
        ProgressEventArgs _progressEventArgs;
        TransferCompleteEventArgs _uploadCompleteEventArgs;
        TransferCompleteEventArgs _downloadCompleteEventArgs;
        Session _session;
        SessionOptions _sessionOptions;
        /// <summary>
        /// Supplies the size for the speed figure. Upload fills it from the local file and Download
        /// from the remote entry, and it is kept until the next transfer.
        /// </summary>
        FichierInfo _fichierInfo;

        Stopwatch _stopwatch;

        /// <summary>
        /// When set, Upload rejects a failing file before connecting.
        /// </summary>
        public Regles ReglesTransfert;

        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<TransferCompleteEventArgs> TransferComplete;
        public event EventHandler<ExceptionEventArgs> Exception;

        /// <summary>
        /// The session is created once and reused; the options are applied on each Open. The
        /// progress handler is attached here once, for all transfers.
        /// </summary>
        public ClientSFTP(string url, string login, string pass, string sshFingerprint = "")
        {
            _sessionOptions = new SessionOptions
            {
                Protocol = Protocol.Sftp,
                HostName = url,
                UserName = login,
                Password = pass,
                SshHostKeyFingerprint = sshFingerprint,

            };

            _session = new Session();
            _session.FileTransferProgress += Session_FileTransferProgress;
        }

        private void Session_FileTransferProgress(object sender, FileTransferProgressEventArgs e)
        {
            _progressEventArgs.UpdatePercent(e.FileProgress);

            if (_stopwatch != null && _fichierInfo != null)
            {
                // FileProgress is a 0–1 fraction, so size × fraction is the bytes sent. Dividing
                // by 1000 and by the seconds gives thousands of bytes per second: 50,000,000 bytes
                // at 0.5 after 10 s gives 2,500.
                _progressEventArgs.UpdateSpeed(_fichierInfo.TailleTotale * e.FileProgress / 1000 / (_stopwatch.Elapsed.TotalSeconds));
            }

            if (Progress != null)
                Progress(this, _progressEventArgs);
        }

        public string GetClientInfos()
        {
            string infos = "Client non connecté";

            if (_sessionOptions != null)
            {
                infos = _sessionOptions.Name + ", url: " + _sessionOptions.HostName;
            }

            return infos;
        }

        /// <summary>
        /// Closes an open session first, then disposes it.
        /// </summary>
        public void Dispose()
        {
            if (_session != null)
            {
                if (_session.Opened)
                {
                    _session.Close();
                }

                _session.Dispose();
            }
        }

        /// <summary>
        /// Creates path2's folders and deletes any existing path2, so the move replaces it. After
        /// MoveFile it polls once a second until path1 is gone. It returns false only when an
        /// exception was caught and reported.
        /// </summary>
        public bool Deplacer(string path1, string path2)
        {
            try
            {
                _session.Open(_sessionOptions);

                if (_session.Opened)
                {
                    string path = GetDirectory(path2);
                    CreateDirectoryRecursively(_session, path);

                    if (_session.FileExists(path2))
                    {
                        _session.RemoveFile(path2);
                    }

                    if (_session.GetFileInfo(path1) != null)
                    {
                        _session.MoveFile(path1, path2);

                        while (_session.FileExists(path1))
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                    }

                    _session.Close();

                }

                return true;
            }
            catch (Exception ex)
            {
                if (_session != null && _session.Opened)
                {
                    _session.Close();
                }

                if (Exception != null)
                    Exception(null, new ExceptionEventArgs("Déplacer fichier", "", ex.Message, (int)CodesErreur.DEPLACEMENT_FICHIER));
                return false;
            }
        }

        public void Copy (string path1, string path2)
        {
            _uploadCompleteEventArgs = new TransferCompleteEventArgs(Direction.Copy, path1, path2);

            try
            {
                _session.Open(_sessionOptions);

                if (_session.Opened)
                {
                    // Copies on the server through a remote shell cp. Check throws on a non-zero
                    // exit, which sends control to the catch.
                    _session.ExecuteCommand("cp " + QuoteShell(path1) + " " + QuoteShell(path2)).Check();

                    _session.Close();

                    // The completion carries Direction.Copy, which the managers do not forward.
                    if (TransferComplete != null)
                        TransferComplete(this, _uploadCompleteEventArgs);

                }
            }
            catch (Exception ex)
            {
                if (_session != null && _session.Opened)
                {
                    _session.Close();
                }

                if (Exception != null)
                    Exception(null, new ExceptionEventArgs("Copier fichier", "", ex.Message, (int)CodesErreur.COPIER_FICHIER));
            }
        }

        /// <summary>
        /// Removes every entry listed in path1 except "." and "..", then the folder itself if it is
        /// still present.
        /// </summary>
        public bool SupprimerDossier (string path1)
        {
            try
            {
                _session.Open(_sessionOptions);

                if (_session.Opened)
                {
                    IEnumerable<RemoteFileInfo> fileInfos = _session.ListDirectory(path1).Files;

                    foreach (RemoteFileInfo f in fileInfos)
                    {
                        if (f.Name != "." && f.Name != "..")
                        {
                            _session.RemoveFile(f.FullName);
                        }
                    }

                    if (_session.FileExists(path1))
                    {
                        _session.RemoveFiles(path1);
                    }

                    _session.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                if (_session != null && _session.Opened)
                {
                    _session.Close();
                }

                if (Exception != null)
                    Exception(null, new ExceptionEventArgs("Supprimer fichier", "", ex.Message, (int)CodesErreur.DEPLACEMENT_FICHIER));
                return false;
            }
        }

        /// <summary>
        /// Returns the text before the last '/': "/a/b/c.mp4" gives "/a/b". A path without '/'
        /// makes Substring throw.
        /// </summary>
        private static string GetDirectory(string fullpath)
        {
            return fullpath.Substring(0, fullpath.LastIndexOf('/'));
        }

        /// <summary>
        /// Single-quotes a value for a POSIX shell. Each embedded quote becomes '\'' (close,
        /// escaped quote, reopen), so O'Neil.mp4 becomes 'O'\''Neil.mp4'. Null becomes ''.
        /// </summary>
        private static string QuoteShell(string value)
        {
            return "'" + (value ?? "").Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Returns the non-folder entries of one directory, sorted by name, without recursion. On
        /// failure the list holds whatever was gathered before the error, often nothing.
        /// </summary>
        public List<FichierInfo> GetListeFichiers (string directory)
        {
            List<FichierInfo> fichieronline = new List<FichierInfo>();

            try
            {
                _session.Open(_sessionOptions);

                if (_session.Opened)
                {
                    IEnumerable<RemoteFileInfo> filesinfos = _session.ListDirectory(directory).Files.OrderBy(f => f.Name);

                    foreach (RemoteFileInfo file in filesinfos)
                    {
                        if (!file.IsDirectory)
                        {
                            FichierInfo info = new FichierInfo();
                            info.CheminComplet = file.FullName;
                            info.Nom = file.Name;
                            info.Extension = Path.GetExtension(file.FullName);
                            info.DerniereModification = file.LastWriteTime;
                            info.TailleTotale = file.Length;
                            fichieronline.Add(info);
                        }
                    }

                    _session.Close();
                }
            }
            catch (Exception ex)
            {
                if (_session != null && _session.Opened)
                {
                    _session.Close();
                }

                if (Exception != null)
                    Exception(null, new ExceptionEventArgs("Listing fichiers", directory, ex.Message, (int)CodesErreur.LISTING_FICHIER));
            }


            return fichieronline;
        }

        /// <summary>
        /// A result of 0 means a missing file or a failure, which cannot be told apart from an
        /// empty file.
        /// </summary>
        public long GetFileSize(string file)
        {
            long result = 0;

            try
            {
                _session.Open(_sessionOptions);

                if (_session.Opened)
                {
                    if (_session.FileExists(file))
                    {   
                        result = _session.GetFileInfo(file).Length;
                    }
                    else
                    {
                        result = 0;
                    }

                    _session.Close();
                }
            }
            catch (Exception ex)
            {
                if (_session != null && _session.Opened)
                {
                    _session.Close();
                }

                if (Exception != null)
                    Exception(null, new ExceptionEventArgs("Taille fichier", file, ex.Message, (int)CodesErreur.TAILLE_FICHIER));
            }

            return result;
        }

        /// <summary>
        /// Returns false also after a failure, which is reported through Exception.
        /// </summary>
        public bool FileExist(string file)
        {
            bool result = false;

            try
            {
                _session.Open(_sessionOptions);

                if (_session.Opened)
                {
                    result = _session.FileExists(file);
                    _session.Close();
                }
            }
            catch (Exception ex)
            {
                if (_session != null && _session.Opened)
                {
                    _session.Close();
                }

                if (Exception != null)
                    Exception(null, new ExceptionEventArgs("Vérifier si fichier existe", file, ex.Message, (int)CodesErreur.FICHIER_INTROUVABLE));
            }

            return result;
        }

        public void Upload(string localfile, string destination)
        {
            // The local metadata read and the rule check happen before the try. A missing local
            // file therefore throws to the caller instead of raising Exception, and a rule failure
            // reports Regles.Erreurs as its code.
            _fichierInfo = new FichierInfo(localfile);

            if (ReglesTransfert != null && ReglesTransfert.FichierConforme(_fichierInfo) == false)
            {
                if (Exception != null)
                    Exception(null, new ExceptionEventArgs("Upload", _fichierInfo.Nom, "", ReglesTransfert.Erreurs));
                return;
            }

            _progressEventArgs = new ProgressEventArgs(Direction.Upload, 0, _fichierInfo.TailleTotale);

            // LocalFileName holds the local source and FullPath the remote destination; the
            // managers treat FullPath as the temp file to move.
            _uploadCompleteEventArgs = new TransferCompleteEventArgs(Direction.Upload, localfile, destination);
            
            bool uploaded = false;

            try
            {
                _session.Open(_sessionOptions);

                if (_session.Opened)
                {
                    // Builds every missing folder of the destination before transferring.
                    CreateDirectoryRecursively(_session, GetDirectory(destination));
                    _stopwatch = Stopwatch.StartNew();
                    TransferOptions transferOptions = new TransferOptions
                    {
                        OverwriteMode = OverwriteMode.Resume
                    };

                    // Check turns any failed file transfer into an exception, so uploaded becomes
                    // true only on success.
                    _session.PutFiles(localfile, destination, removeFiles: false, options: transferOptions).Check();
                    uploaded = true;
                    _stopwatch.Stop();
                    // Closing before TransferComplete lets handlers open the session again, as the
                    // managers' Deplacer call does.
                    _session.Close();
                }

                if (uploaded)
                {
                    if (TransferComplete != null)
                        TransferComplete(this, _uploadCompleteEventArgs);
                }
                else if (Exception != null)
                {
                    // Reached only when Open returned without the session being open.
                    Exception(null, new ExceptionEventArgs("Upload", _fichierInfo.Nom, "Transfert de fichier non terminé", (int)CodesErreur.TRANSFERT_INTERROMPU));
                }

            }
            catch (Exception ex)
            {
                if (_session != null && _session.Opened)
                {
                    _session.Close();
                }

                string fichier = localfile;

                if (_fichierInfo != null)
                    fichier = _fichierInfo.Nom;

                if (Exception != null)
                    Exception(null, new ExceptionEventArgs("Upload", fichier, ex.Message, (int)CodesErreur.PROBLEME_CONNEXION));
            }
        }

        public void CombineFile (string path1, string path2)
        {
            _uploadCompleteEventArgs = new TransferCompleteEventArgs(Direction.Combine, path1, path2);

            try
            {
                _session.Open(_sessionOptions);

                if (_session.Opened)
                {
                    _session.ExecuteCommand("for f in $(ls -v " + QuoteShell(path1) + "/*); do cat \"$f\"; done > " + QuoteShell(path2)).Check();

                    _session.Close();

                    if (TransferComplete != null)
                        TransferComplete(this, _uploadCompleteEventArgs);

                }
            }
            catch (Exception ex)
            {
                if (_session != null && _session.Opened)
                {
                    _session.Close();
                }

                if (Exception != null)
                    Exception(null, new ExceptionEventArgs("Combiner fichier", "", ex.Message, (int)CodesErreur.COMBINER_FICHIER));
            }
        }

        public void Download (string fichieronline, string localfile)
        {
            try
            {
                _session.Open(_sessionOptions);

                if (_session.Opened)
                {
                    RemoteFileInfo remote = _session.GetFileInfo(fichieronline);

                    if (remote != null && !remote.IsDirectory )
                    {
                        _fichierInfo = new FichierInfo()
                        {
                            CheminComplet = fichieronline,
                            TailleTotale = remote.Length,
                            DerniereModification = remote.LastWriteTime,
                            Nom = Path.GetFileName(fichieronline),
                            Extension = Path.GetExtension(fichieronline)
                        };
                       
                    }

                    _progressEventArgs = new ProgressEventArgs(Direction.Download, 0, _fichierInfo.TailleTotale);

                    // These args hold the remote file name as LocalFileName and the local
                    // destination as FullPath, the reverse of Upload.
                    _downloadCompleteEventArgs = new TransferCompleteEventArgs(Direction.Download, _fichierInfo.Nom, localfile);

                    _stopwatch = Stopwatch.StartNew();
                    // Binary mode copies the bytes unchanged, and Resume continues a partial local
                    // file.
                    TransferOptions transferOptions = new TransferOptions
                    {
                        OverwriteMode = OverwriteMode.Resume,
                        TransferMode = TransferMode.Binary
                    };

                    _session.GetFiles(fichieronline, localfile, removeFiles: false, options: transferOptions).Check();

                    _stopwatch.Stop();

                    _session.Close();
                }

                if (TransferComplete != null)
                    TransferComplete(this, _downloadCompleteEventArgs);
            }

            catch (Exception ex)
            {
                if (_session != null && _session.Opened)
                {
                    _session.Close();
                }

                // The report names the transferred file when its info is known, otherwise the
                // remote path.
                string fichier = fichieronline;

                if (_fichierInfo != null)
                    fichier = _fichierInfo.Nom;

                if (Exception != null)
                    Exception(null, new ExceptionEventArgs("Download", fichier, ex.Message, (int)CodesErreur.PROBLEME_CONNEXION));
            }
        }

        public void Delete(string file)
        {
            try
            {
                _session.Open(_sessionOptions);

                if (_session.Opened)
                {
                    _session.RemoveFile(file);
                    _session.Close();
                }
            }
            catch (Exception ex)
            {
                if (_session != null && _session.Opened)
                {
                    _session.Close();
                }

                string fichier = file;

                if (_fichierInfo != null)
                    fichier = _fichierInfo.Nom;

                if (Exception != null)
                    Exception(null, new ExceptionEventArgs("Delete", fichier, ex.Message, (int)CodesErreur.PROBLEME_CONNEXION));
            }
        }

        /// <summary>
        /// Walks the path one segment at a time from the root: "/x/y/z" checks "/x", "/x/y" and
        /// "/x/y/z". GetFileInfo throws for a missing entry, and the catch creates it. An existing
        /// entry that is not a folder ends the walk without error.
        /// </summary>
        private static void CreateDirectoryRecursively(Session client, string path)
        {
            string dir = "";

            if (path[0] == '/')
            {
                path = path.Substring(1);
            }

            while (!string.IsNullOrEmpty(path))
            {
                int next = path.IndexOf('/');
                dir += "/";

                if (next >= 0)
                {
                    dir += path.Substring(0, next);
                    path = path.Substring(next + 1);
                }
                else
                {
                    dir += path;
                    path = "";
                }

                try
                {
                    if (!client.GetFileInfo(dir).IsDirectory)
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                    client.CreateDirectory(dir);
                }
            }
        }

    }
}
