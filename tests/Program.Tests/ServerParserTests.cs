/*
 * Runs `EvneliaServerParser.ParserMain` on XML requests built by `Call`, against an empty database
 * that each test instance gets from `StandIn` and releases in `Dispose`. Each test seeds rows with
 * `Sql` or a seeding helper, sends requests to the OB, CI, ZK, SK and AT modules, and checks the
 * answer. The answer is checked as a raw string, as a `DataSet` read by `Data`, or as an
 * `XmlDocument` from `Xml`. Two pieces of state outlive a single request: the `ticket`, whose
 * `Login` a successful GETOSOBA replaces, and the static `EvneliaServerParser.MaxBuffer`, which
 * one test changes and restores.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using IxdaVo;
using TelroLor;
using Xunit;

namespace Program.Tests
{
    // EvneliaServerParser.ParserMain as the web service calls it, through the stand-in.
    public class ServerParserTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every fact, so each test gets its own database, and
        /// `Dispose` drops it afterwards.
        /// </summary>
        private readonly StandIn db = new StandIn();
        /// <summary>
        /// Passed to every request; GETOSOBA rewrites its `Login`, which is why the login test can
        /// watch it change from "novak" to "eva".
        /// </summary>
        private readonly EvneliaTicket ticket = EvneliaTicket.CreateTicket("novak", "heslo", "KIN");

        public void Dispose()
        {
            db.Dispose();
        }

        private void Sql(string sql)
        {
            // A return of -1 is taken as a failed statement, so a bad seed stops the test here
            // rather than at some later, unrelated assertion.
            Assert.NotEqual(-1, db.Manager.ExecuteNonQuery(sql));
        }

        /// <summary>
        /// Sends one request; params are name/value pairs, a value may be XML.
        /// </summary>
        private string Call(string modul, string function, params string[] pars)
        {
            // Parameters are read two at a time as name, value; an odd count throws on `pars[i +
            // 1]`. Values are inserted without escaping, so an XML value becomes child markup of
            // its param element. For example, ("ctablename", "objpol") gives `<param
            // name="ctablename">objpol</param>`, and with no pairs the params element is empty.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < pars.Length; i += 2)
                sb.AppendFormat("<param name=\"{0}\">{1}</param>", pars[i], pars[i + 1]);
            return Call(string.Format("<EvneliaRequest modul=\"{0}\"><function name=\"{1}\"><params>{2}</params></function></EvneliaRequest>", modul, function, sb));
        }

        private string Call(string xml)
        {
            string result;
            // A non-empty return value is the parser's error text and the payload then goes
            // unused; otherwise the payload comes in `result`. Returning whichever applies lets a
            // test compare errors and data through the same string.
            string answer = EvneliaServerParser.ParserMain(ticket, db.Manager, xml, out result);
            return answer != "" ? answer : result;
        }

        private static DataSet Data(string xml)
        {
            DataSet ds = new DataSet();
            // With no inline schema, `ReadXml` infers tables from element names, so tables are
            // looked up by the names the server used; `NewOrder`'s own output carries its schema.
            ds.ReadXml(new StringReader(xml));
            return ds;
        }

        private static XmlDocument Xml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        private object[] Column(string sql)
        {
            // The table name "x" only labels the result; only the first column of each row is
            // kept, in row order.
            return db.Manager.GetTablebySQLCommand("x", sql).Rows.Cast<DataRow>().Select(r => r[0]).ToArray();
        }

        [Fact]
        public void BadRequestsAnswerWithTheParsersTexts()
        {
            // The texts follow the order of the checks: XML that does not parse, then a wrong root
            // element, then an unknown module, then an unknown function, and finally a known
            // function called without its parameters.
            Assert.Equal("chybne xml", Call("<EvneliaRequest"));
            Assert.Equal("Chyba - spatny XmlRootNode Request", Call("<Request modul=\"OB\"/>"));
            Assert.Equal("Chyba - neznamy modul", Call("XX", "GETTABLE"));
            Assert.Equal("Neznámá funkce: modul OB funkce: NIC", Call("OB", "NIC"));
            Assert.Equal("Špatné volání funkce", Call("OB", "GETTABLE"));
        }

        [Fact]
        public void GetOsobaLogsInAndChangePasswordChangesIt()
        {
            // Eva's web contact reaches `adresa` and `kontakt` through czkratka F1, `koncodbe`
            // through F1 and odberkid O1, and `bankucet` through the address key 1.
            Sql("insert into wwwkontakt (iwwwkontaktkey,cprihljmeno,cprihlheslo,codberkid,czkratka,ckontaktid) values (1,'eva','tajne','O1','F1','K1')");
            Sql("insert into adresa (iadresakey,czkratka,cnazev) values (1,'F1','Firma s.r.o.')");
            Sql("insert into bankucet (ibankucetkey,iadresakey,cbankaucet) values (1,1,'123/0100')");
            Sql("insert into koncodbe (ikoncodbekey,czkratka,codberkid,cnazev) values (1,'F1','O1','Pobočka')");
            Sql("insert into kontakt (ikontaktkey,czkratka,ckontaktid,cprijmeni) values (1,'F1','K1','Nová')");

            // With the anonymous password, no kontakt rows come back and the ticket keeps its
            // original login.
            Assert.Equal(0, Data(Call("CI", "GETOSOBA", "cprihljmeno", "eva", "cheslo", EvneliaServerCI.PasswordAnonymous)).Tables["kontakt"].Rows.Count);
            Assert.Equal("novak", ticket.Login);
            // Petr's web contact has no czkratka, and the kontakt with his ckontaktid has an empty
            // one. Even with the right password, no kontakt rows come back.
            Sql("insert into wwwkontakt (iwwwkontaktkey,cprihljmeno,cprihlheslo,ckontaktid) values (2,'petr','jine','K1')");
            Sql("insert into kontakt (ikontaktkey,czkratka,ckontaktid,cprijmeni) values (2,'','K1','Cizí')");
            Assert.Equal(0, Data(Call("CI", "GETOSOBA", "cprihljmeno", "petr", "cheslo", "jine")).Tables["kontakt"].Rows.Count);
            DataSet osoba = Data(Call("CI", "GETOSOBA", "cprihljmeno", "eva", "cheslo", "tajne"));
            // The password column is answered with this literal, not with the stored password.
            Assert.Equal("?????", osoba.Tables["wwwkontakt"].Rows[0]["cprihlheslo"]);
            Assert.Equal("Nová", osoba.Tables["kontakt"].Rows[0]["cprijmeni"]);
            Assert.Equal("123/0100", osoba.Tables["bankucet"].Rows[0]["cbankaucet"]);
            Assert.Equal("eva", ticket.Login);

            // A wrong password still returns the web contact row, but none of the linked data.
            DataSet refused = Data(Call("CI", "GETOSOBA", "cprihljmeno", "eva", "cheslo", "spatne"));
            Assert.Equal(1, refused.Tables["wwwkontakt"].Rows.Count);
            Assert.Equal(0, refused.Tables["kontakt"].Rows.Count);

            // The old password must match; the answers are "NOT" or "OK", and afterwards only the
            // new password opens the account.
            Assert.Equal("NOT", Call("CI", "CHANGEPASSWORD", "cprihljmeno", "eva", "chesloold", "spatne", "cheslonew", "nove"));
            Assert.Equal("OK", Call("CI", "CHANGEPASSWORD", "cprihljmeno", "eva", "chesloold", "tajne", "cheslonew", "nove"));
            Assert.Equal("Nová", Data(Call("CI", "GETOSOBA", "cprihljmeno", "eva", "cheslo", "nove")).Tables["kontakt"].Rows[0]["cprijmeni"]);
        }

        [Fact]
        public void ObReadsDocumentsTablesAndScalars()
        {
            Sql("insert into objednav (iobjednavkey,cobjed,nsazba1,nsazba2) values (5,'ZK6001',21,12)");
            // Item B has the lower key but the higher nporadi, so the expected order A, B shows
            // GETDOKLAD sorts items by nporadi.
            Sql("insert into objpol (iobjpolkey,iobjednavkey,ckod,nporadi) values (1,5,'B',2)");
            Sql("insert into objpol (iobjpolkey,iobjednavkey,ckod,nporadi) values (2,5,'A',1)");
            Sql("insert into faktprij (ifaktprijkey,cdoklad) values (7,'FP1')");
            Sql("insert into fppol (ifppolkey,ifaktprijkey,cnazev,nporadi) values (1,7,'Služba',1)");

            DataSet doklad = Data(Call("OB", "GETDOKLAD", "ctablename", "objednav", "cdatasetname", "Doklad", "ikey", "5"));
            Assert.Equal(new object[] { "A", "B" }, doklad.Tables["objpol"].Rows.Cast<DataRow>().Select(r => r["ckod"]).ToArray());
            // Key 0 asks for a blank document. Its two rates come back as 21 and 12, the values of
            // the only order in the table. The decimals round-trip through `ToString` and `Parse`
            // in the cs-CZ culture that `StandIn` sets.
            DataSet novy = Data(Call("OB", "GETDOKLAD", "ctablename", "objednav", "cdatasetname", "Doklad", "ikey", "0"));
            Assert.Equal(21m, decimal.Parse(novy.Tables["objednav"].Rows[0]["nsazba1"].ToString()));
            Assert.Equal(12m, decimal.Parse(novy.Tables["objednav"].Rows[0]["nsazba2"].ToString()));
            // The same function loads fppol for a faktprij header, so the item table follows the
            // header table that is named.
            Assert.Equal("Služba", Data(Call("OB", "GETDOKLAD", "ctablename", "faktprij", "cdatasetname", "Doklad", "ikey", "7")).Tables["fppol"].Rows[0]["cnazev"]);

            Assert.Single(Data(Call("OB", "GETTABLE", "ctablename", "objpol", "cwhere", "ckod='A'")).Tables[0].Rows);
            Assert.Equal("ZK6001", Data(Call("OB", "GETHEADER", "ctablename", "objednav", "ikey", "5")).Tables[0].Rows[0]["cobjed"]);
            Assert.Equal(2, Data(Call("OB", "GETITEMS", "ctablename", "objpol", "ckey", "iobjednavkey", "ikey", "5")).Tables[0].Rows.Count);
            // A scalar is wrapped in a Scalar element. Here count(*) over order 5's two items
            // gives `<Scalar>2</Scalar>`.
            Assert.Equal("<Scalar>2</Scalar>", Call("OB", "GETEXECUTESCALAR", "ctablename", "objpol", "cfields", "count(*)", "cwhere", "iobjednavkey=5"));
            Assert.Contains("<TitleApplication>Obchod</TitleApplication>", Call("OB", "GETPARAMETERSAPPLICATION"));
            // A table with no rows is answered with "EMPTY".
            Assert.Equal("EMPTY", Call("OB", "SAVEDATATABLE", "ctablename", "objpol", "cdataTablevXml", "<objpol />"));
        }

        private void NumberingParameters()
        {
            // Each entry is "code|type", split on '|'. All four are ZK parameters that depend on
            // neither period nor user, with an empty default.
            foreach (string p in new[] { "cpredznaceniv|C", "cmaskaob|C", "lcislovanirok|L", "lcislovanipredz|L" })
                Sql(string.Format("insert into cispar (cmodul,ckod,ctyp,lucobd,luserset,cdefaultpar) values ('ZK','{0}','{1}',0,0,'')", p.Split('|')[0], p.Split('|')[1]));
            // The single ZK parameter row supplies the prefix, the mask and the two logical
            // switches, given in the .T. form.
            Sql("insert into parameter (iparameterkey,cmodul,cvalue) values (1,'ZK','<ZK><cpredznaceniv>ZK</cpredznaceniv><cmaskaob>AARNNN</cmaskaob><lcislovanirok>.T.</lcislovanirok><lcislovanipredz>.T.</lcislovanipredz></ZK>')");
        }

        /// <summary>
        /// A new order as the client fills it in the data set that GETDOKLAD gave it.
        /// </summary>
        private string NewOrder(string ckod)
        {
            // Starts from the blank document GETDOKLAD returns for key 0, so the columns and their
            // types are the server's own.
            DataSet ds = Data(Call("OB", "GETDOKLAD", "ctablename", "objednav", "cdatasetname", "Doklad", "ikey", "0"));
            DataRow head = ds.Tables["objednav"].Rows[0];
            // A new header and its item share the key -1, which is how the item points at a header
            // that has no real key yet.
            head["iobjednavkey"] = -1;
            head["todplatnost"] = new DateTime(2026, 3, 1);
            head["nkurs"] = 0m;
            // The row state is sent as the data column `DataRowState`, because `WriteXml` with
            // `WriteSchema` does not carry `DataRow.RowState`.
            head["DataRowState"] = "Added";
            DataRow item = ds.Tables["objpol"].NewRow();
            item["iobjpolkey"] = -1;
            item["iobjednavkey"] = -1;
            item["ckod"] = ckod;
            // A quantity of 2 at a unit price of 10 is what makes the saved order's ykcsuma 20.
            item["nmnozstvi"] = 2m;
            item["ykcjedn"] = 10m;
            item["lalternativa"] = false;
            item["DataRowState"] = "Added";
            ds.Tables["objpol"].Rows.Add(item);
            StringWriter sw = new StringWriter();
            // `WriteSchema` embeds the schema, so the server reads the column types back rather
            // than inferring them as strings.
            ds.WriteXml(sw, XmlWriteMode.WriteSchema);
            return sw.ToString();
        }

        [Fact]
        public void SaveDataSetNumbersNewOrdersByTheMask()
        {
            NumberingParameters();
            // Registers objpol as the item list of objednav; the test makes this row before
            // SAVEDATASET.
            Sql("insert into tabulky (ctablename,calias,cseznampolozek,cvazbaparent) values ('objednav','objednav','objpol','')");

            // SAVEDATASET answers with the number it assigned. With this mask and prefix, two
            // saves in a row produce consecutive numbers.
            Assert.Equal("ZK6001", Call("OB", "SAVEDATASET", "ctablename", "objednav", "cdataSetvXml", NewOrder("K1")));
            Assert.Equal("ZK6002", Call("OB", "SAVEDATASET", "ctablename", "objednav", "cdataSetvXml", NewOrder("K2")));

            // The server computes the total: 2 × 10 = 20.
            Assert.Equal(new object[] { 20m }, Column("select ykcsuma from objednav where cobjed='ZK6002'"));
            Assert.Equal(new object[] { "K2" }, Column("select ckod from objpol inner join objednav on objednav.iobjednavkey=objpol.iobjednavkey where cobjed='ZK6002'"));
            // Each saved order leaves one row of type 'AN' in a_objednav, so two saves give two
            // rows.
            Assert.Equal(2, Column("select ctyparchiv from a_objednav where ctyparchiv='AN'").Length);
        }

        private void OpenOrders()
        {
            string ddodan = PVDBTools_Date(DateTime.Now.AddDays(-10));
            // Creates three open orders, each with two undelivered items. Item keys are i*10+j, so
            // order 2 holds items 21 and 22, and item j has quantity j at a price of 10. Only
            // order 3 has nkurs 25.
            for (int i = 1; i <= 3; i++)
            {
                // The normalised date is spliced into the insert unquoted, so `Normalize` has to
                // return a complete SQL value; it fills both ddodan and todplatnost.
                Sql(string.Format("insert into objednav (iobjednavkey,cobjed,cpohyb,lspokojen,ddodan,nkurs,todplatnost) values ({0},'O{0}','V',0,{1},{2},{1})", i, ddodan, i == 3 ? 25 : 0));
                for (int j = 1; j <= 2; j++)
                    Sql(string.Format("insert into objpol (iobjpolkey,iobjednavkey,ckod,luspokojen,lalternativa,nmnozstvi,nmnozdodan,ykcjedn) values ({0},{1},'K{0}',0,0,{2},0,10)", i * 10 + j, i, j));
            }
        }

        private static string PVDBTools_Date(DateTime d)
        {
            return TelroLor.Utility.PVDBToolsforData.Normalize(d);
        }

        [Fact]
        public void ZkPagesOpenItemsAndDeletesItems()
        {
            OpenOrders();
            string special = "<ObjednavkySpecial><cwantpage>{0}</cwantpage></ObjednavkySpecial>";

            XmlDocument first = new XmlDocument();
            // Six items at 4 per page give two pages. Three orders would fit on one page, so the
            // pages count items, not orders.
            first.LoadXml(Call("ZK", "GETDATATABLEOBJEDNAVKYPAGE", "cwhereobjednavky", "", "nitemonpage", "4", "cspecialsetvxml", string.Format(special, "FIRSTPAGE")));
            Assert.Equal("2", first.SelectSingleNode("ObjednavkyPage/MaxPage").InnerText);
            Assert.Equal("1", first.SelectSingleNode("ObjednavkyPage/ActualPage").InnerText);
            string last = Call("ZK", "GETDATATABLEOBJEDNAVKYPAGE", "cwhereobjednavky", "", "nitemonpage", "4", "cspecialsetvxml", string.Format(special, "LASTPAGE"));
            Assert.Contains("<ActualPage>2</ActualPage>", last);
            // K32 is the last item of the last order, so it lands on the last page.
            Assert.Contains("K32", last);
            Assert.Contains("<ActualPage>2</ActualPage>", Call("ZK", "GETDATATABLEOBJEDNAVKYPAGE", "cwhereobjednavky", "", "nitemonpage", "4", "cspecialsetvxml", string.Format(special, "2")));

            // The key list may have spaces after commas. The answer lists the keys of the orders
            // whose items were deleted, here orders 1 and 3.
            Assert.Equal("1,3", Call("ZK", "DELETEITEMSOBJPOL", "clistobjpolkeys", "11, 31"));
            Assert.Equal(new object[] { 12, 21, 22, 32 }, Column("select iobjpolkey from objpol order by iobjpolkey"));
            // Order 1 is re-totalled from its remaining item 12: 2 × 10 = 20.
            Assert.Equal(new object[] { 20m }, Column("select ykcsuma from objednav where iobjednavkey=1"));
            // Order 3, the one with nkurs 25, ends up with a null ykcsuma even though item 32
            // remains.
            Assert.Equal(new object[] { DBNull.Value }, Column("select ykcsuma from objednav where iobjednavkey=3"));
        }

        private static byte[] Png(int width, int height)
        {
            using (Bitmap bmp = new Bitmap(width, height))
            using (MemoryStream ms = new MemoryStream())
            {
                // Random colours from a fixed seed give the same image on every run. Noise hardly
                // compresses, so a 400×200 PNG stays far above the 100000-byte `MaxBuffer` the
                // thumbnail test sets.
                Random noise = new Random(1);
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        bmp.SetPixel(x, y, Color.FromArgb(noise.Next(256), noise.Next(256), noise.Next(256)));
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }

        private void StockCards()
        {
            // Card A1 is priced at 100 net and 121 gross and has ldarky set; B2 is 50 and 60.5; C3
            // has zero prices.
            Sql("insert into sklkarta (isklkartakey,ctyp,ckod,cnazev,cmjednid,ycenaprod,ykcproddph,ldarky) values (1,'S','A1','Jablka','kg',100,121,1)");
            Sql("insert into sklkarta (isklkartakey,ctyp,ckod,cnazev,cmjednid,ycenaprod,ykcproddph,ldarky) values (2,'S','B2','Hrušky','kg',50,60.5,0)");
            Sql("insert into sklkarta (isklkartakey,ctyp,ckod,cnazev,cmjednid,ycenaprod,ykcproddph,ldarky) values (3,'S','C3','Švestky','kg',0,0,0)");
            Sql("insert into sklsort (csklsortid,cnazev) values ('OV','Ovoce')");
            // Hangs the OV sort under ROOT, which is what GETDATATABLESTROMECEK returns below.
            Sql("insert into sklnmsort (cnadsortid,cpodsortid) values ('ROOT','OV')");
            // Links card 1 to child B2. This is how GETDATATABLEDARKY for 'A1' returns Hrušky.
            Sql("insert into sklmatka (isklkartakey,ckoddite,ctyp,nmnozstvi) values (1,'B2','S',2)");
        }

        [Fact]
        public void SkServesCardsPagesTreeGiftsAndPrices()
        {
            StockCards();
            string cenotvorba = "<cenotvorba />";
            // Under cs-CZ the decimal prints with a comma, so splitting on ',' keeps only its
            // whole part, "121".
            Assert.Equal("121", Data(Call("SK", "GETDATA1SKLKARTABYKOD", "ckod", "A1", "ctyp", "S")).Tables[0].Rows[0]["ycenasdph"].ToString().Split(',')[0]);
            // A code that exists with the wrong type is answered with an empty string.
            Assert.Equal("", Call("SK", "GETDATA1SKLKARTABYKOD", "ckod", "A1", "ctyp", "X"));

            XmlDocument page = new XmlDocument();
            page.LoadXml(Call("SK", "GETDATATABLESKLKARTAPAGE", "cwheresklkarta", "ycenaprod>0", "nitemonpage", "1", "cspecialsetvxml",
                "<SklkartaSpecial><cwantpage>LASTPAGE</cwantpage><lgraphics>false</lgraphics></SklkartaSpecial>", "cenotvorbavxml", cenotvorba));
            // The filter keeps A1 and B2, and one per page gives two pages. The last page holds
            // Jablka, so Hrušky sorts first.
            Assert.Equal("2", page.SelectSingleNode("SklkartaPage/MaxPage").InnerText);
            DataSet karty = Data(page.SelectSingleNode("SklkartaPage/Sklkarta").InnerXml);
            Assert.Equal("Jablka", karty.Tables[0].Rows[0]["cnazev"]);
            Assert.Equal(100m, decimal.Parse(karty.Tables[0].Rows[0]["ycenabezdph"].ToString()));

            // Even with no filter the list holds only Hrušky and Jablka, in that order. Švestky,
            // whose prices are zero, is not in it.
            Assert.Equal(new object[] { "Hrušky", "Jablka" }, Data(((XmlElement)Xml(Call("SK", "GETDATATABLESKLKARTAPAGE", "cwheresklkarta", "", "nitemonpage", "10", "cspecialsetvxml",
                "<SklkartaSpecial><lgraphics>false</lgraphics></SklkartaSpecial>", "cenotvorbavxml", cenotvorba)).SelectSingleNode("SklkartaPage/Sklkarta")).InnerXml).Tables[0].Rows.Cast<DataRow>().Select(r => r["cnazev"]).ToArray());

            Assert.Equal("Ovoce", Data(Call("SK", "GETDATATABLESTROMECEK")).Tables[0].Rows[0]["cnazev"]);
            // The card code is passed already quoted for SQL.
            Assert.Equal("Hrušky", Data(Call("SK", "GETDATATABLEDARKY", "cwheresklkarta", "'A1'")).Tables[0].Rows[0]["cnazev"]);

            // With an empty pricing element, the price answered is the card's net ycenaprod,
            // whether the card is found by code and type or by key.
            Assert.Equal(50m, decimal.Parse(Call("SK", "GETPRODEJNICENA", "cenotvorbavxml", cenotvorba, "ckod", "B2", "ctyp", "S")));
            Assert.Equal(100m, decimal.Parse(Call("SK", "GETPRODEJNICENA", "cenotvorbavxml", cenotvorba, "isklkartakey", "1")));
            DataSet byXml = Data(Call("SK", "GETPRODEJNICENYBYXML", "cenotvorbavxml", cenotvorba, "ctypkodvxml",
                "<karty><karta><ctyp>S</ctyp><ckod>A1</ckod></karta><karta><ctyp>S</ctyp><ckod>B2</ckod></karta></karty>"));
            Assert.Equal(2, byXml.Tables[0].Rows.Count);
            DataSet byKeys = Data(Call("SK", "GETPRODEJNICENYBYKEYS", "cenotvorbavxml", cenotvorba, "csklkartakeys", "2,3"));
            // The gross prices come back in the order of the keys given: 60.5 for card 2 and 0 for
            // card 3.
            Assert.Equal(new[] { 60.5m, 0m }, byKeys.Tables[0].Rows.Cast<DataRow>().Select(r => decimal.Parse(r["ycenasdph"].ToString())).ToArray());
        }

        [Fact]
        public void SkCardWithLargePictureSendsItsThumbnail()
        {
            StockCards();
            // The attachment travels as hex: `BitConverter` writes "AB-CD" and the dashes are
            // removed.
            Assert.Equal("True", Call("AT", "SAVENEWATTACHMENTTOSQL", "calias", "sklkarta", "ialiaskey", "1", "cfilename", "foto.png", "coznaceni", "Foto",
                "gattachment", BitConverter.ToString(Png(400, 200)).Replace("-", "")));
            int maxbuffer = EvneliaServerParser.MaxBuffer;
            // `MaxBuffer` is static, so it is saved, changed and restored in `finally` to keep
            // later tests from seeing the smaller limit.
            EvneliaServerParser.MaxBuffer = 100000;
            try
            {
                DataSet karta = Data(Call("SK", "GETDATA1SKLKARTA", "isklkartakey", "1", "cspecialsetvxml", "", "cenotvorbavxml", ""));
                // The 400×200 picture comes back as a 100×50 thumbnail, with its 2:1 shape kept.
                using (Image thumb = Image.FromStream(new MemoryStream((byte[])karta.Tables[0].Rows[0]["gattachment"])))
                    Assert.Equal(new[] { 100, 50 }, new[] { thumb.Width, thumb.Height });
                Assert.Equal(121m, decimal.Parse(karta.Tables[0].Rows[0]["ycenasdph"].ToString()));
                Sql("insert into sklkarta (isklkartakey,ctyp,ckod,cnazev,cmjednid,ycenaprod,ykcproddph,ldarky) values (4,'S','D4','Ananas','kg',0,0,0)");
                // With card 4 added, which has no attachment, the unfiltered list still answers
                // "1:1".
                Assert.Equal("1:1", Xml(Call("SK", "GETDATATABLESKLKARTAPAGE", "cwheresklkarta", "", "nitemonpage", "10", "cspecialsetvxml", "", "cenotvorbavxml", ""))
                    .SelectSingleNode("SklkartaPage/ListAttachment").InnerText);
            }
            finally
            {
                EvneliaServerParser.MaxBuffer = maxbuffer;
            }
        }

        [Fact]
        public void AtCountsListsReadsSavesAndUpdatesAttachments()
        {
            byte[] first = { 1, 2, 3 };
            // Hex "010203" is stored as the bytes 1, 2, 3, which `GetAttachment` returns at the
            // end.
            Assert.Equal("True", Call("AT", "SAVENEWATTACHMENTTOSQL", "calias", "kontakt", "ialiaskey", "5", "cfilename", "smlouva.pdf", "coznaceni", "Smlouva 2026", "gattachment", "010203"));
            Assert.Equal("True", Call("AT", "SAVENEWATTACHMENTTOSQL", "calias", "kontakt", "ialiaskey", "5", "cfilename", "foto.jpg", "coznaceni", "Foto", "gattachment", "FF"));

            Assert.Equal("2", Call("AT", "GETCOUNTATTACHMENTS", "calias", "kontakt", "ialiaskey", "5"));
            // Attachment keys come back comma-separated, in the order they were saved.
            Assert.Equal("1,2", Call("AT", "GETATTACHMENTLISTKEY", "calias", "kontakt", "ialiaskey", "5"));
            // The coznaceni parameter is stored in cnazev, and nporadi follows the order of
            // saving.
            Assert.Equal(new object[] { "Smlouva 2026", "Foto" }, Column("select cnazev from attachment order by nporadi"));
            Assert.Equal("<Picture>010203</Picture>", Call("AT", "GETATTACHMENTFROMSQL", "calias", "kontakt", "ialiaskey", "5", "iattachmentkey", "1"));
            Assert.Equal("True", Call("AT", "UPDATEATTACHMENTINSQL", "calias", "kontakt", "ialiaskey", "5", "iattachmentkey", "2", "gattachment", "0A0B"));
            Assert.Equal("<Picture>0A0B</Picture>", Call("AT", "GETATTACHMENTFROMSQL", "calias", "kontakt", "ialiaskey", "5", "iattachmentkey", "2"));
            // Updating attachment 2 leaves attachment 1 untouched.
            Assert.Equal(first, db.Manager.GetAttachment("kontakt", 5, 1));
        }
    }
}
