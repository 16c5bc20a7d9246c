/*
 * Draws one day cell of a calendar: a day number label, an optional text for a date matched by
 * Svatky.NajdiSvatek, and a stack of appointment entries. Setting Date drives the cell. Its change
 * callback relabels the cell, colours it by weekday or match, and raises DateChanged. Add builds a
 * DayBoxAppointmentControl from the cell's current Date and re-raises the entry's click and show
 * events as the cell's own, so Date should be set before entries are added. SetIsActualDate marks
 * the cell for a given day with a bold italic label.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SymeRex.Kalendar
{
    /// <summary>
    /// Interaction logic for DayBoxControl.xaml
    /// </summary>
	public partial class DayBoxControl
	{
        /// <summary>
        /// The cell raises its own events rather than passing the entry's events on, so handlers on
        /// the cell see its owner type.
        /// </summary>
        public static readonly RoutedEvent OnClickAppointmentEvent =
			EventManager.RegisterRoutedEvent("OnClickAppointmentChanged",
			RoutingStrategy.Bubble, typeof(RoutedAppointmentEventHandler),
			typeof(DayBoxControl));

        public static readonly RoutedEvent OnShowAppointmentEvent =
		  EventManager.RegisterRoutedEvent("OnShowAppointmentChanged",
		  RoutingStrategy.Bubble, typeof(RoutedAppointmentEventHandler),
		  typeof(DayBoxControl));

		/// <summary>
		/// Read only inside OnDateChanged, so it must be set before Date; toggling it later does
		/// not relabel the cell.
		/// </summary>
		public static readonly DependencyProperty ShowDayofWeekProperty =
	  DependencyProperty.Register("ShowDayofWeek", typeof(bool),
		typeof(DayBoxControl), new UIPropertyMetadata(false));

		public static DependencyProperty IsActualDateProperty = DependencyProperty.Register("IsActualDate", typeof(bool),
		  typeof(DayBoxControl), new FrameworkPropertyMetadata(false,
		  FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnIsActualDateChanged)));

		public static readonly RoutedEvent IsActualDateChangedEvent =
	EventManager.RegisterRoutedEvent("IsActualDateChanged", RoutingStrategy.Bubble,
	typeof(RoutedPropertyChangedEventHandler<bool>), typeof(DayBoxControl));

		/// <summary>
		/// The DateTime.Now default is taken once, when the type's static fields initialize, and
		/// keeps its time of day. No callback runs for a default, so the label stays as the XAML
		/// defines it until a Date is set.
		/// </summary>
		public static DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(DateTime), typeof(DayBoxControl),
		  new FrameworkPropertyMetadata(System.DateTime.Now,
		  FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnDateChanged)));

		public static readonly RoutedEvent DateChangedEvent =
EventManager.RegisterRoutedEvent("DateChanged", RoutingStrategy.Bubble,
typeof(RoutedPropertyChangedEventHandler<DateTime>), typeof(DayBoxControl));

		/// <summary>
		/// Year of the last Svatky.AddSvatky call made by this cell. It starts at 0, so the first
		/// Date set always triggers the call.
		/// </summary>
		int lastRok = 0;

		public DayBoxControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		///     Returns whether the calendar contains the given appointment 
		/// </summary>
		public bool Contains(DateTime start, DateTime end)
		{
			// Inclusive comparison on calendar days that ignores time of day. A range from the 3rd
			// at 14:00 to the 5th at 09:00 contains the cells for the 3rd, 4th and 5th but not the
			// 6th. A start after the end matches no cell.
			return start.Date <= Date.Date && Date.Date <= end.Date;
		}

		/// <summary>
		///     Hides and unloads all appointment of the current day box.
		/// </summary>
		public void ClearAppointments()
		{
			this.GridDayAppointmentsStack.Children.Clear();
		}

		public void Add(PVAppointment s, TypeOfMonthView jak)
		{
			// The entry captures the cell's Date now, and a later Date change does not update
			// entries already added. Handlers are attached before the entry joins the stack, so
			// the show event it raises on Loaded already reaches them.
			DayBoxAppointmentControl dpac = new DayBoxAppointmentControl(s, this.Date, jak);
			dpac.OnClickAppointment += dpac_OnClickAppointment;
			dpac.OnShowAppointment += Dpac_OnShowAppointment;
			this.GridDayAppointmentsStack.Children.Add(dpac);
		}

		void Dpac_OnShowAppointment(object sender, RoutedEventAppointmentArgs e)
		{
			// The entry's event is not marked handled, so it keeps bubbling past the cell
			// alongside this re-raised one.
			RoutedEventAppointmentArgs pArgs = new RoutedEventAppointmentArgs { RoutedEvent = OnShowAppointmentEvent, Appointment = e.Appointment, DateTime = e.DateTime };
			this.RaiseEvent(pArgs);
		}

		void dpac_OnClickAppointment(object sender, RoutedEventAppointmentArgs e)
		{
			RoutedEventAppointmentArgs pArgs = new RoutedEventAppointmentArgs { RoutedEvent = OnClickAppointmentEvent, Appointment = e.Appointment, DateTime = e.DateTime };
			this.RaiseEvent(pArgs);
		}

		public event RoutedAppointmentEventHandler OnClickAppointment
		{
			add { this.AddHandler(OnClickAppointmentEvent, value); }
			remove { this.RemoveHandler(OnClickAppointmentEvent, value); }
		}

		public event RoutedAppointmentEventHandler OnShowAppointment
		{
			add { this.AddHandler(OnShowAppointmentEvent, value); }
			remove { this.RemoveHandler(OnShowAppointmentEvent, value); }
		}

		public bool ShowDayofWeek
		{
			get { return (bool)GetValue(ShowDayofWeekProperty); }
			set { SetValue(ShowDayofWeekProperty, value); }
		}

		public void SetIsActualDate(DateTime den)
		{
			// Matches on year, month and day only. With Date the 5th, passing the 5th at 23:59
			// sets true and the 6th at 00:00 sets false.
			this.IsActualDate = (den.Month == this.Date.Month && this.Date.Year == den.Year &&
					this.Date.Day == den.Day);
		}

		public bool IsActualDate
		{
			get { return (bool)GetValue(IsActualDateProperty); }
			set { SetValue(IsActualDateProperty, value); }
		}

		public event RoutedPropertyChangedEventHandler<bool> IsActualDateChanged
		{
			add { this.AddHandler(IsActualDateChangedEvent, value); }
			remove { this.RemoveHandler(IsActualDateChangedEvent, value); }
		}

		private static void OnIsActualDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			DayBoxControl c = (DayBoxControl)sender;
			c.OnIsActualDateChanged((bool)e.OldValue, (bool)e.NewValue);
		}

		private void OnIsActualDateChanged(bool oldValue, bool newValue)
		{
			// False restores normal style, so calling SetIsActualDate with the same day on every
			// cell leaves the mark on one cell only.
			if (newValue)
			{
				this.DayNumberLabel.FontStyle = FontStyles.Italic;
				this.DayNumberLabel.FontWeight = FontWeights.Bold;
			}
			else
			{
				this.DayNumberLabel.FontStyle = FontStyles.Normal;
				this.DayNumberLabel.FontWeight = FontWeights.Normal;
			}

			var arg = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue) { RoutedEvent = IsActualDateChangedEvent };
			this.RaiseEvent(arg);
		}

		public DateTime Date
		{
			get { return (DateTime)GetValue(DateProperty); }
			// Drops the time of day, so a Date set through this setter is stored as midnight.
			// Values from XAML or bindings skip the setter, and the change callback then routes
			// them back through it.
			set { SetValue(DateProperty, new DateTime(value.Year, value.Month, value.Day)); }
		}

		public event RoutedPropertyChangedEventHandler<DateTime> DateChanged
		{
			add { this.AddHandler(DateChangedEvent, value); }
			remove { this.RemoveHandler(DateChangedEvent, value); }
		}

		private static void OnDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			DayBoxControl c = (DayBoxControl)sender;
			c.Date = (DateTime)e.NewValue;
			c.OnDateChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
		}

		private void OnDateChanged(DateTime oldValue, DateTime newValue)
		{
			if (ShowDayofWeek)
			{
				// Day number followed by the current culture's abbreviated day name, e.g. "7 Mon"
				// under an English culture.
				DayNumberLabel.Content = newValue.Day.ToString() + " " + System.Globalization.DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName(newValue.DayOfWeek);
			}
			else
			{
				DayNumberLabel.Content = newValue.Day.ToString();
			}

			// Limits AddSvatky to a change of year for this cell. Moving a cell from December to
			// January calls it again for the new year.
			if (lastRok != newValue.Year)
			{
				lastRok = newValue.Year;
				Svatky.AddSvatky(lastRok);
			}

			Svatek den = Svatky.NajdiSvatek(newValue);
			if (den == null)
			{
				TextSvatek.Visibility = Visibility.Collapsed;
				TextSvatek.Text = "";
				// Without a match, Sunday is red, Saturday violet and other days black.
				switch (newValue.DayOfWeek)
				{
					case DayOfWeek.Sunday:
						this.DayNumberLabel.Foreground = Brushes.Red;
						break;
					case DayOfWeek.Saturday:
						this.DayNumberLabel.Foreground = Brushes.Violet;
						break;
					default:
						this.DayNumberLabel.Foreground = Brushes.Black;
						break;
				}
			}
			else
			{
				// A match shows its Nazev and turns the number red whatever the weekday.
				TextSvatek.Text = den.Nazev;
				TextSvatek.Visibility = Visibility.Visible;
				DayNumberLabel.Foreground = Brushes.Red;
			}

			// Weekends and matched days get a non-black number, so their stack turns AliceBlue; an
			// ordinary weekday gets white.
			if (DayNumberLabel.Foreground != Brushes.Black)
			{
				GridDayAppointmentsStack.Background = Brushes.AliceBlue;
			}
			else
			{
				GridDayAppointmentsStack.Background = Brushes.White;
			}

			// Raised after all visual updates, so DateChanged handlers see the relabelled cell.
			var arg = new RoutedPropertyChangedEventArgs<DateTime>(oldValue, newValue) { RoutedEvent = DateChangedEvent };
			this.RaiseEvent(arg);
		}
	}
}
