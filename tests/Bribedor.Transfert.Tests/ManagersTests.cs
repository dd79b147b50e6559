/*
 * Tests the three managers against the local server and checks their results on its disk.
 * VideoExchangeManager works in a match folder, Racine + "techxchange" + the path given to it.
 * VideoWebManager and MontageWebManager work under Racine + "videoweb/<login>/", in its videos and
 * montages subfolders. Each test instance takes a fresh match path and login from Outils.Unique,
 * and the exchange tests count the TransferComplete events raised by their manager.
 */
using System.Collections.Generic;
using System.IO;
using Bribedor.Transfert.Enums;
using Xunit;

namespace Bribedor.Transfert.Tests
{
    public class VideoExchangeManagerTests
    {
        string _chemin = "/" + Outils.Unique();
        string _match;
        string _login = Outils.Unique();
        VideoExchangeManager _manager;
        List<TransferCompleteEventArgs> _termines = new List<TransferCompleteEventArgs>();

        public VideoExchangeManagerTests()
        {
            // For a path "/tab12" this gives "/home/mediauser/www/techxchange/tab12/", the folder
            // where the manager's files land.
            _match = Outils.Racine + "techxchange" + _chemin + "/";
            _manager = new VideoExchangeManager(_chemin, "localhost");
            _manager.TransferComplete += (s, e) => _termines.Add(e);
        }

        private void CreerVideoWeb(string nom, string contenu)
        {
            // This goes through a separate plain client, so these uploads add nothing to
            // _termines.
            Outils.Client().Upload(Outils.Fichier(nom, contenu), Outils.Racine + "videoweb/" + _login + "/videos/" + nom);
        }

        [Fact]
        public void Upload_UploadToDest_UploadAndCopyWeb_RangentDansLeMatch()
        {
            CreerVideoWeb("web.mp4", "w");

            _manager.Upload(Outils.Fichier("a.mp4", "a"));
            _manager.UploadToDest(Outils.Fichier("b.mp4", "b"), _chemin + "/b.mp4");
            _manager.UploadToDest(Outils.Fichier("d.mp4", "d"), _chemin + "/autre/d.mp4");
            _manager.UploadAndCopyWeb(Outils.Fichier("local.mp4", "c"), _chemin + "/c.mp4", _login);

            Assert.Equal("a", File.ReadAllText(_match + "a.mp4"));
            Assert.Equal("b", File.ReadAllText(_match + "b.mp4"));
            Assert.Equal("c", File.ReadAllText(_match + "c.mp4"));
            Assert.Equal("d", File.ReadAllText(_match + "autre/d.mp4"));
            // Directory.GetFiles throws on a missing folder, so this also requires the temp folder
            // to exist, empty, after the uploads.
            Assert.Empty(Directory.GetFiles(_match + "temp"));
            Assert.Equal("c", File.ReadAllText(Outils.Racine + "videoweb/" + _login + "/videos/c.mp4"));
            // Four upload calls give four events, so the web copy made by UploadAndCopyWeb raises
            // no event of its own.
            Assert.Equal(4, _termines.Count);
        }

        [Fact]
        public void Download_DepuisLaRacineDEchange()
        {
            string local = Path.Combine(Path.GetTempPath(), Outils.Unique() + ".mp4");
            _manager.Upload(Outils.Fichier("a.mp4", "match"));

            _manager.Download(_chemin + "/a.mp4", local);

            Assert.Equal("match", File.ReadAllText(local));
            Assert.Equal(Direction.Download, _termines[1].Direction);
        }

        [Fact]
        public void CopyToWeb_CopyFromWeb_FileWebExist()
        {
            CreerVideoWeb("web.mp4", "w");
            _manager.Upload(Outils.Fichier("a.mp4", "a"));
            Assert.False(_manager.FileWebExist("a.mp4", _login));

            // CopyToWeb takes a full server path, while CopyFromWeb takes only a file name and
            // puts the copy at the match root.
            _manager.CopyToWeb(_match + "a.mp4", _login);
            _manager.CopyFromWeb("web.mp4", _login);

            Assert.True(_manager.FileWebExist("a.mp4", _login));
            Assert.Equal("w", File.ReadAllText(_match + "web.mp4"));
        }

        [Fact]
        public void Consultations_DuDossierDeMatch()
        {
            _manager.Upload(Outils.Fichier("a.mp4", "aa"));
            _manager.Upload(Outils.Fichier("b.MOV", "b"));
            _manager.Upload(Outils.Fichier("c.txt", "c"));

            // GetVideoFiles returns names only and ignores case in its extension test. It accepts
            // .MOV although ReglesTests expects EstUnFichierVideoCompatible to reject .mov, so the
            // two filters differ.
            Assert.Equal(new[] { "a.mp4", "b.MOV" }, _manager.GetVideoFiles());
            // Unlike GetVideoFiles, this returns paths relative to the exchange root, starting
            // with the match path.
            Assert.Equal(new[] { _chemin + "/c.txt" }, _manager.GetFilesByName("c.txt"));
            Assert.Equal(2, _manager.GetFileSize(_chemin + "/a.mp4"));
            Assert.True(_manager.FileExist(_chemin + "/c.txt"));
            Assert.False(_manager.FileExist(_chemin + "/absent.mp4"));
            Assert.Equal("https://localhost/techxchange" + _chemin, _manager.GetStorageUri());
        }
    }

    public class WebManagersTests
    {
        string _login = Outils.Unique();
        string _local = Path.Combine(Path.GetTempPath(), Outils.Unique());

        [Fact]
        public void VideoWebManager_Upload_Download_GetFichierInfos()
        {
            VideoWebManager manager = new VideoWebManager(_login, "localhost");
            string videos = Outils.Racine + "videoweb/" + _login + "/videos/";

            manager.Upload(Outils.Fichier("v.mp4", "vidéo"));
            manager.Upload(Outils.Fichier("notes.txt", "notes"));
            manager.Download(videos + "v.mp4", _local);

            Assert.Empty(Directory.GetFiles(Outils.Racine + "videoweb/" + _login + "/temp"));
            Assert.Equal("vidéo", File.ReadAllText(_local));
            // The notes.txt file is not listed; only the video is.
            FichierInfo info = Assert.Single(manager.GetFichierInfos());
            // CheminComplet is a public URL on a fixed media host, not the server path and not the
            // host given to the constructor.
            Assert.Equal("https://media1.mediastore.example/videoweb/" + _login + "/videos/v.mp4", info.CheminComplet);
        }

        [Fact]
        public void MontageWebManager_Upload_Download_Delete_GetFichierInfos()
        {
            MontageWebManager manager = new MontageWebManager(_login);
            string montages = Outils.Racine + "videoweb/" + _login + "/montages/";

            manager.Upload(Outils.Fichier("m.ldts", "montage"));
            manager.Upload(Outils.Fichier("v.mp4", "vidéo"));
            manager.Download(montages + "m.ldts", _local);
            FichierInfo info = Assert.Single(manager.GetFichierInfos());
            // Delete takes a bare name. Whatever happened to v.mp4 on upload, montages must end up
            // holding only m.ldts.
            manager.Delete("v.mp4");

            Assert.Equal("montage", File.ReadAllText(_local));
            Assert.Equal("https://media1.mediastore.example/videoweb/" + _login + "/montages/m.ldts", info.CheminComplet);
            Assert.Equal(new[] { montages + "m.ldts" }, Directory.GetFiles(montages));
        }
    }
}
