/*
 * Edits the planning data of one order: three stages, each a from-to date pair, plus three further
 * values, stored as one objparam row per parameter code. SetEvent must run first; it sets the
 * order key, loads the order's objparam rows into dtTableObjparam, fills the controls and records
 * the highest row number in nporadi. ButtonSave_Click checks the stages and the team field,
 * updates changed rows, inserts missing ones numbered after nporadi, deletes a stage's rows once
 * both its dates are cleared, then closes. Hledej and Promaz work on the rows SetEvent loaded, not
 * on a fresh read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using SymeRex.Data;
using TelroLor;

namespace SymeRex.Kalendar
{
    /// <summary>
    /// Interaction logic for WindowEventDravira.xaml
    /// </summary>
    public partial class WindowEventDravira : Window
    {


        /// <summary>
        /// Database access goes through the application-wide PVStatic.Manager instance.
        /// </summary>
        PVDBManager manager = PVStatic.Manager;

        /// <summary>
        /// Highest nporadi among the loaded rows, advanced once per inserted row so that new rows
        /// get the next numbers.
        /// </summary>
        int nporadi = 0;
 
        PVUdalostiListDraviraObjednav eventsobjednav = new PVUdalostiListDraviraObjednav();
        /// <summary>
        /// Order key taken from the appointment's ID; every read and write below filters on it.
        /// </summary>
        int iobjednavkey;
        /// <summary>
        /// The order's objparam rows as SetEvent loaded them; Hledej searches them by parameter
        /// code.
        /// </summary>
        DataTable dtTableObjparam;

        public WindowEventDravira()
        {
            InitializeComponent();
        }

        public WindowEventDravira(PVAppointment ap)
        {
            InitializeComponent();
            this.SetEvent(ap);
        }

        public void SetEvent(PVAppointment ap) // ap.ID je iobjednavkey
        {
            this.TextBody.Text = ap.Body;
            this.iobjednavkey = ap.ID;
            // The order's stages are loaded first: an order without stages yet is planned here too.
            string sql = "select * from objparam where iobjednavkey= " + this.iobjednavkey.ToString();
            this.dtTableObjparam = this.manager.GetTablebySQLCommand("objednav", sql);
            // The first appointment returned supplies the window title (Subject), TextSubject
            // (Tag) and TextBody. If none comes back, the user is told and the controls are not
            // filled from the objparam rows.
            List<PVAppointment> objeds = this.eventsobjednav.GetAppointments("objednav.iobjednavkey=" + this.iobjednavkey.ToString());
            if (objeds.Count == 0)
            {
                MessageBox.Show("Objednávku se nepodařilo načíst.");
                return;
            }
            this.Title = "Objednávka: " + objeds[0].Subject;
            this.TextSubject.Text = objeds[0].Tag;
            this.TextBody.Text = objeds[0].Body;


            // An order without objparam rows leaves all stage and text fields empty.
            if (this.dtTableObjparam == null || this.dtTableObjparam.Rows.Count == 0)
            {
                return;
            }

            foreach (DataRow row in dtTableObjparam.Rows)
            {
                // max porad
                int nporadirow = Int32.Parse(row["nporadi"].ToString());
                // The maximum is taken before the empty-value check below, so rows with blank
                // values still raise nporadi. Example: rows numbered 1, 3, 2 leave nporadi at 3.
                if (this.nporadi < nporadirow)
                {
                    this.nporadi = nporadirow;
                }
                string cParam = row["cparam"].ToString().Trim();
                // Blank values, and values that read ".." once spaces become dots, set no control.
                if (string.IsNullOrEmpty(cParam) || cParam.Replace(" ", ".") == "..")
                {
                    continue;
                }
                // Date codes are read with DateTime.Parse in the current culture, matching the
                // short date strings Konvert writes. Other codes fill text boxes, and unknown
                // codes are ignored.
                switch (row["ckodpara"].ToString())
                {
                    case "MONOD":
                        this.DateMONOD.SelectedDate = DateTime.Parse(cParam);
                        break;
                    case "MONDO":
                        this.DateMONDO.SelectedDate = DateTime.Parse(cParam);
                        break;
                    case "M2NOD":
                        this.DateM2NOD.SelectedDate = DateTime.Parse(cParam);
                        break;
                    case "M2NDO":
                        this.DateM2NDO.SelectedDate = DateTime.Parse(cParam);
                        break;
                    case "M3NOD":
                        this.DateM3NOD.SelectedDate = DateTime.Parse(cParam);
                        break;
                    case "M3NDO":
                        this.DateM3NDO.SelectedDate = DateTime.Parse(cParam);
                        break;
                    case "MONPM":
                        this.TextMONPM.Text = cParam;
                        break;
                    case "MONVM":
                        this.TextMONVM.Text = cParam;
                        break;
                    case "MONAN":
                        this.TextBoxMONAN.Text = cParam;
                        break;
                    default:
                        break;
                }
            }


        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Every code this window writes. This order sets the order of inserts, and so the
            // nporadi each new row gets.
            string[] pole = { "MONOD", "MONDO", "M2NOD", "M2NDO", "M3NOD", "M3NDO", "MONPM", "MONVM", "MONAN" };
            // For each stage, the byte counts how many of its two dates are filled now, and the
            // bool records whether either date already has a stored row.
            byte monod = 0;
            byte m2nod = 0;
            byte m3nod = 0;
            bool bmonod = false;
            bool bm2nod = false;
            bool bm3nod = false;

            // All checks run before any write, so a rejected save leaves the database as it was.
            if (!this.CheckObdobi(this.DateMONOD.SelectedDate, this.DateMONDO.SelectedDate, "Etapa 1."))
            {
                return;
            }
            if (!this.CheckObdobi(this.DateM2NOD.SelectedDate, this.DateM2NDO.SelectedDate, "Etapa 2."))
            {
                return;
            }
            if (!this.CheckObdobi(this.DateM3NOD.SelectedDate, this.DateM3NDO.SelectedDate, "Etapa 3."))
            {
                return;
            }
            // This also guarantees non-empty team text for the Substring(0, 1) below.
            if (string.IsNullOrEmpty(this.TextBoxMONAN.Text))
            {
                MessageBox.Show("Musíte zadat Team.");
                return;
            }

            foreach (string ckodp in pole)
            {
                string cval = "";
                DataRow row = this.Hledej(ckodp);
                switch (ckodp)
                {
                    case "MONOD":
                        cval = this.Konvert(this.DateMONOD.SelectedDate);
                        if (!string.IsNullOrEmpty(cval))
                        {
                            monod++;
                        }
                        bmonod = bmonod || row != null;
                        break;
                    case "MONDO":
                        cval = this.Konvert(this.DateMONDO.SelectedDate);
                        if (!string.IsNullOrEmpty(cval))
                        {
                            monod++;
                        }
                        bmonod = bmonod || row != null;
                        break;
                    case "M2NOD":
                        cval = this.Konvert(this.DateM2NOD.SelectedDate);
                        if (!string.IsNullOrEmpty(cval))
                        {
                            m2nod++;
                        }
                        bm2nod = bm2nod || row != null;
                        break;
                    case "M2NDO":
                        cval = this.Konvert(this.DateM2NDO.SelectedDate);
                        if (!string.IsNullOrEmpty(cval))
                        {
                            m2nod++;
                        }
                        bm2nod = bm2nod || row != null;
                        break;
                    case "M3NOD":
                        cval = this.Konvert(this.DateM3NOD.SelectedDate);
                        if (!string.IsNullOrEmpty(cval))
                        {
                            m3nod++;
                        }
                        bm3nod = bm3nod || row != null;
                        break;
                    case "M3NDO":
                        cval = this.Konvert(this.DateM3NDO.SelectedDate);
                        if (!string.IsNullOrEmpty(cval))
                        {
                            m3nod++;
                        }
                        bm3nod = bm3nod || row != null;
                        break;
                    case "MONPM":
                        cval = this.TextMONPM.Text;
                        break;
                    case "MONVM":
                        cval = this.TextMONVM.Text;
                        break;
                    case "MONAN":
                        // Only the team's first character is stored.
                        cval = this.TextBoxMONAN.Text.Substring(0,1);
                        break;
                }

                // An empty value causes no write. A cleared text field keeps its stored row, and
                // cleared stage dates are handled by the deletions after the loop.
                if (!string.IsNullOrEmpty(cval))
                {
                    // Single quotes are doubled so the value fits inside the SQL string literal
                    // built below.
                    string cvalSql = cval.Replace("'", "''");
                    if (row != null)
                    {
                        // Compared with the loaded text, so an unchanged value causes no update.
                        if (row["cparam"].ToString() != cval)
                        {
                            this.manager.UpdateRows("objparam", "cparam='" + cvalSql + "'", "iobjparamkey=" + row["iobjparamkey"].ToString());
                        }
                    }
                    else
                    {
                        // Example: with nporadi at 4 and two codes missing, the new rows get 5 and
                        // 6.
                        this.nporadi++;
                        string sval = this.iobjednavkey.ToString() + "," + this.nporadi.ToString() + ",'" + ckodp + "','" + cvalSql + "'";
                        this.manager.InsertRow("objparam", "iobjednavkey,nporadi,ckodpara,cparam", sval);
                    }
                }
            }

            // After the checks a stage has either 2 or 0 filled dates, so this deletes a stage
            // only when the user cleared both dates of a stage that had stored rows.
            if (bmonod && monod < 2)
            {
                this.Promaz("MONOD");
                this.Promaz("MONDO");
            }
            if (bm2nod && m2nod < 2)
            {
                this.Promaz("M2NOD");
                this.Promaz("M2NDO");
            }
            if (bm3nod && m3nod < 2)
            {
                this.Promaz("M3NOD");
                this.Promaz("M3NDO");
            }
            this.Close();

        }

        /// <summary>
        /// Accepts a stage when both dates are empty, or when both are set and from is on or before
        /// to. A single date, or from after to, shows a message and returns false. Example: from
        /// set and to empty gives the message and false.
        /// </summary>
        private bool CheckObdobi(DateTime? dod, DateTime? ddo, string ctext)
        {
            string cod = this.Konvert(dod);
            string cdo = this.Konvert(ddo);
            if (string.IsNullOrEmpty(cod) && string.IsNullOrEmpty(cdo))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(cod) && !string.IsNullOrEmpty(cdo))
            {
                if (dod > ddo)
                {
                    MessageBox.Show(ctext + " datum od je větší než datum do. Záznam nelze uložit.");
                    return false;
                }
                return true;
            }
            MessageBox.Show(ctext + " musí mít zadané datumy od-do. Záznam nelze uložit.");
            return false;
        }
        /// <summary>
        /// Deletes the loaded row with this code, if any, by its iobjparamkey; the in-memory table
        /// is left as it is.
        /// </summary>
        private void Promaz(string ckodpara)
        {
            DataRow row = this.Hledej(ckodpara);
            if (row != null)
            {
                this.manager.DeleteRowByID("objparam", Int32.Parse(row["iobjparamkey"].ToString()));
            }
        }

        /// <summary>
        /// Null gives an empty string, which the callers treat as no date.
        /// </summary>
        private string Konvert(DateTime? hodnota)
        {

            if (hodnota != null)
            {
                return ((DateTime)hodnota).ToShortDateString();
            }
            return "";
        }

        /// <summary>
        /// Linear search that returns the first loaded row with this code, or null.
        /// </summary>
        private DataRow Hledej(string ckodpara)
        {
            foreach (DataRow row in this.dtTableObjparam.Rows)
            {
                if (row["ckodpara"].ToString() == ckodpara)
                {
                    return row;
                }
            }
            return null;
        }

    }
}
