// Remplaçant de l'assemblage .NET de WinSCP : WinSCP ne sert que de pilote à un programme Windows
// et aucun dépôt ne le fournit ici. Il ne garde que les membres qu'appelle ClientSFTP, et fait le
// vrai travail SFTP avec le paquet NuGet SSH.NET. La clé d'hôte du serveur est acceptée telle
// quelle : le code ne porte qu'une empreinte factice.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace WinSCP
{
    public enum Protocol
    {
        Sftp
    }

    public enum OverwriteMode
    {
        Overwrite,
        Resume
    }

    public enum TransferMode
    {
        Binary
    }

    public class SessionOptions
    {
        public Protocol Protocol { get; set; }
        public string HostName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string SshHostKeyFingerprint { get; set; }
        public string Name { get { return UserName + "@" + HostName; } }
    }

    public class TransferOptions
    {
        public OverwriteMode OverwriteMode { get; set; }
        public TransferMode TransferMode { get; set; }
    }

    public class FileTransferProgressEventArgs : EventArgs
    {
        double _fileProgress;

        public double FileProgress { get { return _fileProgress; } }

        public FileTransferProgressEventArgs(double fileProgress)
        {
            _fileProgress = fileProgress;
        }
    }

    public class RemoteFileInfo
    {
        ISftpFile _fichier;

        public string Name { get { return _fichier.Name; } }
        public string FullName { get { return _fichier.FullName; } }
        public bool IsDirectory { get { return _fichier.IsDirectory; } }
        public DateTime LastWriteTime { get { return _fichier.LastWriteTime; } }
        public long Length { get { return _fichier.Length; } }

        internal RemoteFileInfo(ISftpFile fichier)
        {
            _fichier = fichier;
        }
    }

    public class RemoteDirectoryInfo
    {
        public List<RemoteFileInfo> Files { get; set; }
    }

    // Résultat de PutFiles, GetFiles et ExecuteCommand : l'échec y est gardé, et Check le lève.
    public class OperationResult
    {
        Exception _echec;

        internal OperationResult(Exception echec)
        {
            _echec = echec;
        }

        public void Check()
        {
            if (_echec != null)
            {
                throw _echec;
            }
        }
    }

    public class Session : IDisposable
    {
        ConnectionInfo _connexion;
        SftpClient _sftp;

        public event EventHandler<FileTransferProgressEventArgs> FileTransferProgress;

        public bool Opened { get { return _sftp != null && _sftp.IsConnected; } }

        public void Open(SessionOptions sessionOptions)
        {
            // Only HostName, UserName and Password are read. Protocol and SshHostKeyFingerprint
            // are ignored, whereas WinSCP's Open refuses an SFTP session whose fingerprint is not
            // set.
            _connexion = new PasswordConnectionInfo(sessionOptions.HostName, sessionOptions.UserName, sessionOptions.Password);
            _sftp = new SftpClient(_connexion);
            _sftp.Connect();
        }

        public void Close()
        {
            _sftp.Dispose();
            _sftp = null;
        }

        public void Dispose()
        {
            if (_sftp != null)
            {
                Close();
            }
        }

        public bool FileExists(string path)
        {
            return _sftp.Exists(path);
        }

        public RemoteFileInfo GetFileInfo(string path)
        {
            return new RemoteFileInfo(_sftp.Get(path));
        }

        public RemoteDirectoryInfo ListDirectory(string path)
        {
            return new RemoteDirectoryInfo { Files = _sftp.ListDirectory(path).Select(f => new RemoteFileInfo(f)).ToList() };
        }

        public void CreateDirectory(string path)
        {
            _sftp.CreateDirectory(path);
        }

        public void MoveFile(string sourcePath, string targetPath)
        {
            _sftp.RenameFile(sourcePath, targetPath);
        }

        public void RemoveFile(string path)
        {
            ISftpFile fichier = _sftp.Get(path);

            if (fichier.IsDirectory)
            {
                foreach (ISftpFile f in _sftp.ListDirectory(path))
                {
                    if (f.Name != "." && f.Name != "..")
                    {
                        RemoveFile(f.FullName);
                    }
                }
            }

            _sftp.Delete(path);
        }

        /// <summary>
        /// The path is deleted exactly as given, with no wildcard matching and no result returned.
        /// WinSCP's RemoveFiles takes a file mask and returns a RemovalOperationResult.
        /// </summary>
        public void RemoveFiles(string path)
        {
            RemoveFile(path);
        }

        /// <summary>
        /// A non-zero exit status becomes an InvalidOperationException carrying the error output,
        /// whereas WinSCP's Check throws a SessionRemoteException.
        /// </summary>
        public OperationResult ExecuteCommand(string command)
        {
            using (SshClient ssh = new SshClient(_connexion))
            {
                ssh.Connect();
                SshCommand commande = ssh.RunCommand(command);

                return new OperationResult(commande.ExitStatus != 0 ? new InvalidOperationException(commande.Error) : null);
            }
        }

        /// <summary>
        /// Both paths name single files here. WinSCP's PutFiles and GetFiles also accept wildcards,
        /// and a remote path ending in a slash as a target directory.
        /// </summary>
        public OperationResult PutFiles(string localPath, string remotePath, bool removeFiles = false, TransferOptions options = null)
        {
            try
            {
                long existant = _sftp.Exists(remotePath) ? _sftp.GetAttributes(remotePath).Size : 0;

                using (FileStream source = File.OpenRead(localPath))
                {
                    long debut = Reprise(options, existant, source.Length);

                    using (Stream cible = _sftp.Open(remotePath, debut > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                    {
                        Transferer(source, cible, debut);
                    }
                }

                if (removeFiles)
                {
                    File.Delete(localPath);
                }
            }
            catch (Exception ex)
            {
                return new OperationResult(ex);
            }

            return new OperationResult(null);
        }

        public OperationResult GetFiles(string remotePath, string localPath, bool removeFiles = false, TransferOptions options = null)
        {
            try
            {
                long existant = File.Exists(localPath) ? new FileInfo(localPath).Length : 0;

                using (Stream source = _sftp.OpenRead(remotePath))
                {
                    long debut = Reprise(options, existant, source.Length);

                    using (FileStream cible = new FileStream(localPath, debut > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                    {
                        Transferer(source, cible, debut);
                    }
                }

                if (removeFiles)
                {
                    _sftp.Delete(remotePath);
                }
            }
            catch (Exception ex)
            {
                return new OperationResult(ex);
            }

            return new OperationResult(null);
        }

        // Avec OverwriteMode.Resume, une cible plus courte que la source est continuée ; sinon elle est remplacée.
        private static long Reprise(TransferOptions options, long tailleCible, long tailleSource)
        {
            if (options != null && options.OverwriteMode == OverwriteMode.Resume && tailleCible < tailleSource)
            {
                return tailleCible;
            }

            return 0;
        }

        private void Transferer(Stream source, Stream cible, long position)
        {
            byte[] tampon = new byte[65536];
            long taille = source.Length;
            int lus;

            source.Seek(position, SeekOrigin.Begin);

            while ((lus = source.Read(tampon, 0, tampon.Length)) > 0)
            {
                cible.Write(tampon, 0, lus);
                position += lus;

                if (FileTransferProgress != null)
                    FileTransferProgress(this, new FileTransferProgressEventArgs((double)position / taille));
            }
        }
    }
}
