/*
 * Runs ClientSFTP against the local SFTP server and checks results by reading the server's disk
 * directly, because every path built on Outils.Racine is also a path on this machine. xUnit builds
 * a new class instance for each test, so each test gets a fresh client, fresh event lists and its
 * own remote folder. The handlers record every event, so tests can check counts, list indexes and
 * error codes. Each upload made through Envoyer adds its own TransferComplete entry ahead of the
 * call under test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bribedor.Transfert.Enums;
using Xunit;

// Les classes de test créent les mêmes dossiers du serveur : en parallèle, deux créations se croiseraient.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bribedor.Transfert.Tests
{
    // Les tests parlent au serveur SFTP local (stubs/serveur-sftp.sh) et lisent son disque pour vérifier.
    public static class Outils
    {
        public const string Racine = "/home/mediauser/www/";

        public static string Unique()
        {
            // The letter "t" plus the first 10 hex digits of a new GUID, such as "t3f2a9c01bd",
            // names each test folder or file.
            return "t" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        public static string Fichier(string nom, string contenu)
        {
            // Each file gets its own new temporary folder, so two calls with the same name, such
            // as "a.mp4", never overwrite each other.
            string dossier = Path.Combine(Path.GetTempPath(), Unique());
            Directory.CreateDirectory(dossier);
            string chemin = Path.Combine(dossier, nom);
            File.WriteAllText(chemin, contenu);
            return chemin;
        }

        public static ClientSFTP Client()
        {
            return new ClientSFTP("localhost", "mediauser", "YOUR_SFTP_PASSWORD");
        }
    }

    public class ClientSFTPTests
    {
        ClientSFTP _client = Outils.Client();
        List<ProgressEventArgs> _progres = new List<ProgressEventArgs>();
        List<TransferCompleteEventArgs> _termines = new List<TransferCompleteEventArgs>();
        List<ExceptionEventArgs> _erreurs = new List<ExceptionEventArgs>();
        string _dossier = Outils.Racine + "tests/" + Outils.Unique() + "/";

        public ClientSFTPTests()
        {
            _client.Progress += (s, e) => _progres.Add(e);
            _client.TransferComplete += (s, e) => _termines.Add(e);
            _client.Exception += (s, e) => _erreurs.Add(e);
        }

        /// <summary>
        /// Returns the remote path, which tests also open as a local path.
        /// </summary>
        private string Envoyer(string distant, string contenu)
        {
            _client.Upload(Outils.Fichier(Path.GetFileName(distant), contenu), _dossier + distant);
            return _dossier + distant;
        }

        [Fact]
        public void Upload_EnvoieLeFichierEtCreeLesDossiers()
        {
            string distant = Envoyer("a/b/video.mp4", "contenu vidéo");

            Assert.Equal("contenu vidéo", File.ReadAllText(distant));
            Assert.Equal(100, _progres[_progres.Count - 1].Percent);
            Assert.Equal(Direction.Upload, Assert.Single(_termines).Direction);
            Assert.Empty(_erreurs);
        }

        [Fact]
        public void Upload_RefuseUnFichierHorsRegles()
        {
            // The content is longer than 5 bytes and .mp4 is not in the list. The test expects one
            // Exception event whose code combines both flags, and no file on the server.
            _client.ReglesTransfert = new Regles { TailleMaxOctet = 5, Extensions = new List<string> { ".mov" } };

            string distant = Envoyer("video.mp4", "trop long pour la règle");

            Assert.False(File.Exists(distant));
            Assert.Empty(_termines);
            Assert.Equal((int)(CodesErreur.TAILLE_MAX_DEPASSE | CodesErreur.EXTENSION_NON_GEREE), Assert.Single(_erreurs).CodeErreur);
        }

        [Fact]
        public void Download_RapatrieLeFichier()
        {
            string distant = Envoyer("video.mp4", "à rapatrier");
            string local = Path.Combine(Path.GetTempPath(), Outils.Unique() + ".mp4");
            // Clearing the upload's progress makes NotEmpty prove that the download itself
            // reported progress.
            _progres.Clear();

            _client.Download(distant, local);

            Assert.Equal("à rapatrier", File.ReadAllText(local));
            Assert.NotEmpty(_progres);
            Assert.Equal(Direction.Download, _termines[1].Direction);
            Assert.Empty(_erreurs);
        }

        [Fact]
        public void Deplacer_RemplaceLaCible()
        {
            string source = Envoyer("a.mp4", "nouveau");
            // The target already exists with other content, so Deplacer must overwrite it and
            // still return true.
            string cible = Envoyer("b/a.mp4", "ancien");

            Assert.True(_client.Deplacer(source, cible));

            Assert.False(File.Exists(source));
            Assert.Equal("nouveau", File.ReadAllText(cible));
        }

        [Fact]
        public void Copy_CopieSurLeServeur()
        {
            string source = Envoyer("a.mp4", "à copier");

            _client.Copy(source, _dossier + "copie.mp4");

            Assert.Equal("à copier", File.ReadAllText(source));
            Assert.Equal("à copier", File.ReadAllText(_dossier + "copie.mp4"));
            Assert.Equal(Direction.Copy, _termines[1].Direction);
        }

        [Fact]
        public void CombineFile_JoinLesMorceauxDansLOrdreNaturel()
        {
            // As strings, the names 1, 2 and 10 sort as 1, 10, 2, which would give "un-dixdeux-".
            // Only numeric order gives the expected "un-deux-dix".
            Envoyer("morceaux/1", "un-");
            Envoyer("morceaux/2", "deux-");
            Envoyer("morceaux/10", "dix");

            _client.CombineFile(_dossier + "morceaux", _dossier + "video.mp4");

            Assert.Equal("un-deux-dix", File.ReadAllText(_dossier + "video.mp4"));
            Assert.Equal(Direction.Combine, _termines[3].Direction);
        }

        [Fact]
        public void Delete_Et_SupprimerDossier()
        {
            string fichier = Envoyer("d/a.mp4", "a");
            Envoyer("d/b.mp4", "b");
            Envoyer("d/sous/c.mp4", "c");

            // Delete removes one file and leaves its neighbour. SupprimerDossier must then remove
            // the folder together with its subfolder sous.
            _client.Delete(fichier);
            Assert.False(File.Exists(fichier));
            Assert.True(File.Exists(_dossier + "d/b.mp4"));

            Assert.True(_client.SupprimerDossier(_dossier + "d"));
            Assert.False(Directory.Exists(_dossier + "d"));
            Assert.Empty(_erreurs);
        }

        [Fact]
        public void GetListeFichiers_DonneLesFichiersParNom()
        {
            Envoyer("b.mp4", "bb");
            Envoyer("a.mov", "a");
            Envoyer("sous/c.mp4", "c");

            List<FichierInfo> fichiers = _client.GetListeFichiers(_dossier);

            // The subfolder sous is left out and the result is sorted by name, so a.mov comes
            // first although it was uploaded second.
            Assert.Equal(new[] { "a.mov", "b.mp4" }, fichiers.ConvertAll(f => f.Nom));
            Assert.Equal(_dossier + "b.mp4", fichiers[1].CheminComplet);
            Assert.Equal(".mov", fichiers[0].Extension);
            Assert.Equal(2, fichiers[1].TailleTotale);
        }

        [Fact]
        public void GetFileSize_Et_FileExist()
        {
            string distant = Envoyer("video.mp4", "12345");

            Assert.Equal(5, _client.GetFileSize(distant));
            Assert.True(_client.FileExist(distant));
            // A missing file is expected to give size 0 rather than throw.
            Assert.Equal(0, _client.GetFileSize(_dossier + "absent.mp4"));
            Assert.False(_client.FileExist(_dossier + "absent.mp4"));
        }

        [Fact]
        public void GetClientInfos_Et_Dispose()
        {
            Assert.Equal("mediauser@localhost, url: localhost", _client.GetClientInfos());

            _client.Dispose();
        }

        [Fact]
        public void Erreurs_SignaleesParLEvenementException()
        {
            string distant = Envoyer("morceaux/1", "un");
            _termines.Clear();

            Assert.False(_client.Deplacer(_dossier + "absent.mp4", _dossier + "b.mp4"));
            // This second client has no handlers, so its failure is checked only through the
            // return value and adds nothing to _erreurs. That is why seven failing calls yield six
            // codes.
            Assert.False(Outils.Client().Deplacer(_dossier + "absent.mp4", _dossier + "b.mp4"));
            _client.Download(_dossier + "absent.mp4", Path.Combine(Path.GetTempPath(), Outils.Unique()));
            // The Unique() subfolder is never created, so the local target has no parent folder.
            _client.Download(distant, Path.Combine(Path.GetTempPath(), Outils.Unique(), "video.mp4"));
            // The test expects the server to refuse a write under /etc.
            _client.Upload(Outils.Fichier("a.mp4", "a"), "/etc/" + Outils.Unique() + ".mp4");
            _client.Copy(_dossier + "absent.mp4", _dossier + "copie.mp4");
            _client.CombineFile(_dossier + "morceaux", _dossier + "absent/video.mp4");

            // Three different transfer failures (missing remote file, missing local folder,
            // refused remote write) all share the PROBLEME_CONNEXION code.
            Assert.Equal(new[] { (int)CodesErreur.DEPLACEMENT_FICHIER, (int)CodesErreur.PROBLEME_CONNEXION, (int)CodesErreur.PROBLEME_CONNEXION, (int)CodesErreur.PROBLEME_CONNEXION, (int)CodesErreur.COPIER_FICHIER, (int)CodesErreur.COMBINER_FICHIER }, _erreurs.ConvertAll(e => e.CodeErreur));
            Assert.Empty(_termines);
        }
    }
}
