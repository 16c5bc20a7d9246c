using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SymeRex.Kalendar;
using SymeRex.Schuzky;
using SymeRex.Data;

namespace SymeRex
{
    /// <summary>
    /// Interaction logic for WindowCalendar.xaml
    /// </summary>
    public partial class WindowCalendar : Window
    {
        private PVUdalostiList events = new PVUdalostiList(); //seznam udalostí
        private PVUdalostiListDraviraObjednav eventsfrajt = new PVUdalostiListDraviraObjednav(); // seznam udalostí pro plánování etap na objednávce
        private PVUdalostiListMzdy eventsmzdy = new PVUdalostiListMzdy(); //seznam narozenin - pro modul Mzdy

        public WindowCalendar()
        {
            InitializeComponent();

            // This is null if the running application is not App, and the next line then throws.
            App a = (Application.Current as App);
            string s = a.XmlSetFile;
            switch (a.CoSpustit)
            {
                case CoSpustitEnum.Dravira:

                    this.ContainerOBJ.Visibility = Visibility.Visible;
                    this.Title = "Výpis montáží firmy DRAVIRA";
                    SymeRex.SetAppointmentsSource(eventsfrajt);
                    SymeRex.OnClickAppointment += new RoutedAppointmentEventHandler(SymeRex_OnClickAppointmentDravira);//nastav event pro označení události
                    break;
                case CoSpustitEnum.UdalostiInCalendar:

                    this.Title = "Výpis událostí uživatele " + a.Uzivatel;
                    // Without the settings file, no type filter is loaded and events keep their
                    // default filter.
                    if (System.IO.File.Exists(s))
                    {
                        events.FilterTypyUdalosti = PVUserAppointment.LoadFilterTypyUdalosti(s);
                        string s1 = System.IO.File.ReadAllText(s);
                        if (s1.Contains("<Datum>"))
                        {
                            // This takes the text after the first <Datum> up to the next "</". If
                            // no "</" follows, IndexOf returns -1 and Substring throws.
                            string d = s1.Substring(s1.IndexOf("<Datum>") + "<Datum>".Length);
                            d = d.Substring(0, d.IndexOf("</"));
                            // ParseExact throws FormatException unless the text is exactly
                            // two-digit day, month and four-digit year separated by dots.
                            DateTime datum = DateTime.ParseExact(d, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            SymeRex.ActualDate = datum;
                        }
                    }

                    events.UzivatelID = a.UzivatelID;
                    SymeRex.SetAppointmentsSource(events);
                    SymeRex.OnClickAppointment += new RoutedAppointmentEventHandler(SymeRex_OnClickAppointment);//nastav event pro označení události
                    break;

                case CoSpustitEnum.MzdyNarozeniny:
                    // No click handler is attached in this mode, so clicking a birthday opens
                    // nothing.
                    SymeRex.SetAppointmentsSource(eventsmzdy);
                    this.Title = "Narozeniny";
                    break;

            }
        }

        /// <summary>
        /// Konstruktor pro zobrazení kalendáře daného uživatele v okně prohlížeče
        /// </summary>
        /// <param name="den">den, který se má zobrazit v kalendáři</param>
        /// <param name="UzivatelID">ID uživatele pro kterého se mají zobrazit události</param>
        /// <param name="name">Jméno osoby, která má na filtrech nastaveno pole M_all_Visible_In_Web</param>
        public WindowCalendar( DateTime den, int UzivatelID, string ccis_osobaid, string name)
        {
            InitializeComponent();
            this.Title = "Výpis událostí pro " + name;
            events.UzivatelID = UzivatelID;
            events.cCis_OsobaID = ccis_osobaid;
            // .Date drops the time part, so the day view opens on den whatever its time of day.
            SymeRex.ActualDate = den.Date;
            SymeRex.SetJakeObdobi(TypeOfMonthView.Day);
            this.WindowState = System.Windows.WindowState.Maximized;
            SymeRex.SetAppointmentsSource(events);
            SymeRex.OnClickAppointment += new RoutedAppointmentEventHandler(SymeRex_OnClickAppointment);//nastav event pro označení události
        }

        private void SymeRex_OnClickAppointment(object sender, RoutedEventAppointmentArgs e)
        {//vyvoláno stiskem na 1 událost v kalendáři
            WindowEvent w = new WindowEvent(e.Appointment);
            w.Show();
        }

        private void SymeRex_OnClickAppointmentDravira(object sender, RoutedEventAppointmentArgs e)
        {//vyvoláno stiskem na 1 událost v kalendáři - u FRAJTu
            WindowEventDravira w = new WindowEventDravira(e.Appointment);
            w.Show();
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {//user zadá objednávku, aby se spustil plánovací kalendář pro ní
            // Whitespace-only input passes this check and is sent to the query untrimmed. The
            // messages below show the trimmed text.
            if (string.IsNullOrEmpty(this.TextObjednavka.Text))
            {
                MessageBox.Show("Zadejte objednávku.");
            }
            else
            {
                //ověřím, jestli tato objednávka existuje
                System.Data.DataTable dt = TelroLor.PVStatic.Manager.GetTablebySQLCommand("objednav", "select iobjednavkey,lzavazna from objednav where cobjed='" + this.TextObjednavka.Text.Replace("'", "''") + "'");
                // Zero rows means no order matches the entered cobjed. If several rows match, only
                // the first is used below.
                if (dt.Rows.Count == 0)
                {
                    MessageBox.Show("Neznámá objednávka " + this.TextObjednavka.Text.Trim() + ".");
                }
                else if (dt.Rows[0]["lzavazna"].ToString().ToLower() == "false")
                {
                    MessageBox.Show(this.TextObjednavka.Text.Trim() + " je nabídka. Nelze plánovat etapy.");
                }
                else
                {
                    // The key is parsed from its text form. This throws if the column does not
                    // hold an integer.
                    int id = int.Parse(dt.Rows[0]["iobjednavkey"].ToString());

                    //nastav konjunkci pouze na jednu zakázku
                    PVAppointment pva = new PVAppointment();
                    pva.ID = id;

                    WindowEventDravira w = new WindowEventDravira();
                    w.SetEvent( pva );
                    // This opens modally, unlike the detail windows opened from the calendar, so
                    // the search panel stays blocked until planning is closed.
                    w.ShowDialog();
                }
            }
        }
    }
}
