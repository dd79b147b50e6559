/*
 * Manages one subfolder of a media server over SFTP through a single ClientSFTP, and forwards that
 * client's events with this manager as sender. Uploads go first to the subfolder's "temp" folder.
 * When the client reports the upload complete, the file is moved one level up, and only then is
 * TransferComplete forwarded. Other calls list, size, check and download files below the fixed
 * server root, or copy files between the subfolder and a per-login web videos folder. Caller paths
 * are relative to that root.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Bribedor.Transfert
{
    public class VideoExchangeManager
    {
        /// <summary>
        /// This root has no trailing slash, so the subpath and every relative caller path must
        /// start with '/'. For example, chemin "/m1" gives the folder root + "/m1/".
        /// </summary>
        const string DossierRacineServeur = "/home/mediauser/www/techxchange";
        const string DossierRacineServeurWeb = "/home/mediauser/www/videoweb/";

        private string _chemin;
        private string _serveurmedia;
        public ClientSFTP ClientXChange;
        public VideoWebManager ClientWeb;

        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<TransferCompleteEventArgs> TransferComplete;
        public event EventHandler<ExceptionEventArgs> Exception;

        public VideoExchangeManager (string chemin, string serveurmedia)
        {
            _chemin = chemin;
            _serveurmedia = serveurmedia;
            ClientXChange = new ClientSFTP(_serveurmedia, "mediauser", "YOUR_SFTP_PASSWORD", "YOUR_SSH_HOST_KEY_FINGERPRINT");
            ClientXChange.TransferComplete += ClientXChange_TransferComplete;
            ClientXChange.Progress += ClientXChange_Progress;
            ClientXChange.Exception += ClientXChange_Exception;
        }

        private void ClientXChange_Exception(object sender, ExceptionEventArgs e)
        {
            if (Exception != null)
                Exception(this, e);
        }

        private void ClientXChange_Progress(object sender, ProgressEventArgs e)
        {
            if (Progress != null)
                Progress(this, e);
        }

        /// <summary>
        /// An upload is forwarded only after its temp file has moved out of "/temp/". FullPath
        /// ".../m1/temp/a.mp4" is cut just after the slash before "temp", which gives
        /// ".../m1/a.mp4". A failed move drops the completion, and the failure arrives through
        /// Exception instead. Download completions pass straight through; Copy and Combine
        /// completions are not forwarded.
        /// </summary>
        private void ClientXChange_TransferComplete(object sender, TransferCompleteEventArgs e)
        {
            if (e!= null && e.Direction == Enums.Direction.Upload)
            {
                string filename = Path.GetFileName(e.FullPath);
                bool result = ClientXChange.Deplacer(e.FullPath, e.FullPath.Substring(0, e.FullPath.LastIndexOf("/temp/") + 1) + filename);

                if (result && TransferComplete != null)
                {
                    TransferComplete(this, e);
                }
            }

            if (e != null && e.Direction == Enums.Direction.Download)
            {
                if (TransferComplete != null)
                {
                    TransferComplete(this, e);
                }
            }
        }

        private string GetCheminDossierMatch ()
        {
            return DossierRacineServeur + _chemin + "/";
        }

        private string GetCheminDossierMatchTemp()
        {
            return DossierRacineServeur + _chemin + "/temp/";
        }

        public void Upload (string source)
        {
            string filename = Path.GetFileName(source);
            ClientXChange.Upload(source, GetCheminDossierMatchTemp() + filename);
        }

        /// <summary>
        /// dest is relative to the root, such as "/m2/a.mp4". The file goes to root +
        /// "/m2/temp/a.mp4", and the completion handler then moves it to root + "/m2/a.mp4". A dest
        /// without '/' makes Substring throw.
        /// </summary>
        public void UploadToDest(string source, string dest)
        {
            string filename = Path.GetFileName(dest);

            string directory = dest.Substring(0, dest.LastIndexOf('/'));

            ClientXChange.Upload(source, DossierRacineServeur + directory + "/temp/" + filename);
        }

        public void UploadAndCopyWeb (string source, string dest, string weblogin)
        {
            string filename = Path.GetFileName(dest);

            string directory = dest.Substring(0, dest.LastIndexOf('/'));

            // ClientSFTP.Upload raises its completion synchronously. After a successful upload,
            // the move out of temp has therefore already run, and the copy below reads the final
            // path.
            ClientXChange.Upload(source, GetCheminDossierMatchTemp() + filename);
            CopyToWeb(GetCheminDossierMatch() + filename, weblogin);
        }


        public void Download(string source, string destination)
        {
            ClientXChange.Download(DossierRacineServeur + source, destination);
        }

        public void CopyToWeb (string source, string weblogin)
        {
            string filename = Path.GetFileName(source);
            ClientXChange.Copy(source, DossierRacineServeurWeb + weblogin + "/videos/" + filename);
        }

        public void CopyFromWeb (string filename, string weblogin)
        {
            ClientXChange.Copy(DossierRacineServeurWeb + weblogin + "/videos/" + filename, GetCheminDossierMatch() + filename);
        }

        /// <summary>
        /// Looks only at the folder itself, not its subfolders, and compares names
        /// case-sensitively. The root is stripped from each match, so results can go straight back
        /// into Download, FileExist or GetFileSize, which prepend it again.
        /// </summary>
        public List<string> GetFilesByName (string filename)
        {
            List<FichierInfo> listefichiers = ClientXChange.GetListeFichiers(GetCheminDossierMatch());

            List<string> fichiers = new List<string>();

            foreach (FichierInfo fichier in listefichiers)
            {
                if ( Path.GetFileName(fichier.CheminComplet) == filename)
                {
                    fichiers.Add(fichier.CheminComplet.Replace(DossierRacineServeur, ""));
                }
            }

            return fichiers;
        }

        /// <summary>
        /// The extension test ignores case, so "clip.MOV" and "clip.mp4" both pass. Bare names are
        /// returned, not paths.
        /// </summary>
        public List<string> GetVideoFiles()
        {
            List<string> liste = new List<string>();
            List<FichierInfo> listefichiers = ClientXChange.GetListeFichiers(GetCheminDossierMatch());

            foreach (FichierInfo fichiers in listefichiers)
            {
                string extension = fichiers.Extension.ToUpperInvariant();
                if (extension == ".MP4" || extension == ".MOV")
                {
                    liste.Add(fichiers.Nom);
                }
            }

            return liste;
        }

        public string GetStorageUri()
        {
            return "https://" + _serveurmedia + "/techxchange" + _chemin;
        }

        /// <summary>
        /// Returns 0 both for a missing file and after a reported failure.
        /// </summary>
        public long GetFileSize (string filepath)
        {
            return ClientXChange.GetFileSize(DossierRacineServeur + filepath);
        }

        public bool FileExist(string filepath)
        {
            return ClientXChange.FileExist(DossierRacineServeur + filepath);
        }

        public bool FileWebExist(string filename, string weblogin)
        {
            return ClientXChange.FileExist(DossierRacineServeurWeb + weblogin + "/videos/" + filename);
        }
    }
}
