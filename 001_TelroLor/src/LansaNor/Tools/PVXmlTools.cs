using LansaNor.Tools;
using System;

namespace LansaNor.Tools
{
    /// <summary>
    /// Ok is 1, so default(PVAkce), zero, is No.
    /// </summary>
    public enum PVAkce { No = 0, Ok = 1 }
    /// <summary>
    /// Same names and numbers as TelroLor.SortOrder, but a separate type; converting between the
    /// two needs a cast.
    /// </summary>
    public enum SortOrder { None = 0, Ascending = 1, Descending = 2 }
    public enum InputMaskType { None = 0, PSC = 1, Date=2, Time= 3, DateTime = 4, DateTimeSec=5, DateTimeSecMilli=6, TimeSec=7, TimeSecMilli=8, Custom=9 }
    public enum DialogResult { Abort, Cancel, Ignore, No, None, OK, Retry, Yes }
    
    public enum PVDBTypeofField { Normal = 1, OnlyforNew = 2, Important = 3, Uneditable = 4 }

    // Uživatel, skupina a aplikace
    public enum PVDBTypeofParameterSet { User = 1, Group = 2, Application = 3 }
}

namespace LansaNor.Tools
{
    /// <summary>
    /// Reading child elements of an XmlElement.
    /// </summary>
    public static class PVXmlTools
    {
        /// <summary>
        /// Text of the child element cname in value; false, with value left as it was, when there is
        /// no such child.
        /// </summary>
        public static bool GetStringfromXmlNode(this System.Xml.XmlElement element, string cname, ref string value)
        {
            // SelectSingleNode takes an XPath expression relative to element, so when several
            // children share the name, the first match wins.
            System.Xml.XmlNode node = element.SelectSingleNode(cname);
            if (node == null)
            {
                return false;
            }
            value = node.InnerText;
            return true;
        }

        /// <summary>
        /// Integer of the child element cname in value; false, with value left as it was, when there
        /// is no such child or its text is no number.
        /// </summary>
        public static bool GetIntfromXmlNode(this System.Xml.XmlElement element, string cname, ref int value)
        {
            string text = null;
            int number;
            // The parse runs only when the child exists. number is copied to value only after both
            // steps succeed, so a failure leaves value unchanged.
            if (!element.GetStringfromXmlNode(cname, ref text) || !int.TryParse(text, out number))
            {
                return false;
            }
            value = number;
            return true;
        }
    }
}
