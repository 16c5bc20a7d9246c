using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SymeRex.Kalendar
{
    /// <summary>
    /// Interaction logic for WindowEvent.xaml
    /// </summary>
    public partial class WindowEvent : Window
    {
        public WindowEvent()
        {
            InitializeComponent();
        }

        public WindowEvent(PVAppointment ap)
        {
            InitializeComponent();
            this.SetEvent(ap);
        }

        /// <summary>
        /// Any "0:00" text is stripped from the times, and "23:55" is stripped from the end time,
        /// so all-day items show dates only.
        /// </summary>
        public void SetEvent(PVAppointment ap)
        {
            this.TextSubject.Text = ap.Subject;
            this.TextBody.Text = ap.Body;
            this.TextOd.Text = (ap.Start.TimeOfDay == System.TimeSpan.Zero ? "" : ap.Start.ToShortTimeString()) + " " + ap.Start.ToShortDateString() ;
            this.TextDo.Text = (ap.End.TimeOfDay == System.TimeSpan.Zero || ap.End.TimeOfDay == new System.TimeSpan(23, 55, 0) ? "" : ap.End.ToShortTimeString()) + " " + ap.End.ToShortDateString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
