/*
 * Builds one person's login profile as XML text and changes a stored password, both working on the
 * wwwkontakt table through the shared PVStatic.Manager. GetOsoba looks for the wwwkontakt row that
 * matches the name and password. From that row it takes czkratka, codberkid and ckontaktid and
 * loads the matching adresa, bankucet, koncodbe and kontakt rows. Any table it could not load is
 * fetched by key 0 instead, so the DataSet gets all six tables on every path. The anonymous
 * name/password pair skips the lookup and gets one built wwwkontakt row. ChangePassword checks the
 * old password, runs the update, then reads the value back to confirm it.
 */
using System;
using PVKernel;
using TelroLor;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Policy;

namespace IxdaVo{
    public static class EvneliaServerCI
    {
        /// <summary>
        /// Together with PasswordAnonymous, this forms the pair that sends GetOsoba down the
        /// anonymous branch; both values must match exactly.
        /// </summary>
        static public string PrihljmenoAnonymous = "Anonymous";
        static public string PasswordAnonymous = "*****";

        /// <summary>
        /// vrati info o loginu s a nebo l paramerem, obsazujem dataset a jeho schema obsahuje informace ze zkli
        /// tabulek: kontakt, wwwkontakt, bankucet, adresa, koncodbe
        /// </summary>
        static public string GetOsoba(EvneliaTicket ticket,string cprihljmeno, string cheslo)
        {
            // The DataSet name becomes the root element of the XML returned at the end.
            DataSet ds = new DataSet("Osoba");
            DataTable dtWwwkontakt = null;
            DataTable dtKontakt = null;
            DataTable dtAdresa = null;
            DataTable dtKonCodBe = null;
            DataTable dtKonCodBeRest = null; 
            DataTable dtBankucet = null;
            string result = "";
            string codberkid = null;
            string czkratka = null;
            string ckontaktid = null;
            object ob = null;

            // On the anonymous path the ticket switches to the anonymous login, and every table is
            // loaded with key -1 instead of being searched.
            if (cprihljmeno == EvneliaServerCI.PrihljmenoAnonymous && cheslo == EvneliaServerCI.PasswordAnonymous)
            {
                ticket.ChangeLogin(cprihljmeno, cheslo);
                dtAdresa = PVStatic.Manager.GetTableRowByID("adresa", "adresa", -1, "*");
                dtBankucet = PVStatic.Manager.GetTableRowByID("bankucet", "bankucet", -1, "*");
                dtKonCodBe = PVStatic.Manager.GetTableRowByID("koncodbe", "koncodbe", -1, "*");
                dtKonCodBeRest = PVStatic.Manager.GetTableRowByID("koncodbe", "koncodberest", -1, "*");
                dtKontakt = PVStatic.Manager.GetTableRowByID("kontakt", "kontakt", -1, "*");

                // A new row holding the anonymous name and password is added, so the caller gets a
                // filled wwwkontakt row even though nothing was looked up.
                dtWwwkontakt = PVStatic.Manager.GetTableRowByID("wwwkontakt", "wwwkontakt", -1, "*");
                DataRow rw = dtWwwkontakt.NewRow();
                dtWwwkontakt.Rows.Add(rw);
                rw["cprihljmeno"] = EvneliaServerCI.PrihljmenoAnonymous;
                rw["cprihlheslo"] = EvneliaServerCI.PasswordAnonymous;
            }
            else
            {
                // A null password becomes an empty string, so the @cprihlheslo parameter compares
                // against "" and not against a null parameter value.
                if (cheslo == null)
                    cheslo = "";
                //logim se
                SqlCommand cmd = PVStatic.Manager.SqlCommand("select iwwwkontaktkey from wwwkontakt " + 
                   " where cprihljmeno=@cprihljmeno and cprihlheslo=@cprihlheslo");
                cmd.Parameters.Add(new SqlParameter("@cprihljmeno", cprihljmeno));
                cmd.Parameters.Add(new SqlParameter("@cprihlheslo", cheslo));
                // When the manager returns null here, the whole lookup is skipped and every table
                // is left for the fallback block below.
                ob = PVStatic.Manager.ExecuteScalar(cmd);
                if (ob != null)
                {

                    // The scalar comes back as an object, so it goes through ToString before being
                    // parsed to the int key.
                    int iwwwkontaktkey = Int32.Parse(ob.ToString());
                    dtWwwkontakt = PVStatic.Manager.GetTableRowsByID("wwwkontakt", "wwwkontakt", "iwwwkontaktkey", iwwwkontaktkey, "*", "");
                    if (dtWwwkontakt.Rows.Count > 0)
                    {
                        // Only the in-memory row changes: the stored password is replaced before
                        // serialization, so the returned XML carries the placeholder and not the
                        // real password.
                        dtWwwkontakt.Rows[0]["cprihlheslo"] = "?????";
                        result = "OK";
                        result += "[WWWKONTAKT]";

                        ob = dtWwwkontakt.Rows[0]["codberkid"];
                        if (ob != null && ob != DBNull.Value)
                        {
                            codberkid = ob.ToString();
                        }
                        ob = dtWwwkontakt.Rows[0]["czkratka"];
                        if (ob != null && ob != DBNull.Value)
                        {
                            czkratka = ob.ToString();
                        }
                        // Every dependent lookup needs czkratka. Without it, adresa, bankucet,
                        // koncodbe and kontakt stay null and are filled by the key-0 fallback.
                        if (czkratka != null)
                        {
                            // The value is placed inside a quoted SQL literal, so each single
                            // quote is doubled first. For example, O'Neil becomes 'O''Neil'.
                            dtAdresa = PVStatic.Manager.GetTablebyField("adresa", "adresa", "czkratka", "'" + czkratka.Replace("'", "''") + "'", "*");
                            if (dtAdresa.Rows.Count > 0)
                            {
                                result += "[ADRESA]";
                                // Bank accounts are loaded only when an address exists. They are
                                // keyed by the first address row's iadresakey and ordered by
                                // cbankaucet. Otherwise dtBankucet stays null.
                                dtBankucet = PVStatic.Manager.GetTableRowsByID("bankucet", "bankucet", "iadresakey", 
                                    Int32.Parse( dtAdresa.Rows[0]["iadresakey"].ToString()), "*", "cbankaucet");
                            }
                            if (codberkid != null)
                            {
                                // This query needs both czkratka and codberkid, so it runs only
                                // when the login row has a codberkid.
                                dtKonCodBe = PVStatic.Manager.GetTablebySQLCommand("koncodbe", "select * from koncodbe where czkratka = '" + czkratka.Replace("'", "''") + "' and codberkid='"+codberkid.Replace("'", "''")+"' order by codberkid");
                                if (dtKonCodBe.Rows.Count > 0)
                                {
                                    result += "[KONCODBE]";
                                }
                            }
                            // This query gets every koncodbe row for czkratka, whatever its
                            // codberkid. It uses a separate table name because DataSet.Tables.Add
                            // rejects two tables with the same name.
                            dtKonCodBeRest = PVStatic.Manager.GetTablebySQLCommand("koncodbeRest", "select * from koncodbe where czkratka = '" + czkratka.Replace("'", "''") + "' order by codberkid");
                            //ckontaktid
                            ob = dtWwwkontakt.Rows[0]["ckontaktid"];
                            if (ob != null && ob != DBNull.Value)
                            {
                                ckontaktid = ob.ToString();
                            }
                            if (ckontaktid != null)
                            {
                                dtKontakt = PVStatic.Manager.GetTablebySQLCommand("kontakt", "select * from kontakt where czkratka = '" + czkratka.Replace("'", "''") + "' and ckontaktid='" + ckontaktid.Replace("'", "''") + "'");
                                if (dtKontakt.Rows.Count > 0)
                                {
                                    result += "[KONTAKT]";
                                }

                            }
                        }

                        // The ticket switches to the new login only after the wwwkontakt row was
                        // found. This happens even when czkratka was missing.
                        ticket.ChangeLogin(cprihljmeno, cheslo);
                    }
                }

                // This block is reached only when no wwwkontakt row was loaded. A key-0 table gets
                // one new row, and the name is copied into it only when the name is "Anonymous" or
                // the password is "*****".
                if (dtWwwkontakt == null)
                {
                    dtWwwkontakt = PVStatic.Manager.GetTableRowByID("wwwkontakt", "wwwkontakt", 0, "*");
                    DataRow row = dtWwwkontakt.NewRow();
                    dtWwwkontakt.Rows.Add(row);
                       
                        if ( cprihljmeno == "Anonymous" || cheslo == "*****") 
                             row["cprihljmeno"] = cprihljmeno;
                    
                }
                // Each table still null is fetched by key 0, so the six Tables.Add calls below
                // always get a table.
                if (dtKontakt == null)
                {
                    dtKontakt = PVStatic.Manager.GetTableRowByID("kontakt", "kontakt", 0, "*");
                }
                if (dtBankucet == null)
                {
                    dtBankucet = PVStatic.Manager.GetTableRowByID("bankucet", "bankucet", 0, "*");
                }
                if (dtAdresa == null)
                {
                    dtAdresa = PVStatic.Manager.GetTableRowByID("adresa", "adresa", 0, "*");
                }
                if (dtKonCodBe == null)
                {
                    dtKonCodBe = PVStatic.Manager.GetTableRowByID("koncodbe", "koncodbe", 0, "*");
                }
                if (dtKonCodBeRest == null)
                {
                    dtKonCodBeRest = PVStatic.Manager.GetTableRowByID("koncodbe", "koncodberest", 0, "*");
                }


            }

            // The order of these Add calls sets the order of the tables in the output XML.
            ds.Tables.Add(dtWwwkontakt);
            ds.Tables.Add(dtKonCodBe);
            ds.Tables.Add(dtKonCodBeRest);
            ds.Tables.Add(dtAdresa);
            ds.Tables.Add(dtBankucet);
            ds.Tables.Add(dtKontakt);

            StringWriter swr = new StringWriter();
            // WriteSchema puts the table structure into the XML, so the receiver can rebuild the
            // columns and their types.
            ds.WriteXml(swr, XmlWriteMode.WriteSchema);
            swr.Flush();
            return swr.ToString();
        }

        /// <summary>
        /// Returns "OK" only when the old password, after trimming, equals the stored value after
        /// trimming, and a read-back after the update equals the trimmed new password exactly.
        /// Every other outcome, including an unknown name, gives "NOT". Null inputs count as empty
        /// strings.
        /// </summary>
        static public string ChangePassword(string cprihljmeno, string chesloold, string cheslonew)
        {
            if (chesloold == null)
                chesloold = "";
            else
                chesloold = chesloold.Trim();
            if (cheslonew == null)
                cheslonew = "";
            else
                cheslonew = cheslonew.Trim();
            bool test = false;
            // If several rows share the name, the check uses the first value the scalar returns,
            // while the UPDATE below changes every one of them.
            SqlCommand cmd = PVStatic.Manager.SqlCommand("Select cprihlheslo from wwwkontakt where cprihljmeno=@cprihljmeno");
            cmd.Parameters.Add(new SqlParameter("@cprihljmeno", cprihljmeno));
            object ov = PVStatic.Manager.ExecuteScalar(cmd);
            if (ov != null)
            {
                if (chesloold == ov.ToString().Trim())
                {
                    // The same command object is reused. @cprihljmeno stays on it, @cprihlheslo is
                    // added, and only the CommandText changes. The read-back SELECT still carries
                    // @cprihlheslo, which its text does not use.
                    cmd.Parameters.Add(new SqlParameter("@cprihlheslo", cheslonew));
                    cmd.CommandText = "Update wwwkontakt set cprihlheslo =  @cprihlheslo where cprihljmeno=@cprihljmeno";
                    PVStatic.Manager.ExecuteNonQuery(cmd);
                    cmd.CommandText = "Select cprihlheslo from wwwkontakt where cprihljmeno=@cprihljmeno";
                    ov = PVStatic.Manager.ExecuteScalar(cmd);
                    if (ov != null)
                    {
                        // This compares the stored value without trimming, unlike the comparison
                        // above.
                        if (ov.ToString() == cheslonew)
                            test = true;
                    }
                }
            }
            return test ? "OK" : "NOT";
        }

    }
}
