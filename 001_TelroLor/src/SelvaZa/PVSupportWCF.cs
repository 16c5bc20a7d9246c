/*
 * Provides static helpers for a web-service layer. It turns DataTable rows into tab-indented XML
 * strings and parses incoming XML back into DataTable rows by matching lowercase element names to
 * column names. It also formats amounts, quantities and dates as text and reads connection
 * settings from appSettings. Login opens a PVDBManager connection and stores a token in the
 * androidlogin table; CheckUser later finds that token by value and module id, so Login must run
 * before calls such as Licence. Failures come back as the XML strings in the ERROR_ constants, not
 * as exceptions.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Configuration;
using System.Web;
using System.Xml;
using System.Data;
using TelroLor;
using PVKernel;

namespace SelvaZa
{
    public class PVSupportWCF
    {

        #region Pomocne funkce
        /// <summary>
        /// Each row becomes one rowtag element, wrapped in maintag when one is given. Without
        /// maintag, several rows have no single root, so the writer is switched to Fragment level;
        /// one row stays a Document. Example: three rows and a null maintag give three sibling
        /// rowtag elements and no XML declaration. Zero rows and no maintag write nothing, which
        /// yields ERROR_EMPTYANSWER.
        /// </summary>
        public static string GenerateDataTableRowsToXml(DataTable dataTable, string maintag, string rowtag)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // A fresh settings object is built on each call, so changing ConformanceLevel here
            // does not affect other writers.
            XmlWriterSettings xws = XmlWriterSettings();
            // bez hlavního tagu jsou žádný nebo více řádků fragment, ne dokument
            if (string.IsNullOrEmpty(maintag) && dataTable.Rows.Count != 1) xws.ConformanceLevel = ConformanceLevel.Fragment;
            XmlWriter xw = XmlWriter.Create(sb, xws);

            if (!string.IsNullOrEmpty(maintag))
            {
                xw.WriteStartElement(maintag);
            }
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                GenerateDataTableOneRowToXml(xw, dataTable, rowtag, i);
            }

            if (!string.IsNullOrEmpty(maintag))
            {
                xw.WriteEndElement();
            }

            // In Document mode WriteEndDocument closes any element still open; it is skipped for
            // fragments.
            if (xws.ConformanceLevel == ConformanceLevel.Document) xw.WriteEndDocument();
            xw.Flush();
            if (sb.Length == 0) return PVSupportWCF.ERROR_EMPTYANSWER;
            return sb.ToString();
        }
        /// <summary>
        /// Passes no wrapping tag, so a one-row table gives a single-root document and larger
        /// tables give a fragment of sibling elements.
        /// </summary>
        public static string GenerateDataTableRowToXml(DataTable dataTable, string tag)
        {
            return GenerateDataTableRowsToXml(dataTable, null, tag);
        }
        /// <summary>
        /// '&amp;' is replaced first so the ampersands added by the later replacements are not
        /// escaped a second time. Example: "a&lt;b&amp;c" becomes "a&amp;lt;b&amp;amp;c". A null
        /// value throws.
        /// </summary>
        public static string XmlEncode(string value)
        {
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }
        /// <summary>
        /// Writes the value as uppercase hex, left-padded to six digits. Example: 255 gives
        /// "#0000FF" and 16711680 gives "#FF0000". Wider values are not cut down, and a negative
        /// value prints all sixteen hex digits.
        /// </summary>
        public static string ConvertColorToJavaString(long barva)
        {
            return "#" + barva.ToString("X").PadLeft(6,'0');
        }
        /// <summary>
        /// Tab indentation and attributes on separate lines; the conformance level stays at the
        /// default unless a caller changes it.
        /// </summary>
        public static XmlWriterSettings XmlWriterSettings()
        {
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Indent = true;
            xws.IndentChars = ("\t");
            xws.NewLineOnAttributes = true;

            return xws;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal in the
        /// concatenated queries below. Example: "it's" becomes "it''s". Null passes through as
        /// null.
        /// </summary>
        static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Reduces four cryptographically random bytes modulo max. A max of zero throws
        /// DivideByZeroException.
        /// </summary>
        static int RandomNumber(int max)
        {
            byte[] data = new byte[4];
            using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(data);
            }
            return (int)(BitConverter.ToUInt32(data, 0) % (uint)max);
        }
        /// <summary>
        /// Turns sixteen random bytes into 32 uppercase hex characters; BitConverter's hyphens are
        /// removed.
        /// </summary>
        static string RandomToken()
        {
            byte[] data = new byte[16];
            using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(data);
            }
            return BitConverter.ToString(data).Replace("-", "");
        }

        #endregion        
        /// <summary>
        /// Each error is a complete XML element, so callers return it directly as the string
        /// result.
        /// </summary>
        public const string ERROR_SQLSERVER = "<Error>Nepodařilo se připojit k SqlServeru.</Error>";
        public const string ERROR_SQLUSER = "<Error>Neznámý uživatel SqlServeru.</Error>";
        public const string ERROR_OVERLIMIT = "<Error>Překročen počet licencí.</Error>";
        public const string ERROR_UNKNOWNUSER = "<Error>Neznámý uživatel.</Error>";
        public const string ERROR_EMPTYPARAMETER = "<Error>Prázdný parametr</Error>";
        public const string ERROR_EMPTYANSWER = "<Error>Žádná data nevyhověla požadovaným parametrů</Error>";
        /// <summary>
        /// Also serves as the prefix of every token Login issues; CheckUser tests the first two
        /// characters against it.
        /// </summary>
        public const string ANSWER_OK = "OK";
        public const string encodehtml = "UTF-8";
        public const string ERROR_DENYTOMODULFV = "<Error>Nemáte přístup do faktur vydaných</Error>";
        public const string ERROR_DENYTOMODULSK = "<Error>Nemáte přístup do skladu</Error>";
        public const string ERROR_DENYTOMODULZK = "<Error>Nemáte přístup do objednávek</Error>";
        public const string ERROR_DENYTOMODULBA = "<Error>Nemáte přístup do banky</Error>";
        public const string ERROR_DENYTOMODULY = "<Error>Nemáte přístup do modulů</Error>";
        public const string ERROR_DENYTOMODULCR = "<Error>Nemáte přístup do CRM</Error>";
        public const string ERROR_SAVE = "<Error>Nepodařilo se uložit doklad</Error>";
        public const string ERROR_BADARGUMENT = "<Error>Špatné parametry</Error>";

        /// <summary>
        /// Connects with the caller's credentials, looks up the user id, writes or refreshes the
        /// device row in androidlogin, and returns the new token or ERROR_SQLUSER.
        /// </summary>
        public static string Login(string cuser, string cpassword,string cxmlset,string cmodulid)
        {
                                   
            if (GetMixed())
            {
                 // In mixed mode the password sent to the server gets a three-character prefix:
                 // the user's last character, the second character in upper case, and "3".
                 // Example: user "abc" and password "x" give "cB3x". A user name shorter than two
                 // characters throws here.
                 cpassword=cuser.Substring(cuser.Length-1,1)+cuser.Substring(1,1).ToUpper()+"3"+cpassword;
            }

            PVDBManager manager = new PVDBManager();

            manager.DatabaseAttachments = PVSupportWCF.GetAppDatabaseDocs();
            manager.DatabaseArchiv = PVSupportWCF.GetAppDatabaseArchiv();
            manager.DatabaseCommon = PVSupportWCF.GetAppDatabaseSys();
            // The server and database come from configuration, while the login pair comes from the
            // caller. Success is read from IsConnect rather than from an exception.
            manager.CreateConnection(PVSupportWCF.GetAppServer(), PVSupportWCF.GetAppDatabase(), cuser, cpassword);

            if (manager.IsConnect)
            {                             
               
                // The user id lives in the uzivatel table of the system database named by
                // DatabaseSys. The result can be null or DBNull, and both cases are handled below.
                object iduser = manager.ExecuteScalar("select iuzivatelid from " + PVSupportWCF.GetAppDatabaseSys() + "..uzivatel as u where u.clogin='" + SqlText(cuser) + "'");                
                int nZaznam = 0;
                if (iduser != null && iduser!=DBNull.Value)
                {
                    nZaznam = int.Parse(iduser.ToString());
                }
              
                // The token is "OK", then "(id)" or "-" when no row was found, then 32 random hex
                // characters. Example: id 12 gives "OK(12)" followed by the hex. A DBNull id gives
                // "OK()".
                string cguid = PVSupportWCF.ANSWER_OK + (iduser == null ? "-" : "(" + iduser.ToString() + ")") + RandomToken();

                // The login row is written before the id check below, so it is stored with user id
                // 0 even when ERROR_SQLUSER is returned.
                PVSupportWCF.WriteLoginAndroid(manager, cuser, cguid, nZaznam, cmodulid, cxmlset);

                if (iduser == null || iduser == DBNull.Value)
                {
                    return PVSupportWCF.ERROR_SQLUSER;
                }
           
                  return cguid;
               }
               // Reached when the connection could not be opened.
               return PVSupportWCF.ERROR_SQLUSER;
        }
       
        //loginy
        public static string GetAppServer()
        {
            // These accessors return null when the key is absent from appSettings.
            return ConfigurationManager.AppSettings["Server"];
        }
        public static string GetAppDatabase()
        {
            return ConfigurationManager.AppSettings["Database"];
        }
        public static string GetAppDatabaseSys()
        {
            return ConfigurationManager.AppSettings["DatabaseSys"];
        }
        public static string GetAppDatabaseDocs()
        {
            return ConfigurationManager.AppSettings["DatabaseDocs"];
        }
        public static bool GetMixed()
        {
            string cMixed=ConfigurationManager.AppSettings["Mixed"];
            // A missing or empty "Mixed" key counts as true. Otherwise only "true" or "ano" count,
            // in any letter case.
            return string.IsNullOrEmpty(cMixed) || cMixed.ToLower()=="true" || cMixed.ToLower()=="ano";
        }
        public static string GetAppDatabaseArchiv()
        {
            return ConfigurationManager.AppSettings["DatabaseArchiv"];
        }
        public static string GetAppAttachmentsTable()
        {
            return ConfigurationManager.AppSettings["AttachmentsTable"];
        }
        public static string GetAppUser()
        {
            return ConfigurationManager.AppSettings["SqlUser"];
        }
        public static string GetAppPassword()
        {
            return ConfigurationManager.AppSettings["SqlPassword"];
        }

        /// <summary>
        /// Accepts a token only if it starts with "OK" and androidlogin holds a row with that exact
        /// token for the given module. On success it outputs that row's user id; otherwise the id
        /// stays 0.
        /// </summary>
        public static bool CheckUser(PVDBManager manager, string cguid, out int iuzivatelid,string cmodulid)
         {
            iuzivatelid = 0;
            // Rejects null, empty and one-character tokens before Substring(0, 2) could throw.
            if (string.IsNullOrEmpty(cguid) || cguid.Length < 2) return false;


            if (cguid.Substring(0, 2) == PVSupportWCF.ANSWER_OK)
            {              
                
                // The table name is not database-qualified, so the lookup runs in the database the
                // manager is connected to.
                object okuser = manager.ExecuteScalar("select iuzivatelid from androidlogin where cguid='" + SqlText(cguid) + "' and cmodul='" + SqlText(cmodulid) + "'");
                if (okuser != null && okuser!=DBNull.Value)
                {
                    iuzivatelid = int.Parse(okuser.ToString());
                    return true;
                }
            }
            return false;                
            
        }
        /// <summary>
        /// Probes the current culture by parsing "12,5". If the comma is the decimal separator,
        /// dots in the input become commas; otherwise commas become dots. Example: under an
        /// invariant culture "12,5" parses as 125, so "3,75" is rewritten to "3.75".
        /// </summary>
        public static decimal Decimal_Parse(string cislo)
        {
            //trochu komplikovany, protože se lze setkat s tim, ze se decimal_pars nepodari na udaje s teckou
            //a naopak se nepodari na ty s carkou
            if ((double)12.5 == (double)decimal.Parse("12,5")) // s carkou se to podarilo
            {
                return decimal.Parse(cislo.Replace(".", ","));
            }
            else
            {
                return decimal.Parse(cislo.Replace(",", "."));
            }
        }

        public static string TestWebService()
        {
            // Returns a fixed message, so a client can confirm the service is reachable without
            // touching the database.
            return "Spojení s webovou službou bylo úspěšně navázáno";
        }

        public static string Specializace()
        {
           string cspec=ConfigurationManager.AppSettings["Specializace"];
           // An absent or empty setting becomes "" rather than null.
           if (string.IsNullOrEmpty(cspec))
           {
               return "";
           }
           return cspec; 
            

        }
        /// <summary>
        /// Every column is written as a lowercase element with trimmed text, followed by an
        /// explicit newline. DBNull becomes an empty element rather than being left out.
        /// </summary>
        public static void GenerateDataRowViewToXml(XmlWriter xw, DataRowView drv, string rowtag)
        {
            xw.WriteStartElement(rowtag);
            foreach (DataColumn dc in drv.Row.Table.Columns)
            {           
                  xw.WriteElementString(dc.ColumnName.ToLower(), drv[dc.ColumnName].ToString().Trim());
                  xw.WriteWhitespace(Environment.NewLine);
            }
            xw.WriteEndElement();
        }
        /// <summary>
        /// Writes row number radek, which must be a valid index when rows exist. An empty table
        /// yields an empty rowtag element. Null or DBNull columns are left out entirely.
        /// </summary>
        public static void GenerateDataTableOneRowToXml(XmlWriter xw, DataTable datatable , string rowtag ,int radek)
        {
            xw.WriteStartElement(rowtag);
            if (datatable.Rows.Count > 0)
            {                
                DataRow dr = datatable.Rows[radek];
                foreach (DataColumn dc in datatable.Columns)
                {
                    if (dr[dc.ColumnName] != null && dr[dc.ColumnName] != DBNull.Value)
                    {
                        // Reduces the CLR type name to a short key: System.Int32 becomes "int32".
                        string cdatatype = dc.DataType.ToString().ToLower().Replace("system.", "");
                        // NUL characters are replaced with spaces before trimming so they do not
                        // reach the XML writer.
                        string cvalue = dr[dc.ColumnName].ToString().Replace('\0', ' ').Trim();
                        DateTime dt;
                        switch (cdatatype)
                        {
                            case "boolean":
                                // Booleans are written as "Ano" or "Ne" instead of True/False.
                                cvalue = (cvalue.ToLower() == "true") ? "Ano" : "Ne";
                                break;
                            case "datetime": 
                                // The value is parsed again from its culture-formatted text.
                                // Midnight values give only day.month.year; any other time adds
                                // the short time string.
                                dt = DateTime.Parse(cvalue);                           
                                if (dt.Minute==0 && dt.Hour==0 && dt.Second==0)
                                {
                                    cvalue = dt.ToString("dd.MM.yyyy");
                                }
                                else
                                {
                                    cvalue = dt.ToString("dd.MM.yyyy")+" "+dt.ToShortTimeString();
                                }                                
                                break;
                            // Integer columns keep their plain ToString text.
                            case "integer":
                            case "int32":
                            case "int16":
                                break;
                            case "decimal": 
                                decimal nvalue = decimal.Parse(cvalue);
                                // Only decimal columns whose lowercase name starts with "y" go
                                // through StringMoney; other decimals keep their raw text.
                                if (dc.ColumnName.ToLower().Substring(0,1)=="y")
                                {
                                    cvalue = PVSupportWCF.StringMoney(nvalue);
                                }                                
                                break;
                            default:
                                break;
                       }

                       xw.WriteElementString(dc.ColumnName.ToLower(), cvalue);
                   }
                }

        }
            xw.WriteEndElement();
            // Flushed after each row so the underlying StringBuilder is current when the caller
            // reads it.
            xw.Flush(); 
        }

        /// <summary>
        /// Each item is cast to DataRowView in the foreach, so other item types throw
        /// InvalidCastException. Column names come from datatable rather than the view. DBNull
        /// becomes an empty element.
        /// </summary>
        public static string GenerateEnumerableToXml(System.Collections.IEnumerable enumerable, DataTable datatable, string maintag,string rowtag,int radek)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            XmlWriter xw = XmlWriter.Create(sb, XmlWriterSettings());
            xw.WriteStartElement(maintag);
            foreach (DataRowView drv in enumerable)
            {                
                xw.WriteStartElement(rowtag);
                foreach (DataColumn dc in datatable.Columns)
                {
                    xw.WriteElementString(dc.ColumnName.ToLower(), drv[dc.ColumnName].ToString().Trim());                    
                }
                xw.WriteEndElement();
            }
            xw.WriteEndElement();
            xw.WriteEndDocument();
            xw.Flush();
            if (sb.Length == 0) return PVSupportWCF.ERROR_EMPTYANSWER;
            return sb.ToString();
        }
        /// <summary>
        /// Every child of the node at path becomes a new row, added to the table before it is
        /// filled. Children with empty content still add an empty row. Each column takes the child
        /// element named like the lowercase column name; columns with no match, or whose type has
        /// no case below, keep their default.
        /// </summary>
        public static void ZpracujXmlNodes(DataTable datatable, string path, string xml)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);
            XmlNodeList xnl = xmldoc.SelectNodes(path + "/*");
           
            foreach (XmlNode xn in xnl)
            {
                DataRow newrow = datatable.NewRow();
                datatable.Rows.Add(newrow);
                if (!string.IsNullOrEmpty(xn.InnerXml))
                {
                    foreach (DataColumn dc in datatable.Columns)
                    {
                        XmlNode xnode = xn.SelectSingleNode(dc.ColumnName.ToLower());
                        if (xnode != null)
                        {
                            string cval = xnode.InnerXml;
                            string cdatatype = dc.DataType.ToString().ToLower().Replace("system.", "");
                            switch (cdatatype)
                            {
                                case "string":
                                    // InnerXml keeps entities escaped, so HtmlDecode turns "&amp;"
                                    // back into "&".
                                    newrow[dc] = HttpUtility.HtmlDecode(cval);
                                    break;
                                case "boolean":
                                    newrow[dc] = bool.Parse(cval);
                                    break;
                                case "datetime":
                                    newrow[dc] = DateTime.Parse(cval);
                                    break;
                                case "integer":
                                case "int16":
                                case "int32":
                                case "byte":
                                    newrow[dc] = int.Parse(cval);
                                    break;
                                case "decimal":
                                    // Goes through Decimal_Parse, so both "3.75" and "3,75" are
                                    // accepted whatever the server culture.
                                    newrow[dc] = PVSupportWCF.Decimal_Parse(cval);
                                    break;
                            }
                        }
                    }
                }
            }
        }
        public static bool IsZero(object castka)
        {
            // Null and DBNull count as zero; any other value must parse as a decimal from its
            // text.
            if (castka == null || castka == DBNull.Value) return true;

            return decimal.Parse(castka.ToString()) == decimal.Zero;
        }

        public static string StringDateTime(object datetime)
        {
            if (datetime == null || datetime == DBNull.Value) return "";

            // Null or DBNull gives ""; otherwise the value's text is parsed again and printed as
            // day.month.year.
            return DateTime.Parse(datetime.ToString()).ToString("dd.MM.yyyy");
        }
        public static string StringMoney(object castka)
        {
            if (castka == null || castka == DBNull.Value) return "";

            // The spaces in the format are literal separators between digit groups, and Trim
            // removes any left in front of short numbers. A zero fraction is removed for either
            // separator. Example: 1234.5 gives "1 234.50" with the culture's decimal mark, and
            // 1200 gives "1 200".
            return decimal.Parse(castka.ToString()).ToString("## ### ##0.00").Trim().Replace(".00","").Replace(",00","");
        }

        public static string StringMnozstvi(object castka)
        {
            if (castka == null || castka == DBNull.Value) return "";

            // Same pattern with three decimals. Example: 3 gives "3" and 2.5 keeps "2.500", since
            // only ".000" or ",000" is removed.
            return decimal.Parse(castka.ToString()).ToString("### ##0.000").Trim().Replace(".000","").Replace(",000","");
        }
        public static string StringInt(object castka)
        {
            if (castka == null || castka == DBNull.Value) return "";

            // The format has no fraction, so the value is rounded. Example: 1234.6 gives "1 235".
            return decimal.Parse(castka.ToString()).ToString("## ### ##0").Trim();
        }
        public static void ZpracujXml(DataTable datatable, string path, string xml)
        {
            // Adds one empty row first, then fills it from the XML.
            DataRow newrow = datatable.NewRow();
            datatable.Rows.Add(newrow);
            ZpracujXml(newrow, path, xml);
        }
        /// <summary>
        /// Compares each child of the path node with column names case-insensitively. A child name
        /// that repeats overwrites the earlier value. A parse failure throws partway through,
        /// leaving the row partly filled.
        /// </summary>
        public static void ZpracujXml(DataRow newrow, string path, string xml)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);
            XmlNodeList xnl = xmldoc.SelectNodes(path + "/*");

            foreach (XmlNode xn in xnl)
            {
                if (!string.IsNullOrEmpty(xn.InnerXml))
                {
                    foreach (DataColumn dc in newrow.Table.Columns)
                    {
                        if (dc.ColumnName.ToLower() == xn.Name.ToLower())
                        {
                            string cval = xn.InnerXml;
                            string cdatatype = dc.DataType.ToString().ToLower().Replace("system.", "");
                            switch (cdatatype)
                            {
                                case "string":
                                    newrow[dc] = HttpUtility.HtmlDecode(cval);
                                    break;
                                case "boolean":
                                    newrow[dc] = bool.Parse(cval);
                                    break;
                                case "datetime":
                                    newrow[dc] = DateTime.Parse(cval);
                                    break;
                                case "integer":
                                case "int32":
                                case "int16":                                    
                                    newrow[dc] = int.Parse(cval);
                                    break;
                                case "decimal":                                    
                                    newrow[dc] = PVSupportWCF.Decimal_Parse(cval);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// vraci xml se stavem licenci a podle stavu v nem oznaci zda to je placena demoverze, nepacena
        /// nebo zda je vycerpano
        /// </summary>
        /// <returns></returns>
        public static string Licence(string cguid, PVDBManager manager, string cmodulid, string cmodulnazev)
        {
            // A null manager and an unknown token are rejected before any licence data is read.
            if (manager == null) return PVSupportWCF.ERROR_SQLSERVER;
            int iuzivatelid;
            if (!PVSupportWCF.CheckUser(manager, cguid, out iuzivatelid,cmodulid))
            {
                return PVSupportWCF.ERROR_UNKNOWNUSER;
            }            
            int nPocetLicenci = -9999;
            int nFree = -9999;
            EvneliaPomocne.ReadKelocLicenceKey(manager, cmodulid, out nPocetLicenci, out nFree);
            //Poc. licenci
            if (nPocetLicenci < 1)
            {
                // Negative or zero licence counts from the key are treated as zero paid licences.
                nPocetLicenci = 0;
            }
            int navod = nPocetLicenci;
            int nDone = EvneliaPomocne.LicenceCerpano(manager, cmodulid, 7);
            string allowed=System.Configuration.ConfigurationManager.AppSettings["AllowDemo"];
            bool bAllowDemo=false;
            if (!string.IsNullOrEmpty(allowed))
            {
                // Only "ano" enables demo mode here, and a missing key means no demo, unlike the
                // Mixed setting.
                bAllowDemo=allowed.ToString().ToLower()=="ano";
            }
            string cTypLicence="";
            string cpopis="";
            // Demo mode wins over every count. Otherwise used is compared with paid. Example: paid
            // 5 and used 3 give FREE with Free 2; used 5 gives FULL; used 6 gives OVER with Free
            // -1.
            if (bAllowDemo)
            {
                cTypLicence="DEMO";
                cpopis=string.Format("Demo verze " + cmodulnazev ,nDone,navod);                
            }            
            else if (nDone<navod)
            {
                cTypLicence="FREE";
                cpopis=string.Format(cmodulnazev + ": použito {0} z {1} licencí",nDone,navod);
            }
            else if (nDone==navod)
            {
                cTypLicence="FULL";
                cpopis=string.Format(cmodulnazev + ": vyčerpány všechny licence, použito {0} z {1} licencí",nDone,navod);
            }
            else if (nDone>navod)
            {
                cTypLicence="OVER";
                cpopis=string.Format(cmodulnazev + ": překročen počet licencí {0} z {1} licencí",nDone,navod);
            }
            // The verbatim string keeps its line breaks and indentation as whitespace inside the
            // returned XML.
            return string.Format(
                @"<Licence>
                                              <Paid>{0}</Paid>
                                              <Used>{1}</Used>
                                              <Free>{2}</Free>
                                              <Short>{3}</Short>
                                              <Detail>{4}</Detail>
                                           </Licence>",navod,nDone,navod-nDone,cTypLicence,cpopis);
            
        }

        public static System.DateTime GetDateWithoutTime(System.DateTime dt)
        {
            // Builds a new DateTime from the date parts alone, so the time becomes midnight and
            // Kind is Unspecified.
            return new System.DateTime(dt.Year, dt.Month, dt.Day);
        }
        /// <summary>
        /// Upserts one androidlogin row keyed by device id and module. Each new login for the same
        /// device and module overwrites the stored token, so only the latest token passes
        /// CheckUser.
        /// </summary>
        public static void WriteLoginAndroid(PVDBManager manager,string user,string cguid,int iuzivatelid,string cmodul,string cxmlset)
        {
            //IDF ANDROIDU                       
            var ass=System.Reflection.Assembly.GetExecutingAssembly();
            // The product version of the running assembly's file is stored as the web version.
            var fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(ass.Location);            
            XmlDocument xd = new XmlDocument();
            // cxmlset must be well-formed XML, or LoadXml throws. Missing or empty Set/AndroidIDF
            // and Set/AndroidVersion values stay "???", so every device without an id shares one
            // row per module.
            xd.LoadXml(cxmlset);
            string cidf="???";
            string cversia="???";
            string cwebver=fileVersionInfo.ProductVersion;
            XmlNode xn = xd.SelectSingleNode("Set/AndroidIDF");
            if (xn!=null && xn.InnerText!="")
            {
                cidf=xn.InnerText;
            }
            xn = xd.SelectSingleNode("Set/AndroidVersion");
            if (xn != null && xn.InnerText != "")
            {
                cversia = xn.InnerText;
            }
            // The count(*) result is cast straight to int.
            int nPocet = (int)manager.ExecuteScalar("Select count(*) from androidlogin where candroididf='" + SqlText(cidf) + "' and cmodul='" + SqlText(cmodul) + "'");
            if (nPocet == 0)
            {
                string ccolumns = "candroididf,cversionandroid,cversionweb,clogin,dlast,cguid,iuzivatelid,cmodul";
                string cvalues = "'" + SqlText(cidf) + "','" + SqlText(cversia) + "','" + cwebver + "','" + SqlText(user) + "',getdate(),'" + SqlText(cguid) + "'," + iuzivatelid.ToString() + ",'" + SqlText(cmodul) + "'";
                manager.InsertRow("androidlogin", ccolumns, cvalues);                
            }
            else
            {
                // Refreshes the token, user, versions and both timestamps on the existing row; the
                // key columns are left unchanged.
                manager.UpdateRows("androidlogin", "tstamp=getdate(),cguid='" + SqlText(cguid) + "',iuzivatelid=" + iuzivatelid.ToString() + ",dlast=getdate(),cversionandroid='" + SqlText(cversia) + "',cversionweb='" + cwebver + "',clogin='"+SqlText(user)+"'",
                "candroididf='" + SqlText(cidf) + "' and cmodul='" + SqlText(cmodul) + "'",TypeofArchive.None);
            }
        }

    }
}
