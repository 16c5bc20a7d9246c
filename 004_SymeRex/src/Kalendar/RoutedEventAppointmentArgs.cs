/*
 * Routed event data carrying an appointment and a DateTime value.
 */
using System;
using System.Windows;

namespace SymeRex.Kalendar
{
    public class RoutedEventAppointmentArgs : RoutedEventArgs
    {
        public PVAppointment Appointment { get; set; }
        public DateTime DateTime { get; set; }
    }
}
