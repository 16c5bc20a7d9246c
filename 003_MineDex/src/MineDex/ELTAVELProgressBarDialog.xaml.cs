/*
 * A WPF window that shows a progress bar, the elapsed time, an estimated total time and an
 * optional status text. Callers set ProgressValue or call the IProgressContext methods. Most of
 * those methods queue work on the dispatcher at Background priority and then pump the queue with
 * DoEvents, so changes show even while the UI thread is busy. RefreshTime stamps actualTime, and
 * RefreshTimeActual and RefreshTimeEnd then format the two times from startTime, actualTime and
 * the bar's value and maximum. Start resets startTime and Finish closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using System.Threading;
namespace MineDex
{
    /// <summary>
    /// Interaction logic for ELTAVELProgressBarDialog.xaml
    /// </summary>
    public partial class ELTAVELProgressBarDialog : Window,IProgressContext
    {
    #region Members

        /// <summary>
        /// Set by the constructors that take a title, and again by Start; the refresh methods read
        /// it on the dispatcher.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// Stamped by RefreshTime just before the elapsed and estimated times are formatted.
        /// </summary>
        private DateTime actualTime;

    #endregion

    #region Frame
    
        /// <summary> 
        /// Executes queued events and then returns.
        /// </summary>
        public static void DoEvents()
        {
            // The empty delegate is invoked synchronously at Background priority, so the call
            // returns only after higher-priority items and earlier Background items have run,
            // which lets pending updates render. With no current application nothing happens.
            if (System.Windows.Application.Current!=null)
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                                                                      new ThreadStart(delegate { }));
        }
     
    #endregion

    #region static
        /// <summary>
        /// Shows or collapses TextStatus and raises IsVisibleTextStatusChanged; the default is
        /// true.
        /// </summary>
        public static DependencyProperty IsVisibleTextStatusProperty =
            DependencyProperty.Register("IsVisibleTextStatus", typeof(bool), typeof(ELTAVELProgressBarDialog),
                                        new FrameworkPropertyMetadata(true,
                                                    FrameworkPropertyMetadataOptions.AffectsRender,
                                                    OnIsVisibleTextStatusChanged));

        public static readonly RoutedEvent IsVisibleTextStatusChangedEvent =
            EventManager.RegisterRoutedEvent("IsVisibleTextStatusChanged", RoutingStrategy.Bubble,
                                             typeof(RoutedPropertyChangedEventHandler<bool>),
                                             typeof(ELTAVELProgressBarDialog));
        public bool IsVisibleTextStatus
        {
            get { return (bool)GetValue(IsVisibleTextStatusProperty); }
            set { SetValue(IsVisibleTextStatusProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<bool> IsVisibleTextStatusChanged
        {
            add { AddHandler(IsVisibleTextStatusChangedEvent, value); }
            remove { RemoveHandler(IsVisibleTextStatusChangedEvent, value); }
        }

        private static void OnIsVisibleTextStatusChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ELTAVELProgressBarDialog b = (ELTAVELProgressBarDialog)sender;
            b.OnIsVisibleTextStatusChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// The routed event is raised after the visibility has been applied and carries the old and
        /// new values.
        /// </summary>
        private void OnIsVisibleTextStatusChanged(bool oldValue, bool newValue)
        {
            TextStatus.Visibility = (newValue) ? Visibility.Visible : Visibility.Collapsed;
            RoutedPropertyChangedEventArgs<bool> e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue);
            e.RoutedEvent = IsVisibleTextStatusChangedEvent;
            RaiseEvent(e);
        }







        /// <summary>
        /// Writing ProgressValue moves the bar and refreshes the times; writing the value it
        /// already holds does not invoke the change callback.
        /// </summary>
        public static DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(int), typeof(ELTAVELProgressBarDialog), 
                                        new FrameworkPropertyMetadata(0,
                                                    FrameworkPropertyMetadataOptions.AffectsRender, 
                                                    OnProgressValueChanged));

        public static readonly RoutedEvent ProgressValueChangedEvent = 
            EventManager.RegisterRoutedEvent("ProgressValueChanged", RoutingStrategy.Bubble, 
                                             typeof(RoutedPropertyChangedEventHandler<int>), 
                                             typeof(ELTAVELProgressBarDialog));
        public int ProgressValue
        {
            get { return (int)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<int> ProgressValueChanged
        {
            add { AddHandler(ProgressValueChangedEvent, value); }
            remove { RemoveHandler(ProgressValueChangedEvent, value); }
        }

        private static void OnProgressValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ELTAVELProgressBarDialog b = (ELTAVELProgressBarDialog)sender;
            b.OnProgressValueChanged((int)e.OldValue, (int)e.NewValue);
        }

        private void OnProgressValueChanged(int oldValue, int newValue)
        {
            // The value is set before RefreshTime so the estimate uses it, and UpdateLayout makes
            // the bar measure now instead of on a later layout pass.
            ProgressBar.Value = newValue;
            RefreshTime();

            ProgressBar.UpdateLayout();

            RoutedPropertyChangedEventArgs<int> e = new RoutedPropertyChangedEventArgs<int>(oldValue, newValue);
            e.RoutedEvent = ProgressValueChangedEvent;
            RaiseEvent(e);
        }


    
        /// <summary>
        /// Only the bar's maximum is updated here. The time estimate reads the bar's maximum, which
        /// the constructors with max set too.
        /// </summary>
        public static DependencyProperty ProgressMaxValueProperty =
            DependencyProperty.Register("ProgressMaxValue", typeof(int), typeof(ELTAVELProgressBarDialog), 
                                        new FrameworkPropertyMetadata(100,
                                                    FrameworkPropertyMetadataOptions.AffectsRender,
                                                    OnProgressMaxValueChanged));

        public static readonly RoutedEvent ProgressMaxValueChangedEvent =
            EventManager.RegisterRoutedEvent("ProgressMaxValueChanged", RoutingStrategy.Bubble, 
                                             typeof(RoutedPropertyChangedEventHandler<int>), 
                                             typeof(ELTAVELProgressBarDialog));
        public int ProgressMaxValue
        {
            get { return (int)GetValue(ProgressMaxValueProperty); }
            set { SetValue(ProgressMaxValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<int> ProgressMaxValueChanged
        {
            add { AddHandler(ProgressMaxValueChangedEvent, value); }
            remove { RemoveHandler(ProgressMaxValueChangedEvent, value); }
        }

        private static void OnProgressMaxValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ELTAVELProgressBarDialog b = (ELTAVELProgressBarDialog)sender;
            b.OnProgressMaxValueChanged((int)e.OldValue, (int)e.NewValue);
        }

        private void OnProgressMaxValueChanged(int oldValue, int newValue)
        {
            ProgressBar.Maximum = newValue;

            RoutedPropertyChangedEventArgs<int> e = new RoutedPropertyChangedEventArgs<int>(oldValue, newValue);
            e.RoutedEvent = ProgressMaxValueChangedEvent;
            RaiseEvent(e);
        }
    
#endregion


        private bool canceled = false;
        public bool Canceled
        {
            get { return canceled; }
        }

        /// <summary>
        /// Sums TextEnd, the bar and a 20-unit margin, and adds TextStatus only while it is
        /// visible. Example: heights 16 and 20 give 56. The grid is resized only when that sum
        /// differs from the window's ActualHeight.
        /// </summary>
        private void RecalcHeight()
        {
            double nh = 20 +  TextEnd.ActualHeight+ ProgressBar.ActualHeight;

            if (TextStatus.Visibility == Visibility.Visible)
            {
                nh += TextStatus.ActualHeight;
            }

            if (nh != this.ActualHeight)
            {
                Grid.Height = nh;
            }
        }
        public DateTime ActualTime
        {
            get { return actualTime; }
        }
        public DateTime StartTime
        {
            get { return startTime; }
        }
        /// <summary>
        /// Keeps the bar's default maximum and the visible status text; startTime is set here, so
        /// times show without calling Start.
        /// </summary>
        public ELTAVELProgressBarDialog(string cTitle)
        {
            InitializeComponent();
            this.Title = cTitle;

            this.ProgressBar.Value = 0;
            startTime = DateTime.Now;
        }
        /// <summary>
        /// Setting IsVisibleTextStatus to false runs its change callback and collapses TextStatus,
        /// so RecalcHeight then leaves it out.
        /// </summary>
        public ELTAVELProgressBarDialog(string cTitle,int max)
        {
            InitializeComponent();
            this.Title = cTitle;

            this.ProgressBar.Value =0;
            this.ProgressBar.Maximum = max;
            this.IsVisibleTextStatus = false;
            
            startTime = DateTime.Now;
            RecalcHeight();
        }
        public ELTAVELProgressBarDialog(string cTitle, int max,int max2)
        {
            InitializeComponent();
            this.Title = cTitle;

            this.ProgressBar.Value = 0;
            this.ProgressBar.Maximum = max;
            this.IsVisibleTextStatus = false;

            startTime = DateTime.Now;
            RecalcHeight();
        }
        /// <summary>
        /// lshowmessage decides whether TextStatus is shown and counted in the height.
        /// </summary>
        public ELTAVELProgressBarDialog(string cTitle,int max, bool lshowmessage )
        {
            InitializeComponent();
            this.Title = cTitle;
            this.ProgressBar.Value =0;
            this.ProgressBar.Maximum = max;
            this.IsVisibleTextStatus = lshowmessage;

            startTime = DateTime.Now;
            RecalcHeight();
        }
        public ELTAVELProgressBarDialog(string cTitle, int max, int max2, bool lshowmessage)
        {
            InitializeComponent();
            this.Title = cTitle;

            this.ProgressBar.Value = 0;
            this.ProgressBar.Maximum = max;
            this.IsVisibleTextStatus = lshowmessage;

            startTime = DateTime.Now;
            RecalcHeight();
        }
        /// <summary>
        /// startTime stays default (year 1) until Start runs. The year checks in RefreshTimeEnd
        /// and RefreshTimeActual show no times until then.
        /// </summary>
        public ELTAVELProgressBarDialog()
        {
            InitializeComponent();
        }
       
        


        #region IProgressContext Members

        /// <summary>
        /// Runs the update inline on the UI thread, or queues it at Normal priority from any other
        /// thread, and in both cases pumps the dispatcher afterwards. Setting the bar directly
        /// bypasses ProgressValue, so no ProgressValueChanged is raised.
        /// </summary>
        public void UpdateProgress(double progress)
        {
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                this.ProgressBar.Value = progress;
                // Turns a null text into an empty one and leaves existing text unchanged.
                this.TextStatus.Text = this.TextStatus.Text ?? "";
                RefreshTime();
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
                                                                                              {
                                                                                                  this.ProgressBar.Value = progress;
                                                                                                  this.TextStatus.Text = this.TextStatus.Text ?? "";
                                                                                                  RefreshTime();
                                                                                              });

            }
            DoEvents();
        }

        public void UpdateProgress2(double progress)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new SendOrPostCallback (delegate(object state)
                                        {
                                            RefreshTime();
                                        }), null); 

            DoEvents();
        }
        /// <summary>
        /// Replaces the whole status text and moves the caret to its end. The work is queued at
        /// Background, so the text appears once DoEvents has pumped the queue.
        /// </summary>
        public void UpdateStatus(string status)
        {

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new SendOrPostCallback(delegate(object state)
                                        {
                                            this.TextStatus.Text = status;
                                            this.TextStatus.CaretIndex = this.TextStatus.Text.Length;
                                           
                                        }), null);



            DoEvents();
        }
        
        /// <summary>
        /// The elapsed time restarts from the moment the queued item runs, not from this call.
        /// </summary>
        public void Start()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new SendOrPostCallback(delegate(object state)
                                        {
                                            startTime = DateTime.Now;
                                        }), null);
        }
        /// <summary>
        /// Closing is queued, so updates queued before it at the same or a higher priority still
        /// run first.
        /// </summary>
        public void Finish()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new SendOrPostCallback(delegate(object state)
                                        {
                                            Close();
                                        }), null);
        }

        #endregion

        /// <summary>
        /// Existing text is kept: only a null text becomes empty, and the times are refreshed.
        /// </summary>
        public void ClearMessages()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new SendOrPostCallback(delegate(object state)
                                        {
                                            this.TextStatus.Text = this.TextStatus.Text ?? "";
                                            RefreshTime();
                                        }), null);
            DoEvents();
        }

        /// <summary>
        /// Touches TextStatus and the layout directly, so it must run on the UI thread;
        /// UpdateProgress and the change callbacks call it there.
        /// </summary>
        public void RefreshTime()
        {
            this.TextStatus.Text = this.TextStatus.Text ?? "";
            RecalcHeight();


            this.actualTime = DateTime.Now;
            RefreshTimeActual();
            RefreshTimeEnd();
            DoEvents();
        }

        protected void RefreshTimeEnd()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new SendOrPostCallback(delegate(object state)
                                        {
                                            // The estimate is made only once both times are real
                                            // (year 2000 or later), ordered, and the bar is off
                                            // zero.
                                            if (actualTime.Year >= 2000 && startTime.Year >= 2000
                                              && actualTime >= startTime)
                                            {

                                                TimeSpan ts = (actualTime - startTime);
                                                if (ProgressBar.Value != 0)
                                                {
                                                    // koef is maximum over value, scaling the elapsed
                                                    // time up to a full bar. Example: maximum 100, value
                                                    // 25 and 30 s elapsed give koef 4 and 120 s, shown
                                                    // as 00:02:00.
                                                    double koef = ProgressBar.Maximum / ProgressBar.Value;

                                                    double real_time = ts.TotalSeconds*koef;

                                                    TimeSpan ts_real_time = TimeSpan.FromSeconds(Math.Round(real_time, 0));
                                                    TextEnd.Text = ts_real_time.ToString();

                                                }

                                            }
                                        }), null);
        }

        protected void RefreshTimeActual()
        {
             this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new SendOrPostCallback(delegate(object state)
                                                 {
                if (startTime.Year < 2000) return; // not started yet, as in RefreshTimeEnd
                // Elapsed time is rounded to whole seconds, so 75.6 s shows as 00:01:16.
                TimeSpan tsntime = (actualTime - startTime);
                TimeSpan tsntime2 =  TimeSpan.FromSeconds(
                    Math.Round(tsntime.TotalSeconds,0));

                TextActual.Text = tsntime2.ToString();
             }), null);

            DoEvents();
        }

      
    }
}
