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

            // A midnight time is left out so an all-day start shows just the date.
            TextOd.Text = (ap.Start.TimeOfDay == System.TimeSpan.Zero ? "" : ap.Start.ToShortTimeString()) + " " + ap.Start.ToShortDateString();
            // 23:55 is also left out, treating it like midnight as an end of day.
            TextDo.Text = (ap.End.TimeOfDay == System.TimeSpan.Zero || ap.End.TimeOfDay == new System.TimeSpan(23, 55, 0) ? "" : ap.End.ToShortTimeString()) + " " + ap.End.ToShortDateString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
