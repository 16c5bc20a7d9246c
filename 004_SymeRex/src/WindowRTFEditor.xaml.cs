/*
 * Wraps the RTFEditor control for editing one file. LoadFile remembers the path. On closing with a
 * path set, OK saves back to that path and Cancel deletes the file; with no file loaded, closing
 * does nothing extra.
 */
using System;
using System.IO;
using System.Windows;
using SymeRex.RTFEditor;

namespace SymeRex
{
    /// <summary>
    /// Interaction logic for WindowRTFEditor.xaml
    /// </summary>
    public partial class WindowRTFEditor : Window
    {
        #region Public Methods
        public WindowRTFEditor()
        {
            InitializeComponent();
        }
        protected override void OnClosed(EventArgs e)
        {
            if (!String.IsNullOrEmpty(FileName))
            {
                if (MessageBox.Show("Uložit změny?", "Ukončení editace RTF",
                                    MessageBoxButton.OKCancel, MessageBoxImage.Question,
                                    MessageBoxResult.OK) == MessageBoxResult.OK)
                {
                    RTFEditor.SaveRTFDocument(FileName, false);
                }
                else
                {
                    if (!String.IsNullOrEmpty(FileName))
                    {
                        File.Delete(FileName);
                    }
                }
            }
            base.OnClosed(e);
        }
        public void LoadFile(string filename)
        {
            // The path has to be set here for OnClosed to offer saving or deleting.
            FileName = filename;
            RTFEditor.LoadRTFDocument(filename,false);
        }
        #endregion

        #region Private Properties
        private string FileName { get; set; }
        #endregion
    }
}
