using SymeRex.Kalendar;
using TelroLor;
using TelroLor.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SymeRex.Data
{
    /// <summary>
    /// Provides employee birthdays from mzosoby as calendar events for the requested range.
    /// </summary>
    public class PVUdalostiListMzdy:IKalendarAppointments
    {
        public string AddNewAppointment(PVAppointment appointment)
        {
            return "";
        }

        /// <summary>
        /// Vraci narozeniny v podanem obdobi - metoda musi byt takhle volana aby to fungovalo
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public List<PVAppointment> GetAppointments(DateTime from, DateTime to)
        {
            PVAppointment appointment;
            PVDBManager manager = PVStatic.Manager;
            List<PVAppointment> appointments = new List<PVAppointment>();
            // With no database manager an empty list is returned rather than failing.
            if (manager == null) { return appointments; }
            string sqlnar = @"
declare @StartDate DateTime
set @StartDate =" + PVDBToolsforData.Normalize(from) + @"
declare @EndDate DateTime
set @EndDate =" + PVDBToolsforData.Normalize(to) + @"



DECLARE @StartMMDD CHAR(5) = FORMAT(@StartDate, 'MM-dd');
DECLARE @EndMMDD CHAR(5) = FORMAT(@EndDate, 'MM-dd');

select  day(datnar) as den,month(datnar) as mesic,year(datnar) as rok,rtrim(rtrim(titul)+' ' + rtrim(jmeno) + ' ' + rtrim(prijmeni) + rtrim(titulza)) as csubject, datnar as dnarozeniny
                                  from mzosoby where not datnar is null
								  
								and
      (
        @StartMMDD <= @EndMMDD AND  -- období v rámci téhož roku (např. 03-01 až 06-15)
        CONVERT(CHAR(5), datnar, 110) BETWEEN @StartMMDD AND @EndMMDD
    )
    OR
    (
        @StartMMDD > @EndMMDD AND  -- období přes nový rok (např. 12-01 až 01-15)
        (
            CONVERT(CHAR(5), datnar, 110) >= @StartMMDD
            OR
            CONVERT(CHAR(5), datnar, 110) <= @EndMMDD
        )
    ) 

 ";
            DataTable tableD = PVStatic.Manager.GetTablebySQLCommand("nar", sqlnar);
            if (tableD == null)
            {
                return appointments;
            }
            foreach (DataRow dataRow in tableD.Rows)
            {
                int mesic = (int)dataRow["mesic"];
                int den = (int)dataRow["den"];
                int rok = (int)dataRow["rok"];
                DateTime dnarozeniny = (DateTime)dataRow["dnarozeniny"];
                    appointment = new PVAppointment();
                    appointment.Subject = dataRow["csubject"].ToString().Trim()+Environment.NewLine;
                    appointment.Body = "Datum narození: "+dnarozeniny.Date.ToShortDateString();
                    // The event is placed in the year of from when the birth month is from's month or
                    // later, otherwise (a range over the new year) in the year of to. The age is
                    // counted against that same year. For example, born 1975 and shown in 2025 gives "narozeniny 50", which
                    // is a multiple of 10 and is highlighted LightBlue.
                    if (mesic >= from.Month)
                    {
                        // A 29 February birthday falls on 28 February in a common year.
                        DateTime pVDateTime = new DateTime(from.Year, mesic, Math.Min(den, DateTime.DaysInMonth(from.Year, mesic)));
                        appointment.Start = pVDateTime;
                        // Ends at 23:55 of the same day, as a one-day event.
                        appointment.End = pVDateTime.AddDays(1).AddMinutes(-5);
                        appointment.Subject += " narozeniny " + (from.Year - rok).ToString();
                        if ((from.Year - rok) % 10 == 0)
                        {
                            appointment.Background = System.Windows.Media.Brushes.LightBlue;
                        }
                    }
                    else
                    {
                        DateTime pVDateTime = new DateTime(to.Year, mesic, Math.Min(den, DateTime.DaysInMonth(to.Year, mesic)));
                        appointment.Start = pVDateTime;
                        appointment.End = pVDateTime.AddDays(1).AddMinutes(-5);
                        appointment.Subject += " narozeniny " + (to.Year - rok).ToString();
                        if ((to.Year - rok) % 10 == 0)
                        {
                            appointment.Background = System.Windows.Media.Brushes.LightBlue;
                        }
                    }
                    appointments.Add(appointment);
            }
            return appointments;
        }
        /// <summary>
        /// Metoda je volaná, když uživatel z kalendáře smaže nějakou událost. Pro záznamy narozenin implemenovat nemusím
        /// </summary>
        /// <param name="appointment"></param>
        /// <returns></returns>
        public string RemoveAppointment(PVAppointment appointment)
        {
            return "";
        }

        /// <summary>
        /// Prozatím neimplementovano
        /// </summary>
        /// <param name="appointment"></param>
        /// <returns></returns>
        public string ShowAppointmentDetail(PVAppointment appointment)
        {
            return "";
        }
    }
}
