/*
 * A TabControl variant with a Title dependency property; each change of Title is announced as a
 * bubbling TitleChanged routed event carrying the old and new text. The static WPF change callback
 * hands off to an instance method, which builds and raises that event. The TemplatePart attribute
 * names PART_SelectedContentHost, the content host element a control template for this class is
 * expected to supply.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SymeRex.Kalendar
{

    [TemplatePart(Name = "PART_SelectedContentHost", Type = typeof(FrameworkElement))]
    public class ELTAVELOutlookBar : TabControl
    {
        /// <summary>
        /// Assigned once in the static constructor. Its default is "Nadpis", and AffectsRender
        /// makes each change invalidate rendering.
        /// </summary>
        public static DependencyProperty TitleProperty;

        /// <summary>
        /// The property and the event are registered once per type. OverrideMetadata points the
        /// default style key at this class, so a style keyed to ELTAVELOutlookBar must exist in the
        /// theme resources.
        /// </summary>
        static ELTAVELOutlookBar()
        {
            TitleProperty = DependencyProperty.Register(
        "Title",
        typeof(string),
        typeof(ELTAVELOutlookBar),
        new FrameworkPropertyMetadata(
          "Nadpis",
          FrameworkPropertyMetadataOptions.AffectsRender,
          new PropertyChangedCallback(ELTAVELOutlookBar.OnTitleChanged)));
            TitleChangedEvent = EventManager.RegisterRoutedEvent("TitleChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), typeof(ELTAVELOutlookBar));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ELTAVELOutlookBar), new FrameworkPropertyMetadata(typeof(ELTAVELOutlookBar)));
        }

        public ELTAVELOutlookBar()
        {
        }

        public string Title
        {
            get
            {
                return (string)this.GetValue(ELTAVELOutlookBar.TitleProperty);
            }
            set
            {
                this.SetValue(ELTAVELOutlookBar.TitleProperty, value);
            }
        }

        public static readonly RoutedEvent TitleChangedEvent;

        public event RoutedPropertyChangedEventHandler<string> TitleChanged
        {
            add
            {
                this.AddHandler(ELTAVELOutlookBar.TitleChangedEvent, value);
            }
            remove
            {
                this.RemoveHandler(ELTAVELOutlookBar.TitleChangedEvent, value);
            }
        }

        /// <summary>
        /// WPF calls this only for objects of the type the property was registered on, or its
        /// subclasses, so the cast holds.
        /// </summary>
        private static void OnTitleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ELTAVELOutlookBar eltavelOutlookBar = (ELTAVELOutlookBar)sender;
            eltavelOutlookBar.OnTitleChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Runs only when WPF reports a real value change, so setting the same title again raises
        /// nothing.
        /// </summary>
        private void OnTitleChanged(string oldValue, string newValue)
        {
            RoutedPropertyChangedEventArgs<string> e = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue);
            e.RoutedEvent = ELTAVELOutlookBar.TitleChangedEvent;
            this.RaiseEvent(e);
        }
    }
}
