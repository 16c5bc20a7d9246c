/*
 * Helper routines for the licence data and for query text: hex conversion in both directions,
 * escaping of a value for a LIKE pattern, a count of recent mobile logins, and decoding of the
 * licence key kept in the firma table. ReadKelocLicenceKey reads the first firma row, picks the
 * key source text, passes it and the stored key bytes to DekodKey, and then reads two-character
 * counts at fixed positions of the decoded text for the requested module. DekodKey uses aRC4, a
 * byte-by-byte XOR stream whose output becomes one char per byte; RC4 runs a stream of the same
 * shape in place on a byte array.
 */
using TelroLor;
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PVKernel
{
    public static class EvneliaPomocne
    {
        public static string ByteArrayToString(byte[] ba)
        {
            // Writes two lowercase hex digits per byte, so {0xAB, 0x01} gives "ab01" and an empty
            // array gives "".
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        public static byte[] StringToByteArray(string hex)
        {
            // Reads a pair starting at each even index, so "ab01" gives {0xAB, 0x01}; the input is
            // expected to hold an even number of hex digits.
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }


        public static string EscapeLikeValue(string valueWithoutWildcards)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < valueWithoutWildcards.Length; i++)
            {
                char c = valueWithoutWildcards[i];
                // Wraps the wildcard and bracket characters in brackets and doubles single quotes,
                // so "50%" becomes "50[%]" and "O'Neil" becomes "O''Neil".
                if (c == '*' || c == '%' || c == '[' || c == ']')
                    sb.Append("[").Append(c).Append("]");
                else if (c == '\'')
                    sb.Append("''");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public static int LicenceCerpano(PVDBManager manager, string modul,int ndni)
        {
            // Counts the androidlogin rows whose last login lies fewer than the given number of
            // days before the server's current date.
            return (int)(manager.ExecuteScalar("select count(*) from androidlogin where  DATEDIFF(d,dlast,GETDATE())<" + ndni.ToString()));            
        }


        /// <summary>
        /// Funkce, která čte a do parametrů výstupních dá kódy kelních licencí
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="modul"></param>
        /// <param name="licenceFull"></param>
        /// <param name="licenceRO"></param>
        public static void ReadKelocLicenceKey(PVDBManager manager, string modul, out int licenceFull, out int licenceRO)
        {
            modul = modul.ToUpper();
            // -9999 stays in both outputs when the firma table is empty or has no key source text;
            // once a key source is found, both start at 0.
            licenceFull = -9999;
            licenceRO = -9999;

            DataTable data = manager.GetTablebySQLCommand("firma", "select cobchnazev,cklicico,cico,cklic from firma");
            if (data.Rows.Count > 0)
            {
                // The cklicico column is used as the key source unless it is blank, in which case
                // the code falls back to cIco.
                string tckeyico = string.IsNullOrEmpty(data.Rows[0]["cklicico"].ToString().Trim()) ? data.Rows[0]["cIco"].ToString() : data.Rows[0]["cklicico"].ToString();
                tckeyico = tckeyico.Trim();
                if (tckeyico.Length > 0)
                {
                    licenceFull = 0;
                    licenceRO = 0;
                    // Order 999 asks DekodKey for the whole decoded text, which the module
                    // branches below slice.
                    string tklic = EvneliaPomocne.DekodKey((byte[])data.Rows[0]["cKlic"], tckeyico, 999);

                    if (modul == "CR")
                    {
                        string s = tklic.Substring(275, 2).Trim();
                        // Each count is a two-character field; a blank field leaves the 0 in
                        // place, and text that will not parse also ends up as 0, because TryParse
                        // writes 0 when it fails.
                        if (!string.IsNullOrEmpty(s) ) { int.TryParse(s, out licenceFull); }
                        s = tklic.Substring(280, 2).Trim();
                        if (!string.IsNullOrEmpty(s) ) { int.TryParse(s, out licenceRO); }
                    }

                    if (modul == "RE")
                    {
                        string s = tklic.Substring(277, 2).Trim();
                        if (!string.IsNullOrEmpty(s) ) { int.TryParse(s, out licenceFull); }
                    }

                    if (modul == "ET")
                    {
                        string s = tklic.Substring(297, 2).Trim();
                        if (!string.IsNullOrEmpty(s) ) { int.TryParse(s, out licenceFull); }
                    }
                }
            }
        }

        /// <summary>
        /// Na klíči zjišťuje, zda je CRM koupené
        /// </summary>
        /// <param name="tcklic"></param>
        /// <returns></returns>
        public static bool IsBuyEvneliaCRM(string tcklic)
        {
            // Text shorter than 275 characters is read as "not bought", so the index check below
            // cannot go out of range.
            if (tcklic.Length < 275)
            {
                return false;
            }
            return (tcklic[274] == 'A');
        }

        public static string DekodKey(byte[] bklic, string tcheslo, int tnorder)
        {
            string vystup = "";

            if (string.IsNullOrEmpty(tcheslo))
            {
                return "";
            }

            tcheslo = tcheslo.Trim();


            // Key data of 103 bytes or fewer, or an empty key source, yields "", and so does an
            // order value that no case below handles.
            if (bklic.Length > 103)
            {
                string tklic;

                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                byte[] key = encoding.GetBytes(tcheslo);
                string str = encoding.GetString(bklic);
                tklic = aRC4(bklic, key);

                switch (tnorder)
                {
                    case 0:
                        vystup = tklic.Substring(10, 10);//substring(startIndex, length)
                        break;
                    case 1:
                        vystup = tklic.Substring(20, 50);
                        break;
                    case 2:
                        vystup = tklic.Substring(80, 10);
                        break;
                    case 3:
                        vystup = tklic.Substring(90, 5);
                        break;
                    case 4:
                        vystup = tklic.Substring(104, 7);
                        break;
                    case 5:
                        vystup = tklic.Substring(100, 3);
                        break;
                    case 6:
                        vystup = tklic.Substring(103, 1);
                        break;
                    case 112:
                        vystup = tklic.Substring(111, 1);
                        break;
                    case 999:
                        vystup = tklic.Substring(0);
                        break;
                }


            }
            return vystup;
        }

        public static void RC4(ref byte[] bytes, byte[] key)
        {
            byte[] s = new byte[256];
            byte[] k = new byte[256];
            byte temp;
            int i, j;

            for (i = 0; i < 256; i++)
            {
                s[i] = (byte)i;
                // The key is repeated to fill 256 bytes, so a 3-byte key fills the table as
                // key[0], key[1], key[2], key[0] and so on.
                k[i] = key[i % key.GetLength(0)];
            }

            j = 0;
            for (i = 0; i < 256; i++)
            {
                j = (j + s[i] + k[i]) % 256;
                temp = s[i];
                s[i] = s[j];
                s[j] = temp;
            }

            i = j = 0;
            for (int x = 0; x < bytes.GetLength(0); x++)
            {
                i = (i + 1) % 256;
                j = (j + s[i]) % 256;
                temp = s[i];
                s[i] = s[j];
                s[j] = temp;
                int t = (s[i] + s[j]) % 256;
                // The input array is changed in place by XOR, so running it again with the same
                // key gives back the original bytes.
                bytes[x] ^= s[t];
            }
        }


        // RFC4 algorithm encryption decryption
        // in: Plain Text 
        // in: KEY key length
        // returns : text
        public static string aRC4(byte[] PlainTxt, byte[] KEY)
        {
            int i, j, k;
            Byte tmp;
            byte[] s = new byte[256];
            byte[] s2 = new byte[256];
            k = KEY.Length;

            for (i = 0; i < 256; i++)
            {
                s[i] = (byte)i;
                s2[i] = KEY[i % k];
            }
            j = 0;

            for (i = 0; i < 256; i++)
            {
                j = mod((j + s[i] + s2[i]), 256);
                tmp = s[i];
                s[i] = s[j];
                s[j] = tmp;
            }
            i = j = 0;
            string tcout = "";

            for (int x = 0; x < PlainTxt.Length; x++)
            {
                i = mod((i + 1), 256);
                // The index j is advanced by s[j] here, so the byte stream comes from this code's
                // own update step.
                j = mod((j + s[j]), 256);
                tmp = s[i];
                s[i] = s[j];
                s[j] = tmp;

                int t = mod((s[i] + s[j]), 256);

                byte temp = s[t];
                byte temp2 = PlainTxt[x];
                temp2 = (byte)(temp ^ temp2);// xoring to get PlainText
                // Each output byte becomes one char with the same code from 0 to 255, so the
                // decoded text has exactly as many characters as there are input bytes.
                tcout = tcout + ((char)temp2).ToString();
            }
            return tcout;
        }

        public static int mod(int prvni, int druhy)
        {

            return prvni % druhy;
        }

    }
}
