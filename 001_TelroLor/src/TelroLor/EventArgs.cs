/*
 * Event argument classes carry data between the code that raises an event and its handlers. They
 * carry XML payloads with a flag and an action result, a record key with an edit mode, filters and
 * sort orders, a looked-up value, a data row with its table, an editability flag, a message and a
 * column sort request. Some properties, such as Akce, DataRow, Value, Message, Xml and the sort
 * fields, have setters, so a handler can write a result back into the args object. Other values
 * are fixed once the constructor has run.
 */
using System;
using System.Data;
using LansaNor.Tools;
namespace TelroLor
{
    /// <summary>
    /// Akce starts as PVAkce.Ok and can be changed by a handler. XML and Verejna can also be
    /// reassigned after construction.
    /// </summary>
    public class PVDBActionXmlArgs : EventArgs
    {
        private string xml = "";

        public PVAkce Akce
        {
            get { return akce; }
            set { akce = value; }
        }
        private bool verejna = false;
        private PVAkce akce = PVAkce.Ok;


        public bool Verejna
        {
            get { return verejna; }
            set { verejna = value; }
        }

        public string XML
        {
            get { return xml; }
            set { xml = value; }
        }
        public PVDBActionXmlArgs(string xml, bool verejna, PVAkce akce)
        {
            this.XML = xml;
            this.Verejna = verejna;
            this.Akce = akce;

        }
    }


    /// <summary>
    /// Same payload as PVDBActionXmlArgs but read-only and without an action result, so a handler
    /// can only read XML and Verejna.
    /// </summary>
    public class PVDBNoActionXmlArgs : EventArgs
    {
        private string xml = "";
        private bool verejna = false;
        public bool Verejna
        {
            get { return verejna; }
        }

        public string XML
        {
            get { return xml; }

        }
        public PVDBNoActionXmlArgs(string xml, bool verejna)
        {
            this.xml = xml;
            this.verejna = verejna;

        }
    }

    /// <summary>
    /// Carries a record key, an edit mode and optional filter and sort collections. Filter and
    /// Order are read-only and stay null unless the four-argument constructor supplies them.
    /// </summary>
    public class PVDBFormEditArgs : EventArgs
    {
        int ikey;
        TypeofEDN typeofedn = TelroLor.TypeofEDN.None;
        PVDBFilterCollection filter = null;
        PVDBSortCollection order = null;

        public PVDBFilterCollection Filter
        {
            get { return filter; }
        }

        public PVDBSortCollection Order
        {
            get { return order; }
        }

        public int IKey
        {
            get { return ikey; }
            set { ikey = value; }
        }

        public TypeofEDN TypeofEDN
        {
            get { return typeofedn; }
            set { typeofedn = value; }
        }
        /// <summary>
        /// The mode is derived from the sign of the key: ikey 0 gives New, ikey 5 gives Preview,
        /// and ikey -3 gives Edit. Filter and Order remain null.
        /// </summary>
        public PVDBFormEditArgs(int ikey)
        {
            this.ikey = ikey;
            if (ikey == 0)
            {
                this.TypeofEDN = TypeofEDN.New;
            }
            else if (ikey > 0)
            {
                this.TypeofEDN = TypeofEDN.Preview;
            }
            else
            {
                this.TypeofEDN = TypeofEDN.Edit;
            }

        }

        /// <summary>
        /// The mode is taken as given and not derived from the key's sign, so a positive key can
        /// still come with Edit or New.
        /// </summary>
        public PVDBFormEditArgs(int ikey, TypeofEDN edn, PVDBFilterCollection filter, PVDBSortCollection order)
        {
            this.ikey = ikey;
            this.TypeofEDN = edn;
            this.filter = filter;
            this.order = order;
        }

    }

    /// <summary>
    /// Value has a setter, so a handler can replace the value passed in. Filter is read-only after
    /// construction and may be null.
    /// </summary>
    public class PVDBFormCiselnikArgs : EventArgs
    {

        private string ordername = "";
        private object ovalue;

        PVDBFilterCollection filter = null;


        public string OrderName
        {
            get { return ordername; }
            set { ordername = value; }
        }

        public PVDBFilterCollection Filter
        {
            get { return filter; }
        }

        public object Value
        {
            get { return ovalue; }
            set { ovalue = value; }
        }

        public PVDBFormCiselnikArgs(string ordername, object ovalue, PVDBFilterCollection filter)
        {
            this.ordername = ordername;
            this.ovalue = ovalue;
            this.filter = filter;
        }



    }
    public class PVDBRowActionArgs : EventArgs
    {
        /// <summary>
        /// Akce defaults to PVAkce.No here, unlike PVDBActionXmlArgs, where it defaults to Ok.
        /// </summary>
        private DataTable datatable = null;
        private DataRow datarow = null;
        private PVAkce akce = PVAkce.No;
        private PVDBTable tableinfo = null;
        public string Alias
        {
            // The alias is the table's TableName, or an empty string when no DataTable was passed,
            // so reading it never throws for a null table.
            get { if (DataTable != null) { return DataTable.TableName; } else return ""; }
        }
        public PVDBTable TableInfo
        {
            get { return tableinfo; }
        }

        public PVAkce Akce
        {
            get { return akce; }
            set { akce = value; }
        }

        public DataTable DataTable
        {
            get { return datatable; }
        }
        public DataRow DataRow
        {
            get { return datarow; }
            // A handler may swap the row. The DataTable and TableInfo stay as constructed.
            set { datarow = value; }
        }
        public PVDBRowActionArgs(PVAkce akce, DataRow datarow, DataTable datatable, PVDBTable tableinfo)
        {
            this.akce = akce;
            this.datarow = datarow;
            this.datatable = datatable;
            this.tableinfo = tableinfo;
        }
    }

    public class PVDBEditAbleArgs : EventArgs
    {
        private bool editable;
        public bool EditAble
        {
            get { return editable; }
        }
        public PVDBEditAbleArgs(bool editable)
        {
            this.editable = editable;
        }
    }

    /// <summary>
    /// Message and Xml are both writable, so a handler can replace the text. The single-argument
    /// constructor leaves Xml as an empty string.
    /// </summary>
    public class PVDBTranslateMessageArgs : EventArgs
    {

        private string message = "";

        private string xml = "";
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public String Xml
        {
            get { return xml; }
            set { xml = value; }
        }

        public PVDBTranslateMessageArgs(string message)
        {
            this.message = message;

        }

        public PVDBTranslateMessageArgs(string message,string xml)
        {
            this.message = message;
            this.xml = xml;
        }

    }

    /// <summary>
    /// Same shape as PVDBRowActionArgs but without an Akce result, for notifications that a handler
    /// cannot answer.
    /// </summary>
    public class PVDBRowNoActionArgs : EventArgs
    {
        private DataTable datatable = null;
        private DataRow datarow = null;

        private PVDBTable tableinfo = null;
        public string Alias
        {
            get { if (DataTable != null) { return DataTable.TableName; } else return ""; }
        }
        public PVDBTable TableInfo
        {
            get { return tableinfo; }
        }


        public DataTable DataTable
        {
            get { return datatable; }
        }
        public DataRow DataRow
        {
            get { return datarow; }
            set { datarow = value; }
        }
        public PVDBRowNoActionArgs(DataRow datarow, DataTable datatable, PVDBTable tableinfo)
        {
            this.datarow = datarow;
            this.datatable = datatable;
            this.tableinfo = tableinfo;
        }
    }
    /// <summary>
    /// Carries only an action value, which defaults to PVAkce.No and which a handler may overwrite.
    /// </summary>
    public class PVDBAkceArgs : EventArgs
    {
        private PVAkce akce = PVAkce.No;
        public PVAkce Akce
        {
            get { return akce; }
            set { akce = value; }
        }
        public PVDBAkceArgs(PVAkce akce)
        {
            this.akce = akce;
        }
    }
    /// <summary>
    /// Carries the sort field name and the Asce flag exactly as passed. Both can be changed by a
    /// handler.
    /// </summary>
    public class PVDBColumnSortArgs : EventArgs
    {
        private string ordernamefield = "";
        private bool asce;

        public bool Asce
        {
            get { return asce; }
            set { asce = value; }
        }

        public string OrderNameField
        {
            get { return ordernamefield; }
            set { ordernamefield = value; }
        }
        public PVDBColumnSortArgs(string ordernamefield, bool asce)
        {
            this.ordernamefield = ordernamefield;
            this.asce = asce;

        }

    }

}
