/*
 * Reads calendar appointments for one user in a date window from the database and turns them into
 * PVAppointment objects. GetAppointments first fills in whichever of UzivatelID and cCis_OsobaID
 * is missing, using the cis_osoba table. It then runs the single query built by CreateSQLSelect
 * and maps each row to an appointment with its colour, time span and a text body. The two
 * identifiers and FilterTypyUdalosti are instance state shared by these steps, and an identifier
 * filled in by a lookup stays set for later calls. Adding, removing and showing detail return an
 * empty string and touch no data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Media;

namespace SymeRex.Data
{
    public class PVUdalostiList : Kalendar.IKalendarAppointments
    {
        /// <summary>
        /// Zero means no user is known yet. GetAppointments may replace it from cis_osoba, and the
        /// new value is kept on the instance.
        /// </summary>
        public int UzivatelID { get; set; } = 0;
        /// <summary>
        /// Empty means no person record is known yet. It can likewise be filled from cis_osoba
        /// using the user ID.
        /// </summary>
        public string cCis_OsobaID { get; set; } = String.Empty;
        /// <summary>
        /// Returns an empty string without touching the database. RemoveAppointment and
        /// ShowAppointmentDetail behave the same way.
        /// </summary>
        public string AddNewAppointment(Kalendar.PVAppointment appointment)
        {
            return "";
        }

        /// <summary>
        /// Raw SQL condition added as " and (...)" to each of the three WHERE clauses of the query.
        /// A null or empty value adds nothing.
        /// </summary>
        public string FilterTypyUdalosti { get; set; }

        /// <summary>
        /// Rows are chosen for the half-open window, with from inclusive and to exclusive. The list
        /// keeps the query's order: start ascending, then end descending.
        /// </summary>
        public List<SymeRex.Kalendar.PVAppointment> GetAppointments(DateTime from, DateTime to)
        {
            TelroLor.PVDBManager? myDBManager = TelroLor.PVStatic.Manager;
            List<Kalendar.PVAppointment> list = new List<Kalendar.PVAppointment>();

            // With no database manager the caller gets an empty list, and no lookups run.
            if (myDBManager == null)
            {
                return list;
            }

            //autodoplnění chybějícího údaje o uživateli z přiřazeného záznamu v číselníku osob
            if (this.UzivatelID == 0 && !String.IsNullOrEmpty(cCis_OsobaID))
            {
                // Runs only when the user ID is missing but the person ID is known. Doubling
                // single quotes keeps the ID inside the SQL literal. If no row comes back, or the
                // column is NULL, UzivatelID stays 0.
                object? autouziv = TelroLor.PVStatic.Manager.ExecuteScalar("SELECT iuzivatelid from cis_osoba where ccis_osobaid='" + cCis_OsobaID.Replace("'", "''") + "'");
                if (autouziv != null && autouziv != System.DBNull.Value)
                {
                    UzivatelID = Convert.ToInt32(autouziv);
                }
            }
            // Reverse lookup by user ID. When the block above found a user, cCis_OsobaID is
            // already set and this block is skipped. When both identifiers are missing, neither
            // lookup runs.
            if (this.UzivatelID != 0 && String.IsNullOrEmpty(cCis_OsobaID))
            {
                object? autoid = TelroLor.PVStatic.Manager.ExecuteScalar(String.Format("SELECT ccis_osobaid from cis_osoba where iuzivatelid='{0}'", UzivatelID));
                if (autoid != null && autoid != System.DBNull.Value)
                {
                    cCis_OsobaID = autoid.ToString();
                }
            }

            String cmd = CreateSQLSelect(this.UzivatelID, cCis_OsobaID, from, to, FilterTypyUdalosti);
            DataTable table = myDBManager.GetTablebySQLCommand("cis_udalosti", cmd);

            foreach (DataRow row in table.Rows)
            {
                // Rows with a NULL start are skipped, because Start below is read with no fallback
                // value.
                if (row["tkdy"] == DBNull.Value) continue;
                SymeRex.Kalendar.PVAppointment myAppointment = new SymeRex.Kalendar.PVAppointment();
                myAppointment.ID = (int)row["icis_udalostikey"];
                Color barva;
                int ndec = 0;
                // A NULL colour counts as 0 and so gets the LightSteelBlue background.
                if (row["nbarva"] != DBNull.Value)
                {
                    ndec = (int)row["nbarva"];
                }
                if (ndec == 0)
                {
                    myAppointment.Background = Brushes.LightSteelBlue;
                }
                else
                {
                    // The integer is read as 0xRRGGBB: bits 16-23 are red, 8-15 green and 0-7
                    // blue, with alpha forced to 255. The byte casts drop any higher bits. For
                    // example, 0x00FF8000 gives red 255, green 128, blue 0.
                    barva = Color.FromArgb(255, (byte)(ndec >> 0x10), (byte)(ndec >> 8), (byte)ndec);
                    myAppointment.Background = new SolidColorBrush(barva);
                }
                myAppointment.Start = (DateTime)row["tkdy"];
                // Without an end time, the appointment gets zero length at its start time.
                if ( row["tdokdy"]==DBNull.Value)
                {
                    myAppointment.End = myAppointment.Start;
                } else
                {
                    myAppointment.End = (DateTime)row["tdokdy"];
                }

                myAppointment.Subject = row["cnazevudid"].ToString();
                // Each labelled line appears only when its column is not NULL. A blank line always
                // separates them from the note, and the note text starts on its own line after its
                // label.
                myAppointment.Body =
                    (row["cfirma"] == DBNull.Value ? "" : "Firma: " + row["cfirma"].ToString() + Environment.NewLine) +
                    (row["ckoncnazev"] == DBNull.Value ? "" : "Pobočka: " + row["ckoncnazev"].ToString() + Environment.NewLine) +
                    (row["ckontakt"] == DBNull.Value ? "" : "Kontakt: " + row["ckontakt"].ToString() + Environment.NewLine) +
                    (row["cmisto"] == DBNull.Value ? "" : "Místo konání: " + row["cmisto"].ToString() + Environment.NewLine) +
                    Environment.NewLine +
                    (row["mpoznamka"] == DBNull.Value ? "" : "Poznámka: " + Environment.NewLine + row["mpoznamka"].ToString());
                list.Add(myAppointment);
            }

            return list;
        }

        public string RemoveAppointment(Kalendar.PVAppointment appointment)
        {
            return "";
        }

        public string ShowAppointmentDetail(Kalendar.PVAppointment appointment)
        {
            return "";
        }

        /// <summary>
        /// Builds one SELECT from three UNIONed branches over cis_udalosti. Each branch uses
        /// subqueries to pull in the company name, branch name, contact full name with optional
        /// titles, and the event-type colour. Dates go in through PVDBToolsforData.Normalize, the
        /// person ID with single quotes doubled, and the filter as raw SQL inside each branch.
        /// </summary>
        public static String CreateSQLSelect(int UzivatelID, string? ccis_osobaid, DateTime startofmonth, DateTime endofmonth, string? cfiltrudalosti)
        {
            // Branch one matches iuzivatelid and branch two matches ccis_osobaid; both take events
            // that start within [start, end) or whose tdokdy is before end and not before start.
            // Branch three takes rows with lsplneno = 0 and lukol = 1 assigned through iuzividdo,
            // with dtermin in the window, and puts dtermin in both time columns, which UNION names
            // tkdy and tdokdy after the first branch. UNION drops identical rows, so an event
            // matched by both the user and the person branch appears once. On equal starts, later
            // ends come first.
            return String.Format(@"
SELECT * FROM (
    SELECT 
        icis_udalostikey,
        ccis_osobaid,
        iuzivatelid,
        cnazevudid,
        tkdy,
        tdokdy,
        czkratka,
        (SELECT cobchnazev FROM adresa WHERE adresa.czkratka = cis_udalosti.czkratka) AS cfirma,
        codberkid,
        (SELECT cnazev FROM koncodbe WHERE koncodbe.czkratka = cis_udalosti.czkratka 
                                        AND koncodbe.codberkid = cis_udalosti.codberkid) AS ckoncnazev,
        ckontaktid,
        (SELECT 
            CASE 
                WHEN kontakt.ctitulpred = '' THEN '' 
                ELSE RTRIM(kontakt.ctitulpred) + ' ' 
            END + RTRIM(kontakt.cjmeno) + ' ' + RTRIM(kontakt.cprijmeni) + 
            CASE 
                WHEN kontakt.ctitulza = '' THEN '' 
                ELSE ' ' + RTRIM(kontakt.ctitulza) 
            END 
         FROM kontakt 
         WHERE kontakt.czkratka = cis_udalosti.czkratka 
           AND kontakt.ckontaktid = cis_udalosti.ckontaktid) AS ckontakt,
        cmisto,
        mpoznamka,
        (SELECT ncolor FROM Cis_UdalostiTyp WHERE cCis_UdalostiTypId = Cis_Udalosti.cCis_UdalostiTypId) AS nbarva
    FROM cis_udalosti
    WHERE iuzivatelid = {0} {1}
      AND (
            (tkdy >= {2} AND tkdy < {3})
         or ((tdokdy is null or tdokdy >= {4}) AND tdokdy < {5})
          )

    UNION 
SELECT 
        icis_udalostikey,
        ccis_osobaid,
        iuzivatelid,
        cnazevudid,
        tkdy,
        tdokdy,
        czkratka,
        (SELECT cobchnazev FROM adresa WHERE adresa.czkratka = cis_udalosti.czkratka) AS cfirma,
        codberkid,
        (SELECT cnazev FROM koncodbe WHERE koncodbe.czkratka = cis_udalosti.czkratka 
                                        AND koncodbe.codberkid = cis_udalosti.codberkid) AS ckoncnazev,
        ckontaktid,
        (SELECT 
            CASE 
                WHEN kontakt.ctitulpred = '' THEN '' 
                ELSE RTRIM(kontakt.ctitulpred) + ' ' 
            END + RTRIM(kontakt.cjmeno) + ' ' + RTRIM(kontakt.cprijmeni) + 
            CASE 
                WHEN kontakt.ctitulza = '' THEN '' 
                ELSE ' ' + RTRIM(kontakt.ctitulza) 
            END 
         FROM kontakt 
         WHERE kontakt.czkratka = cis_udalosti.czkratka 
           AND kontakt.ckontaktid = cis_udalosti.ckontaktid) AS ckontakt,
        cmisto,
        mpoznamka,
        (SELECT ncolor FROM Cis_UdalostiTyp WHERE cCis_UdalostiTypId = Cis_Udalosti.cCis_UdalostiTypId) AS nbarva
    FROM cis_udalosti
    WHERE cis_udalosti.ccis_osobaid = '{6}' {7}
      AND (
            (tkdy >= {8} AND tkdy < {9})
         or ((tdokdy is null or tdokdy >= {10}) AND tdokdy < {11})
          )

    UNION 
    SELECT 
        icis_udalostikey,
        ccis_osobaid,
        iuzivatelid,
        cnazevudid,
        dtermin,
        dtermin,
        czkratka,
        (SELECT cobchnazev FROM adresa WHERE adresa.czkratka = cis_udalosti.czkratka) AS cfirma,
        codberkid,
        (SELECT cnazev FROM koncodbe WHERE koncodbe.czkratka = cis_udalosti.czkratka 
                                        AND koncodbe.codberkid = cis_udalosti.codberkid) AS ckoncnazev,
        ckontaktid,
        (SELECT 
            CASE 
                WHEN kontakt.ctitulpred = '' THEN '' 
                ELSE RTRIM(kontakt.ctitulpred) + ' ' 
            END + RTRIM(kontakt.cjmeno) + ' ' + RTRIM(kontakt.cprijmeni) + 
            CASE 
                WHEN kontakt.ctitulza = '' THEN '' 
                ELSE ' ' + RTRIM(kontakt.ctitulza) 
            END 
         FROM kontakt 
         WHERE kontakt.czkratka = cis_udalosti.czkratka 
           AND kontakt.ckontaktid = cis_udalosti.ckontaktid) AS ckontakt,
        cmisto,
        mpoznamka,
        (SELECT ncolor FROM Cis_UdalostiTyp WHERE cCis_UdalostiTypId = Cis_Udalosti.cCis_UdalostiTypId) AS nbarva
    FROM cis_udalosti
    WHERE lsplneno = 0 
      AND lukol = 1 
      AND iuzividdo = {12} {13}
      AND dtermin >= {14} 
      AND dtermin < {15}
) AS x
ORDER BY tkdy, tdokdy DESC",
                    UzivatelID, String.IsNullOrEmpty(cfiltrudalosti) ? "" : " and (" + cfiltrudalosti + ")",
                    TelroLor.Utility.PVDBToolsforData.Normalize(startofmonth),
                    TelroLor.Utility.PVDBToolsforData.Normalize(endofmonth),
                    TelroLor.Utility.PVDBToolsforData.Normalize(startofmonth),
                    TelroLor.Utility.PVDBToolsforData.Normalize(endofmonth),
                    ccis_osobaid?.Replace("'", "''"), String.IsNullOrEmpty(cfiltrudalosti) ? "" : " and (" + cfiltrudalosti + ")",
                    TelroLor.Utility.PVDBToolsforData.Normalize(startofmonth),
                    TelroLor.Utility.PVDBToolsforData.Normalize(endofmonth),
                    TelroLor.Utility.PVDBToolsforData.Normalize(startofmonth),
                    TelroLor.Utility.PVDBToolsforData.Normalize(endofmonth),
                    UzivatelID, String.IsNullOrEmpty(cfiltrudalosti) ? "" : " and (" + cfiltrudalosti + ")",
                    TelroLor.Utility.PVDBToolsforData.Normalize(startofmonth),
                    TelroLor.Utility.PVDBToolsforData.Normalize(endofmonth));
        }
    }
}
