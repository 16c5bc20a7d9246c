/*
 * Modal prompt asking for one line of text, with an optional check box shown only when it has a
 * caption. The static ShowInputTextDialog overloads build the window, set title, description and
 * starting values, and show it modally. They copy the text and check box state out only when the
 * user confirms with OK. The CLR property setters write both the dependency property and the named
 * XAML controls, so values set in code show up at once. DefaultText also reacts through its change
 * callback and announces each change with the bubbling DefaultTextChanged routed event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SymeRex.Dialogs
{
    /// <summary>
    /// Interaction logic for ELTAVELInputDialog.xaml
    /// </summary>
    public partial class ELTAVELInputDialog : Window
    {
        /// <summary>
        /// Defaults to false. The CheckBoxValue wrapper also pushes values into the check box, and
        /// the Checked and Unchecked handlers write user clicks back, so property and control stay
        /// in step.
        /// </summary>
        public static readonly DependencyProperty CheckBoxValueProperty =
            DependencyProperty.Register("CheckBoxValue", typeof(bool?), typeof(ELTAVELInputDialog), new PropertyMetadata(false));

        /// <summary>
        /// This metadata has no change callback. Only the Description setter copies the text into
        /// TextPopis, so a value set straight through SetValue does not reach the label.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(ELTAVELInputDialog), new UIPropertyMetadata("Zadejte:"));

        public static readonly DependencyProperty CheckBoxDescriptionProperty =
            DependencyProperty.Register("CheckBoxDescription", typeof(string), typeof(ELTAVELInputDialog), new PropertyMetadata(""));


        /// <summary>
        /// Unlike the other properties, this one has a change callback. Setting it by any route
        /// therefore updates TextVariable and raises DefaultTextChanged.
        /// </summary>
        public static DependencyProperty DefaultTextProperty =
              DependencyProperty.Register("DefaultText", typeof(String), typeof(ELTAVELInputDialog),
                new FrameworkPropertyMetadata(""/* default value for DependencyProperty */, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnDefaultTextChanged)));

        public static readonly RoutedEvent DefaultTextChangedEvent = EventManager.RegisterRoutedEvent(
            "DefaultTextChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<string>), typeof(ELTAVELInputDialog));

        /// <summary>
        /// Shows the prompt with an empty text box. result is the typed text after OK and an empty
        /// string otherwise, and the return value is the window's DialogResult.
        /// </summary>
        public static bool? ShowInputTextDialog(string caption, string title, out string result)
        {
            ELTAVELInputDialog box = new ELTAVELInputDialog();
            box.Title = title;
            box.Description = caption;
            result = "";
            bool? res = box.ShowDialog();
            if (res.Value)
            {
                result = box.ResultText;
            }
            return res;
        }

        /// <summary>
        /// Same as the overload above, but the text box starts with defaulttext.
        /// </summary>
        public static bool? ShowInputTextDialog(string caption, string title, string defaulttext, out string result)
        {
            ELTAVELInputDialog box = new ELTAVELInputDialog();
            box.Title = title;
            box.Description = caption;
            box.DefaultText = defaulttext;
            result = "";
            bool? res = box.ShowDialog();
            if (res.Value)
            {
                result = box.ResultText;
            }
            return res;
        }

        /// <summary>
        /// Both ref arguments are input and output: result pre-fills the text box and checkbox sets
        /// the check box. Both are overwritten only when the user confirms, so cancelling leaves
        /// the caller's values unchanged.
        /// </summary>
        public static bool? ShowInputTextDialog(string description, string title, string checkboxtext, ref string result, ref bool? checkbox)
        {
            ELTAVELInputDialog box = new ELTAVELInputDialog();
            box.Title = title;
            box.Description = description;
            box.DefaultText = result;
            box.CheckBoxDescription = checkboxtext;
            box.CheckBoxValue = checkbox;
            bool? res = box.ShowDialog();
            if (res.Value)
            {
                result = box.ResultText;
                checkbox = box.CheckBoxValue;
            }
            return res;
        }

        /// <summary>
        /// Passes straight through to the text box's MinWidth. It is not a dependency property.
        /// </summary>
        public double MinWidthTextBoxInput
        {
            get { return this.TextVariable.MinWidth; }
            set { this.TextVariable.MinWidth = value; }
        }

        public ELTAVELInputDialog()
        {
            InitializeComponent();
            CheckBox.Checked += CheckBox_Checked;
            CheckBox.Unchecked += CheckBox_Unchecked;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBoxValue = false;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBoxValue = true;
        }

        /// <summary>
        /// Read live from the text box, so it reflects the user's edits. Those edits do not flow
        /// back into DefaultText.
        /// </summary>
        public string ResultText
        {
            get
            {
                return TextVariable.Text;
            }
        }

        /// <summary>
        /// Setting IsChecked fires Checked or Unchecked, whose handlers set this property again
        /// with the same value. That second IsChecked write changes nothing, so the round trip
        /// stops after one pass.
        /// </summary>
        public bool? CheckBoxValue
        {
            set
            {
                this.SetValue(CheckBoxValueProperty, value);
                CheckBox.IsChecked = value;
            }
            get
            {
                return (bool?)GetValue(CheckBoxValueProperty);
            }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set
            {
                this.TextPopis.Text = value;
                this.SetValue(DescriptionProperty, value);
            }
        }

        /// <summary>
        /// A non-empty description shows the check box and opens a 10-pixel spacer row above it. An
        /// empty one hides the check box and closes the row.
        /// </summary>
        public string CheckBoxDescription
        {
            get { return (string)GetValue(CheckBoxDescriptionProperty); }
            set
            {
                this.SetValue(CheckBoxDescriptionProperty, value);
                CheckBox.Content = value;
                if (!String.IsNullOrEmpty(value))
                {
                    CheckBox.Visibility = Visibility.Visible;
                    RowAboveCheckBox.Height = new GridLength(10);
                }
                else
                {
                    CheckBox.Visibility = Visibility.Collapsed;
                    RowAboveCheckBox.Height = new GridLength(0);
                }
            }
        }

        /// <summary>
        /// SetValue triggers OnDefaultTextChanged, which already updates the text box and raises
        /// the event. The direct write after it also covers setting the same value again, when no
        /// change callback fires.
        /// </summary>
        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set
            {
                this.SetValue(DefaultTextProperty, value);
                this.TextVariable.Text = value;
            }
        }


        public event RoutedPropertyChangedEventHandler<string> DefaultTextChanged
        {
            add { AddHandler(DefaultTextChangedEvent, value); }
            remove { RemoveHandler(DefaultTextChangedEvent, value); }
        }

        /// <summary>
        /// Static callback required by the property metadata. It forwards to the instance overload
        /// with typed old and new values.
        /// </summary>
        private static void OnDefaultTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ELTAVELInputDialog dialog = (ELTAVELInputDialog)sender;
            dialog.OnDefaultTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Raises DefaultTextChanged as a bubbling routed event carrying the old and new text.
        /// </summary>
        private void OnDefaultTextChanged(string oldValue, string newValue)
        {
            TextVariable.Text = newValue;
            RoutedPropertyChangedEventArgs<string> args = new RoutedPropertyChangedEventArgs<string>(
                oldValue, newValue) { RoutedEvent = ELTAVELInputDialog.DefaultTextChangedEvent };
            RaiseEvent(args);
        }

        /// <summary>
        /// Setting DialogResult closes the modal window, and that value is what ShowDialog returns
        /// to the static helpers. The cancel button does the same with false.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
