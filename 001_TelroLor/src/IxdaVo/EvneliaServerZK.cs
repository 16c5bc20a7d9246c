/*
 * Lists order items page by page and edits orders together with their items: it deletes chosen
 * items, saves a merged DataSet and numbers new orders. The editing methods build a
 * PVDBTableManager with objednav as main table and objpol as child, then change the rows. They
 * call RecalcObjednav to refresh the header totals from the items, then SaveRow, and on success
 * SaveToArchive. NoveOznaceniObjednavky builds an order number from the cMaskaOb mask and
 * application parameters. It counts on from the highest existing cobjed that matches the mask.
 */
using System;
using System.Linq;

using System.Xml;
using System.IO;
using System.Drawing.Imaging;
using TelroLor;
using TelroLor.Utility;
using System.Data;

namespace IxdaVo
{
     /// <summary>
     /// All state lives in the table manager that each call creates.
     /// </summary>
     public class EvneliaServerZK
     {
         public static string GetDataTableObjednavkyPage(string cwhereobjednavky, int nitemonpage, string cspecialsetvxml)
         {

             XmlDocument xmld = new XmlDocument();
             // cspecialsetvxml must be valid XML. Unlike the stock card page, a null or empty
             // string is not replaced, so LoadXml throws.
             xmld.LoadXml(cspecialsetvxml);
             XmlNode xml;

             string cwantpage = "FIRSTPAGE";

             xml = xmld.SelectSingleNode("ObjednavkySpecial/cwantpage");
             if (xml!=null)
             {
                 cwantpage = xml.InnerText;
             }

             // nchybi is nmnozstvi minus nmnozdodan per item: 10 and 4 give 6.
             string cfieldsobjednavky =@"objednav.iobjednavkey,objpol.iobjpolkey,objednav.cobjed,objpol.ckod,objpol.czakazid,objpol.cnazev as ckarta,
                               objpol.ctyp, 
                               objpol.cmjednid,objpol.ntypdphid,objednav.nsazba1,objednav.nsazba2,
                               todplatnost,objednav.cobjedpart,objednav.cstavobjid,
                               cast(nmnozstvi-nmnozdodan as numeric(12,3)) as nchybi";

             PVDBTableManager tablemanager = new PVDBTableManager();
             tablemanager.TypeofTablePaging = TypeofTablePaging.Paging;

             // objhlavpol joins objednav to objpol, so each result row is one item carrying its
             // order header fields.
             tablemanager.AddPagingTable("objednav", "objhlavpol", cfieldsobjednavky, "");
             tablemanager.Order.SetOrder("ckod", "iobjpolkey", false);

             tablemanager.RowsOnPage = nitemonpage;
             tablemanager.Filter.RemoveFilter(TypeofFilter.SystemFilter);
             // Fixed system filters keep rows with objednav.lspokojen=0, cpohyb='V',
             // objpol.luspokojen=0 and ddodan within one year before now. The caller's where
             // clause is added after them.
             tablemanager.Filter.AddFilter("objednav.lspokojen=0", TypeofFilter.SystemFilter);
             tablemanager.Filter.AddFilter("cpohyb='V'", TypeofFilter.SystemFilter);
             tablemanager.Filter.AddFilter("objpol.luspokojen=0", TypeofFilter.SystemFilter);
             // The cutoff date is written into the filter text through PVDBToolsforData.Normalize
             // and taken from the current time on each call.
             tablemanager.Filter.AddFilter("objednav.ddodan>"+PVDBToolsforData.Normalize(DateTime.Now.AddYears(-1)), TypeofFilter.SystemFilter);
             tablemanager.AddJoin("objhlavpol", "inner join objpol on objpol.iobjednavkey=objednav.iobjednavkey");
             if (cwhereobjednavky != "")
             {
                 tablemanager.Filter.AddFilter(cwhereobjednavky, TypeofFilter.SystemFilter);
             }

             tablemanager.FillTable();

             int nactualpage = 0;
             switch (cwantpage)
             {
                 case "FIRSTPAGE":
                     tablemanager.FirstPage();
                     break;
                 case "LASTPAGE":
                     tablemanager.LastPage();
                     break;
                 default:
                     nactualpage = int.Parse(cwantpage);
                     // A negative page number skips GetPage and keeps the table as FillTable left
                     // it, whereas the stock card page clears its rows in that case.
                     if (nactualpage >= 0)
                     {
                         tablemanager.GetPage(nactualpage, SortOrder.Ascending);
                     }
                     break;
             }

             StringWriter swinfo = new StringWriter();
             DataTable dtinfo=tablemanager.GetInfoTable("objhlavpol").DataTable;
             dtinfo.WriteXml(swinfo, System.Data.XmlWriteMode.WriteSchema);
             StringWriter sw = new StringWriter();
             XmlWriter xwr = EvneliaServerParser.CreateXmlWriter(sw);
             // Same shape as SklkartaPage but without ListAttachment; the info table XML goes raw
             // inside Objednavky.
             xwr.WriteStartElement("ObjednavkyPage");
             xwr.WriteElementString("MinPage", tablemanager.MinPage.ToString());
             xwr.WriteElementString("MaxPage", tablemanager.MaxPage.ToString());
             xwr.WriteElementString("ActualPage", tablemanager.ActualPage.ToString());
            xwr.WriteStartElement("Objednavky");
             xwr.WriteRaw(swinfo.ToString());
            xwr.WriteEndElement();
             xwr.WriteEndElement();
             xwr.Flush();
             sw.Flush();
             return sw.ToString();

         }

         public static string DeleteItemsObjpol(string clistobjpolkeys)
         {
             // Empty input returns an empty string before any query is run.
             if (clistobjpolkeys == "") return "";

             int nkey;
             // Only pieces that parse as int are kept, so the key list placed in the SQL holds
             // numbers only: " 5, x,7" becomes "5,7".
             string csqlkeys = string.Join(",", clistobjpolkeys.Split(',').Select(ckey => ckey.Trim()).Where(ckey => int.TryParse(ckey, out nkey)));
             if (csqlkeys == "") return "";

             // Finds each order that owns at least one listed item, so each affected order is
             // loaded and saved once.
             DataTable dt = PVStatic.Manager.GetTablebySQLCommand("objednavklice", "select distinct iobjednavkey from objpol where iobjpolkey in (" + csqlkeys + ")");
             if (dt.Rows.Count == 0) return "";
             string istmobjednavkyr = "";
             // Commas at both ends make Contains match whole keys: item 17 is not matched by a
             // listed 7, because ",17," is not in ",5,7,".
             clistobjpolkeys = "," + csqlkeys + ",";

             PVDBTableManager tablemanager = new PVDBTableManager();
             tablemanager.AddMainTable("objednav", "objednav", "*", "datarowstate");
             tablemanager.AddChildTable("objpol", "objpol", "objednav", "*", "datarowstate");

             for (int ni = 0; ni < dt.Rows.Count; ni++)
             {
                 // Loads the order and its items into the same manager, which is reused for each
                 // order in turn.
                 tablemanager.GetDataRow(new PVDBFormEditArgs(int.Parse(dt.Rows[ni]["iobjednavkey"].ToString()), TypeofEDN.Edit, null, null));
                 DataTable dtobjpol = tablemanager.DataTable("objpol");
                 // The loop runs backwards so that a Delete which removes a row outright does not
                 // shift the rows still to be checked.
                 for (int ix = dtobjpol.Rows.Count - 1; ix >= 0; ix--)
                 {
                     string cobjpolkey = dtobjpol.Rows[ix]["iobjpolkey"].ToString();
                     if (clistobjpolkeys.Contains("," + cobjpolkey + ","))
                     {
                         dtobjpol.Rows[ix].Delete();
                     }
                 }
                 // Totals are recalculated before saving so the header matches the remaining
                 // items.
                 RecalcObjednav(tablemanager);

                 // Only orders saved successfully are added to the result and archived; an order
                 // that fails to save is left out and the loop continues.
                 if (tablemanager.SaveRow())
                 {
                     istmobjednavkyr += (istmobjednavkyr == "" ? "" : ",") + dt.Rows[ni]["iobjednavkey"].ToString();
                     PVStatic.Manager.SaveToArchive("objednav", int.Parse(tablemanager.DataTable("objednav").Rows[0]["iobjednavkey"].ToString()), TypeofArchive.AutoAddNew, "objpol");
                 }


             }
             // Returns the saved order keys separated by commas, or an empty string if none were
             // saved.
             return istmobjednavkyr;


         }

         public static void RecalcObjednav(PVDBTableManager tablemanager)
         {
             DataTable dtobjpol = tablemanager.DataTable("objpol");
             // Expects the header in row 0 of objednav; an empty table throws here.
             DataRow dr = tablemanager.DataTable("objednav").Rows[0]; //header

             int ni = 0;
             decimal nkurs = decimal.Zero;
             if (dr["nkurs"] != System.DBNull.Value) nkurs = decimal.Parse(dr["nkurs"].ToString());
             decimal ycenabezdph = decimal.Zero;
             decimal ycenasdph = decimal.Zero;

             // Totals are recomputed only when nkurs is null or zero. With a nonzero nkurs,
             // ykcsuma and ykccelkdph keep their values.
             if (nkurs == decimal.Zero)
             {
                 // DefaultView shows current rows by default, so items marked Deleted are not
                 // counted.
                 while (ni < dtobjpol.DefaultView.Count)
                 {
                     // Items with a null lalternativa or a null nmnozstvi add nothing, and neither
                     // do items with lalternativa true.
                     if (dtobjpol.DefaultView[ni]["lalternativa"] == System.DBNull.Value) { ni++; continue; }

                     if (dtobjpol.DefaultView[ni]["nmnozstvi"] == System.DBNull.Value) { ni++; continue; }
                     if (bool.Parse(dtobjpol.DefaultView[ni]["lalternativa"].ToString()) == false)
                     {
                         // Each price adds quantity times unit price independently. Two units at
                         // ykcjedn 100 and ykcjedndph 121 add 200 to ykcsuma and 242 to
                         // ykccelkdph. A null price skips only its own sum.
                         if (dtobjpol.DefaultView[ni]["ykcjedn"] != System.DBNull.Value)
                             ycenabezdph = ycenabezdph + decimal.Parse(dtobjpol.DefaultView[ni]["nmnozstvi"].ToString()) * decimal.Parse(dtobjpol.DefaultView[ni]["ykcjedn"].ToString());
                         if (dtobjpol.DefaultView[ni]["ykcjedndph"] != System.DBNull.Value)
                             ycenasdph = ycenasdph + decimal.Parse(dtobjpol.DefaultView[ni]["nmnozstvi"].ToString()) * decimal.Parse(dtobjpol.DefaultView[ni]["ykcjedndph"].ToString());
                     }
                     ni++;
                 }
                 dr["ykcsuma"] = ycenabezdph;
                 dr["ykccelkdph"] = ycenasdph;
             }


         }

         public static string SaveObjednav(DataSet dataset)
         {
             PVDBTableManager tablemanager = new PVDBTableManager();
             tablemanager.AddMainTable("objednav", "objednav", "*", "datarowstate");
             tablemanager.AddChildTable("objpol", "objpol", "objednav", "*", "datarowstate");
             tablemanager.FillTable();
             // Merge matches tables by name, so the caller's tables must be named objednav and
             // objpol for their rows to land in the manager.
             tablemanager.DataSet.Merge(dataset);


             PVDBToolsforData.SetDataRowState(tablemanager.DataSet);

             DataTable dtobjpol = tablemanager.DataTable("objpol");
             DataRow drobjednav = tablemanager.DataTable("objednav").Rows[0];

             // A null, DBNull or empty cobjed gets a new number; an existing number is kept.
             if (!(drobjednav["cobjed"] != null && drobjednav["cobjed"] != System.DBNull.Value) || drobjednav["cobjed"].ToString() == "")
             {
                 // Numbering happens before SaveRow so the stored row carries the number. It needs
                 // todplatnost to hold a date that DateTime.Parse accepts.
                 drobjednav["cobjed"] = NoveOznaceniObjednavky(drobjednav);
             }


             RecalcObjednav(tablemanager);

             if (tablemanager.SaveRow())
             {
                 // Returns the order number on success, or the literal ERRORSAVE when SaveRow
                 // fails, in which case nothing is archived.
                 PVStatic.Manager.SaveToArchive("objednav", int.Parse(drobjednav["iobjednavkey"].ToString()), TypeofArchive.AutoAddNew, "objpol");
                 return drobjednav["cobjed"].ToString();
             }
             else return "ERRORSAVE";
         }
         public static string NoveOznaceniObjednavky(DataRow drvobjednav)
         {
             string ctablename = "objednav";
             string cfieldname = "cobjed";

             // The prefix parameter cpredznaceniv defaults to ZK.
             string cprefix = PVStatic.Aplikace.Parameter.GetParameterString("cpredznaceniv", "ZK");

             int nrok = DateTime.Parse(drvobjednav["todplatnost"].ToString()).Year;
             int nmesic = DateTime.Parse(drvobjednav["todplatnost"].ToString()).Month;
             int ncislo = 0;
             int nrada = 0;
             string cprofit = "";
             int nstred = 0;
             if (drvobjednav["nobjrada"] != System.DBNull.Value)
             {
                 nrada = int.Parse(drvobjednav["nobjrada"].ToString());
             }
             if (drvobjednav["istredid"] != System.DBNull.Value)
             {
                 nstred = int.Parse(drvobjednav["istredid"].ToString());
             }

             string cparamtyp = "ZK";
             // Mask letters: A is the prefix, P cprofit, D nobjrada, S istredid, N the running
             // number, R year digits and MM the month.
             string cmaska = PVStatic.Aplikace.Parameter.GetParameterString("cMaskaOb", cparamtyp);


             // Code points 1, 2 and 3 stand in for the A, P and D positions. Later replacements of
             // letters such as R, S and N then cannot hit those positions or the text put into
             // them.
             char cS3 = char.ConvertFromUtf32(1)[0];
             char cS1 = char.ConvertFromUtf32(2)[0];
             char cS2 = char.ConvertFromUtf32(3)[0];

             // The prefix is padded with spaces to the number of A positions, so "ZK" with AAA
             // becomes "ZK "; a longer prefix is kept whole.
             cprefix = (cprefix == "" ? "" : cprefix).PadRight(PVString.Occurs('A', cmaska));
             string cr4 = nrok.ToString().PadLeft(4);
             string cm2 = nmesic.ToString().PadLeft(2, '0');
             // nobjrada and istredid are zero-padded to ten digits, then cut from the right to the
             // number of D or S positions: nrada 7 with DD gives "07".
             string cr2serl = nrada.ToString().PadLeft(10, '0');
             cr2serl = PVString.Right(cr2serl, PVString.Occurs('D', cmaska));
             string crserl = nstred.ToString().PadLeft(10, '0');
             crserl = PVString.Right(crserl, PVString.Occurs('S', cmaska));
             // cprofit is always empty here, so cpodprefix is one '0' per P position.
             string cpodprefix = cprofit.PadLeft(PVString.Occurs('P', cmaska), '0');

             string cmaskacouvani = cmaska;

             // The search pattern is built first, for a LIKE query on cobjed.
             cmaskacouvani = cmaskacouvani.Replace('A', cS1);
             cmaskacouvani = cmaskacouvani.Replace('P', cS3);
             cmaskacouvani = cmaskacouvani.Replace('D', cS2);

             // RRRR, RR and R are replaced in that order so a four-R group is not split. A year's
             // last two digits fill RR and its last digit fills R.
             if (PVStatic.Aplikace.Parameter.GetParameterBool("lCislovaniRok", cparamtyp))
             {
                 cmaskacouvani = cmaskacouvani.Replace("RRRR", cr4);
                 cmaskacouvani = cmaskacouvani.Replace("RR", (nrok % 100).ToString().PadLeft(2, '0'));

                 cmaskacouvani = cmaskacouvani.Replace("R", (nrok % 10).ToString());
             }
             cmaskacouvani = cmaskacouvani.Replace("MM", cm2);
             bool blcislovaniradareal = PVStatic.Aplikace.Parameter.GetParameterBool("lCislovaniRada", cparamtyp);
             // cparamtyp is always ZK here, so lObjBezRady is checked whenever lCislovaniRada is
             // set, and it can turn series numbering off.
             if (blcislovaniradareal && (cparamtyp == "ZK" || cparamtyp == "DP"))
             {
                 blcislovaniradareal = !PVStatic.Aplikace.Parameter.GetParameterBool("lObjBezRady", cparamtyp);
             }
             // A part that is not numbered separately becomes '_', the LIKE wildcard for any one
             // character, so any value in those positions matches.
             if (blcislovaniradareal)
             {

                 cmaskacouvani = PVString.StrTranSpec(cmaskacouvani, cS2, cr2serl);
             }
             else cmaskacouvani = cmaskacouvani.Replace(cS2, '_');
             // Without lCislovaniStred, each S becomes [0-9], a LIKE class matching one digit.
             if (PVStatic.Aplikace.Parameter.GetParameterBool("lCislovaniStred", cparamtyp))
             {

                 cmaskacouvani = PVString.StrTranSpec(cmaskacouvani, 'S', crserl);
             }
             else cmaskacouvani = cmaskacouvani.Replace("S", "[0-9]");

             // nlenserl counts the N positions before they become [0-9]. It is the width of the
             // running number, both when read back and when written.
             int nlenserl = PVString.Occurs('N', cmaskacouvani);
             cmaskacouvani = cmaskacouvani.Replace("N", "[0-9]");

             if (PVStatic.Aplikace.Parameter.GetParameterBool("lCislovaniPredz", cparamtyp))
             {
                 cmaskacouvani = PVString.StrTranSpec(cmaskacouvani, cS1, cprefix);
             }
             else cmaskacouvani = cmaskacouvani.Replace(cS1, '_');



             if (PVStatic.Aplikace.Parameter.GetParameterBool("lCislovaniPodp", cparamtyp))
             {
                 cmaskacouvani = PVString.StrTranSpec(cmaskacouvani, cS3, cprofit);
             }
             else cmaskacouvani = cmaskacouvani.Replace(cS3, '_');

             // MAX on text finds the highest running number only because that number is
             // zero-padded to a fixed width.
             object ob = PVStatic.Manager.ExecuteScalar("select max(" + cfieldname + ") from " + ctablename + " where " + cfieldname + " like '" + cmaskacouvani + "'");


             if (ob != null && ob != System.DBNull.Value)
             {
                 // nindex is where the N digits start in the stored number: the first N in the
                 // mask, shifted by how much the prefix and cpodprefix exceed their A and P runs.
                 // For mask AAANNNN and prefix ZK, the index is 3+3-3=3, and a stored "ZK 0007"
                 // gives 7, so the next number is 8.
                 int nindex = cmaska.IndexOf("N") + cprefix.TrimStart().Length - PVString.Occurs('A', cmaska) + cpodprefix.Length - PVString.Occurs('P', cmaska);

                 ncislo = int.Parse(ob.ToString().Substring(nindex, nlenserl)) + 1;
             }
             // When there is no match, or the stored number is 0, numbering starts at 1.
             if (ncislo < 1) ncislo = 1;


             // For the final number, each run of A, P and D collapses to one placeholder, which is
             // later replaced by the whole prefix, series or cprofit text.
             int nptaph = PVString.Occurs('A', cmaska);
             if (nptaph > 0)
             {
                 cmaska = cmaska.Replace("".PadLeft(nptaph, 'A'), cS1.ToString());
             }
             nptaph = PVString.Occurs('P', cmaska);
             if (nptaph > 0)
             {
                 cmaska = cmaska.Replace("".PadLeft(nptaph, 'P'), cS3.ToString());
             }
             nptaph = PVString.Occurs('D', cmaska);
             if (nptaph > 0)
             {
                 cmaska = cmaska.Replace("".PadLeft(nptaph, 'D'), cS2.ToString());

             }
             // Unlike the search pattern, the year groups here are filled without checking
             // lCislovaniRok.
             cmaska = cmaska.Replace("RRRR", cr4);
             cmaska = cmaska.Replace("RR", PVString.Right(cr4, 2));
             cmaska = cmaska.Replace("R", PVString.Right(cr4, 1));
             cmaska = cmaska.Replace("MM", cm2);
             cmaska = cmaska.Replace(cS2.ToString(), cr2serl);
             cmaska = cmaska.Replace("S", crserl);
             // The N run becomes ncislo zero-padded to nlenserl: 8 with NNNN gives 0008.
             cmaska = cmaska.Replace("".PadRight(nlenserl, 'N'), ncislo.ToString().PadLeft(nlenserl, '0'));
             // The prefix is inserted after the letter replacements, so any letters in it stay as
             // they are.
             cmaska = cmaska.Replace(cS1.ToString(), cprefix);
             cmaska = PVString.StrTranSpec(cmaska, cS3, cprofit);


             return cmaska;
         }
     }
}
