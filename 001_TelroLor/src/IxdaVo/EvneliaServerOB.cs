/*
 * Static helpers that read rows through PVStatic.Manager and return them as XML text with the
 * schema included, plus entry points that turn XML text sent by a client back into a DataTable or
 * DataSet. GetDoklad loads a header row by its key, adds a new row with rates when none exists,
 * and for four known header tables adds the item rows with the same key. The string save overloads
 * parse the XML and pass the result to the object overloads. Of these, only an OBJEDNAV DataSet
 * reaches EvneliaServerZK.SaveObjednav; other table names return "NOTHING".
 */
using System;
using System.Data;
using TelroLor;
using PVKernel;
using System.IO;
namespace IxdaVo
{
    class EvneliaServerOB
    {
        /// <summary>
        /// Loads the rows of ctablename where the ckey column equals ikey, named calias, and
        /// returns them with the schema so the caller can reload the typed table.
        /// </summary>
        static public string GetRows(string ctablename, string calias, string ckey, int ikey, string cfields, string corder)
        {
            DataTable dt = TelroLor.PVStatic.Manager.GetTableRowsByID(ctablename, calias, ckey, ikey, cfields, corder);
            StringWriter sw = new StringWriter();
            dt.WriteXml(sw, XmlWriteMode.WriteSchema);
            return sw.ToString();
        }

        static public string GetTable(string ctablename, string calias, string cfields, string cwhere, string corder)
        {
            DataTable dt = TelroLor.PVStatic.Manager.GetTable(ctablename, calias, cfields, cwhere, corder);
            StringWriter sw = new StringWriter();
            dt.WriteXml(sw, XmlWriteMode.WriteSchema);
            return sw.ToString();
        }

        /// <summary>
        /// ctablename serves as both table and alias, and cfield is the selected expression. Only
        /// the first column of the first row is wrapped, as &lt;Scalar&gt;value&lt;/Scalar&gt; with
        /// no declaration. An empty result returns "".
        /// </summary>
        static public string GetExecuteScalar(string ctablename, string cfield, string cwhere)
        {
            DataTable dt = TelroLor.PVStatic.Manager.GetTable(ctablename, ctablename, cfield, cwhere, "");
            StringWriter sw = new StringWriter();
            if (dt.Rows.Count > 0)
            {
                string cvalue = dt.Rows[0][0].ToString();
                System.Xml.XmlWriter xmlw = EvneliaServerParser.CreateXmlWriter(sw);
                xmlw.WriteElementString("Scalar", cvalue);
                xmlw.Flush();
            }
            sw.Flush();
            return sw.ToString();		
        }

        static public string GetDoklad(string ctablename, string cdatasetname, int ikey)
        {
            DataSet ds = new DataSet(cdatasetname);
            // The key column name is built from the table name; for example, objednav gives
            // iobjednavkey. Every row also gets an empty char(10) column named DataRowState.
            DataTable dt = TelroLor.PVStatic.Manager.GetTableRowsByID(ctablename, ctablename, "i" + ctablename + "key", ikey, "*,cast('' as char(10)) as DataRowState", "");
            // When no header matches ikey, one new row is added with nsazba1 and nsazba2 taken
            // from GetDPHSazba for the current date, levels 1 and 2.
            if (dt.Rows.Count == 0)
            {
                DataRow r = dt.NewRow();
                r["nsazba1"] = EvneliaCenotvorba.EvneliaCenotvorba.GetDPHSazba(DateTime.Now, 1);
                r["nsazba2"] = EvneliaCenotvorba.EvneliaCenotvorba.GetDPHSazba(DateTime.Now, 2);
                dt.Rows.Add(r);
            }
            DataTable dtsaved = null;
            ds.Tables.Add(dt);
            // The name is upper-cased so the switch matches whatever case the caller sent. Each
            // known header loads its items by the header key, ordered by nporadi. Any other name
            // returns the header table alone.
            ctablename = ctablename.ToUpper();
            switch (ctablename)
            {
                case "OBJEDNAV":
                    dtsaved = TelroLor.PVStatic.Manager.GetTableRowsByID("objpol", "objpol", "iobjednavkey", ikey, "*,cast('' as char(10)) as DataRowState", "nporadi");
                    break;
                case "FAKTVYD":
                    dtsaved = TelroLor.PVStatic.Manager.GetTableRowsByID("fvpol", "fvpol", "ifaktvydkey", ikey, "*,cast('' as char(10)) as DataRowState", "nporadi");
                    break;
                case "FAKTPRIJ":
                    dtsaved = TelroLor.PVStatic.Manager.GetTableRowsByID("fppol", "fppol", "ifaktprijkey", ikey, "*,cast('' as char(10)) as DataRowState", "nporadi");
                    break;
                case "SKLHLAV":
                    dtsaved = TelroLor.PVStatic.Manager.GetTableRowsByID("sklpol", "sklpol", "isklhlavkey", ikey, "*,cast('' as char(10)) as DataRowState", "nporadi");
                    break;
            }
            if (dtsaved != null)
            {
                ds.Tables.Add(dtsaved);
            }
            StringWriter sw = new StringWriter();
            ds.WriteXml(sw, XmlWriteMode.WriteSchema);
            sw.Flush();
            return sw.ToString();
        }

        /// <summary>
        /// The name is upper-cased before matching, so "objednav" and "OBJEDNAV" both reach
        /// SaveObjednav. Every other name returns "NOTHING".
        /// </summary>
        static public string SaveDataSet(string ctablename, DataSet dataset)
        {
            ctablename = ctablename.ToUpper();
            switch (ctablename)
            {
                case "OBJEDNAV":
                    return EvneliaServerZK.SaveObjednav(dataset);
            }
            return "NOTHING";

        }

        static public string SaveDataTable(string ctablename, DataTable datatable)
        {
            return "NOTHING";

        }
        static public string GetParametersApplication()
        {
            StringWriter sw = new StringWriter();
            System.Xml.XmlWriter xmlw = EvneliaServerParser.CreateXmlWriter(sw);
            // Each element is read from appSettings by the same key name and written under a
            // single SetApplication element.
            xmlw.WriteStartElement("SetApplication");
             xmlw.WriteElementString("MustLoginBeforeRun", System.Configuration.ConfigurationSettings.AppSettings["MustLoginBeforeRun"]);
             xmlw.WriteElementString("TitleApplication", System.Configuration.ConfigurationSettings.AppSettings["TitleApplication"]);
             xmlw.WriteElementString("UserAllowEditAdressDeliver", System.Configuration.ConfigurationSettings.AppSettings["UserAllowEditAdressDeliver"]);
             xmlw.WriteElementString("StyleofTheme", System.Configuration.ConfigurationSettings.AppSettings["StyleofTheme"]);
             xmlw.WriteElementString("StyleofKartaDetail", System.Configuration.ConfigurationSettings.AppSettings["StyleofKartaDetail"]);
             xmlw.WriteElementString("StyleofListViewBasket", System.Configuration.ConfigurationSettings.AppSettings["StyleofListViewBasket"]);
             xmlw.WriteElementString("StyleofListViewKarty", System.Configuration.ConfigurationSettings.AppSettings["StyleofListViewKarty"]);
             xmlw.WriteElementString("StyleofListObjednav", System.Configuration.ConfigurationSettings.AppSettings["StyleofListObjednav"]);
             xmlw.WriteElementString("AllowEditAdress", System.Configuration.ConfigurationSettings.AppSettings["AllowEditAdress"]);
             xmlw.WriteElementString("Specialization", System.Configuration.ConfigurationSettings.AppSettings["Specialization"]);
             xmlw.WriteElementString("MustLoginBeforeRun", System.Configuration.ConfigurationSettings.AppSettings["MustLoginBeforeRun"]);

            xmlw.WriteEndElement();
            xmlw.Flush();
            sw.Flush();
            return sw.ToString();

        }

        /// <summary>
        /// An empty string returns "NOTHING", and XML that yields no rows returns "EMPTY". The text
        /// goes through an XmlWriter into a MemoryStream so ReadXml can read it from a stream. The
        /// starting capacity is the character count, and the stream grows past it when needed.
        /// </summary>
        static public string SaveDataTable(string ctablename, string cxmldatatable)
        {

            if (cxmldatatable.Length == 0)
                return "NOTHING";
            DataTable dt = new DataTable();
            int len = cxmldatatable.Length;
            MemoryStream m = new MemoryStream(len);
            System.Xml.XmlWriter xmlw = System.Xml.XmlWriter.Create(m);
            xmlw.WriteRaw(cxmldatatable);
            xmlw.Close();
            // The writer leaves the stream positioned at its end, so it is rewound before ReadXml.
            m.Position = 0;
            dt.ReadXml(m);
            if (dt.Rows.Count > 0)
            {
                return EvneliaServerOB.SaveDataTable(ctablename, dt);
            }
            return "EMPTY";
        }

        /// <summary>
        /// Uses the same parse as the DataTable overload, but fills a DataSet. It returns "EMPTY"
        /// when the XML produces no table, and otherwise passes the DataSet to the overload that
        /// switches on the table name.
        /// </summary>
        static public string SaveDataSet(string ctablename, string cxmldataset)
        {

            if (cxmldataset.Length == 0)
                return "NOTHING";
            DataSet ds = new DataSet();
            int len = cxmldataset.Length;
            MemoryStream m = new MemoryStream(len);
            System.Xml.XmlWriter xmlw = System.Xml.XmlWriter.Create(m);
            xmlw.WriteRaw(cxmldataset);
            xmlw.Close();
            m.Position = 0;
            ds.ReadXml(m);
            if (ds.Tables.Count > 0)
            {
                return EvneliaServerOB.SaveDataSet(ctablename, ds);
            }
            return "EMPTY";
        }
    }
}
