/*
 * Day-column control that holds the appointments for one date together with a time range and a
 * step setting. Appointments sit in a plain list filled by AddAppointment, AddAppointments or by
 * replacing Appointments, and nothing is redrawn when the list changes. Setting ActualDate puts
 * the short date on the label, calls RenderHourBox, which goes on to RenderAppointments, and then
 * raises ActualDateChanged. Step maps to minutes through HourStepToTimeStep. StartTime and EndTime
 * default to 08:00 and 18:00 and have no change callbacks.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SymeRex.Kalendar
{
    /// <summary>
    /// Interaction logic for HourBoxControl.xaml
    /// </summary>

    public partial class HourBoxControl
    {
        public HourBoxControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The DateTime.Now default is read once, when the type's static fields initialize, and
        /// keeps its time of day. No callback runs for the default, so the label is set only on the
        /// first real change.
        /// </summary>
        public static DependencyProperty ActualDateProperty = DependencyProperty.Register("ActualDate", typeof(DateTime), typeof(HourBoxControl),
        new FrameworkPropertyMetadata((DateTime.Now),
         FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnActualDateChanged)));

        public static readonly RoutedEvent ActualDateChangedEvent =
EventManager.RegisterRoutedEvent("ActualDateChanged", RoutingStrategy.Bubble,
typeof(RoutedPropertyChangedEventHandler<DateTime>), typeof(HourBoxControl));

        /// <summary>
        /// The setter replaces the list reference, so afterwards the control and the caller share
        /// one list and each sees the other's changes.
        /// </summary>
        public List<PVAppointment> Appointments
        {
            get { return appointments; }
            set { appointments = value; }
        }

        private List<PVAppointment> appointments = new List<PVAppointment>();

        /// <summary>
        /// Appends in order with no duplicate check. A null argument throws NullReferenceException
        /// in the foreach. Passing the list that Appointments already holds throws
        /// InvalidOperationException, because that list is modified while it is being enumerated.
        /// </summary>
        public void AddAppointments(List<PVAppointment> schuzky)
        {
            foreach (PVAppointment s in schuzky)
            {
                Appointments.Add(s);
            }
        }

        public void AddAppointment(PVAppointment schuzka)
        {
            Appointments.Add(schuzka);
        }

        public DateTime ActualDate
        {
            get { return (DateTime)GetValue(ActualDateProperty); }
            set { SetValue(ActualDateProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<DateTime> ActualDateChanged
        {
            add { this.AddHandler(ActualDateChangedEvent, value); }
            remove { this.RemoveHandler(ActualDateChangedEvent, value); }
        }

        private static void OnActualDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            HourBoxControl c = (HourBoxControl)sender;
            c.OnActualDateChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
        }

        /// <summary>
        /// Uses the current culture's short date format. Rendering happens before ActualDateChanged
        /// is raised, so handlers see the refreshed control.
        /// </summary>
        private void OnActualDateChanged(DateTime oldValue, DateTime newValue)
        {
            DayNumberLabel.Content = newValue.ToShortDateString();

            RenderHourBox();
            var arg = new RoutedPropertyChangedEventArgs<DateTime>(oldValue, newValue) { RoutedEvent = ActualDateChangedEvent };
            this.RaiseEvent(arg);
        }

        public HourStep Step
        {
            get { return (HourStep)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        /// <summary>
        /// Defaults to None, which HourStepToTimeStep maps to 0 minutes.
        /// </summary>
        public static DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(HourStep),
          typeof(HourBoxControl), new FrameworkPropertyMetadata(HourStep.None,
          FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnStepChanged)));

        public event RoutedPropertyChangedEventHandler<SymeRex.Kalendar.HourStep> StepChanged
        {
            add { this.AddHandler(StepChangedEvent, value); }
            remove { this.RemoveHandler(StepChangedEvent, value); }
        }

        private static void OnStepChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            HourBoxControl c = (HourBoxControl)sender;
            c.Step = (HourStep)e.NewValue;
            c.OnStepChanged((HourStep)e.OldValue, (HourStep)e.NewValue);
        }

        /// <summary>
        /// Only announces the change; nothing is re-rendered when Step changes.
        /// </summary>
        private void OnStepChanged(HourStep oldValue, HourStep newValue)
        {
            var arg = new RoutedPropertyChangedEventArgs<SymeRex.Kalendar.HourStep>(oldValue, newValue) { RoutedEvent = StepChangedEvent };
            this.RaiseEvent(arg);
        }

        public static readonly RoutedEvent StepChangedEvent =
EventManager.RegisterRoutedEvent("StepChanged", RoutingStrategy.Bubble,
typeof(RoutedPropertyChangedEventHandler<HourStep>), typeof(HourBoxControl));

        /// <summary>
        /// Plain metadata with no callback, so changing StartTime or EndTime triggers no re-render.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
  DependencyProperty.Register("StartTime", typeof(TimeSpan),
    typeof(HourBoxControl), new UIPropertyMetadata(TimeSpan.FromHours(8)));

        public TimeSpan StartTime
        {
            get { return (TimeSpan)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        public static readonly DependencyProperty EndTimeProperty =
  DependencyProperty.Register("EndTime", typeof(TimeSpan),
    typeof(HourBoxControl), new UIPropertyMetadata(TimeSpan.FromHours(18)));

        public TimeSpan EndTime
        {
            get { return (TimeSpan)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        /// <summary>
        /// Minutes per step: Minute15 gives 15, Hour gives 60, and None or any other value gives 0.
        /// </summary>
        private int HourStepToTimeStep
        {
            get
            {
                switch (Step)
                {
                    case HourStep.Hour:
                        return 60;
                    case HourStep.Minute5:
                        return 5;
                    case HourStep.Minute10:
                        return 10;
                    case HourStep.Minute15:
                        return 15;
                    case HourStep.Minute30:
                        return 30;
                    default:
                        return 0;
                }
            }
        }

        public void RenderHourBox()
        {
            RenderAppointments();
        }

        public event RoutedAppointmentEventHandler OnClickAppointment
        {
            add { this.AddHandler(OnClickAppointmentEvent, value); }
            remove { this.RemoveHandler(OnClickAppointmentEvent, value); }
        }
        /// <summary>
        /// Same registered name as the other controls' click events, but owned by this type, so it
        /// is a separate routed event.
        /// </summary>
        public static readonly RoutedEvent OnClickAppointmentEvent =
		EventManager.RegisterRoutedEvent("OnClickAppointmentChanged",
		RoutingStrategy.Bubble, typeof(RoutedAppointmentEventHandler),
		typeof(HourBoxControl));

        public void RenderAppointments()
        {

        }

        private void RenderAppointment(PVAppointment s)
        {
            // Keeps only the time of day of each end and drops the date, so a boundary that falls
            // on another day is replaced below.
            var beginTime = new TimeSpan(s.Start.Hour, s.Start.Minute, s.Start.Second);
            var endTime = new TimeSpan(s.End.Hour, s.End.Minute, s.End.Second);

            // Compared against the full ActualDate, including its time. With ActualDate the 10th
            // at 00:00, a start on the 9th at 22:00 becomes 00:00, and an end on the 11th at 01:00
            // becomes 24:00.
            if (s.Start < ActualDate)
            {
                beginTime = new TimeSpan(0, 0, 0);
            }

            if (s.End > ActualDate.AddDays(1))
            {
                endTime = new TimeSpan(24, 00, 00);
            }
        }
	}
}
