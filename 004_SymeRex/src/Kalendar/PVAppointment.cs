/*
 * Holds one calendar appointment with its time range, text and colours, and provides a date-only
 * overlap test and a short display string for its range. The two brushes are skipped by XML
 * serialization and stored instead as colour strings through BackgroundSerialized and
 * ForegroundSerialized, so only solid colours survive a round trip. CompareTo and Compare order
 * appointments by start time, and Clone copies the main fields into a new instance.
 */
using System.Windows.Media;
using System;
using System.Xml.Serialization;

namespace SymeRex.Kalendar
{
    [Serializable]
    [XmlRoot("Appointment")]
    public class PVAppointment : IComparable, System.Collections.IComparer, ICloneable
    {
        public string cKeyID { get; set; }
        public string Tag { get; set; }
        public string Body { get; set; }
        public int ID { get; set; }
        public DateTime End { get; set; }
        public DateTime Start { get; set; }
        public string Subject { get; set; }

        [XmlIgnore]
        public Brush Background { get; set; } = Brushes.AntiqueWhite;

        [XmlIgnore]
        public Brush Foreground { get; set; } = Brushes.Black;

        /// <summary>
        /// Compares dates only, with both ends inclusive: an appointment from the 10th at 23:00 to
        /// the 11th at 01:00 intersects a range from the 11th to the 11th, but not a range from the
        /// 12th to the 13th.
        /// </summary>
        public bool Intersection(DateTime dstart, DateTime dend)
        {
            return (Start.Date <= dend.Date && dstart.Date <= End.Date);
        }

        public string ToDateTimeString()
        {
            DateTime start = Start;
            DateTime end = End;

            // An end at exactly 23:55:00 is moved back to midnight of the same day. Example: the
            // 5th at 00:00 to the 5th at 23:55 then has the same date and time, counts as all-day,
            // and prints just the date.
            if (end.Hour == 23 && end.Minute == 55 && end.Second == 0)
            {
                end = end.AddHours(-23).AddMinutes(-55);
            }

            bool same = start.Date == end.Date;
            bool sametime = start.TimeOfDay == end.TimeOfDay;
            // All-day is judged from the start time alone.
            bool allday = start.TimeOfDay == TimeSpan.Zero;

            String startdate = start.ToShortDateString();
            String enddate = end.ToShortDateString();
            String starttime = start.ToShortTimeString();
            String endtime = end.ToShortTimeString();

            if (same)
            {
                if (!sametime)
                {
                    return starttime + " - " + endtime + " " + startdate;
                }
                else
                {
                    return (allday ? startdate : starttime + " " + startdate);
                }
            }
            else
            {
                if (sametime)
                {
                    // When the time is the same on different days, it is printed once, before the
                    // date range.
                    return (allday ? startdate + " - " + enddate : endtime + " " + startdate + " - " + enddate);
                }
                else
                {
                    return starttime + " " + startdate + " - " + endtime + " " + enddate;
                }
            }
        }

        public KdyJePracovniDen KdyJePracovniDen { get; set; } = KdyJePracovniDen.All;

        /// <summary>
        /// Parameterless constructor needed by XmlSerializer.
        /// </summary>
        public PVAppointment() { }

        /// <summary>
        /// The getter returns the colour as text, or null when the brush is not a SolidColorBrush;
        /// the setter turns any exception during conversion into a Transparent brush.
        /// </summary>
        [XmlElement("Background")]
        public String BackgroundSerialized
        {
            get
            {
                SolidColorBrush scb = Background as SolidColorBrush;
                return scb?.Color.ToString();
            }

            set
            {
                try
                {
                    Color c = (Color)ColorConverter.ConvertFromString(value);
                    Background = new SolidColorBrush(c);
                }
                catch { Background = Brushes.Transparent; }
            }
        }

        /// <summary>
        /// Same conversion as BackgroundSerialized, applied to the text brush.
        /// </summary>
        [XmlElement("Foreground")]
        public String ForegroundSerialized
        {
            get
            {
                SolidColorBrush scb = Foreground as SolidColorBrush;
                return scb?.Color.ToString();
            }

            set
            {
                try
                {
                    Color c = (Color)ColorConverter.ConvertFromString(value);
                    Foreground = new SolidColorBrush(c);
                }
                catch { Foreground = Brushes.Transparent; }
            }
        }
        public PVAppointment(int ID, DateTime start, DateTime end, String subject, Brush background, Brush foreground)
        {
            this.ID = ID;
            Start = start;
            End = end;
            Subject = subject;
            Background = background;
            Foreground = foreground;
        }

        public override string ToString()
        {
            return Subject;
        }

        #region IComparable
        /// <summary>
        /// Returns 0 only when both Start and End match, -1 when the other appointment starts
        /// earlier, and 1 otherwise, so sorting with it puts later starts first. An argument that
        /// is not a PVAppointment makes other null, and the property read then throws.
        /// </summary>
        public int CompareTo(Object o)
        {
            PVAppointment other = o as PVAppointment;
            if (other.Start == Start && other.End == End)
            {
                return 0;
            }
            else if (other.Start < Start)
            {
                return -1;
            }
            else return 1;
        }

        /// <summary>
        /// Orders by Start ascending; equal starts with different ends return 1 whichever argument
        /// comes first.
        /// </summary>
        public int Compare(object x, object y)
        {
            PVAppointment ax = x as PVAppointment;
            PVAppointment ay = y as PVAppointment;

            if (ax.Start == ay.Start && ax.End == ay.End)
            {
                return 0;
            }
            else if (ax.Start < ay.Start)
            {
                return -1;
            }
            else return 1;
        }
        #endregion

        #region ICloneable

        /// <summary>
        /// cKeyID, Tag, Body and KdyJePracovniDen are not copied and take their defaults; the
        /// brushes are shared by reference.
        /// </summary>
        public object Clone()
        {
            return new PVAppointment(ID, Start, End, Subject, Background, Foreground);
        }

        #endregion
    }
}
