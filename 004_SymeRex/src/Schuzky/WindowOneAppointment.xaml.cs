using System.Windows;
using SymeRex.Kalendar;

namespace SymeRex.Schuzky
{
    /// <summary>
    /// Interaction logic for WindowOneAppointment.xaml
    /// </summary>
    public partial class WindowOneAppointment : Window
    {
        public WindowOneAppointment()
        {
            InitializeComponent();
        }

        public WindowOneAppointment(PVAppointment ap)
        {
            InitializeComponent();

            TextSubject.Text = ap.Subject;
            TextBody.Text = ap.Body;

            // Removing "0:00" hides a midnight time so an all-day start shows just the date.
            TextOd.Text = ap.Start.ToShortTimeString().Replace("0:00", "") + " " + ap.Start.ToShortDateString();
            // "23:55" is also removed, treating it like midnight as an end of day.
            TextDo.Text = ap.End.ToShortTimeString().Replace("0:00", "").Replace("23:55", "") + " " + ap.End.ToShortDateString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
