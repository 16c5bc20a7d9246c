/*
 * Exports the first table of an XML data set to an XLSX workbook built with the Open XML SDK.
 * ExporttoXLSX reads the XML and XmlToDataTable sets column captions from a pipe-separated
 * structure text. CreateExcelDoc then writes an optional header row and one row per record,
 * choosing each cell's type from the column's data type. After every RadkuNaList data rows the
 * document is saved, closed and reopened, and a new sheet is added; the header is repeated there
 * when both OpakujZahlavi and Zahlavi are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace DorlaVex
{
    public class EvneliaClassXLSX
    {
        /// <summary>
        /// Data rows per sheet. CreateExcelDoc uses it as a modulus, so it must be greater than
        /// zero.
        /// </summary>
        private int nradku=35000;
        public int RadkuNaList { get { return nradku; } set { nradku = value; } }
        /// <summary>
        /// When true, a row of column captions heads the first sheet.
        /// </summary>
        private bool lzahlavi=true;

        public bool Zahlavi
        {
            get { return lzahlavi; }
            set { lzahlavi = value; }
        }

        /// <summary>
        /// Repeats the header on each added sheet, but only while Zahlavi is also true.
        /// </summary>
        private bool lopakujzahlavi=true;

        public bool OpakujZahlavi
        {
            get { return lopakujzahlavi; }
            set { lopakujzahlavi = value; }
        }
        public bool ExporttoXLSX(string tabulkaxml, string struktura, string tabulkaxlsx)
        {
            DataSet ds = XmlToDataTable(tabulkaxml, struktura);
            // Returns false without creating a file when the XML holds no table.
            if (ds!=null && ds.Tables.Count>0)
            {
                return CreateExcelDoc(ds, tabulkaxlsx);
            }
            return false;

        }
        protected DataSet  XmlToDataTable(string filename, string struktura )
        {
            DataSet ds = new DataSet();

            ds.ReadXml(filename);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                // Each line of struktura describes one column as '|'-separated fields: field 0 is
                // the column name and field 4 its caption. Lines with fewer than five fields, or
                // naming no existing column, are ignored, and unlisted columns keep their default
                // caption. Example: the line "id|a|b|c|Number" captions column id as Number.
                string[] mds=struktura.Split(new char[]{'\n','\r'});
                foreach (string md in mds)
                {
                    string[] props= md.Split(new char[] {'|'});
                    if (props.Length>4)
                    {
                        int idx = dt.Columns.IndexOf(props[0]);
                        if (idx>-1)
                        {
                            dt.Columns[idx].Caption = props[4];
                        }
                    }
                }
                return ds;

            }
            return null;
        }
        protected bool CreateExcelDoc(DataSet dataset, string fileName)
        {
            SpreadsheetDocument document = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook);
            WorkbookPart workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();

            WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet();

            Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());

            // The first sheet is named List; sheets added later are named List plus their sheet
            // ID.
            Sheet sheet = new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "List" };
            sheets.Append(sheet);

            DataTable dt = dataset.Tables[0];

            Row headerRow;

            SheetData sheetData = worksheetPart.Worksheet.AppendChild(new SheetData());

            int pr=0;
            if (Zahlavi)
            {
                headerRow = new Row();

                foreach (System.Data.DataColumn column in dt.Columns)
                {
                    headerRow.Append(ConstructCell(column.Caption, CellValues.String));
                }
                sheetData.AppendChild(headerRow);
            }

            
            for(int i=0;i<dt.Rows.Count;i++)
            {
                // pr follows the share of rows done as a whole percent; Math.Round on a decimal
                // rounds halves to even, so row 101 of 200 gives 50.5, which becomes 50.
                if (pr!=(Math.Round((i*100M)/dt.Rows.Count,0)))
                {
                    pr = (int)Math.Round((i*100M)/dt.Rows.Count,0);
                   
                }
                Row dataRow;
                dataRow = new Row();
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    // The type switch uses the column's CLR type name in lower case: decimal and
                    // int32 become number cells, while boolean, date and all other values become
                    // text cells.
                    string t = dt.Columns[j].DataType.Name.ToLower();
                    switch (t)
                    {
                        case "decimal":
                            // Decimal commas become dots, so a value printed as 12,5 under a comma
                            // culture is stored as the number 12.5.
                            dataRow.Append(ConstructCell(dt.Rows[i][j].ToString().Replace(",", "."), CellValues.Number));
   
                            break;
                        case "int32":
                            dataRow.Append(ConstructCell(dt.Rows[i][j].ToString(), CellValues.Number));

                            break;
                        case "boolean":
                            dataRow.Append(
                                ConstructCell((
                                   (dt.Rows[i][j].ToString().ToLower() == "false") ?
                                   "NEPRAVDA" : "PRAVDA"), CellValues.String));

                            break;
                        case "datetime":
                            // Strips a zero time part, so a value printed as a date followed by
                            // 0:00:00 keeps only the date; the text layout follows the current
                            // culture.
                            string p = dt.Rows[i][j].ToString().Replace(" 0:00:00", "");

                            dataRow.Append(ConstructCell(p, CellValues.String));
                            break;
                        default:
                            dataRow.Append(ConstructCell(dt.Rows[i][j].ToString(), CellValues.String));

                            break;
                    }
                }

                sheetData.AppendChild(dataRow);
                // True after every RadkuNaList-th data row. With 35000 it fires after rows 34999,
                // 69999 and so on, counting from zero, but not after the last row, so no empty
                // sheet is left when the row count is an exact multiple.
                if ((i % RadkuNaList) == (RadkuNaList - 1) && i < dt.Rows.Count - 1)
                {
                    // Saving and closing writes the rows built so far. After the reopen, document,
                    // workbookPart and sheetData refer to the reopened package, so later rows go
                    // to the new sheet.
                    workbookPart.Workbook.Save();
                    document.Close();

                    document = SpreadsheetDocument.Open(fileName, true);
                    workbookPart = document.WorkbookPart;
                    if (workbookPart.Workbook == null)
                        workbookPart.Workbook = new Workbook();
 
                    worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    sheetData = new SheetData();
                    worksheetPart.Worksheet = new Worksheet(sheetData);
                    sheets = document.WorkbookPart.Workbook.Sheets;

                    UInt32 sheetId;
                    if (sheets.Elements<Sheet>().Any())
                    {
                        // Next sheet ID after the highest one in the workbook
                        sheetId = sheets.Elements<Sheet>().Max(s => s.SheetId.Value) + 1;
                    }
                    else
                    {
                        sheetId = 1;
                    }
                    // With one sheet of ID 1 present, the next gets ID 2 and the name List2.
                    sheet = new Sheet()
                    {
                        Id = document.WorkbookPart.GetIdOfPart(worksheetPart),
                        SheetId = sheetId,
                        Name = "List"+sheetId.ToString(), 
                    };
                    sheets.Append(sheet);

                  

                    if (OpakujZahlavi && Zahlavi)
                    {
                        headerRow = new Row();
                        foreach (System.Data.DataColumn column in dt.Columns)
                        {
                            headerRow.Append(ConstructCell(column.Caption, CellValues.String));
                        }
                        sheetData.AppendChild(headerRow);
                    }
                }
            }
            // The final save and close write the last, possibly partial sheet; the method returns
            // true whenever nothing throws.
            workbookPart.Workbook.Save();
            document.Close();
            
            return true;
        }
        /// <summary>
        /// Cells get an explicit data type but no cell reference, so they fill the columns of their
        /// row in append order.
        /// </summary>
        private Cell ConstructCell(string value, CellValues dataType)
        {
            Cell cell = new Cell();
            cell.CellValue = new CellValue(value);
            cell.DataType = new EnumValue<CellValues>(dataType);
            return cell;
        }
      
    }
}
