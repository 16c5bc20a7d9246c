/*
 * Combines a year view (CalRok) with month, week and day views (CalMesic, CalWeek, CalDay) into
 * one calendar that shares a single date. A date change in any view is copied to the others by the
 * ActualDateChanged handlers. A copy only happens when the date part differs, so the exchange
 * settles after one round instead of bouncing between views. Appointment clicks and show requests
 * from the three lower views are raised again as this control's own bubbling routed events, so a
 * host subscribes once here instead of to each view.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Runtime.CompilerServices;

namespace SymeRex.Kalendar
{
  /// <summary>
  /// Interaction logic for ELTAVELCalendarControl.xaml
  /// </summary>
  public partial class ELTAVELCalendarControl : UserControl
  {
    /// <summary>
    /// Uses the bubbling strategy, so a click raised by this control also reaches handlers on its
    /// ancestor elements.
    /// </summary>
    public static readonly RoutedEvent OnClickAppointmentEvent = EventManager.RegisterRoutedEvent("OnClickAppointmentChanged", RoutingStrategy.Bubble, typeof(RoutedAppointmentEventHandler), typeof(ELTAVELCalendarControl));

    public static readonly RoutedEvent OnShowAppointmentEvent = EventManager.RegisterRoutedEvent("OnShowAppointmentChanged", RoutingStrategy.Bubble, typeof(RoutedAppointmentEventHandler), typeof(ELTAVELCalendarControl));

    /// <summary>
    /// Switches the view tab: Month, Week and Day select tabs 0, 1 and 2, and any other value
    /// leaves the current tab as it is.
    /// </summary>
    public void SetJakeObdobi(TypeOfMonthView styleMonthView)
    {
      switch (styleMonthView)
      {
        case TypeOfMonthView.Month:
          this.TabObdobi.SelectedIndex = 0;
          break;
        case TypeOfMonthView.Week:
          this.TabObdobi.SelectedIndex = 1;
          break;
        case TypeOfMonthView.Day:
          this.TabObdobi.SelectedIndex = 2;
          break;
      }
    }

    /// <summary>
    /// Setting the date moves only CalRok directly; the month, week and day views follow through
    /// the ActualDateChanged handlers, then each is re-rendered. Reading it gives the date the
    /// views show, which CalRok keeps in step with them.
    /// </summary>
    public DateTime ActualDate
    {
      get
      {
        return this.CalRok.ActualDate;
      }
      set
      {
        this.CalRok.ActualDate = value;
        this.CalMesic.RenderAppointments();
        this.CalWeek.RenderAppointments();
        this.CalDay.RenderAppointments();
      }
    }

    /// <summary>
    /// Passes one appointment source to the month, week and day views; the year view is given none.
    /// </summary>
    public void SetAppointmentsSource(IKalendarAppointments Appointments)
    {
      this.CalMesic.SetAppointmentsSource(Appointments);
      this.CalWeek.SetAppointmentsSource(Appointments);
      this.CalDay.SetAppointmentsSource(Appointments);
    }

    public ELTAVELCalendarControl()
    {
      this.InitializeComponent();
      // Setting today's date on the year view first lets the sync handlers carry it to the other
      // views before they render below.
      this.CalRok.ActualDate = DateTime.Now.Date;
      this.CalMesic.RenderAppointments();
      this.CalWeek.RenderAppointments();
      this.CalDay.RenderAppointments();
      // Clicks from all three views go to one forwarder. Show requests go to another, which
      // handles all three views despite its name CalDay_OnShowAppointment.
      this.CalWeek.OnClickAppointment += new RoutedAppointmentEventHandler(this.Cal_OnClickAppointment);
      this.CalMesic.OnClickAppointment += new RoutedAppointmentEventHandler(this.Cal_OnClickAppointment);
      this.CalDay.OnClickAppointment += new RoutedAppointmentEventHandler(this.Cal_OnClickAppointment);
      this.CalDay.OnShowAppointment += new RoutedAppointmentEventHandler(this.CalDay_OnShowAppointment);
      this.CalWeek.OnShowAppointment += new RoutedAppointmentEventHandler(this.CalDay_OnShowAppointment);
      this.CalMesic.OnShowAppointment += new RoutedAppointmentEventHandler(this.CalDay_OnShowAppointment);
    }

    /// <summary>
    /// Sets OnShowAppointmentEvent on the view's own args object and raises it from this control,
    /// so Appointment and DateTime reach the host unchanged.
    /// </summary>
    private void CalDay_OnShowAppointment(object sender, RoutedEventAppointmentArgs args)
    {
      args.RoutedEvent = OnShowAppointmentEvent;
      this.RaiseEvent(args);
    }

    public event RoutedAppointmentEventHandler OnClickAppointment
    {
      add
      {
        this.AddHandler(OnClickAppointmentEvent, value);
      }
      remove
      {
        this.RemoveHandler(OnClickAppointmentEvent, value);
      }
    }

    public event RoutedAppointmentEventHandler OnShowAppointment
    {
      add
      {
        this.AddHandler(OnShowAppointmentEvent, value);
      }
      remove
      {
        this.RemoveHandler(OnShowAppointmentEvent, value);
      }
    }

    /// <summary>
    /// Same forwarding as for show requests, but using OnClickAppointmentEvent.
    /// </summary>
    private void Cal_OnClickAppointment(object sender, RoutedEventAppointmentArgs args)
    {
      args.RoutedEvent = OnClickAppointmentEvent;
      this.RaiseEvent(args);
    }

    /// <summary>
    /// The null checks cover views that are not yet assigned when the year view reports a change.
    /// The month view gets the date part only, while the week and day views receive the year view's
    /// full value. The day view is compared on the whole value, time included.
    /// </summary>
    private void CalRok_ActualDateChanged(object sender, RoutedPropertyChangedEventArgs<DateTime> e)
    {
      if (this.CalMesic != null && this.CalMesic.ActualDate.Date != this.CalRok.ActualDate.Date)
      {
        this.CalMesic.ActualDate = this.CalRok.ActualDate.Date;
      }
      if (this.CalWeek != null && this.CalWeek.ActualDate.Date != this.CalRok.ActualDate.Date)
      {
        this.CalWeek.ActualDate = this.CalRok.ActualDate;
      }
      if (this.CalDay != null && this.CalDay.ActualDate != this.CalRok.ActualDate)
      {
        this.CalDay.ActualDate = this.CalRok.ActualDate;
      }
    }

    /// <summary>
    /// Every view receives the date part only. Example: the month view moves to the 14th, so year,
    /// week and day each get the 14th; their own handlers then find the month view already on that
    /// day and stop.
    /// </summary>
    private void CalMesic_ActualDateChanged(object sender, RoutedPropertyChangedEventArgs<DateTime> e)
    {
      if (this.CalRok != null && this.CalRok.ActualDate.Date != this.CalMesic.ActualDate.Date)
      {
        this.CalRok.ActualDate = this.CalMesic.ActualDate.Date;
      }
      if (this.CalWeek != null && this.CalWeek.ActualDate.Date != this.CalMesic.ActualDate.Date)
      {
        this.CalWeek.ActualDate = this.CalMesic.ActualDate.Date;
      }
      if (this.CalDay != null && this.CalDay.ActualDate.Date != this.CalMesic.ActualDate.Date)
      {
        this.CalDay.ActualDate = this.CalMesic.ActualDate.Date;
      }
    }

    private void CalWeek_ActualDateChanged(object sender, RoutedPropertyChangedEventArgs<DateTime> e)
    {
      if (this.CalRok != null && this.CalRok.ActualDate.Date != this.CalWeek.ActualDate.Date)
      {
        this.CalRok.ActualDate = this.CalWeek.ActualDate.Date;
      }
      if (this.CalMesic != null && this.CalMesic.ActualDate.Date != this.CalWeek.ActualDate.Date)
      {
        this.CalMesic.ActualDate = this.CalWeek.ActualDate.Date;
      }
      if (this.CalDay != null && this.CalDay.ActualDate.Date != this.CalWeek.ActualDate.Date)
      {
        this.CalDay.ActualDate = this.CalWeek.ActualDate.Date;
      }
    }

    /// <summary>
    /// Unlike the other handlers, this one has no null checks, so it relies on all three other
    /// views existing when the day view changes.
    /// </summary>
    private void CalDen_ActualDateChanged(object sender, RoutedPropertyChangedEventArgs<DateTime> e)
    {
      if (this.CalMesic.ActualDate.Date != this.CalDay.ActualDate.Date)
      {
        this.CalMesic.ActualDate = this.CalDay.ActualDate.Date;
      }
      if (this.CalWeek.ActualDate.Date != this.CalDay.ActualDate.Date)
      {
        this.CalWeek.ActualDate = this.CalDay.ActualDate;
      }
      if (this.CalRok.ActualDate.Date != this.CalDay.ActualDate.Date)
      {
        this.CalRok.ActualDate = this.CalDay.ActualDate;
      }
    }
  }
}
