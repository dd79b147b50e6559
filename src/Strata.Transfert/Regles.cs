/*
 * Defines bit-flag error codes and a rule set that checks a file's size and extension, adding one
 * flag per broken rule.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bribedor.Transfert
{

    /// <summary>
    /// The values are powers of two, so a sum splits back into codes: 6 means TAILLE_MIN_DEPASSE
    /// plus EXTENSION_NON_GEREE.
    /// </summary>
    public enum CodesErreur
    {
        AUCUNE = 0,
        TAILLE_MAX_DEPASSE = 1,
        TAILLE_MIN_DEPASSE = 2,
        EXTENSION_NON_GEREE = 4,
        PROBLEME_CONNEXION = 8,
        FICHIER_INTROUVABLE = 16,
        FICHIER_VIDE = 32,
        TRANSFERT_INTERROMPU = 64,
        CREATION_REPERTOIRE = 128,
        CREATION_FICHIER = 256,
        SUPPRESSION_FICHIER = 512,
        RENOMMER_FICHIER = 1024,
        LISTING_FICHIER = 2048,
        DEPLACEMENT_FICHIER = 4096,
        COPIER_FICHIER = 8192,
        TAILLE_FICHIER = 16384,
        COMBINER_FICHIER = 32768
    }

    public class Regles
    {
        int _erreurs;

        public List<string> Extensions { get; set; }

        /// <summary>
        /// The value -1 disables the limit.
        /// </summary>
        public long TailleMaxOctet { get; set; } = -1;
        public long TailleMinOctet { get; set; } = -1;
        public int Erreurs { get { return _erreurs; } }

        public Regles ()
        {
            Extensions = new List<string>();
        }

        /// <summary>
        /// Resets Erreurs on each call. Limits are inclusive, so a size equal to the minimum or
        /// maximum passes. An empty extension list accepts any extension; otherwise the comparison
        /// ignores case.
        /// </summary>
        public bool FichierConforme (FichierInfo fichier)
        {
            _erreurs = 0;

            if (TailleMinOctet != -1)
            {
                _erreurs = _erreurs + ((TailleMinOctet > fichier.TailleTotale) ? (int)CodesErreur.TAILLE_MIN_DEPASSE : 0);
            }

            if (TailleMaxOctet != -1)
            {
                _erreurs = _erreurs + ((TailleMaxOctet < fichier.TailleTotale) ? (int)CodesErreur.TAILLE_MAX_DEPASSE : 0);
            }

            if ( Extensions.Count() > 0)
            {
                if (!Extensions.Select(x => x.ToLowerInvariant()).Contains(fichier.Extension.ToLowerInvariant()))
                {
                    _erreurs = _erreurs + (int)CodesErreur.EXTENSION_NON_GEREE;
                }
            }

            return _erreurs==0;
        }

    }
}
