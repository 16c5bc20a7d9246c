namespace SymeRex.Kalendar
{
    /// <summary>
    /// reprezentuje typ dnů v týdnu v kalendáři použit v událostech
    /// Which weekdays count as working days: all seven, Monday to Friday only, or Monday to
    /// Saturday.
    /// </summary>
    public enum KdyJePracovniDen
    {
        All,
        OnlyDay5,
        OnlyDay5andSaturday
    }
    /// <summary>
    /// typ měsíčního kalendáře
    /// Scale of the calendar view, from a single day up to a whole year.
    /// </summary>
    public enum TypeOfMonthView
    {
        None,
        Day,
        Week,
        Month,
        Year
    }
}

namespace SymeRex
{
    /// <summary>
    /// Selects which tool or view is opened.
    /// </summary>
    public enum CoSpustitEnum
    {
        None,
        RtfEditor,
        Dravira,
        UdalostiInCalendar,
        UdalostiInCasOsa,
        Vyroba,
        MzdyNarozeniny,
        AdresaNarozeniny
    }
}

namespace SymeRex.Kalendar
{
    /// <summary>
    /// Length of one time slot in a day or week view; None means no slot division.
    /// </summary>
    public enum HourStep
    {
        None,
        Hour,
        Minute5,
        Minute10,
        Minute15,
        Minute30
    }
}
