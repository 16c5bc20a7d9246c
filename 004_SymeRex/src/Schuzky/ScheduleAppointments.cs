/*
 * Declares the contract for a per-user schedule source and the spans its view can show. Unlike the
 * calendar contract, loading events takes a user key, GetUsers lists the users, and
 * PrepareAppointments is a separate parameterless step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SymeRex.Schuzky
{
    public interface IUserAppointments
    {
        IEnumerable<PVUserAppointment> GetUsers();
        void PrepareAppointments();
        List<SymeRex.Kalendar.PVAppointment> GetAppointments(string cKeyID, DateTime from, DateTime to);

        /// <summary>
        /// metoda volaná kalendářem
        /// </summary>
        /// <returns></returns>
        string AddNewAppointment(SymeRex.Kalendar.PVAppointment appointment);
        /// <summary>
        /// metoda volaná kalendářem
        /// </summary>
        /// <returns></returns>
        string RemoveAppointment(SymeRex.Kalendar.PVAppointment appointment);
        /// <summary>
        /// metoda volaná kalendářem
        /// </summary>
        /// <returns></returns>
        string ShowAppointmentDetail(SymeRex.Kalendar.PVAppointment appointment);
    }
    /// <summary>
    /// Each member's DescriptionAttribute holds the Czech label shown for that span: one day, five
    /// days, a week or fourteen days.
    /// </summary>
    public enum ViewModeEnum
    {
        [DescriptionAttribute("Jeden den")]
        Day,
        [DescriptionAttribute("5 dní")]
        Days5,
        [DescriptionAttribute("Týden")]
        Week,
        [DescriptionAttribute("14 dní")]
        FourteenDays
    }
}
