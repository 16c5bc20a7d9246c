using System;

using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;




namespace DorlaVex
{
    /// <summary>
    /// Merges PDF files into one and applies fixed permissions and optional passwords.
    /// </summary>
    public class EvneliaClassBarCodePDF
    {
        private string userPassword="";
        private string ownerPassword="";
        public string UserPassword { get { return userPassword; } set { userPassword = value; } }
        public string OwnerPassword { get { return ownerPassword; } set { ownerPassword = value; } }

        /// <summary>
        /// Returns false when an existing target cannot be deleted or no page was found, and then
        /// writes no file. Each array item may hold several paths separated by newlines or ';'.
        /// Missing files are skipped.
        /// </summary>
        public bool MergePDFs(string pdffilename, string[] filenames)
        {
            if (System.IO.File.Exists(pdffilename))
            {
                try
                {
                    System.IO.File.Delete(pdffilename);
                }
                catch
                {
                    
                }
            }

            if (System.IO.File.Exists(pdffilename))
            {
                return false;
            }
            // The merged file is written by Save at the end, once there are pages to write.
            PdfDocument outputDocument = new PdfDocument();
            {
                foreach (string filesco in filenames)
                {
                    foreach (string fname in filesco.Split(new string[] { Environment.NewLine, ";" }, StringSplitOptions.None))
                    {
                                if(!string.IsNullOrEmpty(fname))
                                {
                                    if (System.IO.File.Exists(fname))
                                    {
                                        // Import mode is required for pages to be added to another
                                        // document.
                                        PdfDocument indoc = PdfReader.Open(fname, PdfDocumentOpenMode.Import);
                                        CopyPages(indoc, outputDocument);
                                        indoc.Close();
                                        indoc.Dispose();
                                    }
                                }
                       
                    }
                }
                PdfSecuritySettings securitySettings = outputDocument.SecuritySettings;


                // Empty passwords are left unset.
                if (!string.IsNullOrEmpty(UserPassword))
                {
                    securitySettings.UserPassword = UserPassword;
                }
                if (!string.IsNullOrEmpty(OwnerPassword))
                {
                    securitySettings.OwnerPassword = OwnerPassword;
                }


                // Only printing and annotations are allowed. Permissions apply only when the file
                // is encrypted, which needs a password.
                securitySettings.PermitAnnotations = true;
                securitySettings.PermitAssembleDocument = false;
                securitySettings.PermitExtractContent = false;
                securitySettings.PermitFormsFill = false;
                securitySettings.PermitFullQualityPrint = false;
                securitySettings.PermitModifyDocument = false;
                securitySettings.PermitPrint = true;




                // Writes the file to pdffilename; a document without pages cannot be saved.
                if (outputDocument.PageCount == 0)
                {
                    return false;
                }
                outputDocument.Save(pdffilename);
            }
            return true;
        }
        protected void CopyPages(PdfDocument pdffrom, PdfDocument pdfto)
        {
            for (int idx = 0; idx < pdffrom.PageCount; idx++)
                pdfto.AddPage(pdffrom.Pages[idx]);
        }

        /// <summary>
        /// Saves each page of pdffile as a PNG in folder, named after the PDF and the page number
        /// counted from 1 (faq_1.png, faq_2.png...).
        /// </summary>
        public void SaveToImage(string pdffile, string folder)
        {
            byte[] pdf = System.IO.File.ReadAllBytes(pdffile);
            string name = System.IO.Path.GetFileNameWithoutExtension(pdffile);
            int pocet = PDFtoImage.Conversion.GetPageCount(pdf);
            for (int idx = 0; idx < pocet; idx++)
                PDFtoImage.Conversion.SavePng(System.IO.Path.Combine(folder, name + "_" + (idx + 1) + ".png"), pdf, idx);
        }
    }

}
