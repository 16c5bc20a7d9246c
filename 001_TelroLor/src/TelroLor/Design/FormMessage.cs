using System;
using System.Text;
using LansaNor.Tools;

namespace TelroLor.Design
{
    /// <summary>
    /// Collects the messages of one save and shows a text to the user. Where no user can answer
    /// (a server, a service, Mono) nothing is shown and the answer is DialogResult.None.
    /// </summary>
    public class FormMessage
    {
        private StringBuilder zpravy = new StringBuilder();

        public void NewMessage()
        {
            zpravy.Length = 0;
        }
        public void AddMessage(string zprava)
        {
            zpravy.AppendLine(zprava);
        }
        public bool IsEmpty()
        {
            return zpravy.Length == 0;
        }
        public string GetMessage()
        {
            return zpravy.ToString();
        }

        /// <summary>
        /// A text that asks (ends with '?') gets Yes and No, any other text OK.
        /// </summary>
        public static DialogResult Zprava(string text)
        {
            if (!Environment.UserInteractive)
            {
                return DialogResult.None;
            }
            bool otazka = text.TrimEnd().EndsWith("?");
            System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(text, "",
                otazka ? System.Windows.Forms.MessageBoxButtons.YesNo : System.Windows.Forms.MessageBoxButtons.OK);
            switch (dr)
            {
                case System.Windows.Forms.DialogResult.Yes:
                    return DialogResult.Yes;
                case System.Windows.Forms.DialogResult.No:
                    return DialogResult.No;
                case System.Windows.Forms.DialogResult.OK:
                    return DialogResult.OK;
                case System.Windows.Forms.DialogResult.Cancel:
                    return DialogResult.Cancel;
            }
            return DialogResult.None;
        }
    }
}
