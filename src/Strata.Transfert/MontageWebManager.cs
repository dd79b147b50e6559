/*
 * Manages a per-login montage area on a web media server through one ClientSFTP, forwarding its
 * events with itself as sender. Uploads land in the login's temp folder. On completion they are
 * moved into its montages folder before TransferComplete is forwarded, so listeners only hear
 * about files already in place. Listing keeps ".ldts" files and replaces the server root in each
 * path with the public web address.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Bribedor.Transfert
{
    public class MontageWebManager
    {
        const string DossierRacineServeur = "/home/mediauser/www/videoweb/";

        string _syncLogin;

        public ClientSFTP ClientWeb;

        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<TransferCompleteEventArgs> TransferComplete;
        public event EventHandler<ExceptionEventArgs> Exception;

        public MontageWebManager (string syncLogin)
        {
            _syncLogin = syncLogin;
            ClientWeb = new ClientSFTP("media1.mediastore.example", "mediauser", "YOUR_SFTP_PASSWORD", "YOUR_SSH_HOST_KEY_FINGERPRINT");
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
                bool result = ClientWeb.Deplacer(e.FullPath, GetCheminDossierMontageWeb() + filename);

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

        private string GetCheminDossierMontageWeb()
        {
            return DossierRacineServeur + _syncLogin + "/montages/"; 
        }

        private string GetCheminDossierMontageWebTemp()
        {
            return DossierRacineServeur + _syncLogin + "/temp/";
        }

        public void Upload(string source)
        {
            string filename = Path.GetFileName(source);
            ClientWeb.Upload(source, GetCheminDossierMontageWebTemp() + filename);
        }

        /// <summary>
        /// source is a full server path, not relative to the login.
        /// </summary>
        public void Download (string source, string destination)
        {
            ClientWeb.Download(source, destination);
        }

        /// <summary>
        /// source is a name relative to the login's montages folder.
        /// </summary>
        public void Delete(string source)
        {
            source = GetCheminDossierMontageWeb() + source;
            ClientWeb.Delete(source);
        }


        /// <summary>
        /// The returned objects have CheminComplet rewritten to a web URL, so they no longer hold
        /// server paths.
        /// </summary>
        public List<FichierInfo> GetFichierInfos ()
        {
            List<FichierInfo> liste = new List<FichierInfo>();

            List<FichierInfo> listefichiers = ClientWeb.GetListeFichiers(GetCheminDossierMontageWeb()); 

            foreach (FichierInfo fichiers in listefichiers)
            {
                if (fichiers.EstUnFichierMontageCompatible())
                {
                    fichiers.CheminComplet = fichiers.CheminComplet.Replace(DossierRacineServeur, "https://media1.mediastore.example/videoweb/");
                    liste.Add(fichiers);
                }
            }

            return liste;
        }

    }
}
