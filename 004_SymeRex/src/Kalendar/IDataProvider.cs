using TelroLor;
using TelroLor.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SymeRex.Kalendar
{
    /// <summary>
    /// Handler signature for routed events that carry an appointment.
    /// </summary>
    public delegate void RoutedAppointmentEventHandler(object sender, RoutedEventAppointmentArgs e);

    /// <summary>
    /// Contract a calendar uses to load events for a visible range and to pass on add, remove and
    /// detail requests. Implementations that do not support editing return an empty string.
    /// </summary>
    public interface IKalendarAppointments
    {
        /// <summary>
        /// metoda volaná kalendářem
        /// </summary>
        /// <returns></returns>
        List<PVAppointment> GetAppointments(DateTime from, DateTime to);
        /// <summary>
        /// metoda volaná kalendářem
        /// </summary>
        /// <returns></returns>
        string AddNewAppointment(PVAppointment appointment);
        /// <summary>
        /// metoda volaná kalendářem
        /// </summary>
        /// <returns></returns>
        string RemoveAppointment(PVAppointment appointment);
        /// <summary>
        /// metoda volaná kalendářem
        /// </summary>
        /// <returns></returns>
        string ShowAppointmentDetail(PVAppointment appointment);

    }
}
