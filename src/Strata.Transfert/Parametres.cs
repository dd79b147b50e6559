/*
 * Holds the lower-case extension lists that FichierInfo checks against, one for videos and one for
 * montages.
 */
using System.Collections.Generic;

namespace Bribedor.Transfert
{
    class Parametres
    {
        private static List<string> _extensionsVideo;
        private static List<string> _extensionsMontage;

        public static List<string> ExtensionsVideosCompatibles
        {
            // Built on first read, after which the same list is returned, so adding to it changes
            // every later check.
            get
            {
                if (_extensionsVideo == null)
                {
                    _extensionsVideo = new List<string>()
                    {
                        ".mp4"
                    };
                }

                return _extensionsVideo;
            }
        }

        public static List<string> ExtensionsMontagesCompatibles
        {
            get
            {
                if (_extensionsMontage == null)
                {
                    _extensionsMontage = new List<string>()
                    {
                        ".ldts"
                    };
                }

                return _extensionsMontage;
            }
        }

    }
}
