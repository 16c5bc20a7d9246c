/*
 * Holds one filter: its term, the text shown for it and its TypeofFilter. It is serialized as a
 * "Filter" element with three child elements and rebuilt by SetbyXML. Constructors without
 * separate text copy the term into FilterText, and constructors without a type use UserFilter.
 * When read from XML, a missing FilterText falls back to the term, and a missing TypeofFilter
 * becomes None.
 */
#define DEBUG
using System.Xml;
using System.IO;
using TelroLor.Controls;
#pragma warning disable 1591
namespace TelroLor
{
    public class PVDBFilter : IPVDBXML
    {
        private TypeofFilter typeoffilter = TypeofFilter.None;
        private string filterterm = "";

        private string filtertext = "";

        public TypeofFilter TypeofFilter
        {
            get { return typeoffilter; }
            set { typeoffilter = value; }
        }

        /// <summary>
        /// The term has no setter. Only the constructors and SetbyXML assign it.
        /// </summary>
        public string FilterTerm
        {
            get { return filterterm; }

        }
        public string FilterText
        {
            get { return filtertext; }
            set { filtertext = value; }
        }
        /// <summary>
        /// An empty filter whose type is None, used by CreatebyXML before the XML is applied.
        /// </summary>
        public PVDBFilter()
        {
        }

        public PVDBFilter(string filter)
        {
            this.filterterm = filter;
            this.filtertext = filter;
            this.typeoffilter = TypeofFilter.UserFilter;
        }
        public PVDBFilter(string filter, string filtertext)
        {
            this.filterterm = filter;
            this.filtertext = filtertext;
            this.typeoffilter = TelroLor.TypeofFilter.UserFilter;
        }

        public PVDBFilter(string filter, string filtertext, TypeofFilter typeoffilter)
        {
            
            this.filterterm = filter;
            this.typeoffilter = typeoffilter;
            this.filtertext = filtertext;
        }

        public PVDBFilter(string filterterm, TypeofFilter typeoffilter)
        {
            this.filterterm = filterterm;
            this.typeoffilter = typeoffilter;
            this.filtertext = filterterm;
        }
        #region IPVDBXML Members

        public string CreateXML()
        {
            StringWriter sr = new StringWriter();
            XmlTextWriter xtw = new XmlTextWriter(sr);
            xtw.WriteStartElement("Filter");
            xtw.WriteElementString("FilterTerm", this.FilterTerm);
            xtw.WriteElementString("FilterText", this.FilterText);
            xtw.WriteElementString("TypeofFilter", this.TypeofFilter.ToString());
            xtw.WriteEndElement();
            return sr.ToString();
        }

        public void SetbyXML(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.InnerXml = xml;

            XmlElement root = doc.DocumentElement;
            // A plain element name makes SelectSingleNode look only among the root's direct
            // children.
            XmlElement elem = (XmlElement)root.SelectSingleNode("FilterTerm");


            // A missing FilterTerm leaves the current term, which is "" on a new object.
            if (elem != null)
            {
                this.filterterm = elem.InnerText;
            }


            elem = (XmlElement)root.SelectSingleNode("FilterText");
            if (elem != null)
            {
                this.filtertext = elem.InnerText;
            }
            else
            {
                // Term "price > 10" with no FilterText element gives FilterText "price > 10".
                this.filtertext = this.filterterm;
            }

            elem = (XmlElement)root.SelectSingleNode("TypeofFilter");
            if (elem != null)
            {
                // The type text is parsed by PVDBTools.GetTypeofFilter.
                this.typeoffilter = PVDBTools.GetTypeofFilter(elem.InnerText);
            }
            else
            {
                this.typeoffilter = TypeofFilter.None;
            }

        }

        #endregion

        #region Static method
        public static PVDBFilter CreatebyXML(string cxml)
        {
            PVDBFilter tv = new PVDBFilter();
            tv.SetbyXML(cxml);
            return tv;

        }

        /// <summary>
        /// The tof argument overrides whatever TypeofFilter the XML contained.
        /// </summary>
        public static PVDBFilter CreatebyXML(string cxml, TypeofFilter tof)
        {
            PVDBFilter tv = new PVDBFilter();
            tv.SetbyXML(cxml);
            tv.TypeofFilter = tof;
            return tv;
        }


        #endregion
    }
}
