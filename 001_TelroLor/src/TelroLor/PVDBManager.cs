/*
 * Runs the application's SQL Server reads and writes through one connection, mostly by building
 * SQL text from fragments the caller supplies. String commands get a date-format and USE prefix,
 * open the connection when needed and put back its earlier state afterwards. They also join the
 * transaction held in transakce, if there is one. Inserts take integer keys from a shared keys
 * table and stamp tstamp and iuzivid, and updates and deletes can copy the affected rows into a_
 * archive tables by following relations read from a metadata table. Row locks live in the
 * ilockuzivid and tlockdate columns, and the adapter helpers turn DataTable row states into
 * parameterized INSERT, UPDATE and DELETE commands. A CreateConnection or ValidConnection call
 * must come before any command, because every command uses the connection field.
 */
#region using

using System;
using System.Data;
using System.Data.SqlClient;    // Connection, Command, Adapter, DataReader, Exception
using System.IO;
using System.Xml;
using LansaNor;
using TelroLor.Utility;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.Data.OleDb;
using System.Windows.Forms;

#endregion using

namespace TelroLor
{
    /// <summary>
    /// Summary description for PVDBManager.
    /// </summary>
    public class PVDBManager
    {
        #region   --- private property

        private const string messok = "Ok";
        /// <summary>
        /// Defaults to true, so WriteError, WriteLine and WriteException send their text to Debug
        /// output until a caller turns DebugMode off.
        /// </summary>
        private bool debugmode = true;
        private bool messagemode = false;
        private bool ladeni = true;
        private string database;
        /// <summary>
        /// When this is empty, GetMetadataforTable picks the local archive mode. A nonempty value
        /// selects the mode that reads table relations from that database's tabulky table through
        /// SaveToEvneliaArchive.
        /// </summary>
        private string databaseCommon = "";
        /// <summary>
        /// Prefix source for the a_ archive tables. The Database setter clears it, so it has to be
        /// assigned after Database.
        /// </summary>
        private string databaseArchiv = "";
        /// <summary>
        /// The constructor sets this to an empty string, so the first Database assignment derives
        /// it from the database name.
        /// </summary>
        private string databaseAttachments;
        private string tablenameAttachments = "";
        private string server;
        private string password;
        private string uzivatel = "Jan Novák";
        private int uzivatelid = 9999;

        /// <summary>
        /// Name of the metadata table that GetMetadataforTable reads. It is put after
        /// DatabaseCommontt, so with no common database it resolves in the current database.
        /// </summary>
        private string ctabulkasmetadaty = "tabulky";

        /// <summary>
        /// Stays null until a CreateConnection overload builds it. While it is null, the
        /// connection-based properties report Broken, false or an empty string. Disconnect sets it
        /// back to null.
        /// </summary>
        private SqlConnection connection = null;
        /// <summary>
        /// The current ADO.NET transaction. ExecuteNonQuery, ExecuteScalar and SqlDataAdapter put
        /// it on their commands, so everything run between BeginTransaction and EndTransaction or
        /// RollbackTransaction joins it.
        /// </summary>
        private SqlTransaction transakce = null;
        /// <summary>
        /// One command object is reused by the string-based ExecuteNonQuery and ExecuteScalar
        /// calls, so its text, parameters and transaction carry over from one call to the next.
        /// </summary>
        private SqlCommand sc;

        #endregion private property

        #region   --- private methods

        private void WriteMessage(string ctext)
        {
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' literal. For example,
        /// it's becomes it''s, and null gives an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        #endregion private methods

        #region   --- public event

        /// <summary>
        /// Raised by ExecuteNonQuery for SQL error 2601. The handler sets Zpracovano to true to
        /// suppress the default debug message.
        /// </summary>
        [Browsable(true)]
        [Category("PVData")]
        [Description("Po neúspěšném uložení řádku")]
        public event PVDBManagerErrorHandler OnErrorPrimaryKey = null;

        /// <summary>
        /// Raised by LockTable when the row is already locked, with a readable text and an XML
        /// Warning element. The constructor subscribes a handler that passes the text to
        /// WriteException.
        /// </summary>
        [Browsable(true)]
        [Category("PVData")]
        [Description("Po neúspěšném uložení řádku")]
        public event PVDBTranslateMessageHandler OnWarningExistLockTable = null;

        /// <summary>
        /// Po chybe s omezenim dane spolecnymi sloupci tabulek na svetove urovni: tabulky, tabulky1,
        /// fields
        /// </summary>
        [Browsable(true)]
        [Category("PVData")]
        [Description("Po neúspěšném uložení řádku")]
        public event PVDBManagerErrorHandler OnErrorRuleField = null;

        #endregion   event

        #region   --- public property

        // *****************************************************************************

        public int UzivatelID
        {
            get { return uzivatelid; }
            set { uzivatelid = value; }
        }

        // *****************************************************************************

        public SqlTransaction Transakce
        {
            // Null outside a transaction. SqlDataAdapterFillbyTransaction copies this value, null
            // included, onto the adapter commands.
            get { return this.transakce; }
        }

        /// <summary>
        /// Databáze pro uložení i-keys pro všechny tabulky
        /// </summary>
        public string DatabaseCommon
        {
            get { return databaseCommon; }
            set { databaseCommon = value; }
        }

        public string DatabaseArchiv
        {
            get { return databaseArchiv; }
            set { databaseArchiv = value; }
        }

        /// <summary>
        /// DatabaseCommon + ".." pokud je vyplněno
        /// </summary>
        public string DatabaseCommontt
        {
            // Turns "common" into "common..", which callers put straight in front of a table name,
            // as in common..tabulky. An empty value stays empty, so the current database applies.
            get { return databaseCommon == "" ? "" : databaseCommon + ".."; }
        }


        public string DatabaseArchivtt
        {
            // Same pattern for the archive database: "arch" gives "arch..", so the archive tables
            // resolve as arch..a_name, or as a_name in the current database when it is empty.
            get { return databaseArchiv == "" ? "" : databaseArchiv + ".."; }
        }

        /// <summary>
        /// Aktívni připojení k Database
        /// </summary>
        public string Database
        {
            get { return database; }
            set
            {
                database = value;
                // The attachment database is derived only while none is set. Assigning "sales"
                // first gives "sales_Docs", and assigning another name later keeps "sales_Docs".
                if (DatabaseAttachments == "")
                {
                    DatabaseAttachments = database + "_Docs";
                }
                // Every database switch clears the archive database, so a DatabaseArchiv value set
                // earlier is lost here.
                databaseArchiv = "";
            }
        }


        /// <summary>
        /// Databáze pro uložení dokumentů ve Attachments
        /// </summary>
        public string DatabaseAttachments
        {
            get { return databaseAttachments; }
            set { databaseAttachments = value; }
        }

        /// <summary>
        /// Jméno tabulky pro uložení dokumentů ve Attachments
        /// </summary>
        public string TablenameAttachments
        {
            get { return tablenameAttachments; }
            set { tablenameAttachments = value; }
        }

        public string DatabaseDocstt
        {
            get { return databaseAttachments == "" ? "" : databaseAttachments + ".."; }
        }

        public string DatabaseDocsandAttachment
        {
            // With the defaults this reads "sales_Docs..attachment", the full table name used by
            // GetAttachment and GetAttachmentList.
            get { return this.DatabaseDocstt + this.TablenameAttachments; }
        }

        /// <summary>
        /// Potvrzeni adz/po operaci
        /// </summary>
        public bool MessageMode
        {
            get { return messagemode; }
            set { messagemode = value; }
        }

        /// <summary>
        /// Vypisuji se provadene SQL prikazy
        /// </summary>
        public bool DebugMode
        {
            get { return debugmode; }
            set { debugmode = value; }
        }

        public bool Ladeni
        {
            get { return ladeni; }
            set { ladeni = value; }
        }

        /// <summary>
        /// Heslo k dane databazi a serveru mssql
        /// </summary>
        public string Password
        {
            // Write-only. The value stays inside the instance for the connection strings and for
            // the given/not-given line in Debug_Connection.
            set { password = value; }
        }

        /// <summary>
        /// Databaze se serverem mssql
        /// </summary>
        public string Server
        {
            get { return server; }
            set { server = value; }
        }

        /// <summary>
        /// Uzivatel pro login
        /// </summary>
        public string Uzivatel
        {
            get { return uzivatel; }
            set { uzivatel = value; }
        }

        /// <summary>
        /// Verze aktualniho serveru sql
        /// </summary>
        public string ServerVersion
        {
            get
            {
                // With no connection object the version is an empty string.
                if (connection == null)
                    return "";

                string cs = "";
                // Reading ServerVersion on a closed SqlConnection throws
                // InvalidOperationException, so a closed connection reports "<Exception>" instead
                // of failing.
                try { cs = connection.ServerVersion; } catch { cs = "<Exception>"; }
                return cs;
            }
        }

        public bool StatisticsEnabled
        {
            get
            {
                if (connection == null)
                    return false;
                else
                    return connection.StatisticsEnabled;
            }
        }

        public string WorkstationId
        {
            get
            {
                if (connection == null)
                    return "";
                else
                    return connection.WorkstationId;
            }
        }

        public string ConnectionDatabase
        {
            get
            {
                if (connection == null)
                    return "";
                else
                    return connection.Database;
            }
        }

        public string ConnectionDataSource
        {
            get
            {
                if (connection == null)
                    return "";
                else
                    return connection.DataSource;
            }
        }

        #endregion public property

        #region   --- public method

        public PVDBManager()
        {
            sc = new SqlCommand();
            // A default handler is attached so LockTable warnings reach the debug output through
            // WriteException whenever no caller handles them.
            OnWarningExistLockTable += new PVDBTranslateMessageHandler(Manager_OnWarningExistLockTable);
            this.databaseAttachments = "";
            // The default attachment table name. Combined with DatabaseDocstt it gives the table
            // read by GetAttachment.
            this.tablenameAttachments = "attachment";
        }

        private void Manager_OnWarningExistLockTable(object sender, PVDBTranslateMessageArgs tranmess)
        {
            WriteException(tranmess.Message);
        }
        /// <summary>
        /// Pro debug se zobrazuji informace o stavu databaze
        /// </summary>
        /// <returns></returns>
        public string Debug_Connection()
        {
            StringBuilder s = new StringBuilder(2000);
            s.AppendLine("Server: " + this.Server);
            // Only whether a password was given is reported, never its value.
            s.AppendLine("Password: " + (this.password.Length > 0 ? "zadáno" : "nezadáno"));
            s.AppendLine("Uživatel: " + this.Uzivatel);
            s.AppendLine("Database: " + this.Database);
            // Reading IsConnect here can open and close the connection once as a side effect.
            s.AppendLine("IsConnect: " + IsConnect);
            s.AppendLine("ConnectionState: " + this.ConnectionState);
            s.AppendLine("ServerVersion: " + this.ServerVersion);
            s.AppendLine("WorkstationId: " + this.WorkstationId);
            s.AppendLine("ConnectionDatabase: " + this.ConnectionDatabase);
            s.AppendLine("ConnectionDataSource: " + this.ConnectionDataSource);
            s.AppendLine("StatisticsEnabled: " + StatisticsEnabled);
            s.AppendLine("MessageMode: " + MessageMode);
            s.AppendLine("DebugMode: " + DebugMode);
            return s.ToString();
        }

        public void WriteError(string cinfo)
        {
            if (DebugMode)
            {
                Debug.WriteLine(cinfo);
            }
        }

        public void WriteLine(string cinfo)
        {
            // Output depends only on DebugMode. MessageMode is checked but produces nothing.
            if (DebugMode)
            {
                Debug.WriteLine(cinfo);
            }
            if (MessageMode)
            {
            }
        }

        public void WriteException(string cinfo)
        {
            if (DebugMode)
            {
                Debug.WriteLine(cinfo);
            }
        }
        /// <summary>
        /// Writes only cinfo. The title argument does not change the output.
        /// </summary>
        public void WriteException(string cinfo, string cnadpis)
        {
            if (DebugMode)
            {
                Debug.WriteLine(cinfo);
            }
        }

        public bool IsConnect
        {
            get
            {
                // No connection object means not connected, and nothing is tried.
                if (connection == null)
                    return false;

                bool ok = connection.State == ConnectionState.Open;
                // An open connection is reported at once and left open.
                if (ok)
                    return true;

                //Zkusit se pripojit
                try
                {
                    // A closed connection is opened only as a probe. A failed open is logged and
                    // leads to false instead of an exception.
                    connection.Open();
                }
                catch (Exception ex)
                {
                    WriteException(ex.Message + Environment.NewLine + ex.Source, "IsConnect");
                }
                ok = connection.State == ConnectionState.Open;

                // A successful probe closes the connection again, so the state the caller sees is
                // unchanged.
                if (ok)
                    connection.Close();

                return ok;
            }
        }

        public ConnectionState ConnectionState
        {
            get
            {
                // Broken is reported when there is no connection, so callers that compare with
                // Closed or Open never match a missing connection.
                return connection == null ? ConnectionState.Broken : connection.State;
            }
        }

        public ConnectionState SetConnectionState(ConnectionState cs)
        {
            if (connection == null)
                return ConnectionState.Broken;

            // Only Closed and Open are acted on, and only when the state differs. Other values
            // leave the connection as it is. The state returned is the real one afterwards, so
            // callers such as BeginTransaction can check whether the change worked.
            switch (cs)
            {
                case ConnectionState.Closed:
                    if (connection.State != ConnectionState.Closed) connection.Close();
                    break;
                case ConnectionState.Open:
                    if (connection.State != ConnectionState.Open) connection.Open();
                    break;
                default:
                    break;
            }
            return connection.State;
        }

        public bool CreateConnection(string connectionstring)
        {
            bool ok = false;
            // Each call builds a new connection object from the string. Commands issued later use
            // this one.
            this.connection = new SqlConnection(connectionstring);
            try
            {
                connection.Open();

                // This runs through ExecuteNonQuery(string), so the batch also carries the Set
                // Dateformat dmy and USE prefix. SQL errors there are caught inside
                // ExecuteNonQuery and give -1, so ok becomes true whenever Open succeeded.
                ExecuteNonQuery("Set dateformat dmy");
                ok = true;
            }
            catch
            {
                WriteLine("Lituji, nepodařilo se připojit.");
                ok = false;
            }
            finally
            {
                // The connection is closed again in every case. Later commands open it when they
                // need it.
                connection.Close();
            }
            if ((connection != null) & ok)
            {
                // The info-message handler is attached only after a successful open.
                connection.InfoMessage += new SqlInfoMessageEventHandler(connection_InfoMessage);
            }
            return ok;
        }

        public bool CreateConnection(string server, string database, string uzivatel, string password)
        {
            // Stores the four settings and lets ValidConnection build and test the connection
            // string. The Database setter's side effects on the attachment and archive databases
            // apply here too.
            this.Server = server;
            this.Uzivatel = uzivatel;
            this.Database = database;
            this.password = password;
            return ValidConnection();
        }

        internal string CreateConnectionString()
        {
            // For server srv, database sales, user u and password p, this gives "Data
            // Source=srv;Initial Catalog=sales;Persist Security Info=True;User ID=u;Password=p".
            return
                string.Format("Data Source={0};Initial Catalog={1};Persist Security Info=True;User ID={2};Password={3}",
                              Server, Database, Uzivatel, password);
        }

        internal string CreateConnectionStringOLEDB()
        {
            return
                string.Format("Provider=SQLOLEDB.1;Persist Security Info=False;User ID={0};Initial Catalog={1};Data Source={2};PASSWORD={3};", Uzivatel, Database, Server, password);

        }


        public bool CreateConnection()
        {
            // Drops the current connection object so ValidConnection builds a new one from the
            // stored settings.
            connection = null;
            return ValidConnection();
        }
        public bool ValidConnection()
        {
            // Each setting is compared with the empty string. The first empty one is reported and
            // ends the check with false, before any connection is built.
            if (Database == "")
            {
                WriteLine("Není zadána databáze!");
                return false;
            }
            if (Server == "")
            {
                WriteLine("Není zadán server!");
                return false;
            }
            if (Uzivatel == "")
            {
                WriteLine("Není zadán uživatel!");
                return false;
            }
            if (password == "")
            {
                WriteLine("Není zadáno heslo!");
                return false;
            }
            CreateConnection(CreateConnectionString());
            // The result comes from IsConnect, which opens and closes the new connection once
            // more.
            return IsConnect;
        }

        public bool Login()
        {
            this.Uzivatel = "";
            return CreateConnection();
        }

        public void Disconnect()
        {
            // After this, ConnectionState reports Broken, IsConnect reports false and
            // ServerVersion reports an empty string.
            connection = null;
        }

        public event SqlInfoMessageEventHandler OnInfoMessage;

        protected void connection_InfoMessage(object sender, SqlInfoMessageEventArgs info)
        {
        }

        public SqlDataAdapter SqlDataAdapter(string cmd)
        {
            // A newly built adapter has only its select command, so that is the one that receives
            // the current transaction.
            SqlDataAdapter sda = new SqlDataAdapter(cmd, connection);
            SqlDataAdapterFillbyTransaction(sda);
            return sda;
        }

        public int ExecuteNonQuery(SqlCommand cmd)
        {
            // Stays -1 when the command throws one of the exceptions caught below.
            int rows = -1;

            // The starting state is remembered so that a connection found closed is closed again
            // afterwards, while one held open, for example inside a transaction, stays open.
            ConnectionState cs = ConnectionState;

            if (ConnectionState == ConnectionState.Closed)
            {
                SetConnectionState(ConnectionState.Open);
            }

            try
            {
                if (transakce != null)
                {
                    // Commands join the open transaction. Outside a transaction the command's own
                    // Transaction value is left as it is.
                    cmd.Transaction = transakce;
                }
                cmd.Connection = connection;
                rows = cmd.ExecuteNonQuery();
                // Cleared after a successful run so the reused command sc does not keep a
                // transaction that is later committed or rolled back.
                cmd.Transaction = null;
            }
            catch (SqlException e)
            {
                // Errors 515 and 2601 go first to their events. Reference-constraint and other SQL
                // errors are only logged, so callers learn of a failure only from the -1 result.
                switch (e.Number)
                {
                    case 515:
                        //515: Cannot insert the value NULL into column '%.*ls', table '%.*ls'; column does not allow nulls. %ls fails. 
                        if (OnErrorRuleField != null)
                        {
                            PVDBManagerErrorArgs pe = new PVDBManagerErrorArgs(e);
                            // Handlers set Zpracovano to true when they dealt with the error.
                            // Otherwise the default message is written as well.
                            pe.Zpracovano = false;
                            OnErrorRuleField(this, pe);
                            if (!pe.Zpracovano)
                            {
                                WriteException(e.Message, "Problém při ukládání");
                            }
                        }
                        else
                        {
                            WriteException(e.Message, "Problém při ukládání");
                        }
                        break;
                    case 547:
                        WriteException(e.Message, "Problém s referenční integritou - Delete");
                        //547: The DELETE statement conflicted with the REFERENCE constraint "%.*ls". The conflict occurred in database '%.*ls', table '%.*ls'%ls%.*ls%ls. 
                        break;
                    case 2601:
                        //2601: Duplicit key for row in index '%.*ls' for object ID %d. 

                        if (OnErrorPrimaryKey != null)
                        {
                            PVDBManagerErrorArgs pe = new PVDBManagerErrorArgs(e);
                            pe.Zpracovano = false;
                            OnErrorPrimaryKey(this, pe);
                            if (!pe.Zpracovano)
                            {
                                WriteException(e.Message, "Problém při ukládání");
                            }
                        }
                        else
                        {
                            WriteException(e.Message, "Problém při ukládání");
                        }
                        break;
                    default:
                        WriteException(e.Message, "SQL - chyby při potvrzování změn");
                        break;
                }
            }
            catch (DBConcurrencyException e)
            {
                WriteException(e.Message, "DBConcurrency - chyby při potvrzování změn");
            }

            // Restores the state remembered above, which also closes a connection that was opened
            // only for this call.
            SetConnectionState(cs);

            return rows;
        }

        public int ExecuteNonQuery(string cmd)
        {
            // Every text command runs inside the prefix batch, for example "Set Dateformat dmy",
            // then "USE sales", then the command. Date strings are therefore read day-month-year,
            // and the command targets Database.
            sc.CommandText = CreateSQLDMYandDatabase() + cmd;
            sc.Connection = connection;
            return ExecuteNonQuery(sc);
        }

        public int ExecuteNonQuery(string cmd, SqlParameter[] parcol)
        {
            // Parameters from an earlier call are removed before the new set is added to the
            // shared command.
            sc.Parameters.Clear();
            sc.Parameters.AddRange(parcol);
            sc.CommandText = CreateSQLDMYandDatabase() + cmd;
            sc.Connection = connection;
            return ExecuteNonQuery(sc);
        }

        /// <summary>
        /// Pro Attachment
        /// </summary>
        /// <param name="calias"></param>
        /// <param name="ialiaskey"></param>
        /// <returns></returns>
        public byte[] GetAttachment(string calias, int ialiaskey, int nporadi)
        {
            // With nporadi 0 the query takes the TOP 1 row for the alias and key. A positive
            // nporadi selects exactly that document. The result is the first column of the first
            // row, or null when there is no row or the query fails.
            string cs = "Select " + (nporadi == 0 ? " TOP 1 " : "") + " gattachment from " + DatabaseDocsandAttachment + " where calias='" + SqlText(calias) + "' and ialiaskey=" + ialiaskey + (nporadi > 0 ? " and nporadi=" + nporadi : "");
            object o = ExecuteScalar(cs);
            if (o != null)
            {
                return (byte[])o;
            }
            else
                return null;
        }

        /// <summary>
        /// Pro Attachment
        /// </summary>
        /// <param name="calias"></param>
        /// <param name="ialiaskey"></param>
        /// <returns></returns>
        public string GetAttachmentList(string calias, int ialiaskey)
        {
            string cs = "Select nporadi from " + DatabaseDocsandAttachment + " where calias='" + SqlText(calias) + "' and ialiaskey=" + ialiaskey;
            // The alias "xxx" only names the DataTable that is returned.
            DataTable dt = GetTablebySQLCommand("xxx", cs);
            string cporadi = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Builds a comma-separated list. Rows numbered 1, 2 and 5 give "1,2,5", and no
                // rows give an empty string.
                cporadi = cporadi + (i == 0 ? "" : ",") + dt.Rows[i]["nporadi"].ToString();
            }
            return cporadi;
        }

        /// <summary>
        /// Vraceni dvou informaci pro SQL skript. Datum nastaveno na format DMY, protoze jsou zadavany stringy s datem dmy.
        /// Databaze nastavena na aktivni tabulky. Sam uzivatel si to lze zmenit
        /// </summary>
        /// <returns></returns>
        public string CreateSQLDMYandDatabase()
        {
            return CreateSQLDMYandDatabase(Database, "dmy");
        }

        /// <summary>
        /// Znovu pouziti pro volani asynchronniho
        /// </summary>
        /// <param name="cdatabase">aktivni tabulky</param>
        /// <param name="cdateformat">format datumu dmy</param>
        /// <returns>SQL prikaz</returns>
        public string CreateSQLDMYandDatabase(string cdatabase, string cdateformat)
        {
            // For ("sales", "dmy") this returns "Set Dateformat dmy", "USE sales" and a trailing
            // newline, so the caller's SQL starts on its own line.
            return "Set Dateformat " + cdateformat + Environment.NewLine + "USE " + cdatabase + Environment.NewLine;
        }

        public object ExecuteScalar(string cmd)
        {
            // Runs on the shared command, so its previous parameters and transaction are still
            // attached.
            sc.Connection = connection;
            cmd = CreateSQLDMYandDatabase() + cmd;
            sc.CommandText = cmd;
            object o;

            ConnectionState cs = ConnectionState;

            if (ConnectionState == ConnectionState.Closed)
            {
                SetConnectionState(ConnectionState.Open);
            }

            try
            {

                if (transakce != null)
                {
                    sc.Transaction = transakce;
                }
                o = sc.ExecuteScalar();
            }
            catch (SqlException)
            {
                // A SQL error and a query with no rows both give null, so callers cannot tell the
                // two apart.
                o = null;
            }

            SetConnectionState(cs);

            return o;
        }

        public object ExecuteScalar(SqlCommand cmd)
        {
            cmd.Connection = connection;
            // The prefix is added to the command's own text, so a command passed in twice carries
            // the prefix twice.
            cmd.CommandText = CreateSQLDMYandDatabase() + cmd.CommandText;
            object o;

            ConnectionState cs = ConnectionState;
            // The open goes through cmd.Connection, which was set to the manager's connection just
            // above. SetConnectionState then closes it again if it started closed.
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }

            try
            {

                if (transakce != null)
                {
                    cmd.Transaction = transakce;
                }
                o = cmd.ExecuteScalar();
            }
            catch (SqlException)
            {
                o = null;
            }
            SetConnectionState(cs);

            return o;
        }

        /// <summary>
        /// SQL: select GetDate()
        /// </summary>
        public DateTime GetDateTime
        {
            // Uses the server clock, not the local one. If the query fails, ExecuteScalar returns
            // null and the cast to DateTime throws.
            get { return (DateTime)ExecuteScalar("Select GetDate()"); }
        }

        /// <summary>
        /// Vrieti uživatele z ID setreného k danému loginu
        /// </summary>
        /// <param name="iuzivatelid"></param>
        /// <returns></returns>
        public string UserbyID(int iuzivatelid)
        {
            object o = ExecuteScalar("Select clogin from uzivatele where iuzivatelid=" + iuzivatelid.ToString());
            // An unknown ID gives an empty string.
            return o == null ? "" : (string)o;
        }

        /// <summary>
        /// Vrieti uživatele z ID setreného k danému loginu
        /// </summary>
        /// <param name="clogin"></param>
        /// <returns></returns>
        public int UserbyLogin(string clogin)
        {
            object o = ExecuteScalar("Select IUzivatelid from uzivatele where clogin='" + SqlText(clogin) + "'");
            // An unknown login gives 0, which callers can test as "no user".
            return o == null ? 0 : (int)o;
        }

        /// <summary>
        /// DefaultView tabulkz nemuze byt sorted, filtered. DataTable lze kontrolovat na Primary key. Pokud
        /// budou problemy, n+sledujte to RowFilter.
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="iuzivid"></param>
        /// <param name="timelock"></param>
        /// <returns></returns>
        public bool LockTable(PVDBTable tbl, int iuzivid, out DateTime? timelock)
        {
            // Locking applies only to tables that carry both ilockuzivid and tlockdate. For any
            // other table, true is returned without touching the database.
            DataTable dt = tbl.DataTable;
            timelock = null;
            int i;
            int iin_lockuzivid = -1, iin_lockdate = -1, iin_key = -1;

            iin_lockuzivid = PVDBToolsforData.IndexColumn(dt, "ilockuzivid");
            iin_lockdate = PVDBToolsforData.IndexColumn(dt, "tlockdate");
            // One server timestamp is taken up front. It is written to every locked row and
            // returned as timelock, so UnlockTable and ExistLockTable can later match tlockdate
            // exactly.
            DateTime dtnow = this.GetDateTime;
            if ((iin_lockuzivid > -1) && (iin_lockdate > -1))
            {
                string cuzivatel;
                int iuziv;
                // Only the table's current row (ActualDataRow) is checked. Any nonzero lock owner
                // counts as locked, including iuzivid itself, so a second LockTable by the same
                // user also fails.
                if (ActualLockTable(tbl, out timelock, out iuziv, out cuzivatel))
                {
                    string cs = "Řádek již uzamčen: časová značka " + timelock + Environment.NewLine + " uživatel " + (cuzivatel == "" ? iuziv.ToString() : cuzivatel);
                    if (OnWarningExistLockTable != null)
                    {
                        // The same facts go out as an XML Warning element (Stamp, UserID,
                        // UserName) alongside the readable text. Handlers can use either one.
                        System.IO.StringWriter sw = new StringWriter();
                        XmlTextWriter xmlw = new XmlTextWriter(sw);
                        xmlw.WriteStartElement("Warning");
                        xmlw.WriteAttributeString("Name", "AlreadyExistLockTable");
                        xmlw.WriteElementString("Stamp", timelock.Value.ToString());
                        xmlw.WriteElementString("UserID", iuziv.ToString());
                        xmlw.WriteElementString("UserName", cuzivatel);
                        xmlw.WriteEndElement();
                        OnWarningExistLockTable(this, new PVDBTranslateMessageArgs(cs, sw.ToString()));
                    }
                    else
                    {
                        MessageBox.Show(cs);
                    }
                    return false;
                }
                else
                {
                    // Zamknu
                    for (i = 0; i < dt.Rows.Count; i++)
                    {
                        // Every row loaded in the DataTable is locked by its key, which must be an
                        // int column named by tbl.KeyName. Each row costs one UPDATE.
                        iin_key = (int)dt.Rows[i][tbl.KeyName];
                        this.UpdateRows(tbl.TableName,
                            string.Format("ilockuzivid={0},tlockdate={1}", iuzivid, PVDBToolsforData.Normalize(dtnow))
                            , tbl.KeyName + "=" + iin_key);
                    }

                    timelock = dtnow;

                    return true;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// Zjistí zámek
        /// </summary>
        public bool ActualLockTable(PVDBTable tbl, out DateTime? timelock, out int iuzivatelid, out string cuzivatel)
        {
            timelock = null;
            iuzivatelid = 0;
            cuzivatel = "";
            if (tbl == null)
                return false;
            // Without a current row there is nothing to check, and the method reports unlocked.
            DataRow dr = tbl.ActualDataRow;
            if (dr == null)
                return false;

            // The lock is read from the database, not from the DataTable, so locks set by other
            // users since loading are seen.
            DataTable dtreal =
                GetTablebySQLCommand("klic", "select ilockuzivid,tlockdate from " + tbl.TableName + " where " + tbl.KeyName + "=" + dr[tbl.KeyName]);

            if (dtreal.Rows.Count > 0)
            {
                if (dtreal.Rows[0]["tlockdate"] != DBNull.Value)
                {
                    timelock = (DateTime)dtreal.Rows[0]["tlockdate"];
                }
                if (dtreal.Rows[0]["ilockuzivid"] != DBNull.Value)
                {
                    iuzivatelid = (int)dtreal.Rows[0]["ilockuzivid"];
                    cuzivatel = this.UserbyID(iuzivatelid);
                }

                // Only a nonzero owner counts as a lock. A timestamp without an owner, or an owner
                // of 0, reports false while still filling timelock.
                return iuzivatelid != 0;
            }
            return false;
        }

        /// <summary>
        /// Zjistí zámek
        /// </summary>
        public bool ExistLockTable(PVDBTable tbl, int iuzivatelid, DateTime? timelock)
        {
            if (tbl == null)
                return false;

            DataRow dr = tbl.ActualDataRow;
            if (dr == null)
                return false;

            string cwherestamp = "";
            if (timelock != null)
            {
                // A given timelock also has to match tlockdate exactly, which ties the check to
                // one lock instance. Null checks the owner only.
                cwherestamp = "tlockdate=" + PVDBToolsforData.Normalize((DateTime)timelock) + " and ";
            }

            DataTable dtreal =
                GetTablebySQLCommand("klic", "select ilockuzivid,tlockdate from " + tbl.TableName + " where " + cwherestamp + tbl.KeyName + "=" + dr[tbl.KeyName]);

            if (dtreal.Rows.Count > 0)
            {
                if (DBNull.Value == dtreal.Rows[0]["ilockuzivid"])
                {
                    return false;
                }
                else
                {
                    // True only when the row in the database is locked by iuzivatelid, and by that
                    // timestamp when one was given. An unlocked row or a missing row gives false.
                    return (int)dtreal.Rows[0]["ilockuzivid"] == iuzivatelid;
                }
            }

            return false;
        }

        public bool UnlockTable(PVDBTable tbl, int iuzivid, DateTime? timelock)
        {
            // Only the holder of the lock, and of the same timestamp when one is given, can
            // release it. Otherwise nothing changes and false is returned.
            if (!ExistLockTable(tbl, iuzivid, timelock))
            {
                return false;
            }

            DataTable dt = tbl.DataTable;
            int i;
            int iin_lockuzivid = -1, iin_lockdate = -1, iin_key = -1;

            iin_lockuzivid = PVDBToolsforData.IndexColumn(dt, "ilockuzivid");
            iin_lockdate = PVDBToolsforData.IndexColumn(dt, "tlockdate");
            DateTime dtnow = this.GetDateTime;
            if ((iin_lockuzivid > -1) && (iin_lockdate > -1))
            {
                for (i = 0; i < dt.Rows.Count; i++)
                {
                    // Local values are cleared only when they are set. Each assignment marks the
                    // row Modified, so unchanged rows are not marked for a later save.
                    if (dt.Rows[i][iin_lockuzivid] != DBNull.Value) { dt.Rows[i][iin_lockuzivid] = DBNull.Value; }
                    if (dt.Rows[i][iin_lockdate] != DBNull.Value) { dt.Rows[i][iin_lockdate] = DBNull.Value; }

                    iin_key = (int)dt.Rows[i][tbl.KeyName];
                    // The database copy is cleared row by row using the same key column that
                    // LockTable used.
                    this.UpdateRows(tbl.TableName, "ilockuzivid=null,tlockdate=null", tbl.KeyName + "=" + iin_key);
                }
            }

            return true;
        }

        public System.Data.SqlClient.SqlCommand SqlCommand(string cmd)
        {
            // The command is bound to the current connection but gets no transaction here.
            // ExecuteNonQuery attaches the transaction when the command runs through it.
            System.Data.SqlClient.SqlCommand sqlcmd = new SqlCommand(cmd, connection);
            return sqlcmd;
        }

        /// <summary>
        /// Nebude se zde kontrolovat ukončení uvozovkami! Musí se zde tedy zohlednit při uzsanivání hodnot cvalue
        /// </summary>
        /// <param name="cfield">Jméno sloupce bez mezer, pokud tam budou mezery pak musí být uzavřeny v hakách</param>
        /// <param name="cvalue"></param>
        /// <returns></returns>
        public System.Data.DataTable GetTablebyField(string ctablename, string calias, string cfield, string cvalue, string cfields)
        {
            // The value is copied verbatim after "=". For example, ("orders", "", "cname",
            // "'abc'", "") selects all columns where cname='abc'.
            return GetTable(ctablename, calias, cfields, cfield + "=" + cvalue, "");
        }

        /// <summary>
        /// Naplnění tabulky daty. Nenastavuje se klíč pro danou tabulku. Ten se musí nastavit. např pro tabulku fieldsinfo - nastavit sloupec pro primary key.
        /// </summary>
        /// <param name="calias">Název tabulky v aplikaci pro .NET</param>
        /// <param name="cfields">seznam jmen sloupců - pokud je zadáno NULL naplní se všechny sloupce</param>
        /// <returns></returns>
        public DataTable GetTable(string ctablename, string calias, string cfields, PVDBFilterCollection filter, PVDBSortCollection order)
        {
            // The collections supply their clauses without the WHERE and ORDER BY keywords, which
            // the string overload adds.
            return GetTable(ctablename, calias, cfields, filter.GetFilterWithoutKeyword(), order.GetOrderBySQLColumnNameWithoutKeyword());
        }


        public DataTable GetTable(string ctablename, string calias, string cfields, string cwhere, string corderby)
        {
            // An empty alias falls back to the table name, and empty fields mean "*". For example,
            // ("orders", null, null, "id=5", "cdate") runs "Select * from orders WHERE id=5 ORDER
            // BY cdate" into a table named orders.
            if (calias == null || calias == "")
                calias = ctablename;

            if (cfields == null || cfields == "")
                cfields = "*";

            if (cwhere == null)
                cwhere = "";
            if (cwhere != "")
            {
                cwhere = "WHERE " + cwhere;
            }

            if (corderby == null)
                corderby = "";
            if (corderby != "")
            {
                corderby = "ORDER BY " + corderby;
            }

            DataTable dt = new DataTable(calias);

            string cmd = string.Format("Select {0} from {1} {2} {3}", cfields, ctablename, cwhere, corderby);
            return GetTablebySQLCommand(calias, cmd);
        }

        public DataTable GetTablebySQLCommand(string calias, string cmd)
        {
            // This adapter path does not add the dateformat and USE prefix, so the table name
            // resolves in the connection's current database unless it is qualified.
            DataTable dt = new DataTable(calias);
            SqlDataAdapter sda = SqlDataAdapter(cmd);
            ConnectionState cs = ConnectionState;
            // The connection is opened before Fill and then put back to the state it had, so a
            // transaction's open connection stays open.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            sda.Fill(dt);
            SetConnectionState(cs);
            return dt;
        }

        public void SqlDataAdapterFillbyTransaction(SqlDataAdapter sda)
        {
            // Every command present gets the current transaction, or null outside one, so the
            // commands never point at a transaction that has ended.
            if (sda.InsertCommand != null) { sda.InsertCommand.Transaction = this.Transakce; }
            if (sda.DeleteCommand != null) { sda.DeleteCommand.Transaction = this.Transakce; }
            if (sda.UpdateCommand != null) { sda.UpdateCommand.Transaction = this.Transakce; }
            if (sda.SelectCommand != null) { sda.SelectCommand.Transaction = this.Transakce; }
        }

        public DataTable GetTablebySQLCommand(string calias, SqlCommand cmd)
        {
            DataTable dt = new DataTable(calias);
            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            ConnectionState cs = ConnectionState;
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            // The command is moved onto this manager's connection before Fill, whichever
            // connection it carried before.
            cmd.Connection = connection;
            sda.Fill(dt);
            SetConnectionState(cs);
            return dt;
        }

        /// <summary>
        /// Přeplněné  metody GetTableRowByID
        /// Automaticky se doplní jmény polí jako iKeyname
        /// </summary>
        /// <param name="calias"></param>
        /// <param name="ikey"> hodnota ikeyname</param>
        public DataTable GetTableRowByID(string ctablename, string calias, int ikey, string cfields)
        {
            // The key column follows the naming rule in CreateKeyName. For example, table orders
            // and key 5 give the filter iorderskey=5.
            return GetTable(ctablename, calias, cfields, string.Format("{0}={1}", CreateKeyName(ctablename), ikey), "");
        }

        /// <summary>
        /// Naplnění dat do tabulky podle defaultního pole pro uložení
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="calias"></param>
        /// <param name="ckey"></param>
        /// <param name="ikey"></param>
        /// <param name="cfields"></param>
        /// <param name="corderby"></param>
        /// <returns></returns>
        public DataTable GetTableRowsByID(string ctablename, string calias, string ckey, int ikey, string cfields, string corderby)
        {
            // The caller names the key column. For example, ("orderitems", "", "iorderskey", 5,
            // "", "nporadi") selects the items of order 5 in nporadi order.
            return GetTable(ctablename, calias, cfields, string.Format(" {0}={1}", ckey, ikey), corderby);
        }

        /// <summary>
        /// Přídání řádku do nějaké tabulky. Sloupce v tabulce se odděluji čárkami a jsou bez mezer. Pokud se jedná o složený
        /// název pole pak je nutné uzavřít v hranatých závorkách. Nelze zadat jména nových ani
        /// pole tstamp a iuzivid.<br>
        /// <br>
        /// Sloupec cfields
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="cfields"></param>
        /// <param name="cvalues"></param>
        /// <returns></returns>
        public int InsertRow(string ctablename, string cfields, string cvalues, TypeofArchive tof)
        {
            // Without columns no SQL runs and 0 is returned.
            if (string.IsNullOrEmpty(cfields))
            {
                return 0;
            }

            int rows = 0;
            int newikey = 0;

            // The keys table itself gets no generated key, because allocating one would call back
            // into GetKeysForTableName, which inserts into keys.
            if (ctablename != "keys")
            {
                newikey = GetKeyForTableName(ctablename);
                string ct = CreateKeyName(ctablename);
                cfields = cfields + "," + ct + ",tstamp,iuzivid";
                // For example, cfields "cname", cvalues "'x'", next key 42 and UzivatelID 7 give
                // "INSERT INTO orders (cname,iorderskey,tstamp,iuzivid) VALUES
                // ('x',42,GetDate(),7)". The counter has already moved, so a failed insert leaves
                // a gap in the numbers.
                cvalues = cvalues + "," + newikey + ",GetDate()," + this.UzivatelID;
            }

            rows = ExecuteNonQuery(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", ctablename, cfields, cvalues));

            if (rows > 0)
            {
                // Archiving copies the new row by its key and runs only when the insert affected
                // rows.
                if (tof != TypeofArchive.None)
                {
                    SaveToArchive(ctablename, newikey, tof);
                }
            }

            return rows;
        }

        /// <summary>
        /// Přídání řádku do nějaké tabulky. Sloupce v tabulce se odděluji čárkami a jsou bez mezer. Pokud se jedná o složený
        /// název pole pak je nutné uzavřít v hranatých závorkách. Nelze zadat jména nových ani
        /// pole tstamp a iuzivid.<br>
        /// <br>
        /// Sloupec cfields
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="cfields"></param>
        /// <param name="cvalues"></param>
        /// <returns></returns>
        public int InsertRow(string ctablename, string cfields, string cvalues)
        {
            return InsertRow(ctablename, cfields, cvalues, TypeofArchive.None);
        }

        /// <summary>
        ///  Smaže přislušný řádek z tabulky v závislosti na klauzuli where. Zdě se nekontroluje jmeno tstam a iuzivid, takže pokud je to potřeba, dodělat to.
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="cwhere">Podobně jak u insert a update</param>
        /// <returns></returns>
        public int DeleteRows(string ctablename, string cwhere, TypeofArchive tof)
        {
            // The keys are collected and the rows archived before the DELETE, because the rows are
            // gone afterwards. An empty where deletes every row of the table.
            if (tof != TypeofArchive.None) { SaveToArchive(ctablename, GetListKeys(ctablename, cwhere), tof); }
            if (cwhere != "") { cwhere = " WHERE " + cwhere; }
            return ExecuteNonQuery(string.Format("DELETE FROM {0} {1}", ctablename, cwhere));
        }

        /// <summary>
        /// Smaže přislušný řádek z tabulky v závislosti na klauzuli where. Jméno klíče je pokadové
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="ikey">hodnota klíče</param>
        /// <returns></returns>
        public int DeleteRowByID(string ctablename, int ikey, TypeofArchive tof)
        {
            // Key 0 deletes nothing and runs no SQL.
            if (ikey == 0)
            {
                return 0;
            }
            string cwhere = string.Format("{0}={1}", CreateKeyName(ctablename), ikey);

            if (tof != TypeofArchive.None) { SaveToArchive(ctablename, ikey, tof); }

            // The row was already archived above, so DeleteRows gets None and does not archive it
            // a second time.
            return DeleteRows(ctablename, cwhere, TypeofArchive.None);
        }

        /// <summary>
        /// Smaže přislušný řádek z tabulky v závislosti na klauzuli where. Jméno klíče je pokadové
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="ikey">hodnota klíče</param>
        /// <returns></returns>
        public int DeleteRowByID(string ctablename, int ikey)
        {
            return DeleteRowByID(ctablename, ikey, TypeofArchive.None);
        }

        /// <summary>
        /// Update řádku nebo řádků v dané tabulce. Při modifikaci je nutné updatovat sloupce tstamp a iuzivid. Jinak by nebyly
        /// Automaticky aktualizovány, protoze trigger je nastaven, že pokud je zmenen libovolny sloupec, tak ty se
        /// upravují pokud nejsou pak je nutné je nejak procedurálně upravit.<br>
        /// cupdateset    seznam nastavovaných sloupců: jmeno1=kontext1,jmen2=kontext2 .....
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="cupdateset"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public int UpdateRows(string ctablename, string cupdateset, string @where)
        {
            return UpdateRows(ctablename, cupdateset, @where, TypeofArchive.None);
        }

        /// <summary>
        /// Update řádku nebo řádků v dané tabulce. Při modifikaci je nutné updatovat sloupce tstamp a iuzivid. Jinak by nebyly
        /// Automaticky aktualizovány, protoze trigger je nastaven, že pokud je zmenen libovolny sloupec, tak ty se
        /// upravují pokud nejsou pak je nutné je nejak procedurálně upravit.<br>
        /// cupdateset    seznam nastavovaných sloupců: jmeno1=kontext1,jmen2=kontext2 .....
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="cupdateset"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public int UpdateRows(string ctablename, string cupdateset, string @where, TypeofArchive tof)
        {
            string ckeys = "";

            // Rows in keys are addressed by keyname here, so no key list is read and nothing can
            // be archived for them.
            if (ctablename != "keys")
            {
                // The key list is read before the UPDATE, because the update may change the
                // columns the where clause tests.
                ckeys = GetListKeys(ctablename, @where);
            }

            if (@where != "")
            {
                @where = " WHERE " + @where;
            }
            int rows = ExecuteNonQuery(string.Format("Update {0} Set {1} {2}", ctablename, cupdateset, @where));

            if (ckeys != "" && tof != TypeofArchive.None)
            {
                // Archiving after the UPDATE stores the rows with their new values, once for each
                // key collected above.
                SaveToArchive(ctablename, ckeys, tof);
            }

            return rows;
        }

        /// <summary>
        /// <br>Předpokládám, že v tabulce ctablename jsou modifikované řádky rozlišeny RawState.Mod</br>
        /// </summary>
        /// <param name="ctablename">Tabulka do ktere se ukladas</param>
        /// <param name="table">DataTable z ktere se plni</param>
        /// <returns></returns>
        /// <remarks>Funguje pouze tehdy, jestliže datatable obsahuje veskere datove sloupce tabulky. Jestliže by obsahovala jen
        /// nektere, pak bude problem. Zde na to neni pamatovano, takze nastane exception.<br>
        /// Pouziti: v SQL reportu, kdy pracuji nad tabulkami, ktere nejsou vedene spolecne s ostatnimi. Celou technologii
        /// pro update, insert zde zobrazit nelze: neni potreba!!!</br>
        /// </remarks>
        public bool UpdateRows(string ctablename, DataTable table, string cnosavefields)
        {
            // The "where 1=2" select returns no rows. The adapter serves only to hold the INSERT,
            // UPDATE and DELETE commands that UpdateRows builds on first use.
            SqlDataAdapter sda = new SqlDataAdapter(SqlCommand("select * from " + ctablename + " where 1=2"));
            return UpdateRows(sda, ctablename, table, cnosavefields);
        }

        public string CreateKeyName(string ctablename)
        {
            // "orders" gives "iorderskey". A name qualified with "..", such as "sales..orders",
            // uses only the part after "..", which also gives "iorderskey".
            string ct = "i" + ctablename + "key";
            if (ctablename.Contains(".."))
            {
                ct = "i" + ctablename.Substring(ctablename.IndexOf("..") + 2) + "key";
            }
            return ct;
        }

        public int UpdateRowByID(string ctablename, string cupdateset, int ikey)
        {
            return UpdateRowByID(ctablename, cupdateset, ikey, TypeofArchive.None);
        }

        public int UpdateRowByID(string ctablename, string cupdateset, int ikey, TypeofArchive tof)
        {

            // The change stamp and user are always appended. For example, ("orders", "cname='x'",
            // 5) with UzivatelID 7 runs "Update orders Set cname='x',tstamp=GetDate(),iuzivid=7
            // where iorderskey=5".
            cupdateset = cupdateset + ",tstamp=GetDate(),iuzivid=" + this.UzivatelID;

            int rows = ExecuteNonQuery(string.Format("Update {0} Set {1} where {3}={2}", ctablename, cupdateset, ikey, CreateKeyName(ctablename)));

            if (rows > 0 && tof != TypeofArchive.None)
            {
                SaveToArchive(ctablename, ikey, tof);
            }

            return rows;
        }

        /// <summary>
        /// <br>Metoda pro optimalizované vkládání<br>
        /// Nesmi zde byt RowState</br>
        /// </summary>
        /// <returns></returns>
        public SqlCommand CreateInsertRow(PVDBTable tblinfo)
        {
            return CreateInsertRow(tblinfo.TableName, tblinfo.DataTable, tblinfo.NoSaveFields);
        }

        /// <summary>
        /// <br>Metoda pro optimalizované vkládání<br>
        /// Nesmi zde byt RowState</br>
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public SqlCommand CreateInsertRow(string ctablename, DataTable table)
        {
            return CreateInsertRow(ctablename, table, "");
        }

        /// <summary>
        /// <br>Metoda pro optimalizované vkládání<br>
        /// Nesmi zde byt RowState</br>
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public SqlCommand CreateInsertRow(string ctablename, DataTable table, string cnosavefields)
        {
            if (table == null)
            {
                WriteException("DateTable je null");
            }
            if (ctablename == "")
            {
                WriteException("ctablename je prázdné");
            }

            // The list is wrapped in commas so names match whole. For "a,b" the list becomes
            // ",a,b,", column a is found as ",a,", and a column named "ab" is not excluded. The
            // match is case-sensitive in this method.
            cnosavefields = "," + cnosavefields + ",";
            string cname;
            StringBuilder cs = new StringBuilder(2000);
            StringBuilder csvalues = new StringBuilder(2000);
            SqlCommand insert = SqlCommand("");

            int j;
            int ini = 0;

            for (j = 0; j < table.Columns.Count; ++j)
            {
                cname = table.Columns[j].ColumnName;
                if (cnosavefields.Contains("," + cname + ","))
                {
                    continue;
                }
                if (ini > 0)
                {
                    cs.Append(",");
                    csvalues.Append(",");
                }
                cs.Append(cname);
                csvalues.Append("@" + cname);
                // One parameter is created per saved column, named "@" plus the column name.
                // FillParameters later resolves the column by stripping the "@" and sets the value
                // row by row.
                insert.Parameters.Add(new SqlParameter("@" + cname, table.Columns[j].DataType));
                ini++;
            }

            // For columns iorderskey and cname this gives "INSERT INTO orders (iorderskey,cname)
            // values (@iorderskey,@cname)".
            insert.CommandText = "INSERT INTO " + ctablename + " (" + cs.ToString() + ")  values (" + csvalues.ToString() + ")";
            return insert;
        }

        /// <summary>
        /// <br>Metoda pro optimalizované vkládání<br>
        /// Nesmi zde byt RowState</br>
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="datarow"></param>
        /// <returns></returns>
        public int DoInsertRow(string ctablename, DataRow datarow, string cnosavefields)
        {
            DataTable table = datarow.Table;
            // Column names are lowercased below as well, so exclusions match regardless of case.
            cnosavefields = cnosavefields.ToLower();
            if (table == null)
            {
                WriteException("DateTable je null");
            }
            if (ctablename == "")
            {
                WriteException("ctablename je prázdné");
            }

            cnosavefields = "," + cnosavefields + ",";
            string cname;

            StringBuilder cs = new StringBuilder(2000);
            StringBuilder csvalues = new StringBuilder(2000);
            SqlCommand insert = SqlCommand("");

            int j, ini = 0;

            for (j = 0; j < table.Columns.Count; ++j)
            {
                cname = table.Columns[j].ColumnName.ToLower();
                if (cnosavefields.Contains("," + cname + ","))
                {
                    continue;
                }
                // Null values are left out of the INSERT, so the server applies column defaults or
                // NULL. A row with cname "x" and cnote null inserts only cname.
                if (datarow[j] == DBNull.Value)
                {
                    continue;
                }

                if (ini > 0)
                {
                    cs.Append(",");
                    csvalues.Append(",");
                }
                cs.Append(cname);
                csvalues.Append("@" + cname);
                insert.Parameters.Add(new SqlParameter("@" + cname, datarow[j]));
                ini++;
            }

            insert.CommandText = "INSERT INTO " + ctablename + " (" + cs.ToString() + ")  values (" + csvalues.ToString() + ")";

            // CheckParameters reads each value again from the row and applies the date,
            // string-length and not-null adjustments before the command runs.
            CheckParameters(insert, datarow);

            return ExecuteNonQuery(insert);
        }

        /// <summary>
        /// Nesmi zde byt RowState
        /// </summary>
        /// <returns></returns>
        public SqlCommand CreateUpdateRow(PVDBTable tblninfo)
        {
            return CreateUpdateRow(tblninfo.TableName, tblninfo.DataTable, tblninfo.NoSaveFields);
        }

        /// <summary>
        /// Nesmi zde byt RowState
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public SqlCommand CreateUpdateRow(string ctablename, DataTable table)
        {
            return CreateUpdateRow(ctablename, table, "");
        }

        /// <summary>
        /// Nesmi zde byt RowState
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public SqlCommand CreateUpdateRow(string ctablename, DataTable table, string cnosavefields)
        {
            if (table == null)
            {
                WriteException("DateTable je null");
            }
            if (ctablename == "")
            {
                WriteException("ctablename je prázdné");
            }

            cnosavefields = "," + cnosavefields + ",";

            ctablename = ctablename.Trim();
            SqlCommand update = SqlCommand("");

            StringBuilder cs = new StringBuilder(2000);
            int j;
            string cname;

            // The key column goes only into the WHERE clause and is not set.
            string ckey = CreateKeyName(ctablename);

            for (j = 0; j < table.Columns.Count; ++j)
            {
                cname = table.Columns[j].ColumnName;
                if (cnosavefields.Contains("," + cname + ","))
                {
                    continue;
                }
                if (cname != ckey)
                {
                    if (cs.Length > 0) { cs.Append(","); }
                    cs.Append(cname + "=@" + cname);
                }
                // The key still gets a parameter for the WHERE clause, so the key column must not
                // be listed in cnosavefields.
                update.Parameters.Add(new SqlParameter("@" + cname, table.Columns[j].DataType));
            }

            // For columns iorderskey, cname and nval this gives "UPDATE orders SET
            // cname=@cname,nval=@nval Where iorderskey=@iorderskey".
            update.CommandText = "UPDATE " + ctablename + " SET " + cs.ToString() + " Where " + ckey + "=@" + ckey;
            return update;
        }

        /// <summary>
        /// <br>Metoda pro optimalizované vkládání<br>
        /// Nesmi zde byt RowState</br>
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="datarow"></param>
        /// <returns></returns>
        public int DoUpdateRow(string ctablename, DataRow datarow, string cnosavefields)
        {
            DataTable table = datarow.Table;
            cnosavefields = cnosavefields.ToLower();
            if (table == null)
            {
                WriteException("DateTable je null");
            }
            if (ctablename == "")
            {
                WriteException("ctablename je prázdné");
            }

            cnosavefields = "," + cnosavefields + ",";

            ctablename = ctablename.Trim();
            SqlCommand cmd = SqlCommand("");

            StringBuilder cs = new StringBuilder(2000);
            int j;
            string cname;

            string ckey = CreateKeyName(ctablename);

            for (j = 0; j < table.Columns.Count; ++j)
            {
                // Column names are lowercased before they are compared with the key name built
                // from ctablename. The key is therefore recognised only when that name comes out
                // in lower case.
                cname = table.Columns[j].ColumnName.ToLower();
                if (cnosavefields.Contains("," + cname + ","))
                {
                    continue;
                }
                if (cname != ckey)
                {
                    if (cs.Length > 0) { cs.Append(","); }
                    cs.Append(cname + "=@" + cname);
                }
                cmd.Parameters.Add(new SqlParameter("@" + cname, table.Columns[j].DataType));
            }

            cmd.CommandText = "UPDATE " + ctablename + " SET " + cs.ToString() + " Where " + ckey + "=@" + ckey;
            CheckParameters(cmd, datarow);

            return ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// <br>Metoda pro optimalizované vkládání<br>
        /// Nesmi zde byt RowState</br>
        /// </summary>
        public SqlCommand CreateDeleteRow(string ctablename)
        {
            string ckey = CreateKeyName(ctablename);
            SqlCommand cmd = SqlCommand(
                string.Concat(
                "Delete from ", ctablename, " where ", ckey, "=@", ckey));

            // The key parameter is typed int. UpdateRows fills its value from each deleted row's
            // original key.
            cmd.Parameters.Add(new SqlParameter("@" + ckey, SqlDbType.Int));

            return cmd;
        }

        /// <summary>
        /// <br>Metoda pro optimalizované vkládání<br>
        /// Nesmi zde byt RowState</br>
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="datarow"></param>
        /// <returns></returns>
        public int DoDeleteRow(string ctablename, DataRow datarow)
        {
            string ckey = CreateKeyName(ctablename);
            SqlCommand cmd = SqlCommand("Delete from " + ctablename + " where " + ckey + "=@" + ckey);
            // The Original version is read because a row marked Deleted has no current values, and
            // reading them would throw.
            cmd.Parameters.Add(new SqlParameter("@" + ckey, datarow[ckey, DataRowVersion.Original]));

            return ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// <br>Metoda pro optimalizované vkládání<br>
        /// Nesmi zde byt RowState</br>
        /// </summary>
        /// <returns></returns>
        public SqlCommand CreateDeleteRow(PVDBTable tblinfo)
        {
            return CreateDeleteRow(tblinfo.TableName);
        }

        /// <summary>
        /// Jedna se o to priradit tam hodnoty podle jmen parametru. Pokud budou
        /// Cizi nebo nejaki jiny sloupec, ktery se tam nema nacitat, pak to nebude
        /// nacteno
        /// </summary>
        /// <param name="sqlcmd"></param>
        /// <param name="dt"></param>
        /// <param name="dr"></param>
        public void FillParameters(SqlCommand sqlcmd, DataTable dt, DataRow dr)
        {
            int i;
            SqlParameter param;
            string ccolumnname;
            string newvalue = "";

            for (i = 0; i < sqlcmd.Parameters.Count; ++i)
            {
                param = sqlcmd.Parameters[i];
                // Parameter names carry an "@" in front of the column name, so "@cname" reads the
                // value from column cname. Every parameter must therefore match a column of the
                // DataTable.
                ccolumnname = param.ParameterName.Substring(1);

                param.Value = dr[ccolumnname];

                DataColumn dc = dt.Columns[dt.Columns.IndexOf(ccolumnname)];
                if (PVDBToolsforData.DataColumnIsDataTime(dc) && param.Value != DBNull.Value)
                {
                    DateTime dati = (DateTime)param.Value;
                    // 1753 is the lowest year the SQL Server datetime type accepts. Earlier dates
                    // are only logged and still sent.
                    if (dati.Year < 1753 || dati.Year > 9999)
                    {
                        WriteError(ccolumnname + ": datum je mimo povolený rozsah");
                    }
                    // The date is sent as its normalized text with any single quotes removed,
                    // because a parameter value needs no SQL quoting.
                    param.Value = PVDBToolsforData.Normalize(dati).Replace("'", "");
                }
                else if (PVDBToolsforData.DataColumnIsString(dc))
                {
                    newvalue = param.Value.ToString();
                    // When no maximum length is defined, a null string becomes an empty string.
                    if (dc.MaxLength == -1 && param.Value == DBNull.Value)
                    {
                        param.Value = "";
                    }
                    else if (param.Value != DBNull.Value && newvalue != null && newvalue.Length > (dt.Columns[ccolumnname].MaxLength) && dt.Columns[ccolumnname].MaxLength > 0)
                    {
                        // Text that is too long is cut to the column's MaxLength. With MaxLength
                        // 10, "abcdefghijkl" is sent as "abcdefghij".
                        param.Value = newvalue.Substring(0, dt.Columns[ccolumnname].MaxLength);
                    }
                }

                //SQLDataReader ovlada nenullove sloupce. Zde se musi jeste overit zakaz nully informaci
                //z DataTable
                if (!dt.Columns[ccolumnname].AllowDBNull)
                {
                    // Where the DataTable forbids nulls, a remaining null gets a type default: ""
                    // for text, false for logical, 1 January 1900 for dates, and 0 for numbers.
                    if (param.Value == DBNull.Value)
                    {
                        if (PVDBToolsforData.DataColumnIsString(dc)) { param.Value = ""; }
                        if (PVDBToolsforData.DataColumnIsLogical(dc)) { param.Value = false; }
                        if (PVDBToolsforData.DataColumnIsDataTime(dc)) { param.Value = new DateTime(1900, 1, 1); }
                        if (PVDBToolsforData.DataColumnIsNumeric(dc)) { param.Value = 0; }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same value rules as FillParameters, but takes the DataTable from the row
        /// itself instead of receiving it separately.
        /// </summary>
        public void CheckParameters(SqlCommand sqlcmd, DataRow dr)
        {
            int i;
            DataTable dt = dr.Table;
            SqlParameter param;
            string newvalue = "";
            string ccolumnname = "";

            for (i = 0; i < sqlcmd.Parameters.Count; ++i)
            {
                param = sqlcmd.Parameters[i];
                ccolumnname = param.ParameterName.Substring(1);

                param.Value = dr[ccolumnname];

                DataColumn dc = dt.Columns[dt.Columns.IndexOf(ccolumnname)];

                if (PVDBToolsforData.DataColumnIsDataTime(dc) && param.Value != DBNull.Value)
                {
                    DateTime dati = (DateTime)param.Value;
                    if (dati.Year < 1753 || dati.Year > 9999)
                    {
                        WriteError(ccolumnname + ": datum je mimo povolený rozsah");
                    }
                    param.Value = PVDBToolsforData.Normalize(dati).Replace("'", "");
                }
                else if (PVDBToolsforData.DataColumnIsString(dc))
                {
                    newvalue = param.Value.ToString();
                    if (dc.MaxLength == -1 && param.Value == DBNull.Value)
                    {
                        param.Value = "";
                    }
                    else if (param.Value != DBNull.Value && newvalue != null && newvalue.Length > (dt.Columns[ccolumnname].MaxLength) && dt.Columns[ccolumnname].MaxLength > 0)
                    {
                        param.Value = newvalue.Substring(0, dt.Columns[ccolumnname].MaxLength);
                    }
                }

                //SQLDataReader ovlada nenullove sloupce. Zde se musi jeste overit zakaz nully informaci
                //z DataTable
                if (!dt.Columns[ccolumnname].AllowDBNull)
                {
                    if (param.Value == DBNull.Value)
                    {
                        if (PVDBToolsforData.DataColumnIsString(dc)) { param.Value = ""; }
                        if (PVDBToolsforData.DataColumnIsLogical(dc)) { param.Value = false; }
                        if (PVDBToolsforData.DataColumnIsDataTime(dc)) { param.Value = new DateTime(1900, 1, 1); }
                        if (PVDBToolsforData.DataColumnIsNumeric(dc)) { param.Value = 0; }
                    }
                }
            }
        }

        /// <summary>
        /// <br>Předpokládám, že v tabulce ctablename jsou modifikované řádky rozlišeny RawState.Mod</br>
        /// </summary>
        /// <param name="tablename">Tabulka do ktere se ukladas</param>
        /// <param name="table">DataTable z ktere se plni</param>
        /// <returns></returns>
        /// <remarks>Funguje pouze tehdy, jestliže datatable obsahuje veskere datove sloupce tabulky. Jestliže by obsahovala jen
        /// nektere, pak bude problem. Zde na to neni pamatovano, takze nastane exception.<br>
        /// Pouziti: v SQL reportu, kdy pracuji nad tabulkami, ktere nejsou vedene spolecne s ostatnimi. Celou technologii
        /// pro update, insert zde zobrazit nelze: neni potreba!!!</br>
        /// </remarks>
        public bool UpdateRows(SqlDataAdapter sda, string tablename, DataTable table)
        {
            return UpdateRows(sda, tablename, table, "");
        }

        /// <summary>
        /// <br>Předpokládám, že v tabulce ctablename jsou modifikované řádky rozlišeny RawState.Mod</br>
        /// </summary>
        /// <param name="tablename">Tabulka do ktere se ukladas</param>
        /// <param name="table">DataTable z ktere se plni</param>
        /// <returns></returns>
        /// <remarks>Funguje pouze tehdy, jestliže datatable obsahuje veskere datove sloupce tabulky. Jestliže by obsahovala jen
        /// nektere, pak bude problem. Zde na to neni pamatovano, takze nastane exception.<br>
        /// Pouziti: v SQL reportu, kdy pracuji nad tabulkami, ktere nejsou vedene spolecne s ostatnimi. Celou technologii
        /// pro update, insert zde zobrazit nelze: neni potreba!!!</br>
        /// </remarks>
        public bool UpdateRows(SqlDataAdapter sda, string tablename, DataTable table, string cnosavafields)
        {
            int i;
            DataRow row;
            bool error = false;
            // Key column used to fill the delete command, for example iorderskey for orders.
            string ckeyname = CreateKeyName(tablename);

            for (i = 0; i < table.Rows.Count; ++i)
            {
                row = table.Rows[i];

                switch (row.RowState)
                {
                    case DataRowState.Added:
                        // Each command is built once per adapter on first need and then reused for
                        // later rows with new parameter values.
                        if (sda.InsertCommand == null)
                        {
                            sda.InsertCommand = CreateInsertRow(tablename, table, cnosavafields);
                        }
                        FillParameters(sda.InsertCommand, table, row);

                        // A row that affects nothing counts as a failure too, for example an
                        // update whose key was deleted meanwhile. So does a SQL error, which gives
                        // -1.
                        error = ExecuteNonQuery(sda.InsertCommand) <= 0;
                        break;
                    case DataRowState.Deleted:
                        if (sda.DeleteCommand == null)
                        {
                            sda.DeleteCommand = CreateDeleteRow(tablename);
                        }
                        sda.DeleteCommand.Parameters["@" + ckeyname].Value = row[ckeyname, DataRowVersion.Original];

                        error = ExecuteNonQuery(sda.DeleteCommand) <= 0;
                        break;
                    case DataRowState.Modified:
                        if (sda.UpdateCommand == null)
                        {
                            sda.UpdateCommand = CreateUpdateRow(tablename, table, cnosavafields);
                        }
                        FillParameters(sda.UpdateCommand, table, row);

                        error = ExecuteNonQuery(sda.UpdateCommand) <= 0;
                        break;
                    default:
                        break;
                }
                if (error)
                {
                    // The first failed row stops the loop. Rows before it are already written, and
                    // rows after it are not tried.
                    break;
                }

            }
            // AcceptChanges runs only when every row succeeded. After a failure all rows keep
            // their states, including those already saved.
            if (!error)
            {
                table.AcceptChanges();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Vrátí nový klíč z tabulky keys pro danou tabulku a posune uložený klíč o zadaný počet.
        /// </summary>
        /// <param name="ctablename"></param>
        /// <returns></returns>
        public int GetKeysForTableName(string ctablename, int npocet)
        {
            return GetKeysForTableName(ctablename, npocet, "");
        }

        /// <summary>
        /// Vrátí nový klíč z tabulky keys v dané databázi pro danou tabulku a posune uložený klíč o zadaný počet.
        /// </summary>
        /// <param name="ctablename"></param>
        /// <returns></returns>
        public int GetKeysForTableName(string ctablename, int npocet, string cdatabase)
        {
            // The connection is opened here if needed and put back afterwards, also on the error
            // path below.
            ConnectionState cs = ConnectionState;
            if (cs != ConnectionState.Open)
            {
                connection.Open();
            }

            int newkey = 0;
            try
            {
                string cd = cdatabase == "" ? "" : cdatabase + "..";

                // Reads the stored counter for this table, for example from "Select value from
                // keys where keyname='orders'", or from sales..keys when a database is given.
                object o =
                    ExecuteScalar(string.Format("Select value from {1}keys where keyname='{0}'", ctablename, cd));
                if (o == null || o.ToString() == "")
                {
                    // The first request for a table creates its counter at npocet and hands out
                    // keys starting at 1. For npocet 3, the stored value is 3 and the result is 1,
                    // which reserves keys 1 to 3.
                    this.InsertRow(cd + "keys", "keyname,value", string.Format("'{1}',{0}", npocet, ctablename));
                    newkey = 0;
                }
                else
                {
                    newkey = (int)o;
                    string cs1 = string.Format("value={0}", newkey + npocet);
                    string cs2 = string.Format("keyname='{0}'", ctablename);
                    // The counter moves by npocet and the result is the old value plus 1. For
                    // stored value 41 and npocet 3, the stored value becomes 44 and the result is
                    // 42, which reserves keys 42 to 44.
                    this.UpdateRows(cd + "keys", cs1, cs2);
                }
            }
            catch
            {
                // without the counter there is no key to give: key 1 would repeat
                SetConnectionState(cs);
                throw;
            }

            SetConnectionState(cs);

            return newkey + 1;
        }


        /// <summary>
        /// Vrací zpětně strčku s id oddělených čárkami
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="cwhere"></param>
        /// <returns></returns>
        public string GetListKeys(string ctablename, string cwhere)
        {
            // The where clause must not be empty, because " WHERE " is always added in front of
            // it.
            string cki = CreateKeyName(ctablename);
            cwhere = " WHERE " + cwhere.Trim();
            DataTable dt = GetTablebySQLCommand(ctablename, "select " + cki + " from " + ctablename + " " + cwhere);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (i > 0) { sb.Append(","); }
                // Builds a comma-separated list of key values. Keys 3 and 8 give "3,8", and no
                // match gives an empty string, which the archive callers treat as nothing to do.
                sb.Append(dt.Rows[i][0].ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Vrátí nový klíč z tabulky keys pro danou tabulku.
        /// </summary>
        /// <param name="ctablename"></param>
        /// <returns></returns>
        public int GetKeyForTableName(string ctablename)
        {
            return GetKeysForTableName(ctablename, 1, "");
        }

        /// <summary>
        /// Vrátí nový klíč z tabulky keys v dané databázi pro danou tabulku.
        /// </summary>
        /// <param name="ctablename"></param>
        /// <returns></returns>
        public int GetKeyForTableName(string ctablename, string cdatabase)
        {
            return GetKeysForTableName(ctablename, 1, cdatabase);
        }

        /// <summary>
        /// Aktualizuje a vytvoří všechny klíče pro výskyt v tabulkache všechny světové tabulky aktivní databáze
        /// </summary>
        public void RefreshKeysAllTableName()
        {
            // Archive tables are named "a_" plus the table name elsewhere in this class, so
            // leaving out names that start with "a_" refreshes counters for data tables only.
            DataTable tables = GetTable("sys.tables", "tables", "name", "left(name,2)<>'a_'", "name");
            for (int i = 0; i < tables.Rows.Count; i++)
            {
                RefreshKeyforTableName(tables.Rows[i]["name"].ToString());
            }
        }

        /// <summary>
        /// Aktualizuje tabulku keys pro aktivní db. Musí existovat vždycky tabulka s klíčem. Neexistuje-li, např nebyl vrácen žádný klíč, pak se vytvoří.
        /// </summary>
        /// <param name="ctablename"></param>
        /// <returns></returns>
        public int RefreshKeyforTableName(string ctablename)
        {
            return RefreshKeyforTableName(ctablename, "");
        }

        /// <summary>
        /// Aktualizuje tabulku keys pro danou db. Musí existovat vždycky tabulka s klíčem. Neexistuje-li, např nebyl vrácen žádný klíč, pak se vytvoří.
        /// </summary>
        /// <param name="ctablename"></param>
        /// <returns></returns>
        public int RefreshKeyforTableName(string ctablename, string cdatabase)
        {
            ConnectionState cs = ConnectionState;
            if (ConnectionState == ConnectionState.Closed)
            {
                SetConnectionState(ConnectionState.Open);
            }

            string cd = cdatabase == "" ? "" : cdatabase + "..";

            // ExecuteScalar leaves this query in the shared command sc, which the next line runs
            // again directly to get the value. On an empty table the max is DBNull, whose string
            // form is empty, so newkey stays 0.
            ExecuteScalar(string.Format("Select max({2}) as imaxkey from {1}{0}", ctablename, cd, CreateKeyName(ctablename)));
            object o = sc.ExecuteScalar();

            int newkey = 0;
            if (o.ToString() != "")
            {
                newkey = (int)o;
            }

            if (newkey == 0)
            {
                // A table with no rows loses its counter row, so the next GetKeysForTableName
                // recreates it and starts again at 1.
                this.DeleteRows("keys", string.Format("keyname='{0}'", cd + ctablename), TypeofArchive.None);
            }
            else
            {
                string cs1 = string.Format("value={0}", newkey);
                string cs2 = string.Format("keyname='{0}'", ctablename);
                // The counter is set to the highest key in use. For max 57 the stored value is 57,
                // and the next key handed out is 58. When no counter row exists to update, one is
                // inserted.
                if (this.UpdateRows(cd + "keys", cs1, cs2) == 0)
                {
                    if (newkey > 0)
                    {
                        if (this.InsertRow(cd + "keys", "keyname,value", string.Format("'{0}',{1}", ctablename, newkey)) == 0)
                        {
                            WriteLine("Nepodařilo se aktualizovat keys pro " + ctablename);
                        }
                    }
                }
            }

            SetConnectionState(cs);

            return newkey;
        }

        /// <summary>
        /// Provadi schvalovani a rusení transakci jen v connection.
        /// Provádí začátek a korektní ukončení.
        /// </summary>
        public void BeginTransaction()
        {
            // Only one transaction at a time is allowed through this overload. A second call
            // throws instead of replacing the one that is running.
            if (transakce != null)
            {
                throw new Exception("Již jsem v transakci");
            }
            SetConnectionState(ConnectionState.Open);
            if (ConnectionState != ConnectionState.Open)
            {
                throw new Exception("Connection se nepodařilo otevřít");
            }
            // From now on, the Execute methods and adapter helpers attach this transaction until
            // EndTransaction or RollbackTransaction clears it.
            transakce = connection.BeginTransaction();
        }

        /// <summary>
        /// Schvalí transakci
        /// </summary>
        public void EndTransaction()
        {
            if (transakce != null)
            {
                transakce.Commit();
                transakce = null;
                // The connection is closed after the commit even if it was open before
                // BeginTransaction.
                SetConnectionState(ConnectionState.Closed);
            }
        }

        /// <summary>
        /// Stornuje transakci
        /// </summary>
        public void RollbackTransaction()
        {
            // Requires an active transaction from BeginTransaction. The connection is closed
            // afterwards, the same as after a commit.
            this.transakce.Rollback();
            transakce = null;
            SetConnectionState(ConnectionState.Closed);
        }

        /// <summary>
        /// Provadi schvalovani a rusení transakci jen v connection.
        /// Provádí začátek a korektní ukončení.
        /// </summary>
        public SqlTransaction BeginTransaction(IsolationLevel level)
        {
            // Unlike the parameterless overload, this one returns null instead of throwing when
            // the connection does not open. It also does not test for a running transaction and
            // overwrites transakce.
            SetConnectionState(ConnectionState.Open);
            if (ConnectionState != ConnectionState.Open)
            {
                return null;
            }
            transakce = connection.BeginTransaction(level);
            return transakce;
        }

        /// <summary>
        /// Provadi schvalovani a rusení transakci jen v connection.
        /// Provádí začátek a korektní ukončení.
        /// </summary>
        public SqlTransaction BeginTransaction(string nameoftransakce)
        {
            SetConnectionState(ConnectionState.Open);
            if (ConnectionState != ConnectionState.Open)
            {
                return null;
            }
            transakce = connection.BeginTransaction(nameoftransakce);
            return transakce;
        }

        /// <summary>
        /// Schvalí transakci
        /// </summary>
        public void EndTransaction(SqlTransaction sqltransaction)
        {
            sqltransaction.Commit();
            // The shared field is cleared only when it holds this same transaction, so a different
            // running transaction stays in effect.
            if (transakce == sqltransaction) transakce = null;
            SetConnectionState(ConnectionState.Closed);
        }

        /// <summary>
        /// Stornuje transakci
        /// </summary>
        public void RollbackTransaction(SqlTransaction sqltransaction)
        {
            sqltransaction.Rollback();
            if (transakce == sqltransaction) transakce = null;
            SetConnectionState(ConnectionState.Closed);
        }

        /// <summary>
        /// Provadi schvalovani a rusení transakci jen v connection.
        /// Provádí začátek a korektní ukončení.
        /// </summary>
        public void SQLBeginTransaction()
        {
            // These batches run server-side T-SQL transactions through ExecuteNonQuery. Because
            // that method closes a connection it found closed, later batches share this
            // transaction only while the connection is kept open between calls.
            ExecuteNonQuery("BEGIN TRANSACTION");
        }

        /// <summary>
        /// Schvalí transakci
        /// </summary>
        public void SQLCommitTransaction()
        {
            ExecuteNonQuery("COMMIT TRANSACTION");
        }

        /// <summary>
        /// Stornuje transakci
        /// </summary>
        public void SQLRollbackTransaction()
        {
            ExecuteNonQuery("ROLLBACK TRANSACTION");
        }

        /// <summary>
        /// Provadi schvalovani a rusení transakci jen v connection.
        /// Provádí začátek a korektní ukončení.
        /// </summary>
        public void SQLBeginTransaction(string csavepoint)
        {
            // Sets a savepoint with the given name inside a transaction that is already open.
            // SQLRollbackTransaction with the same name rolls back to that savepoint.
            ExecuteNonQuery("SAVE TRANSACTION " + csavepoint);
        }

        /// <summary>
        /// Schvalí transakci
        /// </summary>
        public void SQLCommitTransaction(string csavepoint)
        {
            ExecuteNonQuery("COMMIT TRANSACTION " + csavepoint);
        }

        /// <summary>
        /// Stornuje transakci
        /// </summary>
        public void SQLRollbackTransaction(string csavepoint)
        {
            ExecuteNonQuery("ROLLBACK TRANSACTION " + csavepoint);
        }


        /// Změna hesla ze strany uživatele: ALTER LOGIN ... WITH PASSWORD = ... OLD_PASSWORD = ...
        public bool ChangeOwnPassword(string cuzivatel, string oldpassword, string newpassword)
        {
            // The login name is bracket-quoted with every "]" doubled, so "a]b" becomes "[a]]b]".
            // Both passwords go into quoted literals through SqlText.
            string clogin = "[" + (cuzivatel ?? "").Replace("]", "]]") + "]";
            string cs = string.Format("ALTER LOGIN {0} with PASSWORD = '{1}' OLD_PASSWORD = '{2}'", clogin, SqlText(newpassword), SqlText(oldpassword));
            // DDL counts no rows, so success is told by the select after it, which a refused change
            // never reaches (ExecuteScalar gives null on an SQL error).
            return ExecuteScalar(cs + Environment.NewLine + "select 1") != null;
        }

        #endregion public methods

        public void SaveToArchive(string ctablename, string ckeys, TypeofArchive tof)
        {
            // The metadata is read first because GetMetadataforTable also sets IsMojeHistorie,
            // which the next test depends on.
            DataTable dtmeta = GetMetadataforTable(ctablename, 0);
            WriteMessage(ctablename);
            WriteMessage(ckeys);

            if (IsMojeHistorie == ArchivManager.Firemni)
            {
                WriteMessage("Firemní");
                SaveToEvneliaArchive(ctablename, ckeys, tof);
            }
            else
            {

                // In the local mode an empty key list archives nothing.
                if (ckeys == "")
                {
                    return;
                }
                string[] ic = ckeys.Split(',');

                for (int i = 0; i < ic.Length; i++)
                {
                    // Each key archives separately with the same metadata. "3,8" gives two calls,
                    // and any entry that is not a number makes int.Parse throw.
                    SaveToArchive(ctablename, int.Parse(ic[i]), tof, dtmeta);
                }
            }
        }

        public void SaveToEvneliaArchive(string databaseandtablename, string ckeys, TypeofArchive tof)
        {
            // None means no archiving, and no metadata is read.
            if (tof == TypeofArchive.None)
            {
                return;
            }

            string cdatabase = "";
            string ctablename = "";
            // Splits a qualified name such as "sales..orders" so that the metadata lookup uses
            // only "orders".
            GetTableNameandDatabase(databaseandtablename, out cdatabase, out ctablename);

            DataTable dtmeta = GetMetadataforEvneliaTable(ctablename, 0);

            if (string.IsNullOrEmpty(ckeys)) { return; }
            string[] ic = ckeys.Split(',');

            for (int i = 0; i < ic.Length; i++)
            {
                int ic_i = 0;
                // Entries that are not numbers, and keys of 0 or below, are skipped. "3,x,0,8"
                // archives keys 3 and 8.
                if (int.TryParse(ic[i], out ic_i))
                {
                    if (ic_i > 0)
                    {
                        SaveToEvneliaArchive(databaseandtablename, ic_i, tof, dtmeta);
                    }
                }
            }
        }

        public DataTable GetMetadataforEvneliaTable(string tablename, int nuroven)
        {
            WriteMessage("GetMetadataforEvneliaTable");
            WriteMessage(tablename);
            WriteMessage(nuroven.ToString());
            string ct = this.DatabaseCommon + "..tabulky";

            // The level is written into each result row as a constant column, so rows merged from
            // deeper calls keep their own level.
            string cs0 = "select calias,cSeznampolozek,cast(" + nuroven + " as int) as nuroven from " + ct + " where calias='" + tablename + "'";
            WriteMessage(cs0);
            DataTable dt = GetTablebySQLCommand("metadata", cs0);

            if (dt != null && dt.Rows.Count > 0 && !string.IsNullOrEmpty(dt.Rows[0]["cSeznampolozek"].ToString()))
            {
                nuroven++;
                // Child tables are listed with semicolons, and each one is read recursively one
                // level deeper. For example, orders listing "orderitems;notes" gives orders at
                // level 0, then orderitems and notes at level 1, then their children at level 2.
                string[] cs = dt.Rows[0]["cSeznampolozek"].ToString().Trim().Split(';');

                foreach (string c in cs)
                {
                    if (!string.IsNullOrEmpty(c))
                    {
                        WriteMessage(c);
                        dt.Merge(GetMetadataforEvneliaTable(c, nuroven));
                    }
                }
            }

            return dt;
        }

        public static void GetTableNameandDatabase(string databasetablename, out string database, out string tablename)
        {
            database = "";
            tablename = "";
            // ".." is tested before "." because splitting "sales..orders" at the first dot would
            // leave ".orders". Thus "sales..orders" and "sales.orders" both give sales and orders,
            // "orders" gives only a table, and "sales.dbo.orders" gives sales and "dbo.orders".
            int io = databasetablename.IndexOf("..");
            if (io > -1)
            {
                database = databasetablename.Substring(0, io);
                tablename = databasetablename.Substring(io + 2).Trim();
            }
            else
            {
                io = databasetablename.IndexOf(".");
                if (io > -1)
                {
                    database = databasetablename.Substring(0, io);
                    tablename = databasetablename.Substring(io + 1).Trim();
                }
                else
                {
                    tablename = databasetablename.Trim();
                }
            }
        }

        protected void SaveToEvneliaArchive(string databaseandtablename,
            int ikey, TypeofArchive tof)
        {
            string cdatabase = "";
            string ctablename = "";
            GetTableNameandDatabase(databaseandtablename, out cdatabase, out ctablename);
            DataTable dtmeta = GetMetadataforEvneliaTable(ctablename, 0);
            // Convenience path for one key. The metadata is read for the bare table name.
            SaveToEvneliaArchive(ctablename, ikey, tof, dtmeta);
        }

        protected void SaveToEvneliaArchive(string tablename, int ikey, TypeofArchive tof, DataTable dtmeta)
        {
            // The a_ table in the archive database receives the copy. The live table is read from
            // Database.
            string csource = (string.IsNullOrEmpty(this.DatabaseArchiv) ? "" : DatabaseArchiv + "..") + "a_" + tablename;
            string ctarget = (string.IsNullOrEmpty(this.Database) ? "" : Database + "..") + tablename;

            // The archived copy is the live row with the archive type code as its first column,
            // which requires the a_ table's columns to be that code followed by the live table's
            // columns in order.
            this.ExecuteNonQuery("insert into " + csource + " select '" +
                             PVDBTools.GetTypeofArchive(tof, true) + "',*  from " +
                             ctarget + " where " + CreateKeyName(tablename) + "=" + ikey);

            // The filter limits the view to this table's metadata rows and stays set on dtmeta's
            // default view after the method returns.
            dtmeta.DefaultView.RowFilter = "calias='" + tablename + "'";

            for (int i = 0; i < dtmeta.DefaultView.Count; i++)
            {
                string cs = dtmeta.DefaultView[i]["cSeznampolozek"].ToString().Trim();

                if (!string.IsNullOrEmpty(cs))
                {
                    // The highest iarchivkey in the a_ table is taken as the archive key of the
                    // row just inserted, and it is stored in front of each copied child row.
                    int iko = (int)this.ExecuteScalar("SELECT max(iarchivkey) from  " + csource);
                    string[] ca = cs.Split(';');
                    foreach (string childarchiv in ca)
                    {
                        string csourceTable = (string.IsNullOrEmpty(DatabaseArchiv) ? "" : DatabaseArchiv + "..") + "a_" + childarchiv;
                        this.ExecuteNonQuery("insert into " + csourceTable + " select " +
                             iko + " as iarchivkey,*  from " +
                             childarchiv + " where " + CreateKeyName(tablename) + "=" + ikey);
                    }
                }
            }
        }

        public void SaveToArchive(string cmaintablename, int ikey, TypeofArchive tof, string childtablename)
        {
            // This overload cannot run inside a transaction already started with BeginTransaction,
            // because BeginTransaction throws in that case.
            BeginTransaction();
            try
            {
                ExecuteNonQuery("insert into " + DatabaseArchivtt + "a_" + cmaintablename + " select '" +
                                 PVDBTools.GetTypeofArchive(tof, true) + "',*  from " +
                                 cmaintablename + " where " + CreateKeyName(cmaintablename) + "=" + ikey);

                if (childtablename != "")
                {
                    // The parent's archive key is read after its insert within the same
                    // transaction, as the highest iarchivkey in its a_ table.
                    int iko = (int)this.ExecuteScalar("SELECT max(iarchivkey) from  " + DatabaseArchivtt + "a_" + cmaintablename);

                    // The child's archive database prefix comes from PVStatic.Manager, not from
                    // this instance.
                    ExecuteNonQuery("insert into " + PVStatic.Manager.DatabaseArchivtt + "a_" + childtablename + " select " +
                        iko + " as iarchivkey,*  from " +
                        childtablename + " where " + CreateKeyName(cmaintablename) + "=" + ikey);
                }
            }
            catch
            {
                // no archive key to hand on: the transaction ends here, not left open
                RollbackTransaction();
                throw;
            }

            // On success the transaction commits and the connection is closed.
            EndTransaction();
        }

        private void SaveToArchive(string cmaintablename, int ikey, TypeofArchive tof, DataTable dtmeta)
        {
            // Without metadata rows nothing is archived, not even the main row.
            if (dtmeta == null || dtmeta.Rows.Count == 0)
            {
                return;
            }

            int i;
            int nuroven = 0;
            string ctpm;
            string cpar = "";
            string cpois, cpoic, cnmt;

            StringBuilder cs = new StringBuilder(5000);

            for (i = 0; i < dtmeta.Rows.Count; ++i)
            {
                string cwhere = "";
                // The level comes from the nuroven column that GetMetadataforTable fills.
                nuroven = int.Parse(dtmeta.Rows[i]["nuroven"].ToString());
                cnmt = dtmeta.Rows[i]["ctablename"].ToString();
                DataRow drm = null;
                if (nuroven > 0)
                {
                    // Rows below the top level look up the metadata row whose child list names
                    // them, and that row supplies the parent table name.
                    drm = FindParentTableinMetaData(dtmeta, cnmt);
                }

                cnmt = dtmeta.Rows[i]["ctablename"].ToString();
                // The level-0 row copies the main record by its own key, with the archive type
                // code in front.
                if (nuroven == 0)
                {
                    cpoic = CreateKeyName(cnmt);
                    cwhere = " " + cpoic + " = " + ikey;
                    cs.AppendLine(" insert into " + DatabaseArchivtt + "a_" + cnmt + " select '" + PVDBTools.GetTypeofArchive(tof, true) + "',* from " + cnmt + " where " + cwhere);
                }
                if (nuroven == 1)
                {
                    cpar = dtmeta.Rows[i]["cvazbaparent"].ToString();
                    // A relation with "[P]" names two columns around the marker. For "iobjkey
                    // [P]iparentkey", cpoic is "iobjkey", with the one character before "["
                    // dropped, and cpois is "iparentkey". Without the marker, both come from the
                    // parent's key name.
                    if (cpar.Contains("[P]"))
                    {
                        cpoic = cpar.Substring(0, cpar.IndexOf("[") - 1);
                        cpois = cpar.Substring(cpar.IndexOf("]") + 1);
                    }
                    else
                    {
                        cpoic = CreateKeyName(drm["ctablename"].ToString());
                        cpois = cpoic;
                    }
                    // Each level-1 row gets as its first column the highest iarchivkey from
                    // a_<main> among rows whose cpois equals ikey, which links it to the main row
                    // archived earlier in the batch.
                    cs.AppendLine(" insert into " + DatabaseArchivtt + "a_" + cnmt + " select (select max(iarchivkey) from a_" + cmaintablename + " where " + cpois + "=" + ikey + ") as iparentkey,* from " +
                        cnmt + " where " + cpois + "=" + ikey);
                }
                if (nuroven == 2)
                {
                    cpar = dtmeta.Rows[i]["cvazbaparent"].ToString();
                    ctpm = drm["ctablename"].ToString();
                    cpoic = dtmeta.Rows[i]["cvazbaparent"].ToString();
                    cpois = cpoic;

                    if (cpar.Contains("[P]"))
                    {
                        cpoic = cpar.Substring(0, cpar.IndexOf("[") - 1);
                        cpois = cpar.Substring(cpar.IndexOf("]") + 1);
                    }

                    // Level-2 rows are the grandchildren whose cpoic appears among the level-1
                    // parent's cpois values for this main key. Each one takes the highest archive
                    // key from a_<parent> for its own parent. Levels above 2 are not archived.
                    cs.AppendLine(" insert into " + DatabaseArchivtt + "a_" + cnmt + " select (select max(iarchivkey) from a_" + ctpm + " where " + cpois + " in (select " + cpois + " from " + ctpm +
                        " where i" + cmaintablename + "key=" + ikey + ") and a_" + ctpm + "." + cpois + "=" + cnmt + "." + cpoic + ") as iarchivkey,* from " +
                                      cnmt + " where " + cpoic + " in (select " + cpois + " from " + ctpm + " where i" + cmaintablename + "key=" + ikey + ")");
                }
            }
            // All statements go out as one batch in metadata order, and the parents come before
            // the merged child rows. A parent's archive row therefore exists before its children
            // look up its key.
            ExecuteNonQuery(cs.ToString());
        }

        /// <summary>
        /// IKEY=IARCHIVKEY WHERE TABLE1=imaintablekey
        /// TABLE2 IN (SELECT TABLE2 FROM BASIC WHERE imaintablekey=ikey)
        /// </summary>
        /// <param name="cmaintablename"></param>
        /// <param name="ikey"></param>
        /// <param name="tof"></param>
        public void SaveToArchive(string cmaintablename, int ikey, TypeofArchive tof)
        {
            // Returns nothing in the common-database mode, so in that mode this overload archives
            // nothing. The key-list overload sends that mode to SaveToEvneliaArchive instead.
            DataTable dtmeta = GetMetadataforTable(cmaintablename, 0);
            if (dtmeta != null)
            {
                this.SaveToArchive(cmaintablename, ikey, tof, dtmeta);
            }
        }

        private DataRow FindParentTableinMetaData(DataTable dtmeta, string cchildtable)
        {
            for (int i = 0; i < dtmeta.Rows.Count; i++)
            {
                // The comma-wrapped, lowercased list matches whole names only.
                // "objednavkyc,itmeny" contains "itmeny" but not "item". The first matching row
                // wins, and null means no parent was found.
                if ((("," + dtmeta.Rows[i]["cseznampolozek"].ToString().Trim().ToLower() + ",").Contains("," + (cchildtable.ToLower() + ","))))
                {
                    return dtmeta.Rows[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Archive mode. It stays Neurceno until GetMetadataforTable first decides it from
        /// DatabaseCommon, and GetMetadataforTable can set it back to Neurceno when the metadata
        /// lacks cvazbaparent.
        /// </summary>
        public ArchivManager IsMojeHistorie = ArchivManager.Neurceno;

        /// <summary>
        /// Vraceni informaci pro zmeny provedene v urcite geneneraci tabulky.
        /// </summary>
        /// <param name="ctablename">jmeno tabulky</param>
        /// <param name="nuroven">aktualni radek</param>
        /// <remarks>
        /// Jde o to, vratit informace pro tabulky tak, jak jsou rozlozeny podle vazeb. priklad pokud je definovana
        /// vazba<br></br><br>objednavky, objednavkyc, itmeny, itjednot </br>
        /// <br>pak je to z pohledu systemu takto poradi</br>
        /// <br>1. objednavky</br>
        /// <br>2. objednavkyc + itmeny</br>
        /// <br>3. itjednot</br>
        /// </remarks>
        public DataTable GetMetadataforTable(string ctablename, int nuroven)
        {
            if (ctablename == "")
            {
                return null;
            }

            // The first call decides the mode: an empty DatabaseCommon gives Moje, anything else
            // gives Firemni.
            if (IsMojeHistorie == ArchivManager.Neurceno)
            {
                IsMojeHistorie = DatabaseCommon == "" ? ArchivManager.Moje : ArchivManager.Firemni;
            }

            // Outside Moje mode no metadata is read, and callers get null.
            if (IsMojeHistorie != ArchivManager.Moje)
            {
                return null;
            }

            IsMojeHistorie = string.IsNullOrEmpty(this.DatabaseCommon) ? ArchivManager.Moje : ArchivManager.Firemni;
            DataTable dtmeta = GetTablebySQLCommand("metadata", "select *,cast(0 as int) as nuroven from " + DatabaseCommontt + ctabulkasmetadaty + " where ctablename='" + ctablename + "'");

            // Metadata without the cvazbaparent column resets the mode to Neurceno, so the next
            // call decides it again.
            IsMojeHistorie = dtmeta.Columns.Contains("cvazbaparent") ? ArchivManager.Moje : ArchivManager.Neurceno;

            nuroven++;
            int i, j;
            // The row count is taken before merging, so rows added by recursion are not walked
            // again in this loop. Their own children come from the recursive call that produced
            // them.
            int irows = dtmeta.Rows.Count;
            for (i = 0; i < irows; i++)
            {
                dtmeta.Rows[i]["nuroven"] = nuroven - 1;
                string cs = dtmeta.Rows[i]["cseznampolozek"].ToString().Trim();
                if (cs != "")
                {
                    // Here child tables are separated by commas, unlike the semicolons in
                    // GetMetadataforEvneliaTable. For objednavky listing "objednavkyc,itmeny",
                    // both children get level 1 and itjednot below them gets level 2.
                    string[] csa = cs.Split(',');
                    for (j = 0; j < csa.Length; j++)
                    {
                        DataTable dttemp = GetMetadataforTable(csa[j], nuroven);
                        if (dttemp != null)
                        {
                            dtmeta.Merge(dttemp);
                        }
                    }
                }
            }

            return dtmeta;
        }
    }
}
