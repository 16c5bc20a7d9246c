/*
 * Holds string helpers for counting a character, filling mask characters in order and taking the
 * rightmost characters. Each helper works on a copy and returns the result.
 */
using System.Collections.Generic;

namespace TelroLor
{
    /// <summary>
    /// Obdoby funkcí pro práci s řetězci
    /// </summary>
    public static class PVString
    {
        #region PUBLIC METHODS
        /// <summary>Spočítá počet výskytů znaku v řetězci</summary>
        public static int Occurs(char znak, string cretez)
        {
            // Counts by a plain scan. For example, Occurs('a', "banana") returns 3.
            int i, nvysledek;

            nvysledek = 0;

            for (i = 0; i < cretez.Length; i++)
            {
                if (cretez[i] == znak)
                {
                    nvysledek++;
                }
            }
            return nvysledek;
        }

        /// <summary>V řetězci nahradí maskovací znaky postupně znaky nového řetězce</summary>
        public static string StrTranSpec(string tcOriginalni, char tcMaskChar, string tcReplacement)
        {
            // A null replacement is treated as "??", so the first two mask characters become
            // question marks.
            tcReplacement = (tcReplacement == null ? "??" : tcReplacement);

            string lcText = tcOriginalni;
            int lnReplacement = 0;
            // Mask characters are replaced left to right by successive replacement characters. For
            // example, "##-##" with '#' and "1234" gives "12-34". Once the replacement runs out,
            // the remaining masks stay: "###" with "12" gives "12#".
            for (int i = 0; i < lcText.Length && lnReplacement < tcReplacement.Length; i++)
            {
                if (lcText[i] == tcMaskChar)
                {
                    // Remove then Insert keeps the length unchanged, so index i stays valid for
                    // the rest of the scan.
                    lcText = lcText.Remove(i, 1);
                    lcText = lcText.Insert(i, tcReplacement[lnReplacement++].ToString());
                    if (lnReplacement >= tcReplacement.Length)
                    {
                        break;
                    }
                }
            }

            return lcText;
        }

        /// <summary>
        /// Right("abcdef", 2) gives "ef". A length beyond the string is clamped, so the whole
        /// string comes back.
        /// </summary>
        public static string Right(string tcSource, int ndelka)
        {
            if(ndelka > tcSource.Length)
            {
                ndelka = tcSource.Length;
            }

            return tcSource.Substring(tcSource.Length - ndelka, ndelka);
        }

        #endregion PUBLIC METHODS
    }
}
