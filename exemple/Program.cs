using System;
using System.Collections.Generic;
using System.IO;
using Bribedor.Transfert;

namespace Bribedor.Transfert.Exemple
{
    // Envoie une vidéo dans un dossier de match du serveur local, liste les vidéos du match
    // et télécharge la première dans le dossier courant.
    // Usage : dotnet run --project exemple -- <fichier vidéo> [chemin du match, par défaut /exemple]
    class Program
    {
        static void Main(string[] args)
        {
            string chemin = args.Length > 1 ? args[1] : "/exemple";
            VideoExchangeManager manager = new VideoExchangeManager(chemin, "localhost");

            manager.Progress += (s, e) => Console.WriteLine("Progression " + e.Direction + " : " + e.Percent + " %");
            manager.TransferComplete += (s, e) => Console.WriteLine("Terminé " + e.Direction + " : " + e.LocalFileName + " -> " + e.FullPath);
            manager.Exception += (s, e) => Console.WriteLine("Erreur " + e.Function + " (" + e.CodeErreur + ") : " + e.Fichier + " " + e.Msg);

            // Without a first argument, args[0] throws IndexOutOfRangeException before any
            // transfer starts.
            manager.Upload(args[0]);

            List<string> videos = manager.GetVideoFiles();
            Console.WriteLine("Vidéos du match " + chemin + " : " + string.Join(", ", videos));

            if (videos.Count > 0)
            {
                // GetVideoFiles gives bare names, so each one is joined under chemin, the same
                // path form that Download takes.
                manager.Download(chemin + "/" + videos[0], Path.Combine(Directory.GetCurrentDirectory(), "telecharge-" + videos[0]));
            }

            // The manager itself is not disposed; the SFTP connection is closed through
            // ClientXChange.
            manager.ClientXChange.Dispose();
        }
    }
}
