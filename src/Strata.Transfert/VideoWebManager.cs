/*
 * Manages a per-login video area on a web media server through one ClientSFTP, forwarding its
 * events with itself as sender. Uploads land in the login's temp folder. On completion they are
 * moved into its videos folder before TransferComplete is forwarded, so listeners only hear about
 * files already in place. Listing keeps files whose extension is in the video list and replaces
 * the server root in each path with the public web address.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Bribedor.Transfert
{
    public class VideoWebManager
    {
        const string DossierRacineServeur = "/home/mediauser/www/videoweb/";

        string _syncLogin;
        
        public ClientSFTP ClientWeb;

        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<TransferCompleteEventArgs> TransferComplete;
        public event EventHandler<ExceptionEventArgs> Exception;

        /// <summary>
        /// Connects to a fixed server host; the second constructor takes the host instead.
        /// </summary>
        public VideoWebManager(string syncLogin)
        {
            _syncLogin = syncLogin;

            ClientWeb = new ClientSFTP("media1.mediastore.example", "mediauser", "YOUR_SFTP_PASSWORD", "YOUR_SSH_HOST_KEY_FINGERPRINT");
            ClientWeb.TransferComplete += ClientWeb_TransferComplete;
            ClientWeb.Progress += ClientWeb_Progress;
            ClientWeb.Exception += ClientWeb_Exception;
        }

        public VideoWebManager(string syncLogin, string serveurmedia)
        {
            _syncLogin = syncLogin;

            ClientWeb = new ClientSFTP(serveurmedia, "mediauser", "YOUR_SFTP_PASSWORD", "YOUR_SSH_HOST_KEY_FINGERPRINT");
            ClientWeb.TransferComplete += ClientWeb_TransferComplete;
            ClientWeb.Progress += ClientWeb_Progress;
            ClientWeb.Exception += ClientWeb_Exception;
        }

        private void ClientWeb_Exception(object sender, ExceptionEventArgs e)
        {
            if (Exception != null)
                Exception(this, e);
        }

        private void ClientWeb_Progress(object sender, ProgressEventArgs e)
        {
            if (Progress != null)
                Progress(this, e);
        }

        /// <summary>
        /// The target name comes from the local path, which matches the temp name Upload used. Only
        /// Upload and Download completions are forwarded; a failed move suppresses the event.
        /// </summary>
        private void ClientWeb_TransferComplete(object sender, TransferCompleteEventArgs e)
        {
            if (e.Direction == Enums.Direction.Upload)
            {
                string filename = Path.GetFileName(e.LocalFileName);
                bool result = ClientWeb.Deplacer(e.FullPath, GetCheminDossierVideoWeb() + filename);

                if (result && TransferComplete != null)
                {
                    TransferComplete(this, e);
                }

            }

            if (e.Direction == Enums.Direction.Download)
            {
                if (TransferComplete != null)
                {
                    TransferComplete(this, e);
                }
            }
        }

        private string GetCheminDossierVideoWeb()
        {
            return DossierRacineServeur + _syncLogin + "/videos/"; 
        }

        private string GetCheminDossierVideoWebTemp()
        {
            return DossierRacineServeur + _syncLogin + "/temp/";
        }

        public void Upload(string source)
        {
            string filename = Path.GetFileName(source);
            ClientWeb.Upload(source, GetCheminDossierVideoWebTemp() + filename);
        }

        /// <summary>
        /// source is a full server path, not relative to the login.
        /// </summary>
        public void Download (string source, string destination)
        {
            ClientWeb.Download(source, destination);
        }


        /// <summary>
        /// The returned objects have CheminComplet rewritten to a web URL, so they no longer hold
        /// server paths.
        /// </summary>
        public List<FichierInfo> GetFichierInfos ()
        {
            List<FichierInfo> liste = new List<FichierInfo>();

            List<FichierInfo> listefichiers = ClientWeb.GetListeFichiers(GetCheminDossierVideoWeb()); 

            foreach (FichierInfo fichiers in listefichiers)
            {
                if (fichiers.EstUnFichierVideoCompatible())
                {
                    fichiers.CheminComplet = fichiers.CheminComplet.Replace(DossierRacineServeur, "https://media1.mediastore.example/videoweb/");
                    liste.Add(fichiers);
                }
            }

            return liste;
        }

    }
}
