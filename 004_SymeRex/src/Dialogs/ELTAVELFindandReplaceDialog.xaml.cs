/*
 * Collects search and replace text plus whole-word, case and wildcard options, and hands every
 * request to subscribers through events; the dialog itself does no searching. Find and replace
 * handlers do the work and set Handled on the args when they matched something. If Handled is
 * still false afterwards, the dialog reports that no further occurrence was found. Each button
 * first refuses an empty search string, and closing the window raises EndFindandReplace.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SymeRex.Dialogs
{
    /// <summary>
    /// Interaction logic for ELTAVELFindandReplaceDialog.xaml
    /// </summary>
    public partial class ELTAVELFindandReplaceDialog : Window
    {
        public event FindEvent? FindText;
        public event ReplaceEvent? ReplaceText;
        public event ReplaceEvent? ReplaceAllText;
        public event EndFindandReplaceEvent? EndFindandReplace;
        public ELTAVELFindandReplaceDialog()
        {
            InitializeComponent();
            this.Closed += ELTAVELFindandReplaceDialog_Closed;
        }

        /// <summary>
        /// Handlers of EndFindandReplace receive null event args, so they must not read them.
        /// </summary>
        private void ELTAVELFindandReplaceDialog_Closed(object? sender, EventArgs e)
        {
            if (EndFindandReplace != null)
            {
                EndFindandReplace(this, null);
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor, which loads the XAML and hooks Closed, and then
        /// moves keyboard focus to the search box.
        /// </summary>
        public ELTAVELFindandReplaceDialog(Window window) : this()
        {
            TextBoxSearch.Focus();
        }

        /// <summary>
        /// Raises FindText with false as the second argument. ButtonFindNext_Click runs the same
        /// steps and differs only by passing true there.
        /// </summary>
        private void ButtonFind_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(TextBoxSearch.Text))
            {
                MessageBox.Show("Zadejte řetězec pro hledání.");
                return;
            }
            ELTAVELFindArgs args = new ELTAVELFindArgs(TextBoxSearch.Text, false, (bool)CheckBoxWholeWord.IsChecked, (bool)CheckBoxCaseSensitive.IsChecked, (bool)CheckBoxWildCards.IsChecked);
            if (FindText != null)
            {
                FindText(this, args);
            }
            // Handled is the subscriber's only way to report a match back to the dialog.
            if (args.Handled == false)
            {
                MessageBox.Show("Další výskyt se nenašel.");
            }

        }

        private void ButtonFindNext_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(TextBoxSearch.Text))
            {
                MessageBox.Show("Zadejte řetězec pro hledání.");
                return;
            }
            ELTAVELFindArgs args = new ELTAVELFindArgs(TextBoxSearch.Text, true, (bool)CheckBoxWholeWord.IsChecked, (bool)CheckBoxCaseSensitive.IsChecked, (bool)CheckBoxWildCards.IsChecked);
            if (FindText != null)
            {
                FindText(this, args);
            }
            if (args.Handled == false)
            {
                MessageBox.Show("Další výskyt se nenašel.");
            }
        }

        /// <summary>
        /// Same flow as the find buttons, but raises ReplaceText and also carries the replacement
        /// text. ButtonReplaceNext_Click differs only by passing true as the third argument.
        /// </summary>
        private void ButtonReplace_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(TextBoxSearch.Text))
            {
                MessageBox.Show("Zadejte řetězec pro hledání.");
                return;
            }
            ELTAVELReplaceArgs args = new ELTAVELReplaceArgs(TextBoxSearch.Text, TextBoxReplace.Text, false, (bool)CheckBoxWholeWord.IsChecked, (bool)CheckBoxCaseSensitive.IsChecked, (bool)CheckBoxWildCards.IsChecked);
            if (ReplaceText != null)
            {
                ReplaceText(this, args);
            }
            if (args.Handled == false)
            {
                MessageBox.Show("Další výskyt se nenašel.");
            }

        }

        private void ButtonReplaceNext_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(TextBoxSearch.Text))
            {
                MessageBox.Show("Zadejte řetězec pro hledání.");
                return;
            }
            ELTAVELReplaceArgs args = new ELTAVELReplaceArgs(TextBoxSearch.Text, TextBoxReplace.Text, true, (bool)CheckBoxWholeWord.IsChecked, (bool)CheckBoxCaseSensitive.IsChecked, (bool)CheckBoxWildCards.IsChecked);
            if (ReplaceText != null)
            {
                ReplaceText(this, args);
            }
            if (args.Handled == false)
            {
                MessageBox.Show("Další výskyt se nenašel.");
            }
        }

        /// <summary>
        /// Unlike the other buttons, this does nothing when there is no subscriber. It also presets
        /// Handled to true, so replace all never shows the not-found message, whatever the handler
        /// finds.
        /// </summary>
        private void ButtonReplaceAll_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(TextBoxSearch.Text))
            {
                MessageBox.Show("Zadejte řetězec pro hledání.");
                return;
            }
            if (ReplaceAllText == null)
            {
                return;
            }
            ELTAVELReplaceArgs args = new ELTAVELReplaceArgs(TextBoxSearch.Text, TextBoxReplace.Text, true, (bool)CheckBoxWholeWord.IsChecked, (bool)CheckBoxCaseSensitive.IsChecked, (bool)CheckBoxWildCards.IsChecked) { Handled = true};
            ReplaceAllText(this, args);
        }
    }
}
