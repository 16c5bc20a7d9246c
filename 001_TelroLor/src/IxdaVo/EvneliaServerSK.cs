/*
 * Builds the XML strings the web shop side receives for stock cards: the sort tree, gift sets, a
 * paged card list and a single card. Each method runs a query through PVStatic.Manager or a
 * PVDBTableManager. Where prices are shown, EvneliaCenotvorba.GetProdejniCena fills the price
 * columns. Each method then writes a DataTable with its schema, so the receiver can rebuild typed
 * columns. Output is kept near EvneliaServerParser.MaxBuffer: the paged list drops images, and the
 * single card first shrinks its image and then drops it.
 */
using System;
using System.Linq;

using System.Configuration;
using System.Xml;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using TelroLor;
using TelroLor.Utility;
using System.Data;
using EvneliaCenotvorba;

namespace IxdaVo
{
     /// <summary>
     /// Has only static members besides an empty constructor, so the static attachment fields are
     /// shared by every caller.
     /// </summary>
     public class EvneliaServerSK
     {
         public EvneliaServerSK()
         {
         }


         /// <summary>
         /// Webová obchodnice stromecek pro stránky
         /// </summary>
         public static string GetDataTableStromecek()
         {

             // The left join keeps every sklnmsort link, even when its cpodsortid has no sklsort
             // row; cnazev is then null. Ordering by cnadsortid keeps the children of each parent
             // together.
             DataTable dt = PVStatic.Manager.GetTablebySQLCommand("stromecek", @" select cnadsortid,cpodsortid,sklsort.cnazev from sklnmsort
                    left join sklsort on sklsort.csklsortid=sklnmsort.cpodsortid order by sklnmsort.cnadsortid");
             StringWriter sw = new StringWriter();
             // WriteSchema embeds the column types with the rows, so the string can be read back
             // into a DataTable with the same columns.
             dt.WriteXml(sw, XmlWriteMode.WriteSchema);
             return sw.ToString();

         }

         /// <summary>
         /// Webová obchodnice - darky
         /// </summary>
         public static string GetDataTableDarky(string cwheresklkarta)
         {
             // seznam kódů 'A1','B2' jde do dotazu jako parametry @ckod0, @ckod1, ...
             string[] ckody = cwheresklkarta.Split(',');
             // The placeholder list comes from the same split, so there is one @ckodN per element:
             // "'A1', 'B2'" gives "in (@ckod0,@ckod1)". The price columns are the constant 1 and
             // nsleva is 0. Only main cards with ctyp 'S' and ldarky=1 match.
             System.Data.SqlClient.SqlCommand cmd = PVStatic.Manager.SqlCommand(@" 
                select sklmain.ckod as ckodmain,sklmain.ctyp as ctypmain,
                s.ckod,s.ctyp,s.cnazev,s.cmjednid,sklmatka.nmnozstvi,
                cast(1 as money) as ycenabezdph, 
                cast(1 as money) as ycenabezdphpuv, 
                s.ntypdphid, 
                cast(1 as money) as ycenasdph, 
                cast(1 as money) as ycenasdphpuv, 
                cast(0 as numeric(5,2)) as nsleva             
                from sklmatka
		            inner join sklkarta as sklmain on sklmain.isklkartakey=sklmatka.isklkartakey
		            inner join sklkarta as s on sklmatka.ckoddite = s.ckod and sklmatka.ctyp = s.ctyp
		            where sklmain.ckod in (" + string.Join(",", ckody.Select((c, i) => "@ckod" + i)) + @") and sklmain.ctyp='S'
                      and sklmain.ldarky=1
                    ");
             // An empty input still gives one parameter with an empty value, because Split returns
             // one empty element.
             for (int i = 0; i < ckody.Length; i++)
             {
                 string ckod = ckody[i].Trim();
                 // A value wrapped in single quotes loses them and has doubled quotes undone:
                 // "'A''B'" becomes A'B. A lone quote is kept as it is.
                 if (ckod.Length > 1 && ckod[0] == '\'' && ckod[ckod.Length - 1] == '\'') ckod = ckod.Substring(1, ckod.Length - 2).Replace("''", "'");
                 cmd.Parameters.AddWithValue("@ckod" + i, ckod);
             }
             DataTable dt = PVStatic.Manager.GetTablebySQLCommand("darky", cmd);
             StringWriter sw = new StringWriter();
             dt.WriteXml(sw, XmlWriteMode.WriteSchema);
             return sw.ToString();
         }

         /// <summary>
         /// Gives the same two columns as AttachmentFieldsPicture, with an empty image and key 0.
         /// The paged table therefore has the same columns whether or not graphics are requested.
         /// </summary>
         public static string AttachmentFieldsEmpty = ",cast('' as image) as gattachment,cast(0 as int) as iattachmentkey";
         /// <summary>
         /// This initializer runs once, when the class is first used, so PVStatic.Manager must be
         /// ready by then. Both subqueries read the attachment stored under calias 'sklkarta' for
         /// the card's isklkartakey.
         /// </summary>
         public static string AttachmentFieldsPicture = @",(select top 1 gattachment from " + PVStatic.Manager.DatabaseDocsandAttachment + @" as a where a.ialiaskey=sklkarta.isklkartakey and a.calias='sklkarta') as gattachment,(select top 1 iattachmentkey from " + PVStatic.Manager.DatabaseDocsandAttachment + @" as a where a.ialiaskey=sklkarta.isklkartakey and a.calias='sklkarta') as iattachmentkey";
         /// <summary>
         /// These sizes are passed to PVDBAttachments.ImageThumbnail when a single card's image
         /// must be shrunk.
         /// </summary>
         public static int PictureThumbnailWidth = 100;
         public static int PictureThumbnailHeight = 100;
         /// <summary>
         /// Paging webové obchodnice
         /// </summary>
         public static string GetDataTableSklkartaPage(string cwheresklkarta, string cspecialsetxml, int nitemonpage,
             string cenotvorbavxml)
         {
            string cattachment = "";
             // A null settings string is treated as empty, so no XML is loaded and the defaults
             // apply: first page, graphics on.
             if (cspecialsetxml == null)
                 cspecialsetxml = "";

             XmlDocument xmld = new XmlDocument();
             if (cspecialsetxml != "")
                 xmld.LoadXml(cspecialsetxml);
             XmlNode xml;

             string cwantpage = "FIRSTPAGE";
             bool lgraphics = true;


             xml = xmld.SelectSingleNode("SklkartaSpecial/cwantpage");
             if (xml != null)
             {
                 // Accepted values are FIRSTPAGE, LASTPAGE or a page number as text; any other
                 // text makes int.Parse throw below.
                 cwantpage = xml.InnerText;
             }
             xml = xmld.SelectSingleNode("SklkartaSpecial/lgraphics");
             if (xml != null)
             {
                 // bool.Parse accepts only true or false (case ignored); other text throws.
                 lgraphics = bool.Parse(xml.InnerText);
             }


             string cattachmentsql = lgraphics ? AttachmentFieldsPicture : AttachmentFieldsEmpty;


             PVDBTableManager tablemanager = new PVDBTableManager();
             tablemanager.TypeofTablePaging = TypeofTablePaging.Paging;
             // Price, quantity, discount and date columns start as typed casts so GetProdejniCena
             // has columns to fill. The attachment fragment is appended last.
             tablemanager.AddPagingTable("sklkarta", "sklkarta", "isklkartakey,cast(0 as int) as nindex,cast(0 as numeric(12,3)) as nmnozstvi,ctyp,ckod,czakazid,cnazev,ctechnicky,cobchodne,cmjednid,ntypdphid,cast('' as DateTime) as todcena,cnazev as ckarta,cast(0 as numeric(6,2)) as nsleva,cast(0 as money) as ycenabezdphpuv,cast(0 as money) as ycenasdphpuv,csklsortid,csklsort2id,csklsort3id,ccarovykod,cast(0 as money) as ycenabezdph,cast(0 as money) as ycenasdph,cast(null as char(3)) as ckurskodid" + cattachmentsql, "");

             tablemanager.Order.SetOrder("cnazev", "isklkartakey", false);
             tablemanager.RowsOnPage = nitemonpage;
             // System filters are cleared first, then the configured FilterSklkarta and the
             // caller's where clause are added in that order.
             tablemanager.Filter.RemoveFilter(TypeofFilter.SystemFilter);
             string cfiltersklkarta = ConfigurationSettings.AppSettings["FilterSklkarta"];
             if (cfiltersklkarta != "")
             {
                 tablemanager.Filter.AddFilter(cfiltersklkarta, TypeofFilter.SystemFilter);
             }
             if (cwheresklkarta != null && cwheresklkarta != "")
             {
                 tablemanager.Filter.AddFilter(cwheresklkarta, TypeofFilter.SystemFilter);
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
                     // A negative page number gives an empty card list, while MinPage, MaxPage and
                     // ActualPage are still reported.
                     if (nactualpage < 0)
                     {
                         tablemanager.DataTable("sklkarta").Rows.Clear();
                         break;
                     }
                     tablemanager.GetPage(nactualpage, SortOrder.Ascending);
                     break;
             }


             DataTable dttablesklkarta=tablemanager.DataTable("sklkarta");

            // Fills the price columns of the page rows from cenotvorbavxml. It must run before the
            // zero-price check, which reads ycena from this table.
            EvneliaCenotvorba.EvneliaCenotvorba.GetProdejniCena(dttablesklkarta, cenotvorbavxml);


             // zero prices are shown only when ShowNullPrice is true, else their rows are left out
             if (ConfigurationSettings.AppSettings["ShowNullPrice"]?.ToLower() != "true")
             {
                 // A missing ShowNullPrice setting gives null through ?., which is not "true", so
                 // zero-price rows are removed by default.
                 for (int ni = 0; ni < dttablesklkarta.Rows.Count; ni++)
                 {
                     if (decimal.Parse(dttablesklkarta.Rows[ni]["ycena"].ToString()) == decimal.Zero) dttablesklkarta.Rows[ni].Delete();
                 }
             }

             StringWriter swinfo = new StringWriter();
             DataTable dtinfotable=tablemanager.GetInfoTable("sklkarta").DataTable;
             dtinfotable.WriteXml(swinfo, XmlWriteMode.WriteSchema);

             //kontrbola, jestli se nepovedlo delší protože kvůli obrázkům
             int nlength = swinfo.ToString().Length;
             // When the info table's XML is longer than MaxBuffer, images are cleared row by row
             // until the size estimate is less than 10000 characters over MaxBuffer.
             if (nlength> EvneliaServerParser.MaxBuffer) //ato by se to tazko vešlo bez image do bufferu
             {
                 for (int ni = 0; ni < dtinfotable.Rows.Count; ni++)
                 {
                    DataRow dr = dtinfotable.Rows[ni];
                    if (dr.RowState != DataRowState.Deleted && dr["gattachment"] != System.DBNull.Value)
                    {
                        // The estimate subtracts the raw byte count. WriteXml writes byte[] as
                        // base64, about four characters per three bytes, so the real saving is
                        // larger than the amount counted.
                        nlength -= ((byte[])dr["gattachment"]).Length;
                        dr["gattachment"] = System.DBNull.Value;
                        // Each cleared image is listed as isklkartakey:iattachmentkey, for example
                        // "12:40,15:41", and sent as ListAttachment. The receiver can then tell
                        // which cards lost their picture and which attachment holds it.
                        cattachment += (cattachment.Length == 0 ? "" : ",") + dr["isklkartakey"]?.ToString() + ":" + dr["iattachmentkey"].ToString();

                        // Example: the XML is 50000 over MaxBuffer and each image is 30000 bytes.
                        // After one image the excess is 20000, not below 10000, so the loop goes
                        // on; after the second it is -10000 and the loop stops.
                        if ((nlength - 10000) < EvneliaServerParser.MaxBuffer)
                        {
                            break;
                        }

                    }
                 }
                // The XML is rebuilt only when images were cleared; otherwise the first
                // serialisation is sent.
                swinfo = new StringWriter();
                dtinfotable.WriteXml(swinfo,  System.Data.XmlWriteMode.WriteSchema);


             }


            StringWriter sw = new StringWriter();
            XmlWriter xwr = EvneliaServerParser.CreateXmlWriter(sw);
            // The result is SklkartaPage with MinPage, MaxPage, ActualPage, ListAttachment and a
            // Sklkarta element that holds the table XML. WriteRaw inserts that XML unescaped, so
            // it nests as elements, not text.
            xwr.WriteStartElement("SklkartaPage");
            xwr.WriteElementString("MinPage", tablemanager.MinPage.ToString());
            xwr.WriteElementString("MaxPage", tablemanager.MaxPage.ToString());
            xwr.WriteElementString("ActualPage", tablemanager.ActualPage.ToString());
            xwr.WriteElementString("ListAttachment", cattachment);
            xwr.WriteStartElement("Sklkarta");
            xwr.WriteRaw(swinfo.ToString());
            xwr.WriteEndElement();
            xwr.WriteEndElement();
            xwr.Flush();
            sw.Flush();

            return sw.ToString();
         }



         /// <summary>
         /// Zpřístupnění položky skladové karty v objednávkách a webové obchodnici
         /// </summary>
         public static string GetData1SklkartabyKod(string ckod, string ctyp, string cspecialsetxml)
         {
             // Only ctyp O or S with a code of at most 15 characters is queried; anything else
             // returns an empty string, not an empty table. Single quotes in ckod are doubled
             // before it goes into the SQL literal.
             if (ctyp != "O" && ctyp != "S") return "";
             if (ckod.Length > 15) return "";
             // Quantity is fixed at 1. ycenaprod fills both the current and the original net
             // price, and ykcproddph fills both gross price columns.
             DataTable dt = PVStatic.Manager.GetTablebySQLCommand("karta", "select 1 as nmnozstvi,ycenaprod as ycenabezdphpuv,ykcproddph as ycenasdphpuv,ycenaprod as ycenabezdph,ykcproddph as ycenasdph,cnazev,cmjednid,ntypdphid,ckod,ctyp from sklkarta where ckod='" + ckod.Replace("'", "''") + "' and ctyp='" + ctyp + "'");
             StringWriter sw = new StringWriter();
             dt.WriteXml(sw, XmlWriteMode.WriteSchema);
             sw.Flush();
             return sw.ToString();
         }



         /// <summary>
         /// Webová obchodnice
         /// </summary>
         public static string GetData1Sklkarta(int isklkartakey, string cspecialsetxml, string cenotvorbavxml)
         {
            // Loads the one row with all card columns, zero price placeholders and the first
            // attachment, then prices it the same way as the list.
            DataTable dt =PVStatic.Manager.GetTableRowByID("sklkarta","sklkarta", isklkartakey, "*,cast(0 as numeric(12,3)) as nmnozstvi,\r\n                        cast(0 as money) as ycenabezdphpuv,cast(0 as money) as ycenasdphpuv,\r\n                                    cast(0 as money) as ycenabezdph,\r\n                                    cast(0 as money) as ycenasdph"+ AttachmentFieldsPicture);
            EvneliaCenotvorba.EvneliaCenotvorba.GetProdejniCena(dt, cenotvorbavxml);
            StringWriter swtest = new StringWriter();
            dt.WriteXml(swtest, XmlWriteMode.WriteSchema);
            if (dt.Rows.Count > 0 && swtest.ToString().Length> EvneliaServerParser.MaxBuffer) //zde dat jen thumbnail, to pokud nemam zadany
            {
                    // The stored image is decoded and shrunk to PictureThumbnailWidth by
                    // PictureThumbnailHeight. It is written back as bytes through ImageConverter,
                    // and the XML is rebuilt so it can be measured again.
                    byte[] bt = (byte[])dt.Rows[0]["gattachment"];
                    MemoryStream ms = new MemoryStream(bt);
                    Image imgv = Image.FromStream(ms);

                    Image imgv1 = TelroLor.PVDBAttachments.ImageThumbnail(imgv, PictureThumbnailWidth, PictureThumbnailHeight);
                    dt.Rows[0]["gattachment"] = new ImageConverter().ConvertTo(imgv1, typeof(byte[]));
                    swtest = new StringWriter();
                    dt.WriteXml(swtest, XmlWriteMode.WriteSchema);
            }
            /// Testovaci pojistka, kdybych neco zmekl, tak se stejnym zdůvodněním vyřadit image a musí to pustit   
            if (swtest.ToString().Length > EvneliaServerParser.MaxBuffer)
            {
                dt.Rows[0]["gattachment"] = DBNull.Value;
                swtest = new StringWriter();
                dt.WriteXml(swtest, XmlWriteMode.WriteSchema);
            }
            swtest.Flush();

             return swtest.ToString();
         }

     }
}
