/*
 * Tests `PVSupportWCF` login tokens, the user check, licence state and XML conversion of table
 * rows, and the `PVApplication` parameter service, report path and module rights, each against a
 * fresh `StandIn` database. Tests seed tables through `Sql` and then call the static members or
 * `PVStatic.Aplikace` directly. The parameter test relies on a `PVDBApplicationParameterService`
 * instance keeping the values it has already read.
 */
using System;
using System.Data;
using System.Text;
using PVKernel;
using SelvaZa;
using TelroLor;
using Xunit;

namespace Program.Tests
{
    // PVSupportWCF's login, user check and licence state, and PVApplication's parameters and
    // rights, through the stand-in.
    public class SupportTests : IDisposable
    {
        /// <summary>
        /// A new instance is built for every fact, so each test gets an empty database, and the
        /// culture that `StandIn` sets is restored for it.
        /// </summary>
        private readonly StandIn db = new StandIn();
        /// <summary>
        /// The device description that `Login` receives with every call.
        /// </summary>
        private const string Set = "<Set><AndroidIDF>TAB-1</AndroidIDF><AndroidVersion>2.1</AndroidVersion></Set>";

        public void Dispose()
        {
            db.Dispose();
        }

        private void Sql(string sql)
        {
            Assert.NotEqual(-1, db.Manager.ExecuteNonQuery(sql));
        }

        [Fact]
        public void LoginGivesATokenThatChecksAndTheLicenceStaysUnpaid()
        {
            Sql("insert into uzivatel (iuzivatelid,clogin) values (7,'novak')");

            // A login with no uzivatel row is refused with `ERROR_SQLUSER`.
            Assert.Equal(PVSupportWCF.ERROR_SQLUSER, PVSupportWCF.Login("nikdo", "heslo", Set, "ZK"));
            string token = PVSupportWCF.Login("novak", "heslo", Set, "ZK");
            // The token begins with "OK(" and the user id, here 7.
            Assert.StartsWith("OK(7)", token);

            int user;
            Assert.True(PVSupportWCF.CheckUser(db.Manager, token, out user, "ZK"));
            Assert.Equal(7, user);
            // The token was issued for ZK, so checking it for SK fails, as does a token with the
            // same prefix and a different tail.
            Assert.False(PVSupportWCF.CheckUser(db.Manager, token, out user, "SK"));
            Assert.False(PVSupportWCF.CheckUser(db.Manager, "OK(7)jiny", out user, "ZK"));

            // A second login for another module makes two uses, which against zero paid licences
            // reports OVER.
            PVSupportWCF.Login("novak", "heslo", Set, "SK");
            string licence = PVSupportWCF.Licence(token, db.Manager, "ZK", "Objednávky");
            Assert.Contains("<Paid>0</Paid>", licence);
            Assert.Contains("<Used>2</Used>", licence);
            Assert.Contains("<Short>OVER</Short>", licence);
            // A token not in the "OK(id)" form is answered with `ERROR_UNKNOWNUSER`.
            Assert.Equal(PVSupportWCF.ERROR_UNKNOWNUSER, PVSupportWCF.Licence("OK-x", db.Manager, "ZK", "Objednávky"));
        }

        [Fact]
        public void TableRowsGoToXmlAndBack()
        {
            DataTable dt = new DataTable("radek");
            dt.Columns.Add("cnazev", typeof(string));
            dt.Columns.Add("ycena", typeof(decimal));
            dt.Columns.Add("lplatce", typeof(bool));
            dt.Columns.Add("ddatum", typeof(DateTime));
            dt.Rows.Add("Jablka & hrušky", 1234.5m, true, new DateTime(2026, 1, 2));

            string xml = PVSupportWCF.GenerateDataTableRowsToXml(dt, "Radky", "Radek");
            Assert.Contains("<cnazev>Jablka &amp; hrušky</cnazev>", xml);
            // Under cs-CZ the decimal is written with a dot for thousands and a comma before two
            // decimals, the bool as "Ano", and the date as dd.MM.yyyy, while "&" is escaped.
            Assert.Matches("<ycena>1.234,50</ycena>", xml);
            Assert.Contains("<lplatce>Ano</lplatce>", xml);
            Assert.Contains("<ddatum>02.01.2026</ddatum>", xml);
            dt.Rows.Add("Švestky", 2m, false, new DateTime(2026, 1, 3));
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(PVSupportWCF.GenerateEnumerableToXml(dt.DefaultView, dt, "Radky", "Radek", 0), "<Radek>").Count);

            DataTable back = dt.Clone();
            // The reader still accepts a dot decimal, "true", and a day-first date without leading
            // zeros, giving back the original values.
            PVSupportWCF.ZpracujXml(back, "Radek", "<Radek><cnazev>Jablka &amp; hrušky</cnazev><ycena>1234.5</ycena><lplatce>true</lplatce><ddatum>2.1.2026</ddatum></Radek>");
            Assert.Equal(new object[] { "Jablka & hrušky", 1234.5m, true, new DateTime(2026, 1, 2) }, back.Rows[0].ItemArray);
            // Only this thread's culture changes; the next test's `StandIn` sets cs-CZ again.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            // Each Radek under the Radky root becomes a new row, so this one is row 1.
            PVSupportWCF.ZpracujXmlNodes(back, "Radky", "<Radky><Radek><ycena>12.5</ycena></Radek></Radky>");
            Assert.Equal(12.5m, back.Rows[1]["ycena"]);

            // A table with no rows gives `ERROR_EMPTYANSWER` from both writers.
            Assert.Equal(PVSupportWCF.ERROR_EMPTYANSWER, PVSupportWCF.GenerateDataTableRowToXml(back.Clone(), "Radek"));
            Assert.Equal(PVSupportWCF.ERROR_EMPTYANSWER, PVSupportWCF.GenerateDataTableRowsToXml(back.Clone(), "", "Radek"));
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(PVSupportWCF.GenerateDataTableRowToXml(back, "Radek"), "<Radek>").Count);
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(PVSupportWCF.GenerateDataTableRowsToXml(back, "", "Radek"), "<Radek>").Count);
        }

        [Fact]
        public void ParametersComeFromTheirSubsetsAndStayCached()
        {
            Sql("insert into ucobd (iucobdkey,ddatumod,ddatumdo) values (3,'1.1.2000','31.12.2099')");
            // cmaskaob depends on period and user and defaults to NNNN; the other two codes are
            // global.
            Sql("insert into cispar (cmodul,ckod,ctyp,lucobd,luserset,cdefaultpar) values ('ZK','cmaskaob','C',1,1,'NNNN')");
            Sql("insert into cispar (cmodul,ckod,ctyp,lucobd,luserset,cdefaultpar) values ('ZK','lcislovanirok','L',0,0,'.F.')");
            Sql("insert into cispar (cmodul,ckod,ctyp,lucobd,luserset,cdefaultpar) values ('ZK','npocet','N',0,0,'')");
            // Row 1 is stored for user 9999 and period 3 (which spans the current date); row 2 has
            // neither user nor period.
            Sql("insert into parameter (iparameterkey,iuzivatelid,iucobdkey,cmodul,cvalue) values (1,9999,3,'ZK','<ZK><cmaskaob>RRNNN</cmaskaob></ZK>')");
            Sql("insert into parameter (iparameterkey,iuzivatelid,iucobdkey,cmodul,cvalue) values (2,NULL,NULL,'ZK','<ZK><lcislovanirok>.T.</lcislovanirok><npocet>12</npocet></ZK>')");
            PVDBApplicationParameterService parameter = new PVDBApplicationParameterService();

            // Names match whatever their case; ".T." reads as true, "12" as an int, and an unknown
            // code gives null.
            Assert.Equal("RRNNN", parameter.GetParameterString("cMaskaOb", "ZK"));
            Assert.True(parameter.GetParameterBool("lCislovaniRok", "ZK"));
            Assert.Equal(12, parameter.GetParameterInt("nPocet", "ZK"));
            Assert.Null(parameter.GetParameterString("neznamy", "ZK"));

            Sql("update parameter set cvalue='<ZK><cmaskaob>AANNN</cmaskaob></ZK>' where iparameterkey=1");
            Sql("update parameter set cvalue='<ZK><npocet>13</npocet></ZK>' where iparameterkey=2");
            // After the updates, the same instance still answers the values it read first; only a
            // new instance sees "AANNN".
            Assert.Equal("RRNNN", parameter.GetParameterString("cMaskaOb", "ZK"));
            Assert.Equal(12, parameter.GetParameterInt("nPocet", "ZK"));
            Assert.Equal("AANNN", new PVDBApplicationParameterService().GetParameterString("cMaskaOb", "ZK"));
            Sql("delete from parameter where iparameterkey=1");
            // Without row 1, and with no cmaskaob in row 2, the cispar default NNNN is answered.
            Assert.Equal("NNNN", new PVDBApplicationParameterService().GetParameterString("cMaskaOb", "ZK"));
            // A row for period 3 with no user is picked by a new instance, and asking twice gives
            // the same value.
            Sql("insert into parameter (iparameterkey,iuzivatelid,iucobdkey,cmodul,cvalue) values (3,NULL,3,'ZK','<ZK><cmaskaob>OBDOBI</cmaskaob></ZK>')");
            parameter = new PVDBApplicationParameterService();
            Assert.Equal("OBDOBI", parameter.GetParameterString("cMaskaOb", "ZK"));
            Assert.Equal("OBDOBI", parameter.GetParameterString("cMaskaOb", "ZK"));
        }

        [Fact]
        public void ReportIsFoundInTheReportFolderThatWasSet()
        {
            System.IO.File.WriteAllText(System.IO.Path.Combine(db.Folder, "faktura.rdlc"), "<Report />");
            PVStatic.Aplikace.CestaSestav = db.Folder + System.IO.Path.DirectorySeparatorChar;
            // The report is named without its extension, and the answer is the folder that holds
            // faktura.rdlc, with its trailing separator.
            Assert.Equal(db.Folder + System.IO.Path.DirectorySeparatorChar, PVStatic.Aplikace.GetCestaSestavy("faktura"));
        }

        [Fact]
        public void ModuleRightsPreferTheUserOverItsGroupAndLoginFindsTheUser()
        {
            Sql("insert into uzivatel (iuzivatelid,iuzivatelkey,clogin) values (7,70,'novak')");
            // User 7's uzivatelkey 70 puts it in group 100; groups are joined on iuzivatelkey,
            // while rights are keyed by iuzivatelid.
            Sql("insert into usergroup (iuzivatelkey,igroupid,nporadi) values (70,100,10)");
            Sql("insert into pristup (iuzivatelid,cmodulid,npravo) values (100,'ZK',1)");
            Sql("insert into pristup (iuzivatelid,cmodulid,npravo) values (100,'SK',3)");
            Sql("insert into pristup (iuzivatelid,cmodulid,npravo) values (7,'ZK',0)");
            Sql("insert into kelsys (iuzivatelid,clogin) values (7,'novak')");
            PVApplication aplikace = PVStatic.Aplikace;

            // The user's own ZK right 0 wins over the group's 1, SK falls back to the group's 3,
            // and a module with no row anywhere gives 2.
            Assert.Equal(0, aplikace.PristupModul(7, "ZK"));
            Assert.Equal(3, aplikace.PristupModul(7, "SK"));
            Assert.Equal(2, aplikace.PristupModul(7, "BA"));
            Assert.Equal(7, aplikace.LoginToUzivatel("novak"));
            // A login found in kelsys gives its user id, and an unknown login gives 0.
            Assert.Equal(0, aplikace.LoginToUzivatel("nikdo"));
        }
    }
}
