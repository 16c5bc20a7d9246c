/*
 * A read-only pair of strings; ToString returns Popis, so a list control shows that text while
 * code reads Klic.
 */
namespace TelroLor
{
    public class ObalforStringString
    {
        private string klic;
        private string popis;
        public ObalforStringString(string popis, string klic)
        {
            this.popis = popis;
            this.klic = klic;
        }
        public string Popis
        {
            get { return popis; }
        }
        public string Klic
        {
            get { return klic; }
        }
      

        /// <summary>
        /// Returns only Popis; a null Popis gives a null string to the caller.
        /// </summary>
        public override string ToString()
        {
            return popis;
        }
    }
}
