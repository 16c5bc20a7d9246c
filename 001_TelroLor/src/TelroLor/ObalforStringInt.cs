/*
 * A display wrapper pairing a text with an integer key; ToString returns the text, so a list
 * control shows Popis while code reads Klic.
 */
namespace TelroLor
{
    public class ObalforStringInt
    {
        private int klic;
        private string popis;

        public int Klic
        {
            get { return klic; }
            set { klic = value; }
        }

        public string Popis
        {
            get { return popis; }
            set { popis = value; }
        }
        public ObalforStringInt(string popis, int klic)
        {
            this.popis = popis;
            this.klic = klic;
        }


        /// <summary>
        /// Returns only the text, so two items with different keys and equal text look the same
        /// when displayed.
        /// </summary>
        public override string ToString()
        {
            return popis;
        }
    }
}
