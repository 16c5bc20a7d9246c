/*
 * Handles one XML request. The root is EvneliaRequest with a modul attribute, holding a function
 * element with a name attribute, and under it a params element whose children each carry a name
 * attribute. ParserMain checks the module code, rebuilds the static PVStatic application and
 * database names from configuration on each call, then dispatches on module and function to the
 * EvneliaServer CI, OB, ZK, SK and Attach classes or to EvneliaCenotvorba. The answer comes back
 * through the out parameter result. The return value carries error text and is "" once a function
 * has been dispatched. Two helpers read a parameter either as plain text or as inner XML.
 */
using System;
using System.Xml;
using TelroLor;
using PVKernel;
using System.Data;
using System.IO;
using System.Configuration;

namespace IxdaVo
{
    public class EvneliaServerParser
    {
        /// <summary>
        /// Membership is tested with a substring search on this comma-separated text, after the
        /// module name is upper-cased and cut to two characters.
        /// </summary>
        static string AllowModuls = "OB,SK,ZK,AT,CI";
        /// <summary>
        /// Returned as the method's value when a required parameter is missing, or when GETDOKLAD
        /// gets an ikey that is not an integer.
        /// </summary>
        static string BadCall = "Špatné volání funkce";
        static public int MaxBuffer = 500000;
        /// <summary>
        /// Returns error text for malformed XML, a wrong root element, an unknown module, a missing
        /// required parameter or an unknown OB function. Otherwise it returns "" and the outcome is
        /// in result. An unmatched function name in CI, ZK, SK or AT leaves result as "".
        /// </summary>
        static public string ParserMain(EvneliaTicket ticket, PVDBManager manager, string inxml,  out string result)
        {
            result = "";
            XmlDocument xDoc;
            XmlNode xmlnode;
            XmlElement xmlel;

            int result_i = 0;
            string calias = "";
            string rqsinnerxmlresult = "";
            string ctablename = "";
            int ikey = 0;
            string cfields = "";
            string cxmldataset = "";
            string cxmldatatable = "";
            string ckey = "";
            string corder = "";
            string cwhere = "";
            xDoc = new XmlDocument();
            // Any parse failure returns the fixed error text, and result stays "".
            try { xDoc.LoadXml(inxml); }
            catch { return "chybne xml"; }

            xmlel = xDoc.DocumentElement;
            if (xmlel.Name != "EvneliaRequest") return "Chyba - spatny XmlRootNode " + xmlel.Name;

            // A missing modul attribute gives "", which is rejected below. A longer name is cut to
            // two characters; for example, "obchod" becomes "OBCHOD" and then "OB".
            string cmodul = xmlel.GetAttribute("modul").ToUpper();
            if (cmodul.Length > 2) cmodul = cmodul.Substring(0, 2);
            if (cmodul == "" || (!EvneliaServerParser.AllowModuls.Contains(cmodul))) return "Chyba - neznamy modul";
            // These values are static and shared across requests. They are set on each call before
            // dispatch, because the module functions below read PVStatic.Manager. The three
            // database names come from the DatabaseDocs, DatabaseArchiv and DatabaseSys settings.
            PVStatic.Aplikace = new PVApplication(manager);
            PVStatic.Manager.DatabaseAttachments =  System.Configuration.ConfigurationSettings.AppSettings["DatabaseDocs"];
            PVStatic.Manager.DatabaseArchiv = System.Configuration.ConfigurationSettings.AppSettings["DatabaseArchiv"];
            PVStatic.Manager.DatabaseCommon = System.Configuration.ConfigurationSettings.AppSettings["DatabaseSys"];

            // SelectSingleNode returns null when the function or params element is missing, and
            // the member calls on it then throw a NullReferenceException out of this method.
            xmlnode = xmlel.SelectSingleNode("function");
            string cfunction = ((XmlElement)xmlnode).GetAttribute("name").ToUpper();
            XmlNodeList par = ((XmlElement)xmlnode.SelectSingleNode("params")).ChildNodes;
           
            switch (cmodul)
            {
                case "CI": //Client Informations
                 
                        switch (cfunction)
                        {
                            case "GETOSOBA":
                                string cprihljmeno = "";
                                string cheslo = "";
                                // A missing parameter leaves the value null. GetOsoba turns a null
                                // password into "", and a null name simply matches no row.
                                EvneliaServerParser.GetParamfromXml(par, "cprihljmeno", out cprihljmeno);
                                EvneliaServerParser.GetParamfromXml(par, "cheslo", out cheslo);
                                result = EvneliaServerCI.GetOsoba(ticket, cprihljmeno, cheslo);
                                break;
                            case "CHANGEPASSWORD":
                                cprihljmeno = "";
                                EvneliaServerParser.GetParamfromXml(par, "cprihljmeno", out cprihljmeno);
                                string chesloold;
                                EvneliaServerParser.GetParamfromXml(par, "chesloold", out chesloold);
                                string cheslonew;
                                EvneliaServerParser.GetParamfromXml(par, "cheslonew", out cheslonew);
                                // Without a name no change is tried, and result stays "".
                                if (cprihljmeno != null && cprihljmeno != "")
                                {
                                    result = EvneliaServerCI.ChangePassword(cprihljmeno, chesloold, cheslonew);
                                }

                                break;
                        }

                    break;

                case "OB":
                        switch (cfunction)
                        {
                            case "GETPARAMETERSAPPLICATION":

                                result = EvneliaServerOB.GetParametersApplication();
                                break;
                            case "SAVEDATASET":
                                string cdsmod=  "";
                                if (!EvneliaServerParser.GetParamfromXml(par, "ctablename", out ctablename)) 
                                    return BadCall;
                                // The DataSet arrives as markup inside the parameter, so it is
                                // read with GetXmlParamfromXml to keep the tags that InnerText
                                // would strip.
                                if (!EvneliaServerParser.GetXmlParamfromXml(par, "cdataSetvXml", out cdsmod))
                                    return BadCall;

                                result = EvneliaServerOB.SaveDataSet(ctablename,cdsmod);
                                break;
                            case "SAVEDATATABLE":
                                if (!EvneliaServerParser.GetParamfromXml(par, "ctablename", out ctablename))
                                    return BadCall;
                                string cdtmod="";
                                if (!EvneliaServerParser.GetXmlParamfromXml(par, "cdataTablevXml", out cdtmod))
                                    return BadCall;

                                result = EvneliaServerOB.SaveDataTable(ctablename, cdtmod);
                                break;
                            case "GETDOKLAD":
                                if (!EvneliaServerParser.GetParamfromXml(par, "ctablename", out ctablename)) 
                                    return BadCall;
                                string cdsname;
                                EvneliaServerParser.GetParamfromXml(par, "cdatasetname", out cdsname);
                                // Here ikey is required and must parse. GETHEADER and GETITEMS
                                // instead fall back to 0.
                                EvneliaServerParser.GetParamfromXml(par, "ikey", out rqsinnerxmlresult);
                                if (!int.TryParse(rqsinnerxmlresult, out ikey)) return BadCall;
                                result = EvneliaServerOB.GetDoklad(ctablename, cdsname, ikey);

                                break;
                            case "GETHEADER":
                            case "GETITEMS":
                            case "GETTABLE":
                            case "GETEXECUTESCALAR":
                                EvneliaServerParser.GetParamfromXml(par, "calias", out calias);
                                EvneliaServerParser.GetParamfromXml(par, "ckey", out ckey);
                                EvneliaServerParser.GetParamfromXml(par, "cfields", out cfields);
                                EvneliaServerParser.GetParamfromXml(par, "corder", out corder);

                                if (!EvneliaServerParser.GetParamfromXml(par, "ctablename", out ctablename)) 
                                    return BadCall;
                                // Defaults are built from the table name; for example, ctablename
                                // objednav gives ckey iobjednavkey and calias objednav. Only
                                // GETHEADER and GETITEMS use ckey.
                                if (string.IsNullOrEmpty(ckey)) ckey = "i" + ctablename + "key";
                                EvneliaServerParser.GetParamfromXml(par, "cwhere", out cwhere);
                                if (string.IsNullOrEmpty(calias)) calias = ctablename;


                                switch (cfunction)
                                {
                                    case "GETTABLE": result = EvneliaServerOB.GetTable(ctablename, calias, cfields, cwhere, corder);
                                        break;
                                    case "GETHEADER":
                                    case "GETITEMS":
                                        EvneliaServerParser.GetParamfromXml(par, "ikey", out rqsinnerxmlresult);
                                        // A missing or non-numeric ikey becomes 0 before the rows
                                        // are loaded.
                                        if (!int.TryParse(rqsinnerxmlresult, out ikey))
                                        {
                                            ikey = 0;
                                        }
                                        result = EvneliaServerOB.GetRows(ctablename, calias, ckey, ikey, cfields, corder);
                                        break;
                                    case "GETEXECUTESCALAR":
                                        // GETEXECUTESCALAR takes cfields as the selected
                                        // expression and ignores calias, ckey and corder.
                                        result = EvneliaServerOB.GetExecuteScalar(ctablename, cfields, cwhere);
                                        break;
                                }

                                break;
                            default:
                                // Only the OB module reports an unknown function through the
                                // return value.
                                return "Neznámá funkce: modul " + cmodul + " funkce: " + cfunction;
 

                        }

                    break;
                case "ZK": 
                        switch (cfunction)
                        {
                            case "DELETEITEMSOBJPOL":
                                string wherelistobjpolkeys = "";
                                EvneliaServerParser.GetParamfromXml(par, "clistobjpolkeys", out wherelistobjpolkeys);
                                result = EvneliaServerZK.DeleteItemsObjpol(wherelistobjpolkeys);
                                break;
                            case "GETDATATABLEOBJEDNAVKYPAGE":
                                string wherepage;
                                // 20 is only the starting value. A missing parameter leaves
                                // rqsinnerxmlresult null, which passes the != "" test below.
                                // int.TryParse then fails on null and sets nitemonpage to 0. 20
                                // survives only when the parameter is present with empty text.
                                int nitemonpage = 20;
                                EvneliaServerParser.GetParamfromXml(par, "cwhereobjednavky", out wherepage);
                                EvneliaServerParser.GetParamfromXml(par, "nitemonpage", out rqsinnerxmlresult);
                                // cspecialsetvxml is read as inner XML, so its markup reaches
                                // GetDataTableObjednavkyPage unchanged. A missing cwhereobjednavky
                                // passes null as the filter.
                                EvneliaServerParser.GetXmlParamfromXml(par, "cspecialsetvxml", out cxmldatatable);

                                if (rqsinnerxmlresult != "")
                                {
                                    int.TryParse(rqsinnerxmlresult, out nitemonpage);
                                }
                                result = EvneliaServerZK.GetDataTableObjednavkyPage(wherepage, nitemonpage,cxmldatatable);
                                break;
                        }

                    break;
                case "SK":
                    switch (cfunction)
                    {
                            case "GETDATA1SKLKARTA":
                                // A missing isklkartakey passes the != "" test as null, and
                                // TryParse then sets 0, the same as the default.
                                EvneliaServerParser.GetXmlParamfromXml(par, "cspecialsetvxml", out cxmldatatable);
                                int isklkartakey = 0;
                                EvneliaServerParser.GetParamfromXml(par, "isklkartakey", out rqsinnerxmlresult);
                                EvneliaServerParser.GetXmlParamfromXml(par, "cenotvorbavxml", out cxmldataset);
                                if (rqsinnerxmlresult != "")
                                {
                                    int.TryParse(rqsinnerxmlresult, out isklkartakey);
                                }
                                result = EvneliaServerSK.GetData1Sklkarta(isklkartakey, cxmldatatable, cxmldataset);
                                break;
                            case "GETDATA1SKLKARTABYKOD":
                                EvneliaServerParser.GetXmlParamfromXml(par, "cspecialsetvxml", out cxmldatatable);
                                string ckod;
                                EvneliaServerParser.GetParamfromXml(par, "ckod", out ckod);
                                string ctyp;
                                EvneliaServerParser.GetParamfromXml(par, "ctyp", out ctyp);
                                result = EvneliaServerSK.GetData1SklkartabyKod(ckod, ctyp, cxmldatatable);
                                break;
                            case "GETDATATABLESKLKARTAPAGE":
                                string wheresklkarta;
                                // Same rule as in ZK: a missing nitemonpage ends up as 0, and 20
                                // is kept only for a present but empty parameter.
                                int nitemonpage = 20;
                                EvneliaServerParser.GetParamfromXml(par, "cwheresklkarta", out wheresklkarta);
                                EvneliaServerParser.GetParamfromXml(par, "nitemonpage", out rqsinnerxmlresult);
                                EvneliaServerParser.GetXmlParamfromXml(par, "cspecialsetvxml", out cxmldatatable);
                                EvneliaServerParser.GetXmlParamfromXml(par, "cenotvorbavxml", out cxmldataset);
                                if (rqsinnerxmlresult != "")
                                {
                                    int.TryParse(rqsinnerxmlresult, out nitemonpage);
                                }
                                result = EvneliaServerSK.GetDataTableSklkartaPage(wheresklkarta,cxmldatatable, nitemonpage,cxmldataset);
                                break;
                            case "GETDATATABLESTROMECEK":
                                result = EvneliaServerSK.GetDataTableStromecek();
                                break;
                            case "GETDATATABLEDARKY":
                                // The filter is read from the cwheresklkarta parameter, the same
                                // name the page query uses.
                                EvneliaServerParser.GetParamfromXml(par, "cwheresklkarta", out cwhere);
                                result = EvneliaServerSK.GetDataTableDarky(cwhere);
                                break;
                            case "GETPRODEJNICENA":
                            case "GETPRODEJNICENY":
                            case "GETPRODEJNICENYBYXML":
                            case "GETPRODEJNICENYBYKEYS":
                                EvneliaServerParser.GetXmlParamfromXml(par, "cenotvorbavxml", out cxmldataset);
                                // GETPRODEJNICENA prices by ckod and ctyp when ckod is non-empty.
                                // Otherwise it prices by isklkartakey, which is 0 when missing or
                                // non-numeric.
                                if (cfunction == "GETPRODEJNICENA")
                                {
                                    EvneliaServerParser.GetParamfromXml(par, "ckod", out ckod);
                                    if (ckod != null && ckod != "")
                                    {
                                        EvneliaServerParser.GetParamfromXml(par, "ctyp", out ctyp);
                                        result = EvneliaCenotvorba.EvneliaCenotvorba.GetProdejniCena(ckod, ctyp, cxmldataset).ToString();
                                    }
                                    else
                                    {
                                        result_i = 0;
                                        EvneliaServerParser.GetParamfromXml(par, "isklkartakey", out rqsinnerxmlresult);
                                        if (rqsinnerxmlresult != "")
                                        {
                                            int.TryParse(rqsinnerxmlresult, out result_i);
                                        }
                                        result = EvneliaCenotvorba.EvneliaCenotvorba.GetProdejniCena(result_i, cxmldataset).ToString();
                                    }
                                }
                                else if (cfunction == "GETPRODEJNICENYBYXML" && EvneliaServerParser.GetXmlParamfromXml(par, "ctypkodvxml", out rqsinnerxmlresult))
                                {
                                    DataTable dtp = EvneliaCenotvorba.EvneliaCenotvorba.GetProdejniCenybyXml(rqsinnerxmlresult, cxmldataset);
                                    // A null or empty table leaves result as "".
                                    if (dtp != null && dtp.Rows.Count > 0)
                                    {
                                        StringWriter swi = new StringWriter();
                                        dtp.WriteXml(swi, System.Data.XmlWriteMode.WriteSchema);
                                        result = swi.ToString();
                                    }
                                }
                                else
                                {
                                    // The key list is passed on as plain text, unparsed.
                                    EvneliaServerParser.GetParamfromXml(par, "csklkartakeys", out ckey);

                                    DataTable dt = EvneliaCenotvorba.EvneliaCenotvorba.GetProdejniCenybyKeys(ckey, cxmldataset);
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        StringWriter sw = new StringWriter();
                                        dt.WriteXml(sw, System.Data.XmlWriteMode.WriteSchema);
                                        result = sw.ToString();
                                    }
                                }
                                break;

                    }

                    break;
                case "AT":
                    // Every AT function reads the same three inputs before the inner switch: the
                    // attachments database name from the manager, plus calias and ialiaskey, where
                    // ialiaskey defaults to 0.
                    string configdocuments = PVStatic.Manager.DatabaseDocsandAttachment;
                    int ialiaskey = 0;
                    EvneliaServerParser.GetParamfromXml(par, "calias", out calias);
                    EvneliaServerParser.GetParamfromXml(par, "ialiaskey", out rqsinnerxmlresult);
                    if (rqsinnerxmlresult != "")
                    {
                        int.TryParse(rqsinnerxmlresult, out ialiaskey);
                    }

                switch (cfunction)
                {
                    case "GETCOUNTATTACHMENTS":
                        result = EvneliaServerAttach.GetCountAttachments(configdocuments, calias, ialiaskey).ToString();

                        break;
                case "GETATTACHMENTLISTKEY":
                        // The answer is sent as the ToString of whatever the call returns.
                        result = EvneliaServerAttach.GetAttachmentsListKey(configdocuments, calias, ialiaskey).ToString();

                        break;
                case "GETATTACHMENTFROMSQL":
                        int iattachmentkey = 0;
                        EvneliaServerParser.GetParamfromXml(par, "iattachmentkey", out rqsinnerxmlresult);
                        if (rqsinnerxmlresult != "")
                        {
                            int.TryParse(rqsinnerxmlresult, out iattachmentkey);
                        }
                        // A missing or non-numeric iattachmentkey becomes 0.
                        result = EvneliaServerAttach.GetAttachmentfromSQL(configdocuments, calias, ialiaskey, iattachmentkey).ToString();

                        break;
                case "SAVENEWATTACHMENTTOSQL":
                        string cfilename = "";
                        string coznaceni = "";
                        string gattachment = "";

                        EvneliaServerParser.GetParamfromXml(par, "cfilename", out cfilename);
                        EvneliaServerParser.GetParamfromXml(par, "coznaceni", out coznaceni);
                        // The attachment content is read as plain text with InnerText and passed
                        // on unchanged.
                        EvneliaServerParser.GetParamfromXml(par, "gattachment", out gattachment);

                        result = EvneliaServerAttach.SaveNewAttachmenttoSQL(configdocuments, calias, ialiaskey, cfilename,coznaceni, gattachment).ToString();

                        break;

                case "UPDATEATTACHMENTINSQL":
                        int attkey = 0;
                        EvneliaServerParser.GetParamfromXml(par, "iattachmentkey", out rqsinnerxmlresult);
                        if (rqsinnerxmlresult != "")
                        {
                            int.TryParse(rqsinnerxmlresult, out attkey);
                        }
                        EvneliaServerParser.GetParamfromXml(par, "gattachment", out gattachment);
                        // The same attachment key rule holds as in GETATTACHMENTFROMSQL: a missing
                        // or non-numeric value becomes 0.
                        result = EvneliaServerAttach.UpdateAttachmentinSQL(configdocuments, calias, ialiaskey,attkey,gattachment).ToString();
                        
                        break;
                }
    
                break;	
				
            }
            // Every dispatched path ends here. The caller reads the answer from result, not from
            // the return value.
            return "";

        }

		/// <summary>
		/// Matches the name attribute against rqsnameparam without regard to case, by upper-casing
		/// both. The first match wins and its InnerText is returned, with markup removed and
		/// entities decoded. If nothing matches, it returns false and innerxml is null. Each child
		/// is cast to XmlElement, so a comment node among the parameters throws. LoadXml drops
		/// whitespace between elements by default, so whitespace does not reach the cast.
		/// </summary>
		static protected bool GetParamfromXml(XmlNodeList nodelist, string rqsnameparam, out string innerxml)
		{
            innerxml = null;
            rqsnameparam = rqsnameparam.ToUpper();

			for (int i = 0; i < nodelist.Count; i++)
			{       
				XmlElement xdet = (XmlElement)nodelist[i];
				string parname = xdet.GetAttribute("name").ToUpper();
				if (parname == rqsnameparam)
				{
                    innerxml = xdet.InnerText;
                    return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Works like GetParamfromXml but returns InnerXml, so nested markup survives. For example,
        /// &lt;param name="x"&gt;&lt;a&gt;1&lt;/a&gt;&lt;/param&gt; gives "&lt;a&gt;1&lt;/a&gt;"
        /// here, where InnerText would give "1".
        /// </summary>
        static protected bool GetXmlParamfromXml(XmlNodeList nodelist, string rqsnameparam, out string innerxml)
        {
            innerxml = null;
            rqsnameparam = rqsnameparam.ToUpper();

            for (int i = 0; i < nodelist.Count; i++)
            {
                XmlElement xdet = (XmlElement)nodelist[i];
                string parname = xdet.GetAttribute("name").ToUpper();
                if (parname == rqsnameparam)
                {
                    innerxml = xdet.InnerXml;
                    return true;
                }
            }
            return false;
        }

        static public string ParserMainInt(EvneliaTicket ticket, string inxml,  out int result)
        {
            result = 0;
            return "";
        }
        static public string ParserMainXml(EvneliaTicket ticket, string inxml, out string result)
        {
            result = "";
            return "";
        }
        /// <summary>
        /// The XML declaration is left out, so callers get only the fragment, for example
        /// &lt;Scalar&gt;5&lt;/Scalar&gt;. Callers must flush the writer before reading the
        /// StringWriter.
        /// </summary>
        static public XmlWriter  CreateXmlWriter(StringWriter sw)
        {
            XmlWriterSettings xs = new XmlWriterSettings();
            xs.OmitXmlDeclaration = true;
            XmlWriter xmlw = XmlWriter.Create(sw, xs);

            return xmlw;
        } 
  
    }
}
