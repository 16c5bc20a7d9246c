/*
 * Holds one login session: login, password, database, a GUID id, and the times of login and last
 * operation. A new ticket gets a fresh id, and its login and last-operation times are equal.
 * ChangeLogin swaps the login and password on the same ticket but keeps its id, database and login
 * time. The password can be read only inside the assembly.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using TelroLor;
using System.Security.Cryptography;
using System.Data.OleDb;
using TelroLor.Utility;
using System.Security;
using System.IO;

namespace IxdaVo
{
    [DataContract]
    public class EvneliaTicket
    {
        private string id = "";
        private string username = "";
        private string login = "";
        private string database = "";
        private string password = "";

        private DateTime loginTime;
        private DateTime lastOperation;

        internal string Password { get { return password; } }

        public string ID { get { return id; } }
        public string Database
        {
            get { return database; }
            set { database = value; }
        }

        /// <summary>
        /// Unlike LoginTime, this can be set from outside, so callers can stamp activity without
        /// touching the login.
        /// </summary>
        public DateTime LastOperation { get { return lastOperation; } set { lastOperation = value; } }
        public DateTime LoginTime { get { return loginTime; } }
        public string Login { get { return login; } }
        public string UserName { get { return username; } }


        /// <summary>
        /// Vytváří ticket bez volání login přes C++ server - stará verze
        /// </summary>
        public static EvneliaTicket CreateTicket(string login, string password, string database)
        {
            // Only wraps the constructor; no login check is made.
            EvneliaTicket ticket = new EvneliaTicket(login, password, database);
            return ticket;
        }

        public EvneliaTicket(string login,string password, string database)
        {
            this.login = login;
            this.password = password;
            Database = database;
            loginTime = DateTime.Now;
            lastOperation = loginTime;
            // A fresh GUID per ticket, so two tickets for the same login still differ.
            id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// přenastaveni login dle vlozenych parametru
        /// </summary>
        public void ChangeLogin(string login, string password)
        {
            // The trace shows the ticket ID with the old and new login, never the password.
            System.Diagnostics.Trace.WriteLine("ChangeLogin: " + ID + " z " + Login + " na " + login);
            this.login = login;
            this.password = password;
            // Changing the login counts as an operation.
            lastOperation = DateTime.Now;
        }

        private static string GetMd5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Hashes the bytes of the input in the default encoding and returns 32 lowercase
                // hex characters, two per digest byte.
                byte[] data = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(input));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    sb.Append(data[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }


    }
}
