/*
 * Exercises the DorlaVex export, zip and PDF helpers on files written into a fresh temp folder
 * from TestDir. Each test runs one helper call and then reads its output back with the Open XML
 * SDK, System.IO or PdfSharp, so content is checked and not only the return value. TestPdf builds
 * the blank input PDFs that the merge test feeds in.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DorlaVex;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Program.Tests
{
    // DorlaVex as MineDex's MainWindow calls it.
    public class DorlaVexTests
    {
        [Fact]
        public void XlsxExportSplitsRowsOverSheetsWithCaptions()
        {
            string dir = TestDir.New();
            string data = Path.Combine(dir, "data.xml");
            File.WriteAllText(data, "<Data><Radek><kod>A1</kod><nazev>Jablko</nazev></Radek>"
                + "<Radek><kod>A2</kod><nazev>Hruška</nazev></Radek><Radek><kod>A3</kod><nazev>Švestka</nazev></Radek><Radek><kod>A4</kod><nazev>Meruňka</nazev></Radek></Data>");
            // Each line describes one column: the element name comes first and the header caption
            // last, separated by '|'. The exporter writes the captions, not the element names, as
            // each sheet's first row.
            string struktura = "kod|s|10|0|Kód zboží\r\nnazev|s|50|0|Název";
            string xlsx = Path.Combine(dir, "out.xlsx");

            // Four data rows at two per sheet give two sheets of three rows each: the caption row,
            // then two data rows, so A3 and A4 land on the second sheet.
            var export = new EvneliaClassXLSX { RadkuNaList = 2 };
            Assert.True(export.ExporttoXLSX(data, struktura, xlsx));

            using (var doc = SpreadsheetDocument.Open(xlsx, false))
            {
                var wb = doc.WorkbookPart;
                var sheets = wb.Workbook.Sheets.Elements<Sheet>().ToList();
                Assert.Equal(new[] { "List", "List2" }, sheets.Select(s => s.Name.Value));
                // Reads CellValue text directly, so the asserts hold only while the exporter
                // stores strings in the cell value itself rather than as shared-string indexes.
                string[][] Rows(Sheet s) => ((WorksheetPart)wb.GetPartById(s.Id)).Worksheet.Descendants<Row>()
                    .Select(r => r.Elements<Cell>().Select(c => c.CellValue.Text).ToArray()).ToArray();
                var first = Rows(sheets[0]);
                Assert.Equal(new[] { "Kód zboží", "Název" }, first[0]);
                // Index 2 is the second data row, because index 0 holds the captions.
                Assert.Equal(new[] { "A2", "Hruška" }, first[2]);
                var second = Rows(sheets[1]);
                Assert.Equal(3, second.Length);
                Assert.Equal(new[] { "A3", "Švestka" }, second[1]);
            }
        }

        [Fact]
        public void ZipThenUnzipGivesFilesBack()
        {
            string dir = TestDir.New();
            string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.txt");
            File.WriteAllText(a, "AAA");
            File.WriteAllText(b, "BBB");
            string zip = Path.Combine(dir, "x.zip");

            // Both paths go into one array element joined by ';'. Each file is stored under its
            // bare name, so it extracts straight into outDir.
            new EvneliaClassBarCodeZip().CreateZipFile(zip, new[] { a + ";" + b });
            string outDir = Path.Combine(dir, "out");
            Assert.True(new EvneliaClassBarCodeZip().UnzipFile(zip, outDir));

            Assert.Equal("AAA", File.ReadAllText(Path.Combine(outDir, "a.txt")));
            Assert.Equal("BBB", File.ReadAllText(Path.Combine(outDir, "b.txt")));
            // A missing archive yields false rather than an exception.
            Assert.False(new EvneliaClassBarCodeZip().UnzipFile(Path.Combine(dir, "missing.zip"), outDir));
        }

        [Fact]
        public void MergePdfsHoldsPagesOfBoth()
        {
            string dir = TestDir.New();
            string one = TestPdf.Make(dir, "one.pdf", 1), two = TestPdf.Make(dir, "two.pdf", 2);
            string merged = Path.Combine(dir, "merged.pdf");

            // The paths to merge are separated by a newline within a single element; 1 + 2 pages
            // give 3.
            Assert.True(new EvneliaClassBarCodePDF().MergePDFs(merged, new[] { one + "\n" + two }));

            using (var doc = PdfReader.Open(merged, PdfDocumentOpenMode.Import))
                Assert.Equal(3, doc.PageCount);

            string none = Path.Combine(dir, "none.pdf");
            // When an input is missing, the merge reports false and leaves no partial output file
            // behind.
            Assert.False(new EvneliaClassBarCodePDF().MergePDFs(none, new[] { Path.Combine(dir, "missing.pdf") }));
            Assert.False(File.Exists(none));
        }
    }

    public class DorlaVexRozpadTests
    {
        [Fact]
        public void RozpadWritesEachPageAsPng()
        {
            string dir = TestDir.New();
            string pdf = Path.Combine(dir, "faq.pdf");
            // Pages of different shapes, 200x400 and 300x100 points, let the width/height ratio of
            // each PNG (0.5 and 3.0) show which page it came from, whatever resolution the images
            // are rendered at.
            using (var doc = new PdfDocument())
            {
                var tall = doc.AddPage();
                tall.Width = PdfSharp.Drawing.XUnit.FromPoint(200);
                tall.Height = PdfSharp.Drawing.XUnit.FromPoint(400);
                var wide = doc.AddPage();
                wide.Width = PdfSharp.Drawing.XUnit.FromPoint(300);
                wide.Height = PdfSharp.Drawing.XUnit.FromPoint(100);
                doc.Save(pdf);
            }
            string folder = Directory.CreateDirectory(Path.Combine(dir, "img")).FullName;

            new EvneliaClassBarCodePDF().SaveToImage(pdf, folder);

            // Images are named after the PDF's base name with a 1-based page number. The listing
            // is sorted because Directory.GetFiles gives no order.
            Assert.Equal(new[] { "faq_1.png", "faq_2.png" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            using (var first = System.Drawing.Image.FromFile(Path.Combine(folder, "faq_1.png")))
                Assert.Equal(0.5, (double)first.Width / first.Height, 2);
            using (var second = System.Drawing.Image.FromFile(Path.Combine(folder, "faq_2.png")))
                Assert.Equal(3.0, (double)second.Width / second.Height, 1);
        }
    }

    static class TestPdf
    {
        /// <summary>
        /// Writes a PDF with the given number of blank default-size pages into dir and returns its
        /// full path.
        /// </summary>
        public static string Make(string dir, string name, int pages)
        {
            string path = Path.Combine(dir, name);
            using (var doc = new PdfDocument())
            {
                for (int i = 0; i < pages; i++)
                    doc.AddPage();
                doc.Save(path);
            }
            return path;
        }
    }
}
