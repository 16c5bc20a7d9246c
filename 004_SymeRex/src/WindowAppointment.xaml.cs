/*
 * Builds the appointment window's list of people and hands it to the Schuzky control. When
 * App.XmlSetFile names an existing file, the start date, the event-type filter and the people come
 * from that XML; otherwise the people come from the database. SetAppointmentsSource is called only
 * after the list is filled.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DemoTestControls.Data;
using SymeRex.Schuzky;
using TelroLor.Utility;


namespace SymeRex
{
    /// <summary>
    /// Interaction logic for WindowAppointment.xaml
    /// </summary>
    public partial class WindowAppointment : Window
    {
        public WindowAppointment()
        {
            InitializeComponent();
            App app = (App)Application.Current;
            string XmlFile = app.XmlSetFile;
            if (File.Exists(XmlFile))
            {
                string s = File.ReadAllText(XmlFile);
                // The date is the text after the first <Datum> up to the next "</". It must be
                // two-digit day, two-digit month and four-digit year separated by dots, or
                // ParseExact throws FormatException.
                if(s.Contains("<Datum>"))
                {
                    string ss = s.Substring(s.IndexOf("<Datum>") + "<Datum>".Length);
                    ss = ss.Substring(0, ss.IndexOf("</"));
                    DateTime dat = DateTime.ParseExact(ss, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    Schuzky.StartDate = dat;

                }
                // The filter is stored on the list itself, and GetAppointments passes it into the
                // event query.
                list.FilterTypyUdalosti = SymeRex.Schuzky.PVUserAppointment.LoadFilterTypyUdalosti(XmlFile);
                PVUserAppointment.LoadFromXml(list.users, XmlFile);
            }
            else
            {
                // Selects people linked to events that started in the last 60 months, once through
                // the user ID and once through the person ID; UNION drops rows found both ways.
                // cosoba joins an optional leading title, the first name, the surname and an
                // optional trailing title, each trimmed.
                string sqlStr = "select ccis_osobaid,iUzivatelId,\r\n" +
                                "                                case when cis_osoba.ctitulpred='' then '' else rtrim(cis_osoba.ctitulpred)+' ' end\r\n" +
                                "                                    +rtrim(cis_osoba.cjmeno)+\r\n" +
                                "\t                                 ' '+rtrim(cis_osoba.cprijmeni)\r\n" +
                                "                                    +case when cis_osoba.ctitulza='' then '' else ' '+rtrim(cis_osoba.ctitulza) end as cosoba\r\n" +
                                "                                    from cis_osoba where iUzivatelId in ( select iUzivatelId from Cis_Udalosti where tkdy> " + PVDBToolsforData.Normalize(DateTime.Now.AddMonths(-60)) + ")\r\n" +
                                "\t\t\t\t\t\t\t\t\t                       \r\n" +
                                "                        union\r\n" +
                                "\r\nselect ccis_osobaid,iUzivatelId,\r\n" +
                                "                                case when cis_osoba.ctitulpred='' then '' else rtrim(cis_osoba.ctitulpred)+' ' end\r\n" +
                                "                                    +rtrim(cis_osoba.cjmeno)+\r\n" +
                                "\t                                 ' '+rtrim(cis_osoba.cprijmeni)\r\n" +
                                "                                    +case when cis_osoba.ctitulza='' then '' else ' '+rtrim(cis_osoba.ctitulza) end as cosoba\r\n" +
                                "                                    from cis_osoba where  cCis_OsobaId in (select ccis_osobaid  from cis_udalosti where tkdy> " + PVDBToolsforData.Normalize(DateTime.Now.AddMonths(-60)) + ")";
                System.Data.DataTable tabosoby =
                    TelroLor.PVStatic.Manager.GetTablebySQLCommand("uzivatele",sqlStr);
                foreach(System.Data.DataRow row in tabosoby.Rows)
                {
                    // The person ID becomes the text key. A non-null user ID becomes iKeyID, which
                    // GetAppointments uses to query events.
                    PVUserAppointment user = list.AddUser(row["ccis_osobaid"].ToString(),
                        row["cosoba"].ToString());
                    if (row["iUzivatelId"] != DBNull.Value)
                        user.iKeyID = (int)row["iUzivatelId"];
                }
            }
            Schuzky.SetAppointmentsSource(list);
        }
        /// <summary>
        /// Field initializers run before the constructor body, so list already exists when the
        /// constructor fills it.
        /// </summary>
        DemoTestControls.Data.PVSchuzkyUserAppList list = new PVSchuzkyUserAppList();

    }
}
