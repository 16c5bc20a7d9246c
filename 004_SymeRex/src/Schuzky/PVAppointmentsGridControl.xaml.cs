/*
 * Lays out a plan of appointments for several users over 1, 5, 7 or 14 days in a WPF Grid. It can
 * put users in columns with each day as a stacked group of rows, or days in columns with each user
 * as a stacked group. SetAppointmentsSource copies the users from an IUserAppointments into Users
 * and redraws. The Loaded, date picker, combo box and radio button handlers change a setting and
 * call ShowAppointmentsInGrid, which picks one of the two builders. Each builder reloads every
 * user's appointments for the visible range, then for every cell calls RecalcStartandEnd to set
 * the shared fields tsStart and tsEnd before GenerateDayCanvas reads them to draw a canvas at one
 * pixel per minute. Header buttons carry a pipe-joined tag that Button_ClickOnHeader splits to
 * open a WindowCalendar, and selecting in ListUser scrolls to the cell recorded in each user's
 * ShowInIndex.
 */
using SymeRex.Kalendar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SymeRex.Schuzky
{
    public partial class PVAppointmentsGridControl : UserControl
    {
        /// <summary>
        /// Rebuilt by SetAppointmentsSource, and each entry's Appointments is replaced on every
        /// redraw. The same list is ListUser's ItemsSource, and its order is the column order (side
        /// by side) or row-group order (stacked) in the grid.
        /// </summary>
        private List<PVUserWithAppointments> Users { get; } = new List<PVUserWithAppointments>();
        /// <summary>
        /// Turned into a day count by PocetDni. Any value it does not map counts as one day.
        /// </summary>
        public ViewModeEnum ShowDaysInGrid { get; set; } = ViewModeEnum.Days5;
        /// <summary>
        /// First day shown; the builders add whole days to it to get the visible range.
        /// </summary>
        public DateTime StartDate { get; set; } = DateTime.Today;
        /// <summary>
        /// Fallback visible hours for a user whose StartHour or EndHour is null. RecalcStartandEnd
        /// and GenerateDayCanvas read them.
        /// </summary>
        public TimeSpan StartHourStandard { get; set; } = TimeSpan.FromHours(6);
        public TimeSpan EndHourStandard { get; set; } = TimeSpan.FromHours(16);
        /// <summary>
        /// When true, one time scale is computed per day for all users (side by side) or per user
        /// for the whole range (stacked). When false, every cell computes its own scale.
        /// </summary>
        public bool SameTimeScaleforAllDays { get; set; } = true;
        /// <summary>
        /// True selects the users-as-columns builder, false the users-as-rows builder.
        /// </summary>
        public bool ShowVedleSebe { get; set; } = true;
        /// <summary>
        /// Set by SetAppointmentsSource. The builders use it to reload appointments, and the canvas
        /// mouse handlers use it to show or remove one.
        /// </summary>
        private IUserAppointments? IAppointments { get; set; }
        /// <summary>
        /// Time-of-day range of the cell being drawn. RecalcStartandEnd writes it and
        /// GenerateDayCanvas reads it, so the two must be called in that order for every cell.
        /// </summary>
        private TimeSpan tsStart, tsEnd;

        /// <summary>
        /// User Control s Gridem (Grid) pro zobrazeni planu zákaznických návštěv
        /// </summary>
        public PVAppointmentsGridControl()
        {
            InitializeComponent();
            // The combo box items are key/value pairs for the enum: the Value text is shown and
            // the Key is what SelectedValue gets and sets.
            ComboBoxShowDaysInGrid.ItemsSource = PVToolsEnum.GetValuesAndDescriptions(typeof(ViewModeEnum));
            ComboBoxShowDaysInGrid.DisplayMemberPath = "Value";
            ComboBoxShowDaysInGrid.SelectedValuePath = "Key";
            // Drawing waits for Loaded because both builders return early while IsLoaded is false.
            this.Loaded += PVAppointmentsGridControl_Loaded;
        }

        /// <summary>
        /// Getts all Appointments without respect to User
        /// </summary>
        /// <param name="datumStart"></param>
        /// <param name="datumEnd"></param>
        /// <returns></returns>
        public List<PVAppointment> GetAllAppointmentsInPeriod(DateTime datumStart, DateTime datumEnd)
        {
            // Overlap test: an appointment counts if it starts before the period ends and ends
            // after it starts, so one that only touches a boundary is left out. For example,
            // 08:00–09:00 is excluded from a period starting at 09:00. It only sees what each
            // user's Appointments holds, which is the range loaded by the last builder run.
            return Users
                .SelectMany(u => u.Appointments)
                .Where(a => a.Start < datumEnd && a.End > datumStart)
                .ToList();
        }

        /// <summary>
        /// Find User with id es cKeyID
        /// </summary>
        /// <param name="cKeyID"></param>
        /// <returns></returns>
        private PVUserWithAppointments? FindUser(string cKeyID)
        {
            // Returns the first user with that key, or null when none matches; later duplicates
            // are never reached.
            return Users.FirstOrDefault(u => u.cKeyID == cKeyID);
        }
 
        /// <summary>
        /// Zjistí, zda-li pro všechny, kteří jsou ve spojovém seznamu mají unikátní KeyID
        /// (nebo je přiřazené toto Key do této části seznamu) - 
        /// A pak se dá hledat v USers a pak ShowVedleSebe lze používat konkrétní časy -> lze vrátit 
        /// pro uživatele jeho [StartHour] a [EndHour]
        /// </summary>
        /// <param name="appjedenden"></param>
        /// <returns></returns>
        public bool UniquecKeyIDInList(List<PVAppointment> appjedenden)
        {
            // Null and empty keys are dropped before Distinct, so they do not count as an owner.
            var uniqueKeyIDs = appjedenden
                        .Select(a => a.cKeyID)
                        .Where(id => !string.IsNullOrEmpty(id))
                        .Distinct();
            // True only when exactly one distinct key remains. For example, keys "A", "A", "" give
            // true; "A", "B" give false; an empty list or only empty keys give false.
            return uniqueKeyIDs.Count() == 1;
        }

        /// <summary>
        /// Uložení datového zdroje k Schůzkám,
        /// </summary>
        /// <param name="appointments"></param>
        public void SetAppointmentsSource(IUserAppointments appointments)
        {
            IAppointments = appointments;
            // Clearing first makes a second call replace the users instead of appending to them.
            Users.Clear();
            IEnumerable<PVUserAppointment> source = IAppointments.GetUsers();
            foreach (PVUserAppointment p in source)
            {
                // Each source user is wrapped in a new object that carries its hours and numeric
                // key. These wrappers later hold the loaded appointments and the layout index.
                PVUserWithAppointments w = new PVUserWithAppointments(p.cKeyID, p.Name);
                w.StartHour = p.StartHour;
                w.EndHour = p.EndHour;
                w.iKeyID = p.iKeyID;
                Users.Add(w);
            }
            ListUser.ItemsSource = Users;
            // Does nothing visible until the control is loaded; the Loaded handler draws later.
            ShowAppointmentsInGrid();
        }


        private void PVAppointmentsGridControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The designer has no appointment source, so drawing is skipped there.
            if (DesignerProperties.GetIsInDesignMode(this))
                // V designeru sem můžete přidat vzorová data nebo jen vynechat
                return;

            // The controls show the settings the window gave before it was loaded.
            DatePicker.SelectedDate = StartDate;
            // This works because SelectedValuePath is Key. Setting these controls may raise their
            // change handlers, each of which redraws; the call below then draws once more with
            // every setting in place.
            ComboBoxShowDaysInGrid.SelectedValue = ShowDaysInGrid;
            (ShowVedleSebe ? RadioButtonVedleSebe : RadioButtonPodSebou).IsChecked = true;
            (SameTimeScaleforAllDays ? RadioButtonOsaAno : RadioButtonOsaNe).IsChecked = true;
            ShowAppointmentsInGrid();
        }

        /// <summary>
        /// Getts days to show into the grid
        /// </summary>
        private int PocetDni
            {
            get
            {
                // For example, Days5 gives five columns (stacked) or five day groups (side by
                // side).
                return ShowDaysInGrid switch
                {
                    ViewModeEnum.Day => 1,
                    ViewModeEnum.Week => 7,
                    ViewModeEnum.Days5 => 5,
                    ViewModeEnum.FourteenDays => 14,
                    _ => 1,
                };
            }
        }

        private void ShowAppointmentsInGrid()
        {
            // Chooses the layout; both builders rebuild the whole grid from scratch.
            if (ShowVedleSebe)
            {
                ShowAppointmentsInGridVedleSebe();

            }else
            {
                ShowAppointmentsInGridPodSebou();
            }
        }

        /// <summary>
        /// Show the Grid with users SIDE BY SIDE - ie. besides 
        /// </summary>
        public void ShowAppointmentsInGridVedleSebe()
        {
            // Before Loaded the grid is not drawn; the Loaded handler calls back here.
            if (!IsLoaded) return;
            DateTime start = StartDate; 
            Grid grid = GridAppointments;
            int days = PocetDni;

            // Every child and definition is removed because each redraw rebuilds the full layout.
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();

            // It's necessary to get Users...
            int numUsers = Users.Count;
            // Each user column gets 200 pixels; with no users the grid gets width 0 and no
            // columns.
            grid.Width = numUsers * 200;


            for (int d = 0; d < numUsers; d++)             
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            

            // Row definitions run one ahead of the row counter. Each day adds three definitions
            // and uses three rows (day header, user headers, canvases), so RowDefinitions[row]
            // exists when the canvas row height is set. For the first day the rows are 0, 1 and 2,
            // and definitions 0 to 3 exist.
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });


            Debug.WriteLine("ShowAppointmentGrid");
            // Appointments are reloaded for the whole range from StartDate to StartDate plus days,
            // replacing what each user held; all later per-day queries filter this list.
            IAppointments.PrepareAppointments();
            foreach (PVUserWithAppointments u in Users)
            {
                u.Appointments.Clear();
                u.Appointments = IAppointments.GetAppointments(u.cKeyID, start, start.AddDays(days)); 
                u.FillKeyID(); // Tohle nakonec nepotřebujeme jsme se doplnot Key v [GetAppointments]
            }
            int row = 0;


            // every day in the grid sep the names of users and their own calendars
            for (int dayIndex = 0; dayIndex < days; dayIndex++)
            {
                DateTime day = StartDate.AddDays(dayIndex);

                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                Border dayHeader = new()
                {
                    BorderBrush = Brushes.LightBlue,
                    BorderThickness = new Thickness(2),
                    Padding = new Thickness(4),
                    Child = new TextBlock
                    {
                        Text = day.Date.ToShortDateString(),
                        FontWeight = FontWeights.Bold
                    }
                };
                Grid.SetRow(dayHeader, row);
                Grid.SetColumn(dayHeader, 0);
                // Spans all user columns so the date stands above the whole day.
                Grid.SetColumnSpan(dayHeader, Math.Max(1, numUsers)); // a span of 0 is refused
                grid.Children.Add(dayHeader);


                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                row++;
                int con = 0;
                foreach (PVUserWithAppointments p in Users)
                {
                    // Set again for every day with the same column, so it ends as the user's
                    // column. ListUser_SelectionChanged uses it with row 1, the user-header row of
                    // the first day.
                    p.ShowInIndex = con;
                    TextBlock userHeader = new()
                    {
                        Text = p.Name,
                        FontWeight = FontWeights.Bold,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(4)
                    };

                    // Three columns: the name sits in auto column 0, a star column fills the gap,
                    // and the zoom button sits in auto column 2 at the right.
                    Grid g = new()
                        { 
                        Margin = new Thickness(1) 
                        };
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });


                    g.Children.Add(userHeader);

                    // Poznámka do paměti pro budoucnost : v Contentu je toto !!, bez toho nebude klikatelné vůbec nic!
                    Button button = new() 
                    { 
                        Content = new Image
                            {
                                Width = 16,
                                Height = 16,
                                Source = new BitmapImage(new Uri("pack://application:,,,/kalendar/graphics/lupa.png"))
                            },
                        Background = Brushes.Transparent
                    };


                    // The field order must match Button_ClickOnHeader, which splits on '|' and
                    // reads four parts by position. day.ToString and DateTime.Parse both use the
                    // current culture, so the date text parses back under the same culture.
                    button.Tag = p.iKeyID.ToString() + "|" + p.cKeyID.Trim() + "|" + day.ToString() + "|" + p.Name;
                    button.Click += Button_ClickOnHeader;


                    Grid.SetColumn(button, 2);
                    g.Children.Add(button);


                    Grid.SetRow(g, row);
                    Grid.SetColumn(g, con);
                    grid.Children.Add(g);

                    con++;
                }
                row++;
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                double userHeight = 0;

                // The scale comes from all users' appointments of this day and is set once before
                // the user loop, so every canvas in the row has the same height and hours.
                if (SameTimeScaleforAllDays) // Everybody from users has the same one timescale
                {
                    List<PVAppointment> appjedenden = GetAllAppointmentsInPeriod(day, day.AddDays(1));
                    RecalcStartandEnd(appjedenden, day, day.AddDays(1));
                }


                con = 0;
                foreach (PVUserWithAppointments user in Users)
                {
                    // Own scale: the range of this person's visits of the day only.
                    if (!SameTimeScaleforAllDays) // Everybody has its own time scale
                    {
                        // The own scale uses only this user's appointments overlapping the day.
                        List<PVAppointment> appjedenden = user.GetAppointmentsForPeriod(day, day.AddDays(1));
                        RecalcStartandEnd(appjedenden, day, day.AddDays(1));   
                    }

                    // GenerateDayCanvas must come after RecalcStartandEnd, because it sizes the
                    // canvas from tsStart and tsEnd.
                    Canvas userCanvas = GenerateDayCanvas(user, day);
                    double height = userCanvas.Height;

                    // The row grows to the tallest canvas plus 10 pixels. For example, canvases of
                    // 625 and 445 give a row of 635.
                    if (height > userHeight)
                    {
                        userHeight = height;
                        grid.RowDefinitions[row].MinHeight = userHeight + 10;
                        grid.RowDefinitions[row].Height = new GridLength(userHeight + 10);
                    }


                    // The variable is reused to frame this user's canvas for the day.
                    dayHeader = new Border
                    {
                        BorderBrush = Brushes.DarkBlue,
                        VerticalAlignment = VerticalAlignment.Top,
                        BorderThickness = new Thickness(1),
                        Padding = new Thickness(1),
                        Child = userCanvas
                    };

                    Grid.SetRow(dayHeader, row);
                    Grid.SetColumn(dayHeader, con);
                    grid.Children.Add(dayHeader);
                    con++;
                }
                row++;
            }
        }

        /// <summary>
        /// Show the Grid with users BEHIND - ie. underneath one other
        /// </summary>
        public void ShowAppointmentsInGridPodSebou()
        {
            // Same Loaded guard as the side-by-side builder.
            if (!IsLoaded) return;
            DateTime start = StartDate; 
            Grid grid = GridAppointments;
            int days = PocetDni;


            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();

            // Each day column gets 200 pixels; PocetDni is at least 1, so there is always a
            // column.
            grid.Width = days * 200;

            for (int d = 0; d < days; d++)
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // As in the other layout, definitions run one ahead of the row counter. Each user uses
            // three rows: name header, day headers and canvases.
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });


            Debug.WriteLine("ShowAppointmentGrid");

            // Reloads every user's appointments for the full range before any cell is drawn.
            IAppointments.PrepareAppointments();
            foreach (PVUserWithAppointments u in Users)
            {
                u.Appointments.Clear();
                u.Appointments = IAppointments.GetAppointments(u.cKeyID, start, start.AddDays(days));
                u.FillKeyID(); // Tohle nakonec nepotřebujeme jsme se doplnot Key v [GetAppointments]
            }
            int row = 0;

            

            for (int con = 0; con < Users.Count; con++)
            {
                PVUserWithAppointments p = Users[con];

                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                Border userHeader = new()
                {
                    BorderBrush = Brushes.LightBlue,
                    BorderThickness = new Thickness(2),
                    Padding = new Thickness(4),
                    Child = new TextBlock
                    {
                        Text = p.Name,
                        FontWeight = FontWeights.Bold
                    }
                };
                Grid.SetRow(userHeader, row);
                Grid.SetColumn(userHeader, 0);
                // Spans all day columns; days is never below 1, so the span is valid.
                Grid.SetColumnSpan(userHeader, days);
                grid.Children.Add(userHeader);
                // Records the header row, which is 0, 3, 6 and so on. ListUser_SelectionChanged
                // scrolls to this row at column 0, where this border sits.
                p.ShowInIndex = row;

                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                row++;

                // in every day
                for (int dayIndex = 0; dayIndex < days; dayIndex++)
                {
                    DateTime day = start.AddDays(dayIndex);

                    TextBlock dayHeader = new()
                    {
                        Text = day.ToString("dd.MM.yyyy dddd"),
                        FontWeight = FontWeights.Bold,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(4)
                    };

                    // Svatky is filled for the day's year before the lookup. A found entry adds
                    // its Nazev to the header and colours it red; otherwise Sunday is red,
                    // Saturday violet and other days black.
                    Svatky.AddSvatky(day.Year);
                    Svatek? svatek = Svatky.NajdiSvatek(day);

                    if (svatek == null)
                    {
                        switch (day.DayOfWeek)
                        {
                            case DayOfWeek.Sunday: dayHeader.Foreground = Brushes.Red; break;
                            case DayOfWeek.Saturday: dayHeader.Foreground = Brushes.Violet; break;
                            default: dayHeader.Foreground = Brushes.Black; break;
                        }
                    }
                    else
                    {
                        dayHeader.Text = dayHeader.Text + " " + svatek.Nazev;
                        dayHeader.Foreground = Brushes.Red;
                    }

                    Grid g = new() { Margin = new Thickness(1) };
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

                    g.Children.Add(dayHeader);

                    Button button = new()
                    { 
                        Content = new Image
                            {
                                Width = 16,
                                Height = 16,
                                Source = new BitmapImage(new Uri("pack://application:,,,/kalendar/graphics/lupa.png"))
                            }, 
                        Background = Brushes.Transparent 
                    };

                    Grid.SetColumn(button, 2);
                    g.Children.Add(button);


                    Grid.SetRow(g, row);
                    Grid.SetColumn(g, dayIndex);
                    grid.Children.Add(g);
                    // Same tag format as the side-by-side layout, parsed by Button_ClickOnHeader.
                    button.Tag = p.iKeyID.ToString() + "|" + p.cKeyID.Trim() + "|" + day.ToString() + "|" + p.Name;
                    button.Click += Button_ClickOnHeader;
                }

                row++;

                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                double userHeight = 0;

                // Here the shared scale is per user: it is computed from the user's appointments
                // across the whole visible range, so all the user's day canvases get the same
                // hours. Time-of-day minima and maxima are taken across all those days.
                if (SameTimeScaleforAllDays) // Everybody from users has the same one timescale
                { 
                    List<PVAppointment> appjedenden = p.GetAppointmentsForPeriod(start, start.AddDays(days));
                    RecalcStartandEnd(appjedenden, start, start.AddDays(days));
                }

                // in every day
                for (int dayIndex = 0; dayIndex < days; dayIndex++)
                {
                    DateTime day = start.AddDays(dayIndex);

                    if (!SameTimeScaleforAllDays) // is allowed to Everybody to have own one time scale
                    {
                        // Own scale for this single day of this user.
                        List<PVAppointment> appjedenden = p.GetAppointmentsForPeriod(day, day.AddDays(1));
                        RecalcStartandEnd(appjedenden, day, day.AddDays(1));
                    }

                    Canvas userCanvas = GenerateDayCanvas(p, day);
                    double height = userCanvas.Height;

                    // Row height follows the tallest day canvas of this user, plus 10 pixels.
                    if (height > userHeight)
                    {
                        userHeight = height;
                        grid.RowDefinitions[row].MinHeight = userHeight + 10;
                        grid.RowDefinitions[row].Height = new GridLength(userHeight + 10);
                    }


                    userHeader = new Border
                    {
                        BorderBrush = Brushes.DarkBlue,
                        VerticalAlignment = VerticalAlignment.Top,
                        BorderThickness = new Thickness(1),
                        Padding = new Thickness(1),
                        Child = userCanvas
                    };

                    Grid.SetRow(userHeader, row);
                    Grid.SetColumn(userHeader, dayIndex);
                    grid.Children.Add(userHeader);
                }
                row++;
            }
        }

        /// <summary>
        /// On Header button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_ClickOnHeader(object sender, RoutedEventArgs e)
        {
            // The tag is expected as iKeyID|cKeyID|date|name. int.Parse and DateTime.Parse throw
            // on text they cannot read.
            if (sender is FrameworkElement element && element.Tag is string optag)
            {
                string[] array = optag.Split(new char[] { '|' });
                int iKeyID = int.Parse(array[0]);
                string cKeyID = array[1];
                DateTime myLeadDate = DateTime.Parse(array[2]);
                string cName = array[3];

                // Each click opens a new window, shown without blocking this control.
                WindowCalendar calendar = new(myLeadDate, iKeyID, cKeyID, cName);
                calendar.Show();
            }
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        { }


        /// <summary>
        /// RoundUpto 15 minutes
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private static TimeSpan RoundUpTo15Minutes(TimeSpan time)
        {
            // Rounds up by whole quarters. For example, 16:05 is 965 minutes, 965/15 = 64.33, the
            // ceiling is 65, and 65 × 15 = 975 minutes = 16:15. Exact multiples stay as they are,
            // and any leftover seconds also round up.
            int totalMinutes = (int)Math.Ceiling(time.TotalMinutes / 15) * 15;
            return TimeSpan.FromMinutes(totalMinutes);
        }

        /// <summary>
        /// RoundDown 15 minutes
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private static TimeSpan RoundDownTo15Minutes(TimeSpan time)
        {
            // The integer cast drops seconds, then division truncates. For example, 07:52 is 472
            // minutes, 472/15 = 31, and 31 × 15 = 465 minutes = 07:45.
            int totalMinutes = ((int)time.TotalMinutes / 15) * 15;
            return TimeSpan.FromMinutes(totalMinutes);
        }

        /// <summary>
        /// Do the magic stuff, ie. show the contents of calendars in proper time.
        /// User must have [StartHour] and [EndHour] set, for the case, that the appointments cKeyID is unique
        /// </summary>
        /// <param name="appjedenden"> list of all appointments from one day</param>
        /// <param name="startOfDay">starting day</param>
        /// <param name="endOfDay">endinf day</param>
        private void RecalcStartandEnd(List<PVAppointment> appjedenden, DateTime startOfDay, DateTime endOfDay)
        {
            // Default hours, later replaced by the owner's hours when the list belongs to one user
            // only.
            TimeSpan tsuserstart = StartHourStandard, tsuserend = EndHourStandard;


            if (UniquecKeyIDInList(appjedenden) && appjedenden.Count > 0)
            {
                PVUserWithAppointments? user = FindUser(appjedenden[0].cKeyID);

                if (user != null)
                {
                    if (user.StartHour != null)

                        tsuserstart = (TimeSpan)user.StartHour;
                    
                    if (user.EndHour != null)
                        tsuserend = (TimeSpan)user.EndHour;
                    
                }
            }


            // Four aggregates are taken over starts and ends that fall inside [startOfDay,
            // endOfDay). A min with nothing to measure gives 24:00 and a max gives 00:00, and the
            // branches below test for these sentinel pairs.
            if (appjedenden.Count > 0)
            {
                TimeSpan startmin = appjedenden
                    .Where(a => a.Start >= startOfDay && a.Start < endOfDay)
                    .Select(a => a.Start.TimeOfDay)
                    .DefaultIfEmpty(TimeSpan.FromHours(24))
                    .Min();
                TimeSpan endmax = appjedenden
                    .Where(a => a.End >= startOfDay && a.End < endOfDay)
                    .Select(a => a.End.TimeOfDay)
                    .DefaultIfEmpty(TimeSpan.FromHours(0))
                    .Max();
                TimeSpan endmin = appjedenden
                    .Where(a => a.End >= startOfDay && a.End < endOfDay)
                    .Select(a => a.End.TimeOfDay)
                    .DefaultIfEmpty(TimeSpan.FromHours(24))
                    .Min();
                TimeSpan startmax = appjedenden
                    .Where(a => a.Start >= startOfDay && a.Start < endOfDay)
                    .Select(a => a.Start.TimeOfDay)
                    .DefaultIfEmpty(TimeSpan.FromHours(0))
                    .Max();

                // Kontrola -> pokud je bohatý den celý - kompletně obsazený až 24:00
                if (endmin == TimeSpan.FromDays(1) && endmax == TimeSpan.Zero && startmin == TimeSpan.FromDays(1) && startmax == TimeSpan.Zero)
                {
                    tsStart = tsuserstart;
                    tsEnd = tsuserend;
                }

                // Kontrola první výskyt, začít v den bez plánovaných akcí
                else if (startmin == TimeSpan.FromDays(1) && startmax == TimeSpan.Zero)
                {
                    tsuserstart = StartHourStandard;
                    if (appjedenden.Count > 0)
                    {
                        PVUserWithAppointments? user = FindUser(appjedenden[0].cKeyID);
                        if (user != null && user.StartHour != null)
                            tsuserstart = (TimeSpan)user.StartHour;
                        
                    }

                    // Start from midnight when the user's start hour would hide the earliest end.
                    tsStart = tsuserstart > endmin ? TimeSpan.Zero : tsuserstart;
                    tsEnd = endmax;
                    if (tsStart > tsEnd) tsStart = tsEnd;
                }

                // Kontrola druhý výskyt : večer
                else if (endmin == TimeSpan.FromDays(1) && endmax == TimeSpan.Zero)
                {
                    tsuserend = EndHourStandard;
                    if (appjedenden.Count > 0)
                    {
                        PVUserWithAppointments? user = FindUser(appjedenden[0].cKeyID);
                        if (user != null && user.EndHour != null)
                            tsuserend = (TimeSpan)user.EndHour;
                        
                    }
                    tsStart = startmin;

                    tsEnd = tsuserend < tsStart ? tsStart : tsuserend;
                }
                else
                {
                    // When the earliest end comes before the earliest start, an appointment from
                    // before the window is still running, and the scale starts at midnight.
                    if (endmin < startmin)
                    {

                        if (endmin < startmin)
                            tsStart = TimeSpan.Zero;
                        
                        else
                            tsStart = endmin - TimeSpan.FromMinutes(15);
                        

                        if (tsStart.TotalMinutes < 0) tsStart = TimeSpan.FromMinutes(0);
                    }
                    else
                    {
                        tsStart = startmin;
                    }

                    // When the latest start comes after the latest end, something continues past
                    // the window, so the scale runs to 23:59:59. For example, 09:00–10:00 and
                    // 22:00–02:00 the next day give endmax 10:00 and startmax 22:00, so the end is
                    // 23:59:59.
                    if (endmax < startmax)
                    {
                        tsEnd = TimeSpan.FromDays(1) - TimeSpan.FromSeconds(1);
                    }
                    else
                    {
                        tsEnd = endmax;
                    }

                }
            }
            else
            {
                // An empty list never passes the one-owner check, so an empty cell shows
                // StartHourStandard to EndHourStandard, 06:00–16:00 by default.
                tsStart = tsuserstart;
                tsEnd = tsuserend;
            }

            if (SameTimeScaleforAllDays)
            {
                // if [MultiDay] -> find out if its true
                bool manyDays = appjedenden
                    .Where(a => a.Start >= startOfDay && a.Start < endOfDay)
                    .Where(a => (a.End.Date - a.Start.Date).TotalDays > 2)
                    .Any();

                // A long appointment widens the scale to at least the user's hours, so its bar has
                // room on every day it covers.
                if (manyDays)
                {
                    if (tsStart > tsuserstart)
                        tsStart = tsuserstart;
                    if (tsEnd < tsuserend)
                        tsEnd = tsuserend;
                }

            }

            // A start of a whole day or more is replaced by the user's start hour.
            if (tsStart.Days > 0) tsStart = tsuserstart;
            // Rounding outward to quarters keeps the 15-minute labels aligned. For example,
            // 07:10–15:50 becomes 07:00–16:00, and 23:59:59 becomes 24:00.
            tsStart = RoundDownTo15Minutes(tsStart);
            tsEnd = RoundUpTo15Minutes(tsEnd);
        }

        // Generate the day canvas for one user
        public Canvas GenerateDayCanvas(PVUserWithAppointments user, DateTime day)
        {
            // One pixel per minute plus 25 pixels at the bottom. For example, 06:00–16:00 is 600
            // minutes, giving 625 pixels.
            double sizeInCanvas = (tsEnd - tsStart).TotalMinutes * 1.0 + 25;

            Canvas canvas = new()
            {
                Background = Brushes.WhiteSmoke,
                Height = sizeInCanvas,
                MinHeight = sizeInCanvas,
                Width = 180,
            };

            // Number of 15-minute steps, rounded up when the range is not a whole number of
            // quarters. After RecalcStartandEnd rounds the ends, 600 minutes give exactly 40.
            int i = (int)((tsEnd - tsStart).TotalMinutes / 15.0);
            if ((int)((tsEnd - tsStart).TotalMinutes / 15.0) < (tsEnd - tsStart).TotalMinutes / 15.0) i++;

            // The loop is inclusive, so 40 steps draw 41 labels, one on each end.
            for (int min = 0; min <= i; min++)
            {
                TimeSpan time = tsStart.Add(TimeSpan.FromMinutes(min * 15));
                TextBlock timeText = new()
                {
                    Text = time.ToString("hh\\:mm"),
                    FontSize = 10,
                    Foreground = Brushes.Gray,
                };

                // Each label sits 4 pixels above its tick so the text lines up with the minute
                // offset.
                Canvas.SetTop(timeText, (min * 15) * 1.0 - 4);
                Canvas.SetLeft(timeText, 2);
                canvas.Children.Add(timeText);
            }

             // set default
            TimeSpan tsuserstart = StartHourStandard;

            // The cell user's start hour, or the standard one, is where appointments that began on
            // an earlier day are drawn from.
            if (user.StartHour != null)
                tsuserstart = (TimeSpan)user.StartHour;
            // Bars start 50 pixels from the left, leaving room for the time labels.
            double left = 50;
            List<PVAppointment> ap = user.GetAppointmentsForOneDay(day);


            // jednotlivé schůzky
            foreach (PVAppointment appt in ap)
            {
                TimeSpan start = appt.Start.TimeOfDay;
                TimeSpan end = appt.End.TimeOfDay;

                // Appointments not marked All are skipped on Sundays, on days where
                // Svatky.NajdiSvatek finds an entry with a non-empty Nazev, and, for OnlyDay5, on
                // Saturdays.
                if (appt.KdyJePracovniDen != KdyJePracovniDen.All)
                {
                    if (day.DayOfWeek == DayOfWeek.Sunday)
                        continue;
                    Svatky.AddSvatky(day.Year);
                    Svatek? svatek = Svatky.NajdiSvatek(day);

                    if (svatek != null && !string.IsNullOrEmpty(svatek.Nazev))  // nechci kreslit den, který je svátek
                        continue;

                    if (day.DayOfWeek == DayOfWeek.Saturday && appt.KdyJePracovniDen == KdyJePracovniDen.OnlyDay5)  // pro soboty
                        continue;

                }

                // Přepsat čas na začátek dne, pokud je start nebo konec dřív než dnešní začátek
                if (appt.Start.Date < day.Date)
                {
                    start = tsuserstart;
                    if (appt.End.TimeOfDay < tsuserstart)  // viď. případ, kdy schůzka končí dřív než je dnešní začátek (viď. L017708)
                    {
                        PVUserWithAppointments? owner = FindUser(appt.cKeyID);
                        start = owner != null && owner.StartHour != null ? (TimeSpan)owner.StartHour : tsStart;
                    }
                }
                // An appointment that continues past this day is drawn to its owner's EndHour, or
                // to tsEnd when the owner is not found or has none.
                if (appt.End.Date > day.Date)
                {
                    PVUserWithAppointments? owner = FindUser(appt.cKeyID);
                    end = owner != null && owner.EndHour != null ? (TimeSpan)owner.EndHour : tsEnd;
                }

                // Compute top, height of an appointment
                double top = (start - tsStart).TotalMinutes * 1.0;
                // Times before the scale start are clamped to the top edge.
                if (top < 0) top = 0;

                double height = (end - start).TotalMinutes * 1.0;
                // For example, a 10:00–10:03 appointment would be 3 pixels high, so it gets 5.
                if (height < 5.0) height = 5; // minimum height

                // The bar is trimmed to the canvas bottom only when more than 5 pixels remain
                // there. For example, on a 625-pixel canvas, top 600 and height 60 become height
                // 25; at top 622 the bar keeps its height and overruns.
                if (top + height > canvas.Height && canvas.Height - top > 5)
                    height = canvas.Height - top;

                // The tooltip and the text remove this day's short date from the appointment's
                // date text, leaving the times.
                Border border = new()
                {
                    Background = appt.Background,
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(0.5),
                    Width = 120,
                    Height = height,
                    ToolTip = appt.Subject + " (" + appt.ToDateTimeString().Replace(day.ToShortDateString(), "") + ")",
                    Padding = new Thickness(2),
                };

                // Each loop pass has its own appt variable, so every handler acts on its own
                // appointment. A left press asks the source to show the detail; a right press
                // attaches a fresh menu whose first item asks the source to remove the
                // appointment, while the second item has no handler.
                border.MouseDown += (object o, MouseButtonEventArgs e) =>
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        IAppointments.ShowAppointmentDetail(appt);
                    }
                    else if (e.RightButton == MouseButtonState.Pressed)
                    {
                        Border? b = o as Border;
                        ContextMenu contextMenu = new();

                        MenuItem menuItem = new()
                        {
                            Header = "Odstranit"
                        };
                        menuItem.Click += (ox, ea) => IAppointments.RemoveAppointment(appt);
                        contextMenu.Items.Add(menuItem);

                        Separator sep = new();
                        contextMenu.Items.Add(sep);

                        menuItem = new MenuItem
                        {
                            Header = "Zpět"
                        };
                        contextMenu.Items.Add(menuItem);


                        if (b != null)
                            b.ContextMenu = contextMenu;
                    }

                };

                TextBlock iText = new()
                {
                    Text = appt.Subject + " (" + appt.ToDateTimeString().Replace(day.ToShortDateString(), "") + ")",
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = appt.Foreground,
                    FontSize = 10
                };


                border.Child = iText;
                Canvas.SetTop(border, top);
                Canvas.SetLeft(border, left);
                canvas.Children.Add(border);

            }

            return canvas;
        }

        private void ListUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselection alone carries no user to scroll to.
            if (e.AddedItems.Count == 0) return;
            int y = 0, x = 0;
            PVUserWithAppointments? selectedUser = e.AddedItems[0] as PVUserWithAppointments;

            if (selectedUser != null)
            {
                // Side by side, the user is a column and the target is row 1, the first day's user
                // header. Stacked, the target is the user's header row at column 0.
                if (ShowVedleSebe)
                {
                    x = selectedUser.ShowInIndex;                                        
                    y = 1;
                }
                else
                {
                    y = selectedUser.ShowInIndex;
                    x = 0;
                }
            }

            // Children are matched by row and column; side by side the user headers are in row 1.
            ScrollToGridCell(GridAppointments, ScrollAppointment, y, x);
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared date keeps the previous start date.
            StartDate = DatePicker.SelectedDate ?? StartDate;
            ShowAppointmentsInGrid();
        }

        private void ComboBoxShowDaysInGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection keeps the previous mode.
            ShowDaysInGrid = (ViewModeEnum)(ComboBoxShowDaysInGrid.SelectedValue ?? ShowDaysInGrid);
            ShowAppointmentsInGrid();
        }

        /// <summary>
        /// Checked also fires when Loaded sets IsChecked; the redraw then returns early only if
        /// IsLoaded is still false.
        /// </summary>
        private void RadioButtonPodSebou_Checked(object sender, RoutedEventArgs e)
        {
            ShowVedleSebe = false;
            ShowAppointmentsInGrid();
        }

        private void RadioButtonVedleSebe_Checked(object sender, RoutedEventArgs e)
        {
            ShowVedleSebe = true;
            ShowAppointmentsInGrid();
        }

        private void RadioButtonOsaAno_Checked(object sender, RoutedEventArgs e)
        {
            SameTimeScaleforAllDays = true;
            ShowAppointmentsInGrid();
        }

        private void RadioButtonOsaNe_Checked(object sender, RoutedEventArgs e)
        {
            SameTimeScaleforAllDays = false;
            ShowAppointmentsInGrid();
        }

        private void ScrollToGridCell(Grid grid, ScrollViewer scrollViewer, int rowIndex, int colIndex)
        {
            // The first FrameworkElement found at that row and column is used; a child that is not
            // yet loaded scrolls once its Loaded event fires.
            foreach (UIElement child in grid.Children)
            {
                if (Grid.GetRow(child) == rowIndex && Grid.GetColumn(child) == colIndex)
                {
                    if (child is FrameworkElement fe)
                    {
                        if (!fe.IsLoaded)
                            fe.Loaded += (s, e) => ScrollToElement(scrollViewer, fe);
                        
                        else
                            ScrollToElement(scrollViewer, fe);
                        
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The element's top-left corner, measured relative to the ScrollViewer, becomes both
        /// scroll offsets. TransformToAncestor throws when the element is not a descendant of the
        /// viewer, and that error is only written to the debug output.
        /// </summary>
        private void ScrollToElement(ScrollViewer scrollViewer, FrameworkElement element)
        {
            try
            {
                GeneralTransform transform = element.TransformToAncestor(scrollViewer);
                Point position = transform.Transform(new Point(0, 0));
                scrollViewer.ScrollToHorizontalOffset(position.X);
                scrollViewer.ScrollToVerticalOffset(position.Y);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"ScrollToElement failed: {ex.Message}");
            }
        }
    }
}
