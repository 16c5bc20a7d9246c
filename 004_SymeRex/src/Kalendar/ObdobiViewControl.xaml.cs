/*
 * Shows a calendar period as a grid of day boxes in day, week or month layout, or as twelve month
 * labels for a year, and fills the day boxes with appointments from an IKalendarAppointments
 * source. Changing StyleMonthView or ActualDate runs a property callback that calls
 * RenderMonthView. RenderMonthView rebuilds MonthViewGrid for the current style, stores the range
 * in startforRender and endforRender, and then asks the source for that range. Each appointment
 * goes to every day box that accepts its start and end. Clicks on a month label or a day box set
 * ActualDate, and appointment events from day boxes are raised again from this control.
 */
using LansaNor.Tools;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SymeRex.Kalendar
{
    public partial class ObdobiViewControl : UserControl
    {
        /// <summary>
        /// Bubbling event raised by this control when a day box reports a click on an appointment;
        /// dbc_OnClickAppointment re-raises it carrying the same appointment.
        /// </summary>
        public static readonly RoutedEvent OnClickAppointmentEvent = EventManager.RegisterRoutedEvent("OnClickAppointmentChanged", RoutingStrategy.Bubble, typeof(RoutedAppointmentEventHandler), typeof(ObdobiViewControl));

        public event RoutedAppointmentEventHandler OnClickAppointment
        {
            add { AddHandler(OnClickAppointmentEvent, value); }
            remove { RemoveHandler(OnClickAppointmentEvent, value); }
        }

        /// <summary>
        /// Bubbling event raised when a day box asks to show an appointment, forwarded the same way
        /// by Dbc_OnShowAppointment.
        /// </summary>
        public static readonly RoutedEvent OnShowAppointmentEvent = EventManager.RegisterRoutedEvent("OnShowAppointmentChanged", RoutingStrategy.Bubble, typeof(RoutedAppointmentEventHandler), typeof(ObdobiViewControl));

        public event RoutedAppointmentEventHandler OnShowAppointment
        {
            add { AddHandler(OnShowAppointmentEvent, value); }
            remove { RemoveHandler(OnShowAppointmentEvent, value); }
        }

        /// <summary>
        /// Replaces the source and redraws appointments on the boxes already in the grid; the
        /// layout itself is not rebuilt, so the range stored by the last day, week or month build
        /// is the one queried.
        /// </summary>
        public void SetAppointmentsSource(IKalendarAppointments appointments)
        {
            this.appointments = appointments;
            RenderAppointments();
        }

        /// <summary>
        /// Null until SetAppointmentsSource is called; while null, AddAppointment and
        /// GetAppointments do nothing.
        /// </summary>
        private IKalendarAppointments appointments { get; set; }

        /// <summary>
        /// Range of the last built layout, set by the day, week and month builders and normalised
        /// in GetAppointments; the start is used as a midnight and the end as the last day shown.
        /// </summary>
        private DateTime startforRender;
        private DateTime endforRender;

        public ObdobiViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the appointment to the source only; nothing is redrawn here, and with no source
        /// the call is ignored.
        /// </summary>
        public void AddAppointment(PVAppointment schuzka)
        {
            if (appointments != null)
            {
                appointments.AddNewAppointment(schuzka);
            }
        }

        /// <summary>
        /// Clears every day box first so that a repeated call does not show an appointment twice,
        /// then queries the source again; labels in the grid are skipped.
        /// </summary>
        public void RenderAppointments()
        {
            System.Diagnostics.Debug.WriteLine("RenderAppointments");
            foreach (object dbco in MonthViewGrid.Children)
            {
                if (dbco is DayBoxControl)
                {
                    DayBoxControl dbc = dbco as DayBoxControl;
                    dbc.ClearAppointments();
                }
            }

            GetAppointments();
        }

        private void GetAppointments()
        {
            if (appointments != null)
            {
                // Dropping the time part makes the query start at midnight; the week and day
                // builders already store a date, and the month builder stores the 1st of the
                // month.
                startforRender = startforRender.Date;
                // The end is the next midnight, so the query covers the whole last day shown.
                // Example: a week ending on the 14th queries up to 0:00 on the 15th; what a source
                // gives of the 15th fits no day box and is not shown.
                endforRender = endforRender.Date.AddDays(1);


                // Each appointment the source returns for the range is placed by
                // RenderAppointment.
                List<PVAppointment> appointmentsForRender = appointments.GetAppointments(startforRender, endforRender);
                foreach (PVAppointment appointment in appointmentsForRender)
                {
                    RenderAppointment(appointment);
                }
            }
        }

        /// <summary>
        /// Scans every child and adds the appointment to each day box whose Contains accepts its
        /// start and end, so one appointment may land in several boxes; the current style is passed
        /// on for its display.
        /// </summary>
        private void RenderAppointment(PVAppointment s)
        {
            foreach (object dbco in MonthViewGrid.Children)
            {
                if (dbco is DayBoxControl)
                {
                    DayBoxControl dbc = dbco as DayBoxControl;
                    if (dbc.Contains(s.Start, s.End))
                    {
                        dbc.Add(s, StyleMonthView);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid for the current style; with None no case matches and the grid stays as
        /// it is. The year builder queries the source itself, so appointments are redrawn here only
        /// for the three day-box layouts.
        /// </summary>
        private void RenderMonthView()
        {
            switch (StyleMonthView)
            {
                case TypeOfMonthView.Day:
                    RenderMonthViewWholeDay();
                    break;
                case TypeOfMonthView.Week:
                    RenderMonthViewWholeWeek();
                    break;
                case TypeOfMonthView.Month:
                    RenderMonthViewWholeMonth();
                    break;
                case TypeOfMonthView.Year:
                    RenderMonthViewYear();
                    break;
            }
            if (StyleMonthView == TypeOfMonthView.Month || StyleMonthView == TypeOfMonthView.Week || StyleMonthView == TypeOfMonthView.Day)
            {
                RenderAppointments();
            }
        }

        /// <summary>
        /// Builds one row per month, January first, each with a label whose Tag holds the month
        /// number 1 to 12 for b_MouseDown; the month of ActualDate is bold and the header shows
        /// just the year.
        /// </summary>
        private void RenderMonthViewYear()
        {
            MonthViewGrid.Children.Clear();
            MonthViewGrid.ColumnDefinitions.Clear();
            MonthViewGrid.RowDefinitions.Clear();

            MonthYearLabel.Content = ActualDate.Year.ToString();
            GridDays.Visibility = Visibility.Hidden;
            DateTime date = new DateTime(ActualDate.Year, 1, 1);
            ResourceDictionary resDict = new ResourceDictionary();
            // The brush is loaded from the theme dictionary on every build; if the key is absent,
            // the cast gives null and the labels get no background.
            resDict.Source = new Uri(@"pack://application:,,,/Kalendar/Themes/DictionaryOutlook.xaml");

            Brush brushBlueGradient = resDict["BlueGradientBrush"] as Brush;

            for (int i = 1; i <= 12; i++)
            {
                RowDefinition rd = new RowDefinition();
                Label b = new Label();

                b.SetValue(Grid.RowProperty, i - 1);
                b.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
                b.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);

                b.Background = brushBlueGradient;
                if (date.Month == ActualDate.Month)
                {
                    b.FontWeight = FontWeights.Bold;
                }
                b.Content = date.ToString("MMMM");
                b.MouseDown += b_MouseDown;
                b.Tag = i;

                MonthViewGrid.RowDefinitions.Add(rd);
                MonthViewGrid.Children.Add(b);

                date = date.AddMonths(1);
            }

            GetAppointments();
        }

        /// <summary>
        /// Picks the clicked month: ActualDate becomes the 1st of that month in the same year, and
        /// since the style stays Year the callback rebuilds the year view with that month in bold.
        /// Example: Tag 3 in 2024 gives 1 March 2024.
        /// </summary>
        private void b_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Label label = sender as Label;
            ActualDate = new DateTime(ActualDate.Year, int.Parse(label.Tag.ToString()), 1);
        }

        /// <summary>
        /// Builds seven star-width columns, Monday to Sunday, after a zero-width first column, with
        /// one day box in each of columns 1 to 7.
        /// </summary>
        private void RenderMonthViewWholeWeek()
        {
            GridDays.Visibility = Visibility.Visible;
            DateTime date = ActualDate;

            MonthViewGrid.Children.Clear();
            MonthViewGrid.RowDefinitions.Clear();
            MonthViewGrid.ColumnDefinitions.Clear();

            // Column0 and the grid's first column are kept at the same width; here both collapse
            // to 0 because the week view has no week-number column.
            Column0.Width = new GridLength(0, GridUnitType.Pixel);
            ColumnDefinition columndefinitionFirst = new ColumnDefinition();
            MonthViewGrid.ColumnDefinitions.Add(columndefinitionFirst);
            columndefinitionFirst.Width = new GridLength(0, GridUnitType.Pixel);

            // Steps back to Monday, so weeks run Monday to Sunday. Example: ActualDate on
            // Wednesday the 10th gives a start of Monday the 8th and an end of Sunday the 14th.
            DateTime actualDateTmp = ActualDate.Date;
            while (actualDateTmp.DayOfWeek != DayOfWeek.Monday) actualDateTmp = actualDateTmp.AddDays(-1);

            startforRender = actualDateTmp.Date;
            DateTime endDateTime = actualDateTmp.AddDays(6);
            endforRender = endDateTime.Date;

            // A week that crosses a month boundary shows both months with their years; for
            // example, a week from 29 December to 4 January names December and January with two
            // different years.
            if (actualDateTmp.Month != endDateTime.Month)
            {
                MonthYearLabel.Content = actualDateTmp.ToString("MMMM") + @" " + actualDateTmp.Year.ToString() + @"/" + endDateTime.ToString("MMMM") + @" " + endDateTime.Year.ToString();
            }
            else
            {
                MonthYearLabel.Content = date.ToString("MMMM") + @" " + date.Year.ToString();
            }

            int j = 1;
            // Runs seven times, since both ends are dates at midnight; j places the boxes in
            // columns 1 to 7.
            while (actualDateTmp <= endDateTime)
            {
                ColumnDefinition columndefinition = new ColumnDefinition();
                MonthViewGrid.ColumnDefinitions.Add(columndefinition);
                columndefinition.Width = new GridLength(1, GridUnitType.Star);

                DayBoxControl dbc = new DayBoxControl();
                // Each box's appointment events are forwarded by this control, and its mouse
                // clicks go to dbc_MouseDown.
                dbc.OnClickAppointment += dbc_OnClickAppointment;
                dbc.OnShowAppointment += Dbc_OnShowAppointment;
                MonthViewGrid.Children.Add(dbc);
                dbc.Date = actualDateTmp;
                dbc.MouseDown += dbc_MouseDown;
                dbc.SetIsActualDate(ActualDate);
                dbc.SetValue(Grid.ColumnProperty, j);
                actualDateTmp = actualDateTmp.AddDays(1);
                j++;
            }
        }

        /// <summary>
        /// Raises a fresh args object from this control rather than passing e on, so listeners
        /// above see this control as the source and OnClickAppointmentEvent as the event; only the
        /// appointment is carried over.
        /// </summary>
        private void dbc_OnClickAppointment(object sender, RoutedEventAppointmentArgs e)
        {
            RoutedEventAppointmentArgs routedEventArgs = new RoutedEventAppointmentArgs();
            routedEventArgs.RoutedEvent = OnClickAppointmentEvent;
            routedEventArgs.Appointment = e.Appointment;
            RaiseEvent(routedEventArgs);
        }

        /// <summary>
        /// Same forwarding as for clicks, here for the show request and OnShowAppointmentEvent.
        /// </summary>
        private void Dbc_OnShowAppointment(object sender, RoutedEventAppointmentArgs e)
        {
            RoutedEventAppointmentArgs routedEventArgs = new RoutedEventAppointmentArgs();
            routedEventArgs.RoutedEvent = OnShowAppointmentEvent;
            routedEventArgs.Appointment = e.Appointment;
            RaiseEvent(routedEventArgs);
        }

        /// <summary>
        /// Builds a single full-width day box for ActualDate in column 1, behind a zero-width first
        /// column; the header shows the long date.
        /// </summary>
        private void RenderMonthViewWholeDay()
        {
            GridDays.Visibility = Visibility.Hidden;

            DateTime date = ActualDate;
            MonthYearLabel.Content = date.ToString("D");

            MonthViewGrid.Children.Clear();
            MonthViewGrid.RowDefinitions.Clear();
            MonthViewGrid.ColumnDefinitions.Clear();

            Column0.Width = new GridLength(0, GridUnitType.Pixel);
            ColumnDefinition columndefinitionFirst = new ColumnDefinition();
            MonthViewGrid.ColumnDefinitions.Add(columndefinitionFirst);
            columndefinitionFirst.Width = new GridLength(0, GridUnitType.Pixel);

            DateTime actualDateTmp = ActualDate;
            ColumnDefinition columndefinition = new ColumnDefinition();
            MonthViewGrid.ColumnDefinitions.Add(columndefinition);
            columndefinition.Width = new GridLength(1, GridUnitType.Star);

            DayBoxControl dbc = new DayBoxControl();
            dbc.OnClickAppointment += dbc_OnClickAppointment;
            dbc.OnShowAppointment += Dbc_OnShowAppointment;
            MonthViewGrid.Children.Add(dbc);
            dbc.Date = actualDateTmp;
            dbc.MouseDown += dbc_MouseDown;
            dbc.SetIsActualDate(ActualDate);
            dbc.SetValue(Grid.ColumnProperty, 1);

            // Start and end are the same date; GetAppointments extends the end by one day so that
            // the query covers that whole day.
            startforRender = actualDateTmp.Date;
            endforRender = actualDateTmp.Date;
        }

        /// <summary>
        /// Builds a Monday-first month: a 20 px week-number column, seven star columns, and enough
        /// rows for every day of the month.
        /// </summary>
        private void RenderMonthViewWholeMonth()
        {
            GridDays.Visibility = Visibility.Visible;
            DateTime date = ActualDate;

            MonthViewGrid.Children.Clear();
            MonthYearLabel.Content = date.ToString("MMMM") + @" " + date.Year.ToString();
            MonthViewGrid.RowDefinitions.Clear();
            MonthViewGrid.ColumnDefinitions.Clear();

            // Column0 and the grid's first column both get 20 px here to hold the week labels.
            Column0.Width = new GridLength(20, GridUnitType.Pixel);
            ColumnDefinition columndefinitionFirst = new ColumnDefinition();
            MonthViewGrid.ColumnDefinitions.Add(columndefinitionFirst);
            columndefinitionFirst.Width = new GridLength(20, GridUnitType.Pixel);

            DateTime startTime = new DateTime(ActualDate.Year, ActualDate.Month, 1);
            startforRender = startTime;
            // GetAppointments later takes the date of this end and adds one day.
            DateTime endTime = PVToolsDateTime.EndofMonth(startTime);
            endforRender = endTime;

            // offset is the Monday-based column of the 1st minus one: Tuesday gives 0, Monday
            // gives -1 and Saturday gives 4. For Sunday, C#'s % keeps the sign and yields -2,
            // which is mapped to 5. Example: a 31-day month starting on a Sunday gives (31 + 5) /
            // 7 + 1 = 6 rows.
            int offset = ((int)startTime.DayOfWeek - 2) % 7;
            if (offset == -2) offset = 5;
            int countRows = (DateTime.DaysInMonth(ActualDate.Year, ActualDate.Month) + offset) / 7 + 1;

            for (int i = 0; i < 7; i++)
            {
                ColumnDefinition columndefinition = new ColumnDefinition();
                columndefinition.Width = new GridLength(1, GridUnitType.Star);
                MonthViewGrid.ColumnDefinitions.Add(columndefinition);
            }

            DateTime actualDateTmp = startTime;
            int countTmp = 0;
            // One row per week, each with a small label from WeekCZ of a date 7 days after the
            // previous row's date; the label lands in column 0 because no column is set on it.
            for (int i = 0; i < countRows; i++)
            {
                RowDefinition rowdefinition = new RowDefinition();
                rowdefinition.Height = new GridLength(1, GridUnitType.Star);
                MonthViewGrid.RowDefinitions.Add(rowdefinition);

                Label label = new Label();
                label.Content = actualDateTmp.WeekCZ();
                actualDateTmp = actualDateTmp.AddDays(7);
                label.SetValue(Grid.RowProperty, countTmp);
                label.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                label.FontSize = 9;
                MonthViewGrid.Children.Add(label);

                countTmp++;
            }
            int i1 = 0;
            int nd = DateTime.DaysInMonth(ActualDate.Year, ActualDate.Month);
            // Places day i1 at row (i1 + offset) / 7 and column (i1 + offset) % 7 + 1. Example:
            // with the 1st on a Sunday (offset 5), day 1 lands at row 0, column 7, and day 2 at
            // row 1, column 1.
            while (i1 < nd)
            {
                i1++;

                DayBoxControl DBC = new DayBoxControl();
                DBC.OnClickAppointment += dbc_OnClickAppointment;
                DBC.OnShowAppointment += Dbc_OnShowAppointment;
                DBC.Visibility = Visibility.Visible;
                MonthViewGrid.Children.Add(DBC);
                DBC.SetValue(Grid.RowProperty, (i1 + offset) / 7);
                DBC.Date = new DateTime(date.Year, date.Month, i1);
                DBC.MouseDown += dbc_MouseDown;
                DBC.SetIsActualDate(ActualDate);
                DBC.SetValue(Grid.ColumnProperty, ((i1 + offset) % 7) + 1);
            }
        }

        /// <summary>
        /// Setting ActualDate runs its callback, which rebuilds the grid when the date changed, so
        /// the loop walks the current children and flags only the box whose Date equals the new
        /// ActualDate.
        /// </summary>
        private void dbc_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DayBoxControl dbc = sender as DayBoxControl;
            ActualDate = dbc.Date;
            foreach (Control control in MonthViewGrid.Children)
            {
                dbc = control as DayBoxControl;
                if (dbc != null)
                {
                    dbc.IsActualDate = (ActualDate == dbc.Date);
                }
            }
        }


        /// <summary>
        /// Selects the layout; each change rebuilds the grid through OnStyleMonthViewChanged and
        /// raises StyleMonthViewChanged.
        /// </summary>
        public TypeOfMonthView StyleMonthView
        {
            get { return (TypeOfMonthView)GetValue(StyleMonthViewProperty); }
            set { SetValue(StyleMonthViewProperty, value); }
        }

        /// <summary>
        /// The default None draws nothing until a style is set.
        /// </summary>
        public static DependencyProperty StyleMonthViewProperty = DependencyProperty.Register("StyleMonthView", typeof(TypeOfMonthView), typeof(ObdobiViewControl), new FrameworkPropertyMetadata(TypeOfMonthView.None, FrameworkPropertyMetadataOptions.AffectsRender, OnStyleMonthViewChanged));

        public static readonly RoutedEvent StyleMonthViewChangedEvent = EventManager.RegisterRoutedEvent("StyleMonthViewChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<TypeOfMonthView>), typeof(ObdobiViewControl));

        public event RoutedPropertyChangedEventHandler<TypeOfMonthView> StyleMonthViewChanged
        {
            add { AddHandler(StyleMonthViewChangedEvent, value); }
            remove { RemoveHandler(StyleMonthViewChangedEvent, value); }
        }

        /// <summary>
        /// Static callback required by the dependency property system; it casts the sender and
        /// passes both values to the instance method.
        /// </summary>
        private static void OnStyleMonthViewChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ObdobiViewControl senderObject = (ObdobiViewControl)sender;
            senderObject.StyleMonthView = (TypeOfMonthView)e.NewValue;
            senderObject.OnStyleMonthViewChanged((TypeOfMonthView)e.OldValue, (TypeOfMonthView)e.NewValue);
        }

        /// <summary>
        /// Rebuilds first, then raises the routed event, so handlers see the grid for the new
        /// style.
        /// </summary>
        private void OnStyleMonthViewChanged(TypeOfMonthView oldValue, TypeOfMonthView newValue)
        {
            RenderMonthView();
            RoutedPropertyChangedEventArgs<TypeOfMonthView> routedEventArgs = new RoutedPropertyChangedEventArgs<TypeOfMonthView>(oldValue, newValue);
            routedEventArgs.RoutedEvent = StyleMonthViewChangedEvent;
            RaiseEvent(routedEventArgs);
        }

        /// <summary>
        /// The date the view is built around; the week and month views derive their range from it.
        /// </summary>
        public DateTime ActualDate
        {
            get { return (DateTime)GetValue(ActualDateProperty); }
            set { SetValue(ActualDateProperty, value); }
        }

        /// <summary>
        /// The default DateTime.Now is read once when this static field is initialised, so every
        /// instance starts with that same moment, time of day included; bindings to it are two-way
        /// unless stated otherwise.
        /// </summary>
        public static DependencyProperty ActualDateProperty = DependencyProperty.Register("ActualDate", typeof(DateTime), typeof(ObdobiViewControl), new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnActualDateChanged));

        public static readonly RoutedEvent ActualDateChangedEvent = EventManager.RegisterRoutedEvent("ActualDateChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<DateTime>), typeof(ObdobiViewControl));

        public event RoutedPropertyChangedEventHandler<DateTime> ActualDateChanged
        {
            add { AddHandler(ActualDateChangedEvent, value); }
            remove { RemoveHandler(ActualDateChangedEvent, value); }
        }

        private static void OnActualDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ObdobiViewControl senderObject = (ObdobiViewControl)sender;
            senderObject.ActualDate = (DateTime)e.NewValue;
            senderObject.OnActualDateChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
        }

        /// <summary>
        /// Rebuilds only for a different value, but raises ActualDateChanged in either case,
        /// carrying the old and new values.
        /// </summary>
        private void OnActualDateChanged(DateTime oldValue, DateTime newValue)
        {
            if (oldValue != newValue)
            {
                RenderMonthView();
            }
            RoutedPropertyChangedEventArgs<DateTime> routedEventArgs = new RoutedPropertyChangedEventArgs<DateTime>(oldValue, newValue);
            routedEventArgs.RoutedEvent = ActualDateChangedEvent;
            RaiseEvent(routedEventArgs);
        }

        /// <summary>
        /// Steps back one unit of the current style. AddMonths and AddYears clamp to the month's
        /// last day; for example, 31 March minus a month gives 29 February in 2024 or 28 February
        /// in 2023. With None the date stays the same.
        /// </summary>
        private void MonthGoPrev_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            switch (StyleMonthView)
            {
                case TypeOfMonthView.Day:
                    ActualDate = ActualDate.AddDays(-1);
                    break;
                case TypeOfMonthView.Week:
                    ActualDate = ActualDate.AddDays(-7);
                    break;
                case TypeOfMonthView.Month:
                    ActualDate = ActualDate.AddMonths(-1);
                    break;
                case TypeOfMonthView.Year:
                    ActualDate = ActualDate.AddYears(-1);
                    break;
            }
            RenderMonthView();
        }

        /// <summary>
        /// Mirror of MonthGoPrev moving forward; in Week view, for example, Monday the 8th becomes
        /// Monday the 15th, and the rebuilt view shows the week containing it.
        /// </summary>
        private void MonthGoNext_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            switch (StyleMonthView)
            {
                case TypeOfMonthView.Day:
                    ActualDate = ActualDate.AddDays(1);
                    break;
                case TypeOfMonthView.Week:
                    ActualDate = ActualDate.AddDays(7);
                    break;
                case TypeOfMonthView.Month:
                    ActualDate = ActualDate.AddMonths(1);
                    break;
                case TypeOfMonthView.Year:
                    ActualDate = ActualDate.AddYears(1);
                    break;
            }
            RenderMonthView();
        }
    }
}
