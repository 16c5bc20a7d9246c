/*
 * Starts the application from its command-line arguments. With -r and a mode word, it picks a
 * window type and a registry subkey under the current user, and reads the database name, login,
 * user name and an encoded password from that subkey. It then finds rennedor.ini, either in the
 * working directory or through the server folder named in kellocal.ini, connects with those values
 * and turns the login into a numeric user ID. Last, it opens the window for the mode; windows read
 * CoSpustit, UzivatelID and XmlSetFile from here through Application.Current. Each failure shows a
 * message box and shuts the application down.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using TelroLor;
using TelroLor.Utility;
using PVKernel;


namespace SymeRex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set from the word after -r; without -r it stays None, so none of the window branches
        /// below run.
        /// </summary>
        public CoSpustitEnum CoSpustit = CoSpustitEnum.None;
        public string Uzivatel = "";
        /// <summary>
        /// Filled from the uzivatel table after connecting; it stays 0 if startup stops earlier.
        /// </summary>
        public int UzivatelID = 0;
        /// <summary>
        /// Optional extra argument of the UDALOSTI and SCHUZKY modes. WindowAppointment falls back
        /// to a database query when this does not name an existing file, which includes the empty
        /// default.
        /// </summary>
        public string XmlSetFile = "";
        protected override void OnStartup(StartupEventArgs e)
        {

            base.OnStartup(e);
            string dbname = "";
            string login = "";
            string filename = "";
            RegistryKey key;
            
            string _pwdlog = "";
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program path, so a length of 1 means no arguments were given and the
            // application exits with code 1.
            if(args.Length==1) { Current.Shutdown(1); return; }
            // The database name, login and password are read only in this branch; otherwise they
            // stay empty.
            if (args[1] == "-r")
            {
                string klicRegistru="";
                if (args.Length > 2)
                {
                    klicRegistru = args[2].Trim().ToUpper();
                }
                // The upper-cased word picks the mode and, in most cases, the registry subkey
                // name; an unknown word, or no word at all, exits with code 1.
                switch (klicRegistru)
                {
                    case "DRAVIRA":
                        CoSpustit = CoSpustitEnum.Dravira;
                        // The subkey is opened only to test whether it exists: CalendarDravira is
                        // used when present, otherwise the shared Calendar subkey.
                        key = Registry.CurrentUser.OpenSubKey(@"Software\Rennedor Software\EvneliaSql\CalendarDravira"); // Open Registry Key
                        if (key == null)
                        {
                            klicRegistru = "Calendar";
                        }
                        else
                        {
                            klicRegistru = "CalendarDravira";
                        }
                        key?.Close();
                        break;
                    case "MZDYNAROZENINY":
                        CoSpustit = CoSpustitEnum.MzdyNarozeniny;
                        key = Registry.CurrentUser.OpenSubKey(@"Software\Rennedor Software\EvneliaSql\Narozeniny"); // Open Registry Key
                        klicRegistru = key == null ? "Calendar" : "Narozeniny";
                        key?.Close();
                        break;
                    // VYRPLAN and RTFEDITOR keep the upper-cased argument as the subkey name;
                    // Windows registry key names are case-insensitive.
                    case "VYRPLAN":
                        CoSpustit = CoSpustitEnum.Vyroba;
                        break;
                    case "RTFEDITOR":
                        CoSpustit = CoSpustitEnum.RtfEditor;
                        break;
                    case "UDALOSTI":
                        CoSpustit = CoSpustitEnum.UdalostiInCalendar;
                        klicRegistru = "Calendar";
                        // An optional word after the mode names the XML settings file, so the
                        // arguments -r SCHUZKY set.xml set XmlSetFile to set.xml.
                        if (args.Length > 3)
                        {
                            XmlSetFile = args[3];
                        }
                        break;
                    case "SCHUZKY":
                        CoSpustit = CoSpustitEnum.UdalostiInCasOsa;
                        klicRegistru = "Calendar";
                        if (args.Length > 3)
                        {
                            XmlSetFile = args[3];
                        }
                        break;//CasOsa
                    default:
                        Current.Shutdown(1);
                        return;
                }
                string DefaultConnect = @"Software\Rennedor Software\EvneliaSql\" + klicRegistru;
                key = Registry.CurrentUser.OpenSubKey(DefaultConnect); // Open Registry Key
                if (key == null)
                {
                    MessageBox.Show("Nenalezeny startovací hodnoty v registru");
                    Current.Shutdown();
                    return;
                }
                // DatabaseFirmy, Login, PwdLog and Uzivatel are read from the chosen subkey before
                // it is closed; PwdLog holds hex text.
                dbname = key.GetValue("DatabaseFirmy").ToString();
                login = key.GetValue("Login").ToString(); // Get Key Value
                _pwdlog = key.GetValue("PwdLog").ToString(); // Get Key Value
                Uzivatel = key.GetValue("Uzivatel").ToString(); // Get Key Value

                string Pass = "PASSWORD_KEY_PLACEHOLDER";
                // PwdLog is turned into bytes at two hex characters per byte before it goes to
                // aRC4 together with the ASCII bytes of Pass.
                byte[] cond = FromHexString(_pwdlog);
                if (CoSpustit == CoSpustitEnum.RtfEditor)
                {
                    filename= key.GetValue("FileName").ToString(); // Get Key Value
                }
                key.Close();

                ASCIIEncoding _pwdSeed = new ASCIIEncoding();
                byte[] _pwdData = _pwdSeed.GetBytes(Pass);
                // The trimmed result replaces _pwdlog and becomes the password passed to
                // CreateConnection.
                _pwdlog = EvneliaPomocne.aRC4(cond, _pwdData).Trim();
            }
            // Environment.CurrentDirectory is the working directory, which need not be the program
            // folder. If rennedor.ini is missing there, kellocal.ini in the same directory can
            // point to a folder that holds it.
            string setupFileName = Environment.CurrentDirectory + "\\rennedor.ini"; // nazev připojovacího souboru
            if (!File.Exists(setupFileName))
            {
                string ininametemp = Environment.CurrentDirectory + "\\kellocal.ini";
                if (File.Exists(ininametemp))
                {
                    IniFile ini = new IniFile(ininametemp);
                    string s = ini.Read("Path", "Server");
                    // A missing trailing backslash is added, so a folder X:\Data gives
                    // X:\Data\rennedor.ini.
                    if (!s.EndsWith("\\"))
                        s = s + @"\";
                    setupFileName = s + @"rennedor.ini";
                }
            }
            if (!File.Exists(setupFileName))
            {
                MessageBox.Show("Nenalezen soubor " + setupFileName);
                Current.Shutdown();
                return;
            }
            IniFile myIni = new IniFile(setupFileName);
            string server = myIni.Read("Server", "Connectstring");
            // Two dots are appended so the database value can prefix a table name: a Database
            // value of Firma makes the query read Firma..uzivatel.
            string dbPath = myIni.Read("Database", "Connectstring") + @"..";


            PVStatic.Aplikace = new PVApplication();
            // The connection takes the server from the ini file and the database, login and
            // password from the registry. Its state is then checked through PVStatic.Manager.
            PVStatic.Aplikace.Manager.CreateConnection(server, dbname, login, _pwdlog);
            if (!PVStatic.Manager.IsConnect)
            {
                MessageBox.Show("Nepodařilo se připojit na server " + server + " a databázi " + dbname + ".");
                Current.Shutdown();
                return;
            }

            // Apostrophes are doubled so the login stays a single SQL string literal, so a'b
            // becomes a''b.
            string loginSql = login.Replace("'", "''");
            object uzivatelId = PVStatic.Manager.ExecuteScalar("select  iuzivatelid from " + dbPath + "uzivatel where clogin='" + loginSql + "'");
            // If the lookup with the database prefix returns null, the same table is queried
            // without the prefix.
            if (uzivatelId==null)
            {
                uzivatelId = PVStatic.Manager.ExecuteScalar("select  iuzivatelid from uzivatel where clogin='" + loginSql + "'");
            }
            if (uzivatelId == null)
            {
                MessageBox.Show("Neznámý uživatel "+login+".");
                Current.Shutdown();
                return;
            }

            // The unboxing cast works only if the scalar comes back as an int.
            UzivatelID = (int)uzivatelId;
            // The RTF editor loads the file name from the registry only if that file exists;
            // otherwise it opens empty.
            if (CoSpustit == CoSpustitEnum.RtfEditor)
            {
                WindowRTFEditor windowRTFEditor = new WindowRTFEditor();
                if (File.Exists(filename))
                {
                    windowRTFEditor.LoadFile(filename);
                }
                windowRTFEditor.Show();
            }
            
            // The three calendar modes share WindowCalendar, while SCHUZKY uses WindowAppointment;
            // both are set as MainWindow explicitly.
            if (CoSpustit == CoSpustitEnum.Dravira || CoSpustit == CoSpustitEnum.UdalostiInCalendar|| CoSpustit == CoSpustitEnum.MzdyNarozeniny)
            {

                var window = new WindowCalendar();
                MainWindow = window;





                window.Show();
            }
            if (CoSpustit == CoSpustitEnum.UdalostiInCasOsa)
            {
                var window = new WindowAppointment();
                MainWindow = window;

                window.Show();
            }
            // WPF sets MainWindow to the first window created, so the RTF editor branch passes
            // this check too. Only modes that create no window, such as Vyroba, reach the message
            // and shutdown.
            if (MainWindow == null)
            {
                MessageBox.Show("Spouštíte program bez správného nastavení.");
                Current.Shutdown();
                return;
            }
        }
        /// <summary>
        /// Converts hex text two characters at a time, so "0AFF" gives {0x0A, 0xFF}. Integer
        /// halving of the length drops an odd final character, and a pair that is not hex makes
        /// Convert.ToByte throw FormatException.
        /// </summary>
        public static byte[] FromHexString(string hexString)
        {
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

    }
}
