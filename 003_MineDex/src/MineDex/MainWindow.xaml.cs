/*
 * The window is a front end that either takes input from its tabs or runs an XML job file named as
 * the first command-line argument. NactiXmlSet picks a task from the job's Work element and fills
 * that tab's fields through NactiNode. It then calls the button handlers directly with null sender
 * and arguments, and may shut the application down afterwards. Each handler reads its paths from
 * the text boxes, hands them to a helper object (XLSX export, zip, PDF merge or split, download)
 * and reports progress in TextResult.
 */
using DorlaVex;

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Xml;
using DocumentFormat.OpenXml;

namespace MineDex
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // These defaults only prefill the PDF split tab; a job file never touches these two
            // boxes.
            TextFileRozpadPDF.Text = "c:\\tmp\\faq.pdf";
            TextFolderRozpad.Text = "c:\\tmp\\";

            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the executable path, so args[1] is the first user argument; it is loaded
            // only when it names an existing file.
            if (args.Length > 1 && File.Exists(args[1]))

            {

                //Načíst xml soubor
                NactiXmlSet(args[1]);
            }

        }

        private void ButtonCreateXLSX_Click(object sender, RoutedEventArgs e)
        {
            string strukturaFilename = TextFileNameStrukturaXML.Text;
            string dataFilename = TextFileNameDataXML.Text;
            string outputFilename = TextFileNameXLSX.Text;

            //Nastaveno název výstupního XLSX?
            if (string.IsNullOrEmpty(outputFilename))
            {
                MessageBox.Show("Zadejte název výstupního souboru .XLSX.");
                return;
            }

            //Nastaveno umístění XML strukturu výstupního souboru
            string xmlSetString = "";
            // The structure file is optional: when it is missing, an empty string goes to
            // ExporttoXLSX instead of its contents.
            if (File.Exists(strukturaFilename))
            {
                xmlSetString = File.ReadAllText(strukturaFilename);
            }

            //ale existuje vstupní soubor?
            if (!File.Exists(dataFilename))
            {
                MessageBox.Show("Nenalezen vstupní soubor .XML: " + dataFilename);
                return;
            }

            EvneliaClassXLSX xlsx;

            // If the exporter can't be constructed, the message and full exception text are shown,
            // and the handler returns before TextResult changes.
            try
            {
                xlsx = new EvneliaClassXLSX();
            }

            catch (Exception exception)
            {

                MessageBox.Show(exception.Message + Environment.NewLine + exception.ToString());
                return;


            }

            TextResult.Text = "Probíhá konverze";
            // An empty or non-numeric row count (a job file without RowsPerPage) keeps the default.
            int nradku;
            if (int.TryParse(TextRadcich.Text, out nradku)) xlsx.RadkuNaList = nradku;
            xlsx.OpakujZahlavi = CheckXLSXZahlaviRepeat.IsChecked.Value;
            xlsx.Zahlavi = CheckXLSXZahlavi.IsChecked.Value;
            xlsx.ExporttoXLSX(dataFilename, xmlSetString, outputFilename);
            // "Hotovo" is set whether or not the output file now exists; only the clean-up step
            // below checks for it.
            TextResult.Text = "Hotovo";

            // Clean-up needs both an existing output file and the Clean box ticked. It deletes the
            // data XML and, if present, the structure XML.
            if (File.Exists(outputFilename))
            {
                if (CheckXLSXClean.IsChecked.Value)
                {
                    File.Delete(dataFilename);
                    if (File.Exists(strukturaFilename))
                    {
                        File.Delete(strukturaFilename);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a job file whose root element is MineDex and copies its values into the matching
        /// tab, then runs and closes as the Run and Close flags ask. Only the text "1" counts as
        /// true for a flag.
        /// </summary>
        private void NactiXmlSet(string filename)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(filename);

            // ToUpper makes Work case-insensitive, so "xlsx" matches "XLSX". A missing element
            // yields "" and falls to the default case, which changes nothing.
            string work = NactiNode(xmlDocument, "Work").ToUpper();

            switch (work)
            {
                case "XLSX":
                    TextFileNameDataXML.Text = NactiNode(xmlDocument, "FilenameDataXML");
                    TextFileNameStrukturaXML.Text = NactiNode(xmlDocument, "FilenameStructureXML");
                    TextFileNameXLSX.Text = NactiNode(xmlDocument, "FilenameOutpuXLSX");
                    // RowsPerPage is copied as raw text and only parsed when the export runs.
                    TextRadcich.Text = NactiNode(xmlDocument, "RowsPerPage");
                    CheckXLSXZahlavi.IsChecked = NactiNode(xmlDocument, "Head") == "1";
                    CheckXLSXZahlaviRepeat.IsChecked = NactiNode(xmlDocument, "RepeatHead") == "1";
                    CheckXLSXClean.IsChecked = NactiNode(xmlDocument, "Clean") == "1";

                    if (NactiNode(xmlDocument, "Run") == "1")
                    {
                        // The handlers ignore sender and e, so null is passed for both.
                        ButtonCreateXLSX_Click(null, null);
                        // Open is only read when Run is "1", and the path goes to Process.Start
                        // only if the export left a file there.
                        if (NactiNode(xmlDocument, "Open") == "1" && File.Exists(TextFileNameXLSX.Text))
                        {
                            System.Diagnostics.Process.Start(TextFileNameXLSX.Text);
                        }

                    }

                    if (NactiNode(xmlDocument, "Close") == "1")
                    {
                        // Close is read after any run, so a job can export and then exit without
                        // showing interaction.
                        System.Windows.Application.Current.Shutdown();
                    }
                    break;
                // Unlike the other cases, UNZIP extracts straight away without reading a Run flag
                // and does not switch tabs.
                case "UNZIP":

                    TextFolderforExtract.Text = NactiNode(xmlDocument, "Folder");
                    TextZipforExtract.Text = NactiNode(xmlDocument, "Zipfile");
                    ButtonUnzipExtract_Click(null, null);

                    if (NactiNode(xmlDocument, "Close") == "1")
                    {
                        System.Windows.Application.Current.Shutdown();
                    }
                    break;
                case "ZIP":

                    TextFilenamesZip.Text = NactiNode(xmlDocument, "Filenames");
                    TextZipfilename.Text = NactiNode(xmlDocument, "Zipfile");

                    // Both ZIP and PDF select tab index 1.
                    TabControl.SelectedIndex = 1;

                    if (NactiNode(xmlDocument, "Run") == "1")
                    {
                        ButtonCreateZipFile_Click(null, null);

                    }
                    if (NactiNode(xmlDocument, "Close") == "1")
                    {
                        System.Windows.Application.Current.Shutdown();
                    }


                    break;
                case "PDF":
                    TextFilenamesPDF.Text = NactiNode(xmlDocument, "Filenames");
                    TextPDFfilename.Text = NactiNode(xmlDocument, "PDFfile");

                    TabControl.SelectedIndex = 1;

                    if (NactiNode(xmlDocument, "Run") == "1")
                    {
                        ButtonCreatePDFFile_Click(null, null);

                    }
                    if (NactiNode(xmlDocument, "Close") == "1")
                    {
                        System.Windows.Application.Current.Shutdown();
                    }
                    break;

                case "DOWNLOAD":
                    // A download job hides the window; this case reads no Close flag.
                    this.Visibility = Visibility.Hidden;
                    TextBoxDownloadfile.Text = NactiNode(xmlDocument, "Filename");
                    TextBoxUri.Text = NactiNode(xmlDocument, "Uri");
                    TabControl.SelectedIndex = 6;

                    string tls = NactiNode(xmlDocument, "TLS");

                    // Without a TLS element, Tls12 is used.
                    if (string.IsNullOrEmpty(tls))
                    {
                        tls = "Tls12";
                    }

                    // The chosen value replaces ServicePointManager.SecurityProtocol for the whole
                    // process instead of adding to it. A value other than Tls11, Tls12 or Tls13
                    // leaves the current setting unchanged.
                    switch (tls)
                    {
                        case "Tls11":
                            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11;
                            break;
                        case "Tls12":
                            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            break;
                        case "Tls13":
                            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13;
                            break;
                        default:

                            break;
                    }

                    if (NactiNode(xmlDocument, "Run") == "1")
                    {
                        ButtonDownloadfile_Click(null, null);

                    }





                    break;

                default:
                    return;

            }





        }

        /// <summary>
        /// Returns the text of a direct child of the MineDex root, or an empty string when the
        /// element is absent. An empty string can't be told apart from an element that is present
        /// but blank.
        /// </summary>
        public string NactiNode(XmlDocument doc, string tag)
        {
            // The relative XPath only matches when the root element is MineDex. It returns the
            // first direct child with that name, and InnerText joins the text of all its
            // descendants.
            XmlNode myNode = doc.SelectSingleNode("MineDex/" + tag);
            if (myNode != null) { return myNode.InnerText; } else return "";
        }

        private void ButtonCreateZipFile_Click(object sender, RoutedEventArgs e)
        {
            EvneliaClassBarCodeZip evneliaClassBarCodeZip = new EvneliaClassBarCodeZip();

            // The whole text box becomes a single entry and is not split by line, unlike the PDF
            // list.
            string[] inputString = { TextFilenamesZip.Text };



            TextResult.Text = "Vytvářím .ZIP soubor";

            evneliaClassBarCodeZip.CreateZipFile(TextZipfilename.Text, inputString);

            // Success is judged only by the zip path existing after the call, so a file that was
            // already there also counts.
            if (File.Exists(TextZipfilename.Text))
            {
                TextResult.Text = "Vytvořen .ZIP soubor";
            }
            else
            {
                TextResult.Text = "Nepodařilo se vytvořit .ZIP soubor";
            }




        }

        private void ButtonCreatePDFFile_Click(object sender, RoutedEventArgs e)
        {
            EvneliaClassBarCodePDF evneliaClassBarCodePDF = new EvneliaClassBarCodePDF();

            // With StringSplitOptions.None, blank lines are kept: "a.pdf\r\nb.pdf\r\n" gives three
            // entries, the last one empty.
            string[] listinputStrings = TextFilenamesPDF.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            TextResult.Text = "Vytvářím .PDF soubor";

            // The merged output path is the first argument, followed by the list of input paths.
            evneliaClassBarCodePDF.MergePDFs(TextPDFfilename.Text, listinputStrings);

            if (File.Exists(TextPDFfilename.Text))
            {
                TextResult.Text = "Vytvořen .PDF soubor";
            }
            else
            {
                TextResult.Text = "Nepodařilo se vytvořit .PDF soubor";
            }

        }

        private void ButtonRozpad_Click(object sender, RoutedEventArgs e)
        {
            EvneliaClassBarCodePDF evneliaClassBarCodePDF = new EvneliaClassBarCodePDF();
            // The PDF path and target folder are passed unchecked, and TextResult is not updated.
            evneliaClassBarCodePDF.SaveToImage(TextFileRozpadPDF.Text, TextFolderRozpad.Text);
        }

        private void ButtonDownloadfile_Click(object sender, RoutedEventArgs e)
        {
            // Both the URI and the target path must be non-empty before anything is downloaded.
            if (string.IsNullOrEmpty(TextBoxUri.Text))
            {
                MessageBox.Show("Zadejte soubor ke stažení", "Stahování soubor", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (string.IsNullOrEmpty(TextBoxDownloadfile.Text))
            {
                MessageBox.Show("Zadejte umístění a soubor, kam se má stáhnout", "Stahování soubor", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }


            EvneliaDownloadfile evneliaDownloadfile = new EvneliaDownloadfile();
            // new Uri throws UriFormatException for text that isn't an absolute URI; nothing here
            // catches it.
            evneliaDownloadfile.Download(new Uri(TextBoxUri.Text), TextBoxDownloadfile.Text);
        }

        private void ButtonUnzipExtract_Click(object sender, RoutedEventArgs e)
        {
            EvneliaClassBarCodeZip evneliaClassBarCodeZip = new EvneliaClassBarCodeZip();
            // The zip path and destination folder are passed as typed, with no existence check and
            // no status update.
            evneliaClassBarCodeZip.UnzipFile(TextZipforExtract.Text, TextFolderforExtract.Text);

        }
    }
}
