/*
 * Shows one appointment as an entry inside a day cell and reports it through bubbling routed
 * events. The constructor stores the appointment, the day it is shown under and the view type. All
 * visual setup waits for Loaded, when the control sits in a tree and its events can reach an
 * ancestor. Loaded raises the show event, then sets Text and Fill, whose property callbacks copy
 * the values into DisplayText and BorderElement. A left mouse press raises the click event with
 * the appointment and the day.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace SymeRex.Kalendar
{
    /// <summary>
    /// Interaction logic for DayBoxAppointmentControl.xaml
    /// </summary>
    public partial class DayBoxAppointmentControl
    {
        /// <summary>
        /// Chains to the parameterless constructor first, so InitializeComponent and the mouse hook
        /// run before the fields are set. All three fields must be set before Loaded fires, because
        /// the handler reads them.
        /// </summary>
        public DayBoxAppointmentControl(PVAppointment appointment,DateTime dnes, TypeOfMonthView tomv)
            : this()
        {
            Dnes = dnes;
            Appointment = appointment;
            this.TypeOfMonthView = tomv;
            this.Loaded += DayBoxAppointmentControl_Loaded;
        }

        private void DayBoxAppointmentControl_Loaded(object sender, RoutedEventArgs e)
        {
			// Odešleme do vlastníka okna
			RoutedEventAppointmentArgs pArgs = new RoutedEventAppointmentArgs {RoutedEvent = OnShowAppointmentEvent, Appointment = Appointment};
			// Raised on Loaded so it bubbles to the day cell that subscribed in Add. Unlike the
			// click event, no DateTime is set here. Loaded can fire again if the control is
			// re-attached to a visual tree, and each time it raises this event again.
			this.RaiseEvent(pArgs);

			// Removes the day's own short date from the appointment's date-time string, so an
			// entry keeps only the rest of that string; a string without that date is left
			// unchanged. ToString is appended directly, with no separator. Setting Text runs
			// OnTextChanged, which writes DisplayText.
			this.Text = Appointment.ToDateTimeString().Replace(Dnes.ToShortDateString(),"") + Appointment.ToString();
            this.Fill = Appointment.Background;
            DisplayText.Background = Appointment.Background;
            DisplayText.Foreground = Appointment.Foreground;

            // Only the day view shows the body, always white with black text whatever the
            // appointment's colours. Other views leave DisplayBody as the XAML defines it.
            if (this.TypeOfMonthView == TypeOfMonthView.Day)
            {
                this.DisplayBody.Text = Appointment.Body;
                this.DisplayBody.Visibility = Visibility.Visible;
                this.DisplayBody.Background = Brushes.White;
                this.DisplayBody.Foreground = Brushes.Black;
            }
        }

        public DayBoxAppointmentControl()
        {
            this.InitializeComponent();
            MouseDown += DayBoxAppointmentControl_MouseDown;
        }

        private void DayBoxAppointmentControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press counts. Handled is set after raising so the MouseDown stops
            // bubbling, and ordinary MouseDown handlers on ancestors do not also react to this
            // press.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
				// Odešleme do vlastníka okna
				RoutedEventAppointmentArgs pArgs = new RoutedEventAppointmentArgs
				{
					RoutedEvent = OnClickAppointmentEvent,
					Appointment = Appointment,
					DateTime = Dnes
				};
				this.RaiseEvent(pArgs);

				e.Handled = true;
            }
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

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Registered under the same name as the day cell's event but with this type as owner, so
        /// the two are distinct routed events.
        /// </summary>
        public static readonly RoutedEvent OnClickAppointmentEvent =
            EventManager.RegisterRoutedEvent("OnClickAppointmentChanged",
            RoutingStrategy.Bubble, typeof(RoutedAppointmentEventHandler),
            typeof(DayBoxAppointmentControl));

        public static readonly RoutedEvent OnShowAppointmentEvent =
          EventManager.RegisterRoutedEvent("OnShowAppointmentChanged",
          RoutingStrategy.Bubble, typeof(RoutedAppointmentEventHandler),
          typeof(DayBoxAppointmentControl));

        /// <summary>
        /// The callback runs on every change, including values set through XAML or bindings that
        /// bypass the Text setter.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DayBoxAppointmentControl),
          new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnTextChanged)));

        public event RoutedPropertyChangedEventHandler<string> TextChanged
        {
            add { this.AddHandler(TextChangedEvent, value); }
            remove { this.RemoveHandler(TextChangedEvent, value); }
        }

        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DayBoxAppointmentControl c = (DayBoxAppointmentControl)sender;
            c.Text = (string)e.NewValue;
            c.OnTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        private void OnTextChanged(string oldValue, string newValue)
        {
            DisplayText.Text = newValue;
            var arg = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue) { RoutedEvent = TextChangedEvent };
            this.RaiseEvent(arg);
        }

        public static readonly RoutedEvent TextChangedEvent =
EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble,
typeof(RoutedPropertyChangedEventHandler<string>), typeof(DayBoxAppointmentControl));

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        /// <summary>
        /// The callback runs only when the value changes, so the Salmon default itself is never
        /// copied to BorderElement.
        /// </summary>
        public static DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush),
          typeof(DayBoxAppointmentControl), new FrameworkPropertyMetadata(Brushes.Salmon,
          FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnFillChanged)));

        public event RoutedPropertyChangedEventHandler<System.Windows.Media.Brush> FillChanged
        {
            add { this.AddHandler(FillChangedEvent, value); }
            remove { this.RemoveHandler(FillChangedEvent, value); }
        }

        private static void OnFillChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DayBoxAppointmentControl c = (DayBoxAppointmentControl)sender;
            c.Fill = (Brush)e.NewValue;
            c.OnFillChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        /// <summary>
        /// Mirrors the brush onto the border element and bubbles the old and new brushes.
        /// </summary>
        private void OnFillChanged(Brush oldValue, Brush newValue)
        {
            BorderElement.Background = newValue;
            var arg = new RoutedPropertyChangedEventArgs<Brush>(oldValue, newValue) { RoutedEvent = FillChangedEvent };
            this.RaiseEvent(arg);
        }


        public static readonly RoutedEvent FillChangedEvent =
EventManager.RegisterRoutedEvent("FillChanged", RoutingStrategy.Bubble,
typeof(RoutedPropertyChangedEventHandler<Brush>), typeof(DayBoxAppointmentControl));

        /// <summary>
        /// TypeOfMonthView is read only in the Loaded handler, so changing it later does not
        /// refresh the entry; Dnes and Appointment are also read on each click.
        /// </summary>
        public TypeOfMonthView TypeOfMonthView { get; set; }
        public DateTime Dnes { get; set; }
        public PVAppointment Appointment { get; set; }
    }
}
