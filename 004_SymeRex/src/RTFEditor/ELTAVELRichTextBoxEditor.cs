using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SymeRex.Dialogs;

namespace SymeRex.RTFEditor
{
    /// <summary>
    /// RTF editor: a RichTextBox that reads and writes RTF files and opens the find and replace
    /// dialog with Ctrl+F and Ctrl+H.
    /// </summary>
    public class ELTAVELRichTextBoxEditor : RichTextBox
    {
        private ELTAVELFindandReplaceDialog dialog;

        public ELTAVELRichTextBoxEditor()
        {
            AcceptsTab = true;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Loads the RTF file; zprava shows a failure to the user.
        /// </summary>
        public bool LoadRTFDocument(string fileName, bool zprava)
        {
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    new TextRange(Document.ContentStart, Document.ContentEnd).Load(stream, DataFormats.Rtf);
                }
                return true;
            }
            catch (Exception e)
            {
                if (zprava) MessageBox.Show("Nepodařilo se načíst " + fileName + Environment.NewLine + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Saves the document as RTF; zprava shows a failure to the user.
        /// </summary>
        public bool SaveRTFDocument(string fileName, bool zprava)
        {
            try
            {
                using (FileStream stream = File.Create(fileName))
                {
                    new TextRange(Document.ContentStart, Document.ContentEnd).Save(stream, DataFormats.Rtf);
                }
                return true;
            }
            catch (Exception e)
            {
                if (zprava) MessageBox.Show("Nepodařilo se uložit " + fileName + Environment.NewLine + e.Message);
                return false;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.F || e.Key == Key.H))
            {
                OpenFindandReplace();
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        private void OpenFindandReplace()
        {
            if (dialog != null)
            {
                dialog.Activate();
                return;
            }
            dialog = new ELTAVELFindandReplaceDialog(Window.GetWindow(this)) { Owner = Window.GetWindow(this) };
            dialog.FindText += (s, e) => e.Handled = Find(e);
            dialog.ReplaceText += (s, e) => e.Handled = Replace(e);
            // Replace all starts at the beginning of the document, so matches before the caret go too.
            dialog.ReplaceAllText += (s, e) => { Selection.Select(Document.ContentStart, Document.ContentStart); while (Replace(e)) { } };
            dialog.EndFindandReplace += (s, e) => dialog = null;
            dialog.Show();
        }

        private static Regex Pattern(ELTAVELFindArgs args)
        {
            string pattern = Regex.Escape(args.FindString);
            if (args.UseWildCards)
            {
                pattern = pattern.Replace(@"\*", ".*?").Replace(@"\?", ".");
            }
            if (args.OnlyWholeWord)
            {
                pattern = @"\b" + pattern + @"\b";
            }
            return new Regex(pattern, args.CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The first match at or after start, within one run of text.
        /// </summary>
        private TextRange FindFrom(TextPointer start, Regex regex)
        {
            for (TextPointer position = start; position != null; position = position.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (position.GetPointerContext(LogicalDirection.Forward) != TextPointerContext.Text)
                {
                    continue;
                }
                Match match = regex.Match(position.GetTextInRun(LogicalDirection.Forward));
                if (match.Success && match.Length > 0)
                {
                    TextPointer from = position.GetPositionAtOffset(match.Index);
                    return new TextRange(from, from.GetPositionAtOffset(match.Length));
                }
            }
            return null;
        }

        /// <summary>
        /// Selects the next match: after the selection for the next occurrence, else from the start.
        /// </summary>
        private bool Find(ELTAVELFindArgs args)
        {
            TextRange found = FindFrom(args.NextOccurrence ? Selection.End : Document.ContentStart, Pattern(args));
            if (found == null)
            {
                return false;
            }
            Selection.Select(found.Start, found.End);
            Focus();
            return true;
        }

        /// <summary>
        /// Replaces the match at or after the selection's start and selects it.
        /// </summary>
        private bool Replace(ELTAVELReplaceArgs args)
        {
            TextRange found = FindFrom(args.NextOccurrence ? Selection.Start : Document.ContentStart, Pattern(args));
            if (found == null)
            {
                return false;
            }
            found.Text = args.ReplaceString;
            Selection.Select(found.End, found.End);
            return true;
        }
    }
}
