/*
 * Tests `SymeRex` code that needs no window: the holiday lookup, date helpers, the INI reader, and
 * the SQL that `PVUdalostiList` builds for an event list. Most tests use the library alone. The
 * event test makes its own `StandIn` database and runs the generated SELECT through its `Manager`,
 * because this class has no shared fixture.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using LansaNor.Tools;
using SymeRex;
using SymeRex.Kalendar;
using Xunit;

namespace Program.Tests
{
    // SymeRex's logic that touches no WPF type, from the built assembly under Mono.
    public class SymeRexTests
    {
        [Fact]
        public void CzechHolidaysIncludeEasterOfTheYear()
        {
            // A fixed holiday is found without any setup, and the following day has none.
            Assert.Equal("Den vzniku samostatného československého státu", Svatky.NajdiSvatek(new DateTime(2027, 10, 28)).Nazev);
            Assert.Null(Svatky.NajdiSvatek(new DateTime(2027, 10, 29)));
            // Easter holidays move from year to year, so they are found only after `AddSvatky` has
            // added that year.
            Svatky.AddSvatky(2027);
            Assert.Equal("Velikonoční pátek", Svatky.NajdiSvatek(new DateTime(2027, 3, 26)).Nazev);
            Assert.Equal("Velikonoční pondělí", Svatky.NajdiSvatek(new DateTime(2027, 3, 29)).Nazev);
            // The same day and month a year later has no holiday.
            Assert.Null(Svatky.NajdiSvatek(new DateTime(2028, 3, 29)));
        }

        [Fact]
        public void DatesAtMonthAndYearBoundaries()
        {
            Assert.Equal(new DateTime(2024, 3, 29), PVToolsDateTime.GetEasterFriday(2024));
            Assert.Equal(new DateTime(2025, 4, 21), PVToolsDateTime.GetEasterMonday(2025));
            // The time of day is dropped, and February ends on the 29th in a leap year and on the
            // 28th otherwise.
            Assert.Equal(new DateTime(2024, 2, 29), PVToolsDateTime.EndofMonth(new DateTime(2024, 2, 10, 15, 30, 0)));
            Assert.Equal(new DateTime(2023, 2, 28), PVToolsDateTime.EndofMonth(new DateTime(2023, 2, 1)));
            // A Sunday before the year's first Monday still counts as week 53 of the previous
            // year, and that Monday starts week 1. A late-December Monday can already be week 1 of
            // the next year, while the Sunday before it is week 52.
            Assert.Equal(53, new DateTime(2021, 1, 3).WeekCZ());
            Assert.Equal(1, new DateTime(2021, 1, 4).WeekCZ());
            Assert.Equal(1, new DateTime(2024, 12, 30).WeekCZ());
            Assert.Equal(52, new DateTime(2024, 12, 29).WeekCZ());
            Assert.Equal(1, new DateTime(2026, 1, 1).WeekCZ());
        }

        [Fact]
        public void IniFileReadsKeysOfItsSections()
        {
            string path = Path.Combine(TestDir.New(), "rennedor.ini");
            // Contains a ';' comment line, spaces around '=', and a Server key in two sections.
            File.WriteAllText(path, "; připojení\r\n[Connectstring]\r\nServer = 127.0.0.1,14330\r\ndatabase=KIN\r\n[Path]\r\nServer=\\\\srv\\evnelia\r\n");
            IniFile ini = new IniFile(path);

            Assert.Equal("127.0.0.1,14330", ini.Read("Server", "Connectstring"));
            // Key and section names match whatever their case; a missing key reads as an empty
            // string, and the backslashes of a value are kept as written.
            Assert.Equal("KIN", ini.Read("Database", "connectstring"));
            Assert.Equal("\\\\srv\\evnelia", ini.Read("Server", "Path"));
            Assert.Equal("", ini.Read("Login", "Connectstring"));
        }

        [Fact]
        public void EventSelectFindsTheUsersEventsOfThePeriod()
        {
            using (StandIn db = new StandIn())
            {
                foreach (string sql in new[] {
                    "insert into kontakt (ikontaktkey,czkratka,ckontaktid,ctitulpred,cjmeno,cprijmeni,ctitulza) values (1,'F1','K1','Ing.','Jan','Novák','')",
                    "insert into adresa (iadresakey,czkratka,cobchnazev) values (1,'F1','Firma s.r.o.')",
                    "insert into cis_udalostityp (ccis_udalostitypid,ncolor) values ('SCH',255)",
                    "insert into cis_udalosti (icis_udalostikey,iuzivatelid,ccis_osobaid,cnazevudid,tkdy,tdokdy,czkratka,ckontaktid,ccis_udalostitypid,lukol,lsplneno) values (1,7,'OS7','Schůzka','10.3.2026 9:00','10.3.2026 10:00','F1','K1','SCH',0,0)",
                    "insert into cis_udalosti (icis_udalostikey,iuzivatelid,ccis_osobaid,cnazevudid,tkdy,tdokdy,lukol,lsplneno) values (2,7,'OS7','Jindy','10.5.2026 9:00','10.5.2026 10:00',0,0)",
                    "insert into cis_udalosti (icis_udalostikey,iuzivatelid,ccis_osobaid,cnazevudid,tkdy,tdokdy,lukol,lsplneno) values (3,8,'OS8','Cizí','11.3.2026 9:00','11.3.2026 10:00',0,0)",
                    "insert into cis_udalosti (icis_udalostikey,iuzivatelid,ccis_osobaid,cnazevudid,tkdy,lukol,lsplneno) values (5,7,'OS7','Bez konce','12.5.2026 9:00',0,0)",
                    "insert into cis_udalosti (icis_udalostikey,iuzivatelid,cnazevudid,dtermin,lukol,lsplneno,iuzividdo) values (4,9,'Úkol','20.3.2026',1,0,7)" })
                    Assert.Equal(1, db.Manager.ExecuteNonQuery(sql));

                // Events of user 7 / OS7 in the given month. Event 2 and the end-less event 5 fall
                // outside it, event 3 belongs to user 8, and task 4 of user 9 comes in through
                // iuzividdo 7 and its dtermin.
                string select = SymeRex.Data.PVUdalostiList.CreateSQLSelect(7, "OS7", new DateTime(2026, 3, 1), new DateTime(2026, 4, 1), null);
                DataTable dt = db.Manager.GetTablebySQLCommand("cis_udalosti", select);

                Assert.Equal(new object[] { 1, 4 }, dt.Rows.Cast<DataRow>().Select(r => r["icis_udalostikey"]).ToArray());
                // The contact name is joined from the titles and names with single spaces, and the
                // empty trailing title adds nothing.
                Assert.Equal("Ing. Jan Novák", dt.Rows[0]["ckontakt"]);
                Assert.Equal("Firma s.r.o.", dt.Rows[0]["cfirma"]);
                // The company comes from adresa's cobchnazev through czkratka, and the colour from
                // the event type's ncolor.
                Assert.Equal(255, dt.Rows[0]["nbarva"]);
                Assert.Equal(new DateTime(2026, 3, 10, 9, 0, 0), dt.Rows[0]["tkdy"]);
            }
        }
    }
}
