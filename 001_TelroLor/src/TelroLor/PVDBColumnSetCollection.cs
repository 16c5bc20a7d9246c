/*
 * Keeps an ordered list of column settings and serializes it as a "Columns" element with a Count
 * attribute around each column's own XML. SetbyXML clears the list and rebuilds it from the child
 * elements. The sort state lives in the columns themselves: the first column with a direction
 * other than None counts as the sorted column. SetColumnOrder sets one column's direction and
 * resets every other column to None.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Diagnostics;
using TelroLor.Controls;

namespace TelroLor
{
    public class PVDBColumnSetCollection : IPVDBXML
    {
        private List<PVDBColumnSet> columns;
        public List<PVDBColumnSet> Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// Returns the first match in list order. Later columns that also carry a direction are
        /// never reported.
        /// </summary>
        public PVDBColumnSet SortedColumn
        {
            get
            {
                if (columns == null) return null;
                if (columns.Count == 0) return null;
                for (int i = 0; i < columns.Count; i++)
                {
                    if (columns[i].SortDirection != SortOrder.None)
                    {
                        return columns[i];
                    }
                }
                return null;
            }
        }

        public PVDBColumnSet GetColumn(string field)
        {
            // Compares DataPropertyName case-insensitively and returns the first match, or null. A
            // null field throws on ToLower.
            for (int i = 0; i < columns.Count; i++)
            {
                if (this.Columns[i].DataPropertyName.ToLower() == field.ToLower())
                {
                    return this.Columns[i];
                }
            }
            return null;
        }

        public void SetColumnOrder(string cordername, SortOrder sortorder)
        {
            cordername = cordername.ToLower();
            for (int i = 0; i < columns.Count; i++)
            {
                // Matches on Field, which is derived from DataPropertyName, not on the full name.
                // Every matching column gets sortorder, and when nothing matches, all columns end
                // up with None.
                if (this.Columns[i].Field.ToLower() == cordername)
                {
                    columns[i].SortDirection = sortorder;
                }
                else
                {
                    columns[i].SortDirection = SortOrder.None;
                }
            }
        }
        public SortOrder SortedColumnSortDirection
        {
            get
            {
                PVDBColumnSet c = SortedColumn;
                if (c == null) return SortOrder.None;
                return c.SortDirection;
            }
            // Does nothing when no column is sorted. Assigning None clears the current sorted
            // column, and the getter then finds the next one, if any.
            set
            {
                PVDBColumnSet c = SortedColumn;
                if (c != null)
                {
                    c.SortDirection = value;
                }
            }

        }

        public int SortedColumnDisplayIndex
        {
            get
            {
                PVDBColumnSet c = SortedColumn;
                if (c == null) return -1;
                return c.DisplayIndex;
            }


        }
        public string SortedColumnPropertyName
        {
            get
            {
                PVDBColumnSet c = SortedColumn;
                if (c == null) return "";
                return c.DataPropertyName;
            }


        }
        public PVDBColumnSetCollection()
        {
            columns = new List<PVDBColumnSet>();
        }

        public string CreateXML()
        {
            StringWriter sr = new StringWriter();
            XmlTextWriter xtw = new XmlTextWriter(sr);
            xtw.WriteStartElement("Columns");
            xtw.WriteAttributeString("Count", columns.Count.ToString());
            for (int i = 0; i < columns.Count; i++)
            {
                // Each column's XML is inserted raw, without escaping, inside the Columns element.
                xtw.WriteRaw(columns[i].CreateXML());
            }
            xtw.WriteEndElement();
            return sr.ToString();
        }


        /// <summary>
        /// The Count attribute is not read, and every child node is cast to XmlElement. A comment
        /// or text child throws InvalidCastException, leaving the list only partly rebuilt because
        /// it was cleared first.
        /// </summary>
        public void SetbyXML(String xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.InnerXml = xml;
            XmlElement root = doc.DocumentElement;
            XmlNodeList l = root.ChildNodes;

            columns.Clear();
            for (int i = 0; i < l.Count; i++)
            {
                XmlElement child = (XmlElement)l[i];
                columns.Add(PVDBColumnSet.CreatebyXML(child.OuterXml));
            }
        }

        /// <summary>
        /// Calls are compiled only when DEBUG is defined where the call is made.
        /// </summary>
        [Conditional("DEBUG")]
        public void Debug_Info()
        {
            for (int i = 0; i < this.Columns.Count; i++)
            {
                PVDBColumnSet aa = Columns[i];
                System.Diagnostics.Debug.WriteLine(i.ToString() + ": " + aa.Field + " I: " + aa.Index.ToString() + "Caption: " + aa.Caption + " Display: " + aa.DisplayIndex.ToString() + " V: " + aa.Visible.ToString());
            }
        }
    }
}
