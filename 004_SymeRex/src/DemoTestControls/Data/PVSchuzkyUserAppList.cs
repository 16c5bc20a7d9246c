/*
 * Gives the appointment control its people and their appointments. WindowAppointment fills users
 * through AddUser or by loading XML into the list, and sets FilterTypyUdalosti. For one person and
 * a time range, GetAppointments finds the person by key, builds SQL with
 * PVUdalostiList.CreateSQLSelect and turns each event row into a PVAppointment with a colour,
 * times, a subject and a text body.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Linq;

using System.Windows.Media;
using SymeRex.Schuzky;
using TelroLor;


namespace DemoTestControls.Data
{
    public class PVSchuzkyUserAppList : IUserAppointments
    {
        /// <summary>
        /// Public so PVUserAppointment.LoadFromXml can fill it directly; entries keep the order in
        /// which they are added, and duplicate keys are not rejected.
        /// </summary>
        public List<PVUserAppointment> users = new List<PVUserAppointment>();
        #region IUserAppointments Members

        public string AddNewAppointment(SymeRex.Kalendar.PVAppointment appointment)
        {
            return "";
        }

        /// <summary>
        /// Returns the new entry so the caller can set iKeyID afterwards.
        /// </summary>
        public PVUserAppointment AddUser(string cKeyID,string name)
        {
            PVUserAppointment user = new PVUserAppointment(cKeyID,name);
            users.Add(user);
            return user;
        }
        /// <summary>
        /// Passed unchanged to CreateSQLSelect on every GetAppointments call.
        /// </summary>
        public string FilterTypyUdalosti { get; set; }
        
        public void AddUser(string cKeyID, string name, TimeSpan start, TimeSpan end)
        {
            PVUserAppointment user = new PVUserAppointment(cKeyID, name);
            user.StartHour = start;
            user.EndHour = end;
            users.Add(user);
        }

        public IEnumerable<PVUserAppointment> GetUsers()
        {
            return users;
        }
        
        /// <summary>
        /// Returns the first user whose cKeyID matches, or null for a null, empty or unknown key.
        /// </summary>
        public PVUserAppointment FindByKeyID(string keyID)
        {
            if (string.IsNullOrEmpty(keyID))
                return null;
            return GetUsers().FirstOrDefault(a => a.cKeyID == keyID);
        }
        public List<SymeRex.Kalendar.PVAppointment> GetAppointments(string cKeyID,DateTime from, DateTime to)
        {
            PVDBManager manager = PVStatic.Manager;
            List<SymeRex.Kalendar.PVAppointment> list = new List<SymeRex.Kalendar.PVAppointment>();
            // Without a database manager the result is an empty list, not null.
            if (manager == null)
            {
                return list;
            }
            DateTime od = from;
            DateTime dok = to;
            PVUserAppointment app = FindByKeyID(cKeyID);
            // iid stays 0 when no user has this key, and the text key still goes to the SQL
            // builder.
            int iid = 0;
            if (app != null)
            {
                iid = app.iKeyID;
            }
            string sqlStr = SymeRex.Data.PVUdalostiList.CreateSQLSelect(iid,cKeyID, from, to, FilterTypyUdalosti);
            DataTable table = manager.GetTablebySQLCommand("cis_udalosti",sqlStr);
            foreach (DataRow row in table.Rows)
            {
                // id schuzky
                // nazev schuzky
                // zacatek - konec schuzky

                SymeRex.Kalendar.PVAppointment item = new SymeRex.Kalendar.PVAppointment();

                // The id column must come back as an int for the unboxing cast.
                item.ID =  (int) row["icis_udalostikey"];


                Color cl;
                int nbarva = 0;
                // A null or zero nbarva falls back to LightSteelBlue.
                if (row["nbarva"] != DBNull.Value)
                    nbarva = (int)row["nbarva"];
                if (nbarva == 0)
                    item.Background = System.Windows.Media.Brushes.LightSteelBlue;
                else
                {
                    // nbarva is read as 0xRRGGBB, and each byte cast keeps the low eight bits. So
                    // 16744448 (0xFF8000) gives red 255, green 128 and blue 0, with full opacity.
                    cl = System.Windows.Media.Color.FromArgb(255, (byte)((nbarva >> 16) ),
                                        (byte)((nbarva >> 8)), (byte)((nbarva)));
                    item.Background = new System.Windows.Media.SolidColorBrush(cl);
                    
                }
                

                // Rows without a start time are skipped and never added; a missing end makes the
                // appointment end at its start time.
                if (row["tkdy"] == DBNull.Value) continue;
                item.Start = (DateTime)row["tkdy"];
                if (row["tdokdy"] == DBNull.Value)
                    item.End = (DateTime)row["tkdy"];
                else
                    item.End = (DateTime)row["tdokdy"];
                item.Subject = (row["cnazevudid"]).ToString();
                // Each labelled body line appears only when its column is not null. The note comes
                // after a blank line, so the body always holds at least one line break.
                item.Body = (row["cfirma"] != DBNull.Value ? "Firma: " + row["cfirma"].ToString() + Environment.NewLine : "");
                item.Body += (row["ckoncnazev"] != DBNull.Value ? "Pobočka: " + row["ckoncnazev"].ToString() + Environment.NewLine : "");
                item.Body += (row["ckontakt"] != DBNull.Value ? "Kontakt: " + row["ckontakt"].ToString() + Environment.NewLine : "");
                item.Body += (row["cmisto"] != DBNull.Value ? "Místo konání: " + row["cmisto"].ToString() + Environment.NewLine : "");
                item.Body += Environment.NewLine + (row["mpoznamka"] != DBNull.Value ?
                    "Poznámka: " + Environment.NewLine + row["mpoznamka"].ToString() : "");
                    
    
                list.Add(item);
            }
            return list;
        }
        public string RemoveAppointment(SymeRex.Kalendar.PVAppointment appointment)
        {
            return "";
        }
        public string ShowAppointmentDetail(SymeRex.Kalendar.PVAppointment appointment)
        {
            // The detail window is shown without waiting for it to close, and the return value is
            // always empty.
            var window = new SymeRex.Schuzky.WindowOneAppointment(appointment);
            window.Show();
            return "";
        }

        public void PrepareAppointments()
        {
        }


        #endregion
    }
}
