/*
 * Checks Regles.FichierConforme on a 50-byte file, and FichierInfo's extension tests. A limit of
 * -1 turns that size check off, an empty extension list accepts any extension, extensions match
 * regardless of case, and each broken rule adds its own flag to Erreurs.
 */
using Xunit;

namespace Bribedor.Transfert.Tests
{
    public class ReglesTests
    {
        /// <summary>
        /// In the last case all three rules fail (100 &gt; 50, 10 &lt; 50, .mp4 not allowed), and
        /// Erreurs is expected to be 7, the three flags summed.
        /// </summary>
        [Theory]
        [InlineData(-1, -1, "", ".mp4", 0)]
        [InlineData(10, 100, ".MP4", ".mp4", 0)]
        [InlineData(100, -1, "", ".mp4", (int)CodesErreur.TAILLE_MIN_DEPASSE)]
        [InlineData(-1, 10, "", ".mp4", (int)CodesErreur.TAILLE_MAX_DEPASSE)]
        [InlineData(-1, -1, ".mov", ".mp4", (int)CodesErreur.EXTENSION_NON_GEREE)]
        [InlineData(100, 10, ".mov", ".mp4", 7)]
        public void FichierConforme_SommeLesCodes(long min, long max, string extension, string extensionFichier, int attendu)
        {
            Regles regles = new Regles { TailleMinOctet = min, TailleMaxOctet = max };

            if (extension != "")
            {
                regles.Extensions.Add(extension);
            }

            bool conforme = regles.FichierConforme(new FichierInfo { TailleTotale = 50, Extension = extensionFichier });

            Assert.Equal(attendu, regles.Erreurs);
            Assert.Equal(attendu == 0, conforme);
        }

        [Theory]
        [InlineData(".MP4", true, false)]
        [InlineData(".Ldts", false, true)]
        [InlineData(".mov", false, false)]
        [InlineData("", false, false)]
        public void FichierInfo_Compatibilite(string extension, bool video, bool montage)
        {
            FichierInfo fichier = new FichierInfo { Extension = extension };

            Assert.Equal(video, fichier.EstUnFichierVideoCompatible());
            Assert.Equal(montage, fichier.EstUnFichierMontageCompatible());
        }
    }
}
