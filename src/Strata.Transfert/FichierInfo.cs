/*
 * Holds a file's path, name, extension, size and last write time. It is filled either from a local
 * file through FileInfo or property by property from a remote listing. Its two checks lower-case
 * the extension and look it up in the lists held by Parametres.
 */
using System;
using System.IO;

namespace Bribedor.Transfert
{
    public class FichierInfo
    {
        private long _length;
        private string _name;
        private DateTime _lastModified;
        private string _extension; 
        private string _fullpath;

        /// <summary>
        /// Reads the local file's metadata; FileInfo.Length throws if the file does not exist.
        /// Extension keeps its dot, as in ".mp4".
        /// </summary>
        public FichierInfo (string cheminFichier)
        {
            FileInfo fileinfo = new FileInfo(cheminFichier);
            _fullpath = fileinfo.FullName;
            _name = fileinfo.Name;
            _extension = fileinfo.Extension;
            _lastModified = fileinfo.LastWriteTime;
            _length = fileinfo.Length;
        }

        public FichierInfo ()
        {

        }

        public string CheminComplet { get { return _fullpath; } set { _fullpath = value; } }
        public long TailleTotale { get { return _length; } set { _length = value; } }
        public string Nom { get { return _name; } set { _name = value; } }
        public string Extension { get { return _extension; } set { _extension = value; } }
        public DateTime DerniereModification { get { return _lastModified; } set { _lastModified = value; } }

        /// <summary>
        /// Lower-cases before the lookup, so ".MP4" matches ".mp4". An empty extension is rejected
        /// directly.
        /// </summary>
        public bool EstUnFichierVideoCompatible ()
        {
            if (Extension == "")
            {
                return false;
            }
            else
            {
                return Parametres.ExtensionsVideosCompatibles.Contains(_extension.ToLowerInvariant());
            }
        }

        public bool EstUnFichierMontageCompatible()
        {
            if (Extension == "")
            {
                return false;
            }
            else
            {
                return Parametres.ExtensionsMontagesCompatibles.Contains(_extension.ToLowerInvariant());
            }
        }
    }
}
