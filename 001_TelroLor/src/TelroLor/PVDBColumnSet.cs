/*
 * Holds one grid column's display settings: field name, caption, width, position indexes,
 * visibility, sort direction and flag bits. It round-trips them through a "Column" XML element.
 * The field name is stored lowercased and trimmed, and Field and Alias are split out of it on each
 * read by PVDBToolsforData. The Visible property follows the Visible flag when PriznakSet or
 * PriznakUnset changes it, but assigning Visible directly leaves priznak unchanged. CreateXML
 * writes the element and SetbyXML reads it back, while CreatebyXML combines the internal
 * constructor with SetbyXML.
 */
using System;
using System.IO;
using System.Xml;
using TelroLor.Controls;
using TelroLor.Utility;
using LansaNor.Tools;

namespace TelroLor
{
    public class PVDBColumnSet : IPVDBXML
    {
        private bool visible = true;
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
            }
        }
        /// <summary>
        /// Both indexes start at -1 and are written to XML unchanged when never assigned.
        /// </summary>
        private int displayindex = -1;

        private int index = -1;
        private string datapropertyname = "";
        private string expression = "";
        private string caption;
        private int width = 100;
        private SortOrder sortdirection = SortOrder.None;
        /// <summary>
        /// The flags start with only Visible set, matching visible = true.
        /// </summary>
        private PriznakField priznak = PriznakField.Visible;
        public string Expression
        {
            get { return expression; }
            set { expression = value; }
        }


        public PriznakField Priznak
        {
            get { return priznak; }
            set
            {
                priznak = value;
            }
        }

        /// <summary>
        /// Every bit in pf must be set. For a combined mask the test is true only if all its bits
        /// are on, and a zero mask always returns true.
        /// </summary>
        public bool IsPriznak(PriznakField pf)
        {
            return (priznak & pf) == pf;
        }

        public void PriznakSet(PriznakField pf)
        {
            // ORing keeps the bits already set. Only a request for exactly Visible also switches
            // the Visible property on.
            priznak = this.Priznak | pf;
            if (pf == PriznakField.Visible)
            {
                this.Visible = true;
            }
        }
        public void PriznakUnset(PriznakField pf)
        {
            // Nothing is cleared unless all bits of pf are present, so a partly set combined mask
            // is left as is. The Visible property is cleared only when pf is exactly Visible.
            if (IsPriznak(pf))
            {
                priznak = priznak & ~pf;
                if (pf == PriznakField.Visible)
                {
                    this.Visible = false;
                }
            }
        }




        /// <summary>
        /// Jméno datového pole
        /// </summary>
        public string DataPropertyName
        {
            get { return datapropertyname; }
            // Normalizes the name, so " Price " is stored as "price". A null value throws a
            // NullReferenceException from ToLower.
            set { datapropertyname = value.ToLower().Trim(); }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        /// <summary>
        /// Směr třídění
        /// </summary>
        public SortOrder SortDirection
        {
            get { return sortdirection; }
            set { sortdirection = value; }
        }


        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }
        public int DisplayIndex
        {
            get { return displayindex; }
            set { displayindex = value; }

        }


        public string Field
        {
            get
            {
                // Computed on every read from DataPropertyName, so changing the name changes Field
                // and Alias too.
                return PVDBToolsforData.GetField(DataPropertyName);
            }
        }
        public string Alias
        {
            get
            {
                return PVDBToolsforData.GetAlias(DataPropertyName);
            }
        }
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public PVDBColumnSet(string datapropertyname)
        {
            // The caption keeps the caller's casing while the name is lowercased: "Name" gives
            // Caption "Name" and DataPropertyName "name".
            this.DataPropertyName = datapropertyname;
            this.Caption = datapropertyname;
        }

        /// <summary>
        /// Used by CreatebyXML. It leaves DataPropertyName as "" and Caption null until SetbyXML
        /// fills them.
        /// </summary>
        internal PVDBColumnSet()
        {
        }
        public PVDBColumnSet(string datapropertyname, string caption)
        {
            this.DataPropertyName = datapropertyname;
            this.Caption = caption;
        }
        /// <summary>
        /// Caption stays null with this constructor.
        /// </summary>
        public PVDBColumnSet(string datapropertyname, bool visible)
        {
            this.DataPropertyName = datapropertyname;
            this.Visible = visible;
        }
        public PVDBColumnSet(string datapropertyname, string caption, int width)
        {
            this.DataPropertyName = datapropertyname;
            this.Caption = caption;
            this.Width = width;
        }

        public PVDBColumnSet(string datapropertyname, string caption, int width, SortOrder sortorder)
        {
            this.DataPropertyName = datapropertyname;
            this.Caption = caption;
            this.Width = width;
            this.SortDirection = sortorder;
        }

        public PVDBColumnSet(string datapropertyname, string caption, int width, int index, SortOrder sortdirection, int indexdisplay)
        {
            this.DataPropertyName = datapropertyname;
            this.Caption = caption;
            this.Width = width;
            this.DisplayIndex = indexdisplay;
            this.Index = index;
            this.SortDirection = sortdirection;
        }

        public PVDBColumnSet(string datapropertyname, string caption, int width, int index, SortOrder sortdirection, int indexdisplay, bool visible)
        {
            this.DataPropertyName = datapropertyname;
            this.Caption = caption;
            this.Width = width;
            this.DisplayIndex = indexdisplay;
            this.Index = index;
            this.SortDirection = sortdirection;
            this.Visible = visible;
        }



        #region IPVDBXML Members
        /// <summary>
        /// Caption is not written, so a column rebuilt through CreatebyXML from this output has a
        /// null caption. SortDirection is written only when it is not None.
        /// </summary>
        public string CreateXML()
        {
            StringWriter sr = new StringWriter();
            XmlTextWriter xtw = new XmlTextWriter(sr);
            xtw.WriteStartElement("Column");
            xtw.WriteElementString("Index", this.Index.ToString());
            xtw.WriteElementString("DisplayIndex", this.DisplayIndex.ToString());
            xtw.WriteElementString("DataPropertyName", this.DataPropertyName);
            xtw.WriteElementString("Width", this.Width.ToString());
            // bool.ToString produces "True" or "False", which SetbyXML reads back
            // case-insensitively.
            xtw.WriteElementString("Visible", this.Visible.ToString());
            if (this.SortDirection != SortOrder.None)
            {
                xtw.WriteElementString("SortDirection", this.SortDirection.ToString());
            }

            xtw.WriteEndElement();
            return sr.ToString();
        }

        public void SetbyXML(string cxml)
        {
            XmlDocument doc = new XmlDocument();
            doc.InnerXml = cxml;
            // The same temporaries are reused for every field read below.
            int itemp = 0;
            string stemp = "";

            XmlElement root = doc.DocumentElement;
            root.GetIntfromXmlNode("Index", ref itemp);
            this.Index = itemp;
            root.GetIntfromXmlNode("DisplayIndex", ref itemp);
            this.DisplayIndex = itemp;
            root.GetStringfromXmlNode("Caption", ref stemp);
            // An empty or missing caption keeps the caption the object already has.
            if (stemp != null && stemp != "")
            {
                this.Caption = stemp;
            }
            root.GetStringfromXmlNode("DataPropertyName", ref stemp);
            // Goes through the property setter, so the name read from XML is lowercased and
            // trimmed again.
            this.DataPropertyName = stemp;

            root.GetIntfromXmlNode("Width", ref itemp);
            this.Width = itemp;
            root.GetStringfromXmlNode("Visible", ref stemp);
            // Lowercasing lets "True" written by CreateXML match. Any other text, including "yes",
            // gives false.
            this.Visible = (stemp.ToLower() == "true");
            root.GetStringfromXmlNode("SortDirection", ref stemp);
            // The direction is parsed from its text by PVDBToolsforData.SortOrderfromString,
            // including when the element was omitted because the direction was None.
            this.SortDirection = PVDBToolsforData.SortOrderfromString(stemp);
        }
        #endregion

        #region Static method
        /// <summary>
        /// Builds an empty column through the internal constructor and fills it from the XML in one
        /// call.
        /// </summary>
        public static PVDBColumnSet CreatebyXML(string cxml)
        {
            PVDBColumnSet tv = new PVDBColumnSet();
            tv.SetbyXML(cxml);
            return tv;
        }
        #endregion

        public override string ToString()
        {
            // For Index 2, Caption "Name" and DisplayIndex 0, this gives "2 Name 0".
            return Index + " " + Caption + " " + DisplayIndex;
        }
    }
}
