/*
 * Turns committed orders (lzavazna = 1) into calendar events, one per work stage. Each of the
 * three stages takes its start and end dates from that stage's own parameter pair in objparam.
 * GetAppointments(string) runs a single UNION ALL query and drops rows with no usable dates. It
 * colours each remaining event through GetBarvaforTeam by its team parameter and builds the
 * subject and body text from the row. The interface overload ignores its range and passes an empty
 * condition. The add, remove and detail methods change nothing and return an empty string.
 */
using SymeRex.Kalendar;
using TelroLor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Color = System.Windows.Media.Color;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Brushes = System.Windows.Media.Brushes;
using Colors = System.Windows.Media.Colors;

namespace SymeRex.Data
{
    /// <summary>
    /// provider událostí v kalendáři z Listu Dravira
    /// </summary>
    public class PVUdalostiListDraviraObjednav:IKalendarAppointments
    {
        public int UzivatelID { get; set; } = 0;

        /// <summary>
        /// Přidat událost nebudu implementovat
        /// </summary>
        /// <param name="appointment"></param>
        /// <returns></returns>
        public string AddNewAppointment(PVAppointment appointment)
        {
            // Returns an empty string and writes nothing, so adding an event from the calendar has
            // no effect on this source.
            return "";
        }

        /// <summary>
        /// smažu událost nebudu implementovat
        /// </summary>
        /// <param name="appointment"></param>
        /// <returns></returns>
        public string RemoveAppointment(PVAppointment appointment)
        {
            // Returns an empty string and deletes nothing; the order stays in the database and
            // reappears on the next load.
            return "";
        }

        /// <summary>
        /// Returns an empty string and opens no detail view for these events.
        /// </summary>
        public string ShowAppointmentDetail(PVAppointment appointment)
        {
            return "";
        }

        /// <summary>
        /// Chooses a colour by the first character of the team code only. Null or empty gives
        /// LightSteelBlue, A to H each give a fixed colour, and anything else gives WhiteSmoke. For
        /// example "B2" gives "B" and then LightSkyBlue.
        /// </summary>
        public static Color GetBarvaforTeam(string team)
        {
            if (string.IsNullOrEmpty(team))
            {
                return Colors.LightSteelBlue;
            }
            else
            {
                // Matching is case-sensitive, so "a" falls to the default. A code that starts with
                // a space trims to "" and also gets WhiteSmoke.
                string x = team.Substring(0, 1).Trim();
                switch (x)
                {
                    case "A":
                        return Colors.Orange;

                    case "B":
                        return Colors.LightSkyBlue;

                    case "C":
                        return Colors.LightGreen;

                    case "D":
                        return Colors.LightYellow;

                    case "E":
                        return Colors.LightPink;

                    case "F":
                        return Colors.Red;

                    case "G":
                        return Colors.Brown;

                    case "H":
                        return Colors.Violet;

                    default:
                        return Colors.WhiteSmoke;
                }
            }
        }
        /// <summary>
        /// Vezme seznam událostí podle zadané podmínky a všechny je vrátí.
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public List<PVAppointment> GetAppointments(string where)
        {
            // Returned empty when the query yields no rows or every row is skipped.
            List<PVAppointment> appointments = new List<PVAppointment>();
            // The caller's condition is wrapped in parentheses so its OR terms cannot escape the
            // lzavazna filter. It is added to every stage. The text is concatenated into the SQL as
            // given.
            string sqlcomm = @"
            select 'Etapa 1.' as cetapa,ccinnostid,iobjednavkey,cobjed,coznaceni,cnazev as cfirma,ckoncnazev,objednav.ddodan,mtext,
     ckontaktid,(select case when kontakt.ctitulpred='' then '' else rtrim(kontakt.ctitulpred)+' ' end+rtrim(kontakt.cjmeno)+
								' '+rtrim(kontakt.cprijmeni)+case when kontakt.ctitulza='' then '' else ' '+rtrim(kontakt.ctitulza) end from kontakt 
											where kontakt.cZkratka = objednav.czkratka and kontakt.ckontaktid=objednav.ckontaktid ) as ckontakt,

                    isnull((select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='MONAN' ),'') as cteam, 
                    (select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='MONOD' ) as cod, 
                    (select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='MONDO' ) as cdo, 
                    isnull((select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='MONVM' ),'') as cvedouci, 
                    isnull((select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='MONPM' ),'') as cpoznamka	 
	             from objednav  where lzavazna =1 
                        " +
                        (string.IsNullOrEmpty(where) ? "" : " and (" + where + ")") + @"
				        and iObjednavKey in (select iobjednavkey from objparam where ckodpara like 'MON%') 
union all
           select 'Etapa 2.' as cetapa,ccinnostid,iobjednavkey,cobjed,coznaceni,cnazev as cfirma,ckoncnazev,objednav.ddodan,mtext,
     ckontaktid,(select case when kontakt.ctitulpred='' then '' else rtrim(kontakt.ctitulpred)+' ' end+rtrim(kontakt.cjmeno)+
								' '+rtrim(kontakt.cprijmeni)+case when kontakt.ctitulza='' then '' else ' '+rtrim(kontakt.ctitulza) end from kontakt 
											where kontakt.cZkratka = objednav.czkratka and kontakt.ckontaktid=objednav.ckontaktid ) as ckontakt,

                    isnull((select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='MONAN' ),'') as cteam, 
                    (select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='M2NOD' ) as cod, 
                    (select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='M2NDO' ) as cdo, 
                    isnull((select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='MONVM' ),'') as cvedouci, 
                    isnull((select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='MONPM' ),'') as cpoznamka	 
	             from objednav  where lzavazna =1 
                        " +
                        (string.IsNullOrEmpty(where) ? "" : " and (" + where + ")") + @"
				        and iObjednavKey in (select iobjednavkey from objparam where ckodpara like 'M2N%')
union all
           select 'Etapa 3' as cetapa,ccinnostid,iobjednavkey,cobjed,coznaceni,cnazev as cfirma,ckoncnazev,objednav.ddodan,mtext,
     ckontaktid,(select case when kontakt.ctitulpred='' then '' else rtrim(kontakt.ctitulpred)+' ' end+rtrim(kontakt.cjmeno)+
								' '+rtrim(kontakt.cprijmeni)+case when kontakt.ctitulza='' then '' else ' '+rtrim(kontakt.ctitulza) end from kontakt 
											where kontakt.cZkratka = objednav.czkratka and kontakt.ckontaktid=objednav.ckontaktid ) as ckontakt,

                    isnull((select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='MONAN' ),'') as cteam, 
                    (select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='M3NOD' ) as cod, 
                    (select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='M3NDO' ) as cdo, 
                    isnull((select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='MONVM' ),'') as cvedouci, 
                    isnull((select cparam from objparam where objparam.iobjednavkey = objednav.iObjednavKey and ckodpara ='MONPM' ),'') as cpoznamka	 
	             from objednav  where lzavazna =1 
                        " +
                        (string.IsNullOrEmpty(where) ? "" : " and (" + where + ")") + @"
				        and iObjednavKey in (select iobjednavkey from objparam where ckodpara like 'M3N%') 
						 

            ";
            // Each row is one stage of one order, so an order with parameters for all three stages
            // produces three rows, each with its own dates.
            DataTable vratit = PVStatic.Manager.GetTablebySQLCommand("objmont", sqlcomm);
            foreach (DataRow rrow in vratit.Rows)
            {
                // Skips a row when either date is NULL or is only two dots once spaces are removed
                // (e.g. " .  ."), so no event is made without both dates.
                if (rrow["cod"] != DBNull.Value && rrow["cdo"] != DBNull.Value && rrow["cod"].ToString().Replace(" ", "") != ".." && rrow["cdo"].ToString().Replace(" ", "") != "..")
                {
                    PVAppointment appointment = new PVAppointment();
                    // The order key becomes the ID, so all stages of one order share the same ID.
                    // The cast needs the column to be an int.
                    appointment.ID = (int)rrow["iobjednavkey"];
                    string cTeam = "";
                    if (rrow["cteam"] != DBNull.Value)
                        cTeam = rrow["cteam"].ToString();
                    // The SQL already turns a missing team into '' with isnull, so an order
                    // without a team lands in the else branch.
                    if (!string.IsNullOrEmpty(cTeam))
                    {

                        var x = GetBarvaforTeam(cTeam);
                        appointment.Background = new SolidColorBrush(x);
                    }
                    else
                    {
                        // LightSlateGray marks events with no team; GetBarvaforTeam's own
                        // empty-team colour is never reached from here.
                        appointment.Background = new SolidColorBrush(Colors.LightSlateGray);
                    }
                    // A failure on one row shows its message and skips only that row; the loop
                    // continues with the next one.
                    try
                    {
                        appointment.Tag = rrow["coznaceni"].ToString().Trim();
                        // DateTime.Parse reads the stored text with the current culture, so the
                        // date format must match the machine's settings.
                        appointment.Start = DateTime.Parse(rrow["cod"].ToString());
                        // Moves the end to 23:55 on the to-date, so a to-date stored as midnight
                        // still covers that whole last day.
                        appointment.End = DateTime.Parse(rrow["cdo"].ToString()).AddHours(23).AddMinutes(55);
                        // The subject order is: team, stage label in brackets, leader, activity
                        // (only when not NULL), note, designation, firm and order number.
                        appointment.Subject = " Team: " + rrow["cteam"].ToString().Trim() + " (" + rrow["cetapa"].ToString().Trim() + ") " + rrow["cvedouci"].ToString().Trim() + " " + (rrow["ccinnostid"] != DBNull.Value ? rrow["ccinnostid"].ToString().Trim() + " " : "") + rrow["cpoznamka"].ToString().Trim() + " " + rrow["coznaceni"].ToString().Trim() + " " + rrow["cfirma"].ToString().Trim() + " " + rrow["cobjed"].ToString().Trim();
                        // Fixed lines for order, leader, note and delivery date come first; the
                        // delivery date is blank when NULL. Optional lines for activity, firm,
                        // branch and contact follow, then a blank line and the long text.
                        appointment.Body = "Objednávka: " + rrow["cobjed"].ToString()
                            + System.Environment.NewLine + "Vedoucí: " + rrow["cvedouci"].ToString()
                            + System.Environment.NewLine + "Poznámka: " + rrow["cpoznamka"].ToString()
                            + System.Environment.NewLine + "Termín dodání: " + (rrow["ddodan"] != DBNull.Value ? DateTime.Parse(rrow["ddodan"].ToString()).ToShortDateString() : "") + System.Environment.NewLine +
                            (rrow["ccinnostid"] != DBNull.Value ? "Činnost: " + rrow["ccinnostid"].ToString().Trim() + System.Environment.NewLine : "") +
                            (rrow["cfirma"] == DBNull.Value ? "" : "Firma: " + rrow["cfirma"].ToString() + System.Environment.NewLine) +
                            (rrow["ckoncnazev"] == DBNull.Value ? "" : "Pobočka: " + rrow["ckoncnazev"].ToString() + System.Environment.NewLine) +
                            (rrow["ckontakt"] == DBNull.Value ? "" : "Kontakt: " + rrow["ckontakt"].ToString() + System.Environment.NewLine) + System.Environment.NewLine +
                            (rrow["mtext"] == DBNull.Value ? "" : "Poznámka: " + System.Environment.NewLine + rrow["mtext"].ToString());
                        // Added only after every field is set, so a row whose parsing throws never
                        // reaches the list.
                        appointments.Add(appointment);



                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            return appointments;
        }
        /// <summary>
        /// oveřidena metoda podle rozhraní
        /// </summary>
        /// <param name="startofmonth"></param>
        /// <param name="endofmonth"></param>
        /// <returns></returns>
        public List<PVAppointment> GetAppointments(DateTime startofmonth, DateTime endofmonth)
        {
            // The date range is ignored and no extra condition is passed, so every committed order
            // with stage parameters is returned on each call.
            return this.GetAppointments("");
        }
    }
}
