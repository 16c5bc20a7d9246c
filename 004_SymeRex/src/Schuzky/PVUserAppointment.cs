/*
 * Loads people and event-type filters from XML files and holds each person's appointments for
 * calendar queries. LoadFromXml turns each person node into a PVUserAppointment with keys, name
 * and optional hours, and LoadFilterTypyUdalosti turns event-type nodes into a quoted IN
 * condition. PVUserWithAppointments adds an appointment list that is filtered by time overlap,
 * stamped with the owner's cKeyID by FillKeyID, and measured in counted days by TotalDays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using SymeRex.Kalendar;
using System.Xml;

namespace SymeRex.Schuzky
{
    public class PVUserAppointment
    {
        public int iKeyID { get; set; } = 0;
        public string cKeyID { get; set; } = "";
        public string Name { get; set; } = "";
        public TimeSpan? StartHour { get; set; }
        public TimeSpan? EndHour { get; set; }

        public PVUserAppointment()
        {
        }

        public PVUserAppointment(string cKeyId, string name)
        {
            this.cKeyID = cKeyId;
            this.Name = name;
        }


        /// <summary>
        /// Reads the file at the path xml and appends one entry per Osoba node to list without
        /// clearing it; missing or empty child elements keep the defaults, while a non-numeric
        /// iKeyID or an unparsable time throws with earlier entries already added.
        /// </summary>
        public static void LoadFromXml(List<PVUserAppointment> list, string xml)
        {
            PVUserAppointment appnmt;

            //Load from xml file
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(xml));

            XmlNodeList oNodeList = doc.SelectNodes("/Set/Cis_Osoba/Osoba");

            foreach (XmlNode oNode in oNodeList)
            {

                string Name = "";
                string cKeyIDTemp = "";
                int iKeyIDTemp = 0;

                XmlNode oAttribute = oNode.SelectSingleNode("Name");
                if (oAttribute != null) Name = oAttribute.InnerText;

                oAttribute = oNode.SelectSingleNode("iKeyID");
                if (oAttribute != null && !string.IsNullOrEmpty(oAttribute.InnerText))
                    iKeyIDTemp = int.Parse(oAttribute.InnerText);

                oAttribute = oNode.SelectSingleNode("cKeyID");
                if (oAttribute != null && !string.IsNullOrEmpty(oAttribute.InnerText)) cKeyIDTemp = oAttribute.InnerText;

                appnmt = new PVUserAppointment()
                {
                    Name = Name,
                    cKeyID = cKeyIDTemp,
                    iKeyID = iKeyIDTemp,
                };

                oAttribute = oNode.SelectSingleNode("Start");
                if (oAttribute != null && !string.IsNullOrEmpty(oAttribute.InnerText))
                    appnmt.StartHour = TimeSpan.Parse(oAttribute.InnerText.Replace(" ", ""));

                oAttribute = oNode.SelectSingleNode("End");
                if (oAttribute != null && !string.IsNullOrEmpty(oAttribute.InnerText))
                    appnmt.EndHour = TimeSpan.Parse(oAttribute.InnerText.Replace(" ", ""));

                list.Add(appnmt);
            }

        }

        /// <summary>
        /// Quotes each trimmed Udalost text and doubles inner quotes: texts A and B'C give
        /// cis_udalosti.ccis_udalostitypid in ('A','B''C'), and no nodes give an empty string
        /// rather than an empty IN list.
        /// </summary>
        public static string LoadFilterTypyUdalosti(string xml)
        {
            string list = "";
            XmlDocument doc = new XmlDocument();

            doc.LoadXml(File.ReadAllText(xml));

            XmlNodeList tnList = doc.SelectNodes("/Set/Cis_TypUdalosti/Udalost");
            foreach (XmlNode tn in tnList)
            {
                list += (string.IsNullOrEmpty(list) ? "" : ",") + "'" + tn.InnerText.Trim().Replace("'", "''") + "'";
            }

            if (list.Length == 0)
                return "";
            else
                return "cis_udalosti.ccis_udalostitypid in (" + list + ")";
        }

    }

    public class PVUserWithAppointments : PVUserAppointment, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public List<PVAppointment> Appointments { get; set; } = new List<PVAppointment>();


        /// <summary>
        /// Shows in main grid, user can hide/show columns. Determines an index.
        /// </summary>
        internal int ShowInIndex { get; set; }

        public PVUserWithAppointments(string cKeyID, string name)
        {
            this.cKeyID = cKeyID;
            this.Name = name;
        }

        /// <summary>
        /// Returns all Appointments for one day - it means, starts on that day, ends on that day and doesn't matter if users starts it before day
        /// and ends next day, it's for that day too.
        /// </summary>
        public List<PVAppointment> GetAppointmentsForOneDay(DateTime day)
        {
            return GetAppointmentsForPeriod(day, day.AddDays(1));
        }

        /// <summary>
        /// Keeps appointments overlapping the half-open range [start, end), so one ending exactly
        /// at start or beginning exactly at end is left out; the result is a new list, separate
        /// from Appointments.
        /// </summary>
        public List<PVAppointment> GetAppointmentsForPeriod(DateTime start, DateTime end)
        {
            // from:   *--^-----^------^----*
            //            ^xxxxxxxxxxxx^
            var list = new List<PVAppointment>(
               Appointments.Where(a => ((a.Start < end) && (a.End > start))));
            return list;
        }

        /// <summary>
        /// Overwrites each appointment's cKeyID with this owner's cKeyID.
        /// </summary>
        internal void FillKeyID()
        {
            foreach (var item in Appointments)
            {
                item.cKeyID = this.cKeyID;
            }
        }
        /// <summary>
        /// Counts each date from Start.Date through End.Date inclusive as one whole day, whatever
        /// the hours. When KdyJePracovniDen is nonzero it skips Sundays, dates where
        /// Svatky.NajdiSvatek returns an entry with a non-empty Nazev, and, for OnlyDay5,
        /// Saturdays. Friday 10:00 to Monday 09:00 gives 4 days with value 0, and 2 with OnlyDay5
        /// if no entry matches.
        /// </summary>
        public static TimeSpan TotalDays(PVAppointment appt)
        {
            var result = TimeSpan.Zero;
            bool jePracovniDen = true;

            for (DateTime dt = appt.Start; dt.Date <= appt.End.Date; dt = dt.AddDays(1))
            {
                jePracovniDen = true;
                if (appt.KdyJePracovniDen != 0)
                {

                    if (dt.DayOfWeek == DayOfWeek.Sunday) jePracovniDen = false;

                    Svatky.AddSvatky(dt.Year);
                    Svatek svatek = Svatky.NajdiSvatek(dt);
                    if (svatek != null
                        && !string.IsNullOrEmpty( svatek.Nazev))
                        jePracovniDen = false;

                    if (dt.DayOfWeek == DayOfWeek.Saturday && appt.KdyJePracovniDen == KdyJePracovniDen.OnlyDay5)
                        jePracovniDen = false;
                }

                if (jePracovniDen)
                    result = result.Add(TimeSpan.FromDays(1));
            }

            return result;
        }


    }
}
