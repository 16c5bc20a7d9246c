/*
 * Keeps a paging list, one main record and any number of child and foreign tables as ADO.NET
 * DataTables in one DataSet, with a PVDBTable descriptor for each, and runs reading, paging,
 * navigation, editing, locking, duplication, deletion and saving through the PVDBManager of the
 * static application object. The Add...Table methods register tables, FillTable loads them and
 * UpdateTable writes every change back, normalizing keys and archiving key lists on the way.
 * AliasActual decides where a user action goes: list actions turn into page reads or requests to
 * OnEditRow, main record navigation seeks one key in the database by the first sort column and
 * then the key, and child tables move among rows already loaded. New and duplicated rows carry
 * negative temporary keys until Normalize swaps them for keys from the Manager at save time.
 * Events let host code veto or react at the enter, exit, insert, save and delete points.
 */
using System;
using System.Data;
using LansaNor;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Linq;
using PVKernel;
using TelroLor.Utility;
using System.Windows.Forms;
using System.Globalization;
using TelroLor.Design;
using LansaNor.Tools;

namespace TelroLor
{
    /// <summary>
    /// All state lives in this instance except the application, the Manager and the culture, which
    /// come from the static PVStatic.Aplikace. AliasActual is the switch that most public methods
    /// read to decide whether an action targets the paging list, the main record or a child table,
    /// so callers set it before they invoke them.
    /// </summary>
    [ToolboxItem(true)]
    public class PVDBTableManager : Component, IDisposable
    {
        #region IDisposable

        /// <summary>
        /// Detaches the two handlers that UpdateTable attaches to the Manager's error events, so
        /// those events stop calling into this instance; removing a handler that is not attached
        /// has no effect.
        /// </summary>
        void IDisposable.Dispose()
        {
            Manager.OnErrorPrimaryKey -= this.ErrorPrimaryKey;
            Manager.OnErrorRuleField -= this.ErrorRuleField;
        }

        #endregion

        #region Private variables
        /// <summary>
        /// Holds one DataTable per registered alias, added under that alias by the Add...Table
        /// methods; ClearDataSet removes them again before reloads.
        /// </summary>
        private DataSet dataset = null;
        private PVDBFilterCollection filter;
        private PVDBSortCollection order;
        /// <summary>
        /// Set lower-cased by AddMainTable. This is the table that SaveRow, the lock methods and
        /// the key seek in GetDataRow work on.
        /// </summary>
        private string aliasmaintable = "";
        /// <summary>
        /// Set lower-cased by AddPagingTable; the list table that GetPage reads one page at a time.
        /// </summary>
        private string aliaspagingtable = "";
        /// <summary>
        /// The table that navigation, insert, duplicate and delete act on. IsMainActual and
        /// IsPageActual compare it with the two aliases above, and any other value is handled as a
        /// child table.
        /// </summary>
        private string aliasactual = "";
        /// <summary>
        /// Positive for a saved record. Negative for a record not yet saved (from GetNewFreeKey, or
        /// -1 during a duplicate). 0 when the list has no current row or a new record is requested.
        /// </summary>
        private int ikeyformaintable = -1; //Key aktuálního záznamu v hlavní tabulcve
        /// <summary>
        /// Collects the messages that ErrorRuleField and ErrorPrimaryKey add during UpdateTable;
        /// UpdateTable shows them at its end when any exist.
        /// </summary>
        private FormMessage longzprava;
        /// <summary>
        /// Mode of the main record; the insert, duplicate, EditAble and save paths set it to New,
        /// Duplicate, Edit or Preview.
        /// </summary>
        private TypeofEDN typeofedn = TypeofEDN.None;
        /// <summary>
        /// True while the main record is being edited; it is written through the EditAble setter
        /// except in SetEditAble.
        /// </summary>
        private bool editable = false;
        /// <summary>
        /// Descriptors in registration order. FillTable, UpdateTable and the delete and duplicate
        /// cascades walk this order.
        /// </summary>
        private List<PVDBTable> infotables;
        /// <summary>
        /// Lock time returned by Manager.LockTable. A non-null value means this instance holds the
        /// main record's lock, and the same value is handed back to Manager.UnlockTable.
        /// </summary>
        private DateTime? tlockmaintable = null;
        /// <summary>
        /// When false, CreateSelectCommand inverts the direction it is asked for, so its callers
        /// pass directions relative to this setting.
        /// </summary>
        private bool asce = true;
        /// <summary>
        /// One-based page shown by the list. It is 0 until GetPage runs, and also when an empty
        /// list clamps it to a MaxPage of 0.
        /// </summary>
        private int actualPage = 0;
        /// <summary>
        /// Int16.MaxValue is the not-yet-counted marker that the MaxPage getter checks; GetPage
        /// overwrites it with a real count.
        /// </summary>
        private int maxPage = Int16.MaxValue;
        private int countrowspage = 0; // rows under the list's filters, counted by GetPage for its page read
        private TypeofTablePaging typeoftablepaging = TypeofTablePaging.Always;
        private int rowsonresult = 20;
        /// <summary>
        /// Set by FillTable when the list's fields already contain the key column;
        /// CreateSelectCommand then does not prepend the key to the select list.
        /// </summary>
        private bool keyfieldinFields = false;
        /// <summary>
        /// When false, list reads carry no TOP limit. IsPagingActive ignores it for
        /// TypeofTablePaging.Paging.
        /// </summary>
        private bool ispagingactive = true;
        /// <summary>
        /// Page size used by GetPage, MaxPage, the page-number search and the TOP clause of list
        /// reads.
        /// </summary>
        private int rowsonpage = 20;
        private object osearchobject;// - pouzivany u navraceni vyhledaneho zaznamu
        /// <summary>
        /// When above 0, the search count also counts rows whose sort value equals the searched
        /// value and whose key is below this one; it is reset to -1 after each search.
        /// </summary>
        private int ikeysaveod = -1; //int properties pro search and restore position
        private int ikeysavedo = -1;
        private string gridinxml = "";
        private string prefixsestav = "";
        private string captionsestavy = "";
        private bool multiSelect = false;
        #endregion

        /// <summary>
        /// Konstruktor třídy Struktury a tabulek
        /// /// </summary>
        public PVDBTableManager()
        {
            InitTableManager();
        }

        /// <summary>
        /// Creates the filter, sort, descriptor and message objects and the DataSet, so later
        /// members can use them without null checks; the DataSet is created only when none exists
        /// yet.
        /// </summary>
        private void InitTableManager()
        {
            filter = new PVDBFilterCollection();
            order = new PVDBSortCollection();
            infotables = new List<PVDBTable>(0);
            longzprava = new FormMessage();
            if (dataset == null)
            {
                dataset = new DataSet("PVDataSet");
            }
        }

        #region Debug tools
        /// <summary>
        /// Each of the three writers does nothing when Manager returns null, so logging needs no
        /// check at the call sites.
        /// </summary>
        private void WriteException(string zprava)
        {
            if (Manager == null)
            {
                return;
            }
            Manager.WriteException(zprava);
        }
        private void WriteError(string zprava)
        {
            if (Manager == null)
            {
                return;
            }
            Manager.WriteException(zprava);
        }
        private void WriteLine(string zprava)
        {
            if (Manager == null)
            {
                return;
            }
            Manager.WriteLine(zprava);
        }
        #endregion

        #region Table properties
        public FormMessage LongZprava
        {
            get
            {
                return longzprava;
            }
        }
        public int UzivatelID
        {
            get
            {
                return Manager.UzivatelID;
            }
        }
        /// <summary>
        /// Taken from the static application object, so every instance that sees the same
        /// PVStatic.Aplikace works through the same manager, its transactions and its error events.
        /// </summary>
        public PVDBManager Manager
        {
            get
            {
                return Aplikace.Manager;
            }
        }
        /// <summary>
        /// Falls back to a fixed culture when no application object is set.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get
            {
                if (Aplikace != null)
                {
                    return Aplikace.CultureInfo;
                }
                return new CultureInfo("cs-CZ");
            }
        }
        /// <summary>
        /// -1 when there is no application; otherwise the user id that is passed to
        /// Manager.LockTable and Manager.UnlockTable.
        /// </summary>
        public int IUzivatelID
        {
            get
            {
                if (Aplikace == null)
                {
                    return -1;
                }
                return UzivatelID;
            }
        }
        /// <summary>
        /// Valid only for TypeofTablePaging.Paging. Int16.MaxValue means the count has not been
        /// computed yet. The first read counts the rows and caches ceil(rows/RowsOnPage); for
        /// example, 45 rows at 20 per page cache 3, as GetPage does.
        /// </summary>
        public int MaxPage
        {
            get
            {
                // The page members throw for any other paging type, so callers check
                // TypeofTablePaging before reading them.
                if (this.TypeofTablePaging != TypeofTablePaging.Paging)
                {
                    throw new Exception("Volba se může používat pouze pro TypeofTablePaging=TypeofTablePaging.Paging");
                }
                if (maxPage == Int16.MaxValue)
                {
                    PVDBTable tbl = GetInfoTable(AliasPagingTable);
                    if (tbl != null)
                    {
                        // Counts under all filters except the page filter, as GetPage does, so
                        // both arrive at the same page count.
                        int k = GetCountRows(false, tbl);
                        maxPage = (int)Math.Ceiling((double)k / RowsOnPage);
                    }
                }
                return maxPage;
            }
        }
        public int MinPage
        {
            get
            {
                if (this.TypeofTablePaging != TypeofTablePaging.Paging)
                {
                    throw new Exception("Volba se může používat pouze pro TypeofTablePaging=TypeofTablePaging.Paging");
                }
                return 1;
            }
        }
        public int ActualPage
        {
            get
            {
                if (this.TypeofTablePaging != TypeofTablePaging.Paging)
                {
                    throw new Exception("Volba se může používat pouze pro TypeofTablePaging=TypeofTablePaging.Paging");
                }
                return actualPage;
            }
        }
        public bool MultiSelect
        {
            get
            {
                return multiSelect;
            }
            set
            {
                multiSelect = value;
            }
        }
        [Browsable(true)]
        [Category("PVData"), DefaultValue(""), Description("Použije se jako nadpis")]
        public string CaptionSestavy
        {
            get
            {
                return captionsestavy;
            }
            set
            {
                captionsestavy = value;
            }
        }
        [Browsable(true)]
        [Category("PVData"), DefaultValue(""), Description("Maska pro hledání")]
        public string PrefixSestav
        {
            get
            {
                return prefixsestav;
            }
            set
            {
                prefixsestav = value;
            }
        }
        public string GridinXML
        {
            get
            {
                return gridinxml;
            }
            set
            {
                gridinxml = value;
            }
        }
        public bool Asce
        {
            get
            {
                return asce;
            }
            set
            {
                asce = value;
            }
        }
        public List<PVDBTable> InfoTables
        {
            get
            {
                return infotables;
            }
        }
        [Browsable(false)]
        public PVDBSortCollection Order
        {
            get
            {
                return order;
            }
        }
        public PVApplication Aplikace
        {
            get
            {
                return PVStatic.Aplikace;
            }
        }
        public PVDBFilterCollection Filter
        {
            get
            {
                return filter;
            }
        }
        public int RowsOnResult
        {
            get
            {
                return rowsonresult;
            }
            set
            {
                rowsonresult = value;
            }
        }
        public TypeofTablePaging TypeofTablePaging
        {
            get
            {
                return typeoftablepaging;
            }
            set
            {
                typeoftablepaging = value;
            }
        }
        /// <summary>
        /// TypeofTablePaging.Paging forces true, whatever value was set.
        /// </summary>
        public bool IsPagingActive
        {
            get
            {
                if (this.TypeofTablePaging == TypeofTablePaging.Paging)
                {
                    return true;
                }
                return ispagingactive;
            }
            set
            {
                ispagingactive = value;
            }
        }
        public int RowsOnPage
        {
            get
            {
                return rowsonpage;
            }
            set
            {
                rowsonpage = value;
            }
        }
        /// <summary>
        /// An empty alias never counts as current, even when no main table is registered and the
        /// main alias is empty as well.
        /// </summary>
        public bool IsMainActual
        {
            get
            {
                return AliasActual != "" && AliasActual == AliasMainTable;
            }
        }
        public bool IsPageActual
        {
            get
            {
                return AliasActual != "" && AliasActual == AliasPagingTable;
            }
        }
        /// <summary>
        /// Returns null and logs for an index outside the DataSet's tables.
        /// </summary>
        public DataTable DataTable(int nindex)
        {
            if (nindex >= 0 && nindex < DataSet.Tables.Count)
            {
                return DataSet.Tables[nindex];
            }
            WriteError("DataTable - index: mimo rozsah");
            return null;
        }
        /// <summary>
        /// Reads the descriptor, not the DataSet, and returns its DataTable. The alias is
        /// lower-cased first, so it matches only descriptors whose alias is stored in lower case.
        /// </summary>
        public DataTable DataTable(string calias)
        {
            calias = calias.ToLower();
            for (int i = 0; i < infotables.Count; i++)
            {
                if (infotables[i].Alias == calias)
                {
                    return InfoTables[i].DataTable;
                }
            }
            WriteError("DataTable - string: neznámý tablename");
            return null;
        }
        /// <summary>
        /// Looks the main table up in the DataSet by its alias; null with a log entry when the
        /// DataSet has no tables.
        /// </summary>
        public DataTable DataTable()
        {
            if (DataSet.Tables.Count > 0)
            {
                return DataSet.Tables[AliasMainTable];
            }
            WriteError("DataTable - index nula: není inicializováno");
            return null;
        }
        public string TableName
        {
            get
            {
                if (infotables.Count == 0)
                {
                    WriteError("Tables - není inicializováno");
                }
                return GetInfoTable(AliasMainTable).TableName;
            }
        }
        /// <summary>
        /// Index in infotables, or -1 when the alias is not registered; DuplicateRow also uses this
        /// index for DataSet.Tables.
        /// </summary>
        public int GetInfoTableIndex(string calias)
        {
            calias = calias.ToLower();
            int index = -1;
            for (int i = 0; i < infotables.Count; i++)
            {
                if (infotables[i].Alias == calias)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
        public PVDBTable GetInfoTable(string calias)
        {
            calias = calias.ToLower();
            for (int i = 0; i < infotables.Count; i++)
            {
                if (infotables[i].Alias == calias)
                {
                    return infotables[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Used by the error handlers to map the table name that the Manager reports back to a
        /// registered descriptor; the name is lower-cased before the comparison.
        /// </summary>
        public PVDBTable GetInfoTablebySQLTableName(string tablename)
        {
            tablename = tablename.ToLower();
            for (int i = 0; i < infotables.Count; i++)
            {
                if (infotables[i].TableName == tablename)
                {
                    return infotables[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Unlike the descriptor lookups, this lower-cases both sides, so a DataTable added under a
        /// mixed-case alias is still found.
        /// </summary>
        public int GetIndexinDataSet(string calias)
        {
            calias = calias.ToLower();
            for (int i = 0; i < DataSet.Tables.Count; i++)
            {
                if (DataSet.Tables[i].TableName.ToLower() == calias)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// -1 both for an unregistered alias and for a table whose descriptor reports no current
        /// row.
        /// </summary>
        public int PositionforAlias(string calias)
        {
            PVDBTable tbl = GetInfoTable(calias);
            return (tbl == null ? -1 : tbl.Position);
        }
        /// <summary>
        /// Empty string when the alias is not registered.
        /// </summary>
        protected string GetKeyName(string calias)
        {
            string ckeyname = "";
            calias = calias.ToLower();
            for (int i = 0; i < infotables.Count; i++)
            {
                if (infotables[i].Alias == calias)
                {
                    ckeyname = infotables[i].KeyName;
                    break;
                }
            }
            return ckeyname;
        }
        /// <summary>
        /// Key-only query over the paging table, using the WHERE text that Filter.GetFilterWHERE
        /// builds from the current filters.
        /// </summary>
        public string CreateSelectCommandforAliasKeys()
        {
            PVDBTable tbl = GetInfoTable(AliasPagingTable);
            return "Select " + tbl.KeyName + " from " + tbl.TableName + " " + Filter.GetFilterWHERE();
        }
        /// <summary>
        /// Returns the row at the descriptor's position, or null when the DataTable is missing, the
        /// position is negative, the table is empty or the row is deleted or detached.
        /// CreateNoActionArgs and the event raisers rely on that null to skip handlers.
        /// </summary>
        public DataRow GetDataRowforAlias(string calias)
        {
            DataTable dt = DataSet.Tables[calias];
            if (dt == null)
            {
                return null;
            }
            PVDBTable tbl = GetInfoTable(calias);
            if (tbl.Position < 0)
            {
                return null;
            }
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow dr = dt.Rows[tbl.Position];
            if (dr.RowState == DataRowState.Deleted || dr.RowState == DataRowState.Detached)
            {
                return null;
            }
            return dr;
        }
        /// <summary>
        /// Sets the three permission flags that the Allow...forAliasActual properties read; an
        /// unknown alias is only logged.
        /// </summary>
        public void SetAllow(string calias, bool allowedit, bool allownew, bool allowdelete)
        {
            PVDBTable tbl = GetInfoTable(calias);
            if (tbl != null)
            {
                tbl.AllowEdit = allowedit;
                tbl.AllowDelete = allowdelete;
                tbl.AllowNew = allownew;
            }
            else
            {
                WriteError("Tabulka " + calias + " nenalezena v TableManager");
            }
        }
        /// <summary>
        /// Reading this property sets AliasActual to the main alias when it is empty. The result is
        /// Unchanged when the table, its rows or a current position is missing.
        /// </summary>
        public DataRowState RowStateforAliasActual
        {
            get
            {
                if (AliasActual == "")
                {
                    AliasActual = AliasMainTable;
                }
                int index = GetIndexinDataSet(AliasActual);
                if (index < 0)
                {
                    return DataRowState.Unchanged;
                }
                DataTable dt = DataSet.Tables[index];
                if (dt.Rows.Count == 0)
                {
                    return DataRowState.Unchanged;
                }
                int pos = PositionforAlias(AliasActual);
                if (pos > -1)
                {
                    return dt.Rows[pos].RowState;
                }
                return DataRowState.Unchanged;
            }
        }
        /// <summary>
        /// Each Allow...forAliasActual returns false when no table is current, and otherwise the
        /// current descriptor's flag.
        /// </summary>
        [Browsable(false)]
        public bool AllowMoveforAliasActual
        {
            get
            {
                if (AliasActual == "")
                {
                    return false;
                }
                return GetInfoTable(AliasActual).AllowMove;
            }
        }
        [Browsable(false)]
        public bool AllowDeleteforAliasActual
        {
            get
            {
                if (AliasActual == "")
                {
                    return false;
                }
                return GetInfoTable(AliasActual).AllowDelete;
            }
        }
        [Browsable(false)]
        public bool AllowNewforAliasActual
        {
            get
            {
                if (AliasActual == "")
                {
                    return false;
                }
                return GetInfoTable(AliasActual).AllowNew;
            }
        }
        [Browsable(false)]
        public bool AllowEditforAliasActual
        {
            get
            {
                if (AliasActual == "")
                {
                    return false;
                }
                return GetInfoTable(AliasActual).AllowEdit;
            }
        }
        /// <summary>
        /// Still returns arguments after logging when no alias or no row is current. The DataRow
        /// inside can then be null, which is why callers test it before they raise events.
        /// </summary>
        public PVDBRowNoActionArgs CreateNoActionArgs()
        {
            if (AliasActual == "")
            {
                WriteError("CreateNoActionArgs není vyplněn this.AliasActual");
            }
            PVDBTable tbl = GetInfoTable(AliasActual);
            DataRow dr = GetDataRowforAlias(AliasActual);
            if (dr == null)
            {
                WriteLine("CreateNoActionArgs - DataRow is null");
            }
            return new PVDBRowNoActionArgs(dr, tbl.DataTable, tbl);
        }
        /// <summary>
        /// The arguments start with Akce set to Ok. A handler vetoes by changing it; insert callers
        /// abort on anything but Ok, while SaveRow and DeleteRow abort only on No.
        /// </summary>
        public PVDBRowActionArgs CreateActionArgs()
        {
            return new PVDBRowActionArgs(PVAkce.Ok, GetDataRowforAlias(AliasActual), DataSet.Tables[AliasActual], GetInfoTable(AliasActual));
        }
        public PVDBRowNoActionArgs CreateNoActionArgsforAlias(string calias)
        {
            return new PVDBRowNoActionArgs(GetDataRowforAlias(calias), DataSet.Tables[calias], GetInfoTable(calias));
        }
        public PVDBRowActionArgs CreateActionArgsforAlias(string calias)
        {
            return new PVDBRowActionArgs(PVAkce.Ok, GetDataRowforAlias(calias), DataSet.Tables[calias], GetInfoTable(calias));
        }
        /// <summary>
        /// Pre-sets the field to the opposite value, so the EditAble setter sees a change and runs
        /// its lock, unlock and notification steps even when editing already had the requested
        /// state. The exception is a request to stop editing whose save fails.
        /// </summary>
        public void SetEditAble(bool editable)
        {
            this.editable = !editable;
            EditAble = editable;
        }
        [Browsable(true)]
        [Category("PVData"), DefaultValue(true), Description("Přepínání mezi Preview a editací")]
        public bool EditAble
        {
            get
            {
                return editable;
            }
            set
            {
                // Keeps the state before this call, so the setter can decide later whether lock
                // handling and notification are needed.
                bool lpuvodni = editable;
                editable = value;
                if (editable)
                {
                    typeofedn = TypeofEDN.Edit;
                }
                else
                {
                    // Leaving edit mode saves first; when the save fails the record stays editable
                    // and no change is reported.
                    if (SaveRow())
                    {
                        typeofedn = TypeofEDN.Preview;
                    }
                    else
                    {
                        editable = true;
                    }
                }
                if (lpuvodni != editable)
                {
                    if (IsMainActual)
                    {
                        // Locking needs the lock columns in the main table, a current row and an
                        // application object; a refused lock turns editing back off.
                        if (editable && CanCreateLockMainTable)
                        {
                            PVDBTable tbl = GetInfoTable(AliasMainTable);
                            if (tbl.ActualDataRow != null && Aplikace != null)
                            {
                                if (!LockTable())
                                {
                                    editable = false;
                                }
                            }
                        }
                        else
                        {
                            // Leaving edit mode releases a lock that this instance holds.
                            if (tlockmaintable != null)
                            {
                                UnlockTable();
                            }
                        }
                        // Raised with the final state, which can differ from the requested one
                        // after a failed save or a refused lock.
                        if (OnChangeEditAbleforMain != null)
                        {
                            OnChangeEditAbleforMain(this, new PVDBEditAbleArgs(editable));
                        }
                    }
                    // On the paging list, switching editing on hands the current key to OnEditRow
                    // as an Edit request instead of editing the list rows.
                    if (IsPageActual && editable)
                    {
                        EditRow(this, new PVDBFormEditArgs(IKeyforMainTable, TypeofEDN.Edit, Filter, Order));
                    }
                }
            }
        }
        /// <summary>
        /// Locking is offered only when the main DataTable has both the ilockuzivid and the
        /// tlockdate column.
        /// </summary>
        public bool CanCreateLockMainTable
        {
            get
            {
                PVDBTable tbl = GetInfoTable(AliasMainTable);
                return PVDBToolsforData.ExistsColumn(tbl.DataTable, "ilockuzivid") && PVDBToolsforData.ExistsColumn(tbl.DataTable, "tlockdate");
            }
        }
        public string AliasActual
        {
            get
            {
                return aliasactual;
            }
            set
            {
                aliasactual = value;
            }
        }
        /// <summary>
        /// Also set from navigation results in GetDataRow, from the list's current row, and by
        /// Normalize to the first key the Manager hands out on save.
        /// </summary>
        [DefaultValue(0)]
        [Description("Aktuální klíč")]
        public int IKeyforMainTable
        {
            get
            {
                return ikeyformaintable;
            }
            set
            {
                ikeyformaintable = value;
            }
        }
        [Browsable(true)]
        [Category("PVData"), DefaultValue(""), Description("Alias Pagetabulky")]
        public string AliasPagingTable
        {
            get
            {
                return aliaspagingtable;
            }
        }
        [Browsable(true)]
        [Category("PVData"), DefaultValue(""), Description("Alias Maintabulky")]
        public string AliasMainTable
        {
            get
            {
                return aliasmaintable;
            }
        }
        #endregion

        #region Properties
        #region ==editace
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Po vstupu do řádku")]
        public event PVDBRowNoActionHandler OnEnterRow;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Před opuštění řádku")]
        public event PVDBRowNoActionHandler OnExitRow;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Po úspěšném uložení řádku")]
        public event PVDBRowNoActionHandler OnAfterSaveRow;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Po neúspěšném uložení řádku")]
        public event PVDBRowNoActionHandler OnAfterNoSaveRow;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Před uložením řádku")]
        public event PVDBRowActionHandler OnBeforeSaveRow;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Po vložení řádku")]
        public event PVDBRowNoActionHandler OnAfterInsertRow;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Před vložení řádku")]
        public event PVDBRowActionHandler OnBeforeInsertRow;
        /// <summary>
        /// Raised by the EditAble setter whenever the main record's editing state has actually
        /// changed.
        /// </summary>
        public event PVDBEditAbleHandler OnChangeEditAbleforMain;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Po načtení řádku z SQL")]
        public event PVDBRowNoActionHandler OnAfterRequery;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Tisk")]
        public event PVDBRowNoActionHandler OnReport;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Po zrušení řádku")]
        public event PVDBRowNoActionHandler OnAfterDeleteRow;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Po zrušení řádku")]
        public event PVDBRowNoActionHandler OnAfterDeleteRowChild;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Před zrušením řádku")]
        public event PVDBRowActionHandler OnBeforeDeleteRow;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Před zrušením řádku")]
        public event PVDBRowActionHandler OnBeforeDeleteRowChild;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Po vstupu do řádku")]
        public event PVDBRowNoActionHandler OnEnterRowChild;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Před opuštění řádku")]
        public event PVDBRowNoActionHandler OnExitRowChild;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Po vložení řádku")]
        public event PVDBRowNoActionHandler OnAfterInsertRowChild;
        /// <summary>
        /// Rozšířené akce při předávání nové editace
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Před vložením řádku")]
        public event PVDBRowActionHandler OnBeforeInsertRowChild;
        /// <summary>
        /// Rozšířené akce při změně aktuálního řádku
        /// </summary>
        [Browsable(true)]
        [Category("PVData"), Description("Změněn řádek v maintable")]
        public event PVDBChangeRowHandler OnChangeRow;

        /// <summary>
        /// Raises OnExitRowChild for the live current child row. InExit is true while the handler
        /// runs and is reset afterwards; nothing happens when no handler is attached.
        /// </summary>
        public void ExitRowChild()
        {
            if (OnExitRowChild != null)
            {
                GetInfoTable(AliasActual).InExit = true;
                if (IsOnRow(AliasActual))
                {
                    PVDBRowNoActionArgs pvdbrnaarfe = CreateNoActionArgs();
                    if (pvdbrnaarfe.DataRow != null)
                    {
                        OnExitRowChild(this, pvdbrnaarfe);
                    }
                }
                GetInfoTable(AliasActual).InExit = false;
            }
        }
        /// <summary>
        /// Acts only for the main or paging table and only when OnExitRow has handlers. After the
        /// handler, a lock that is held on the main record while editing is released, and a failed
        /// release switches editing off.
        /// </summary>
        public void ExitRow()
        {
            if ((IsMainActual) || (IsPageActual))
            {
                if (OnExitRow != null)
                {
                    GetInfoTable(AliasActual).InExit = true;
                    if (IsOnRow(AliasActual))
                    {
                        PVDBRowNoActionArgs pvdbrnaarfe = CreateNoActionArgs();
                        if (pvdbrnaarfe.DataRow != null)
                        {
                            OnExitRow(this, pvdbrnaarfe);
                        }
                    }
                    if ((IsMainActual) && (EditAble) && (tlockmaintable != null))
                    {
                        if (!UnlockTable())
                        {
                            EditAble = false;
                        }
                    }
                    GetInfoTable(AliasActual).InExit = false;
                }
            }
        }
        /// <summary>
        /// Raises OnEnterRowChild when a live child row is current and the arguments carry a row.
        /// </summary>
        public void EnterRowChild()
        {
            if (OnEnterRowChild != null)
            {
                if (IsOnRow(AliasActual))
                {
                    PVDBRowNoActionArgs pvdbrnaarfe = CreateNoActionArgs();
                    if (pvdbrnaarfe.DataRow != null)
                    {
                        OnEnterRowChild(this, pvdbrnaarfe);
                    }
                }
            }
        }

        /// <summary>
        /// The lock field is cleared before the Manager call, so this instance no longer treats the
        /// record as locked even when the release fails; the result is the Manager's. With no
        /// current row or no lock it only clears the field and reports success.
        /// </summary>
        public bool UnlockTable()
        {
            PVDBTable pvdbt = GetInfoTable(AliasMainTable);
            if (pvdbt.ActualDataRow != null)
            {
                if (tlockmaintable != null)
                {
                    DateTime? tlock = tlockmaintable;
                    tlockmaintable = null;
                    return Manager.UnlockTable(pvdbt, IUzivatelID, tlock);
                }
            }
            tlockmaintable = null;
            return true;
        }

        /// <summary>
        /// Returns true when there is nothing to lock (another table is current or no row is
        /// current) and when this instance already holds the lock. Otherwise it asks the Manager,
        /// which returns the lock time through the out argument, and clears the field again on
        /// refusal.
        /// </summary>
        public bool LockTable()
        {
            if (IsMainActual)
            {
                PVDBTable pvdbt = GetInfoTable(AliasMainTable);
                if (pvdbt.ActualDataRow != null)
                {
                    if (tlockmaintable != null)
                    {
                        // already locked: the lock time stays for UnlockTable
                        return true;
                    }
                    else
                    {
                        bool tlock = Manager.LockTable(pvdbt, IUzivatelID, out tlockmaintable);
                        if (!tlock)
                        {
                            tlockmaintable = null;
                        }
                        return tlock;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// For the main or paging table. While the main record is edited a lock is taken first, and
        /// a refused lock switches editing off before OnEnterRow runs.
        /// </summary>
        public void EnterRow()
        {
            if ((IsMainActual) || (IsPageActual))
            {
                if ((IsMainActual) & (EditAble))
                {
                    if (!LockTable())
                    {
                        EditAble = false;
                    }
                }
                if (OnEnterRow != null)
                {
                    if (IsOnRow(AliasActual))
                    {
                        PVDBRowNoActionArgs pvdbrnaarfe = CreateNoActionArgs();
                        if (pvdbrnaarfe.DataRow != null)
                        {
                            OnEnterRow(this, pvdbrnaarfe);
                        }
                    }
                }
            }
        }
        [Browsable(true)]
        [Category("PVData"), DefaultValue(TypeofEDN.None), Description("Editace/Duplikace/Nový/Preview")]
        public TypeofEDN TypeofEDN
        {
            get
            {
                return typeofedn;
            }
        }
        public event PVDBFormEditHandler OnEditRow;

        /// <summary>
        /// Requests editing of the current record through OnEditRow. A key of 0 or below means no
        /// saved record is current, and only a message is shown.
        /// </summary>
        public void EditRow()
        {
            if ((IsPageActual) || (IsMainActual))
            {

                if (IKeyforMainTable > 0)
                {
                    EditRow(this, new PVDBFormEditArgs(IKeyforMainTable, TypeofEDN.Edit, Filter, Order));
                }
                else
                {
                    Zprava("NOACTIVEROW");
                }
            }
        }


        /// <summary>
        /// Same as EditRow, but in Preview mode and only from the paging list.
        /// </summary>
        public void PreviewRow()
        {
            if (IsPageActual)
            {

                if (IKeyforMainTable > 0)
                {
                    EditRow(this, new PVDBFormEditArgs(IKeyforMainTable, TypeofEDN.Preview, Filter, Order));
                }
                else
                {
                    Zprava("NOACTIVEROW");
                }
            }
        }
        /// <summary>
        /// Single dispatch point to OnEditRow, used by the list-level insert, duplicate, edit and
        /// preview paths; nothing happens while a child table is current.
        /// </summary>
        public void EditRow(object sender, PVDBFormEditArgs edit)
        {
            if ((IsPageActual) || (IsMainActual))
            {
                if (OnEditRow != null)
                {
                    OnEditRow(sender, edit);
                }
            }
        }
        /// <summary>
        /// Pending changes are saved first; the INSERTQ question is asked only after a successful
        /// save, and a failed save ends here without a question.
        /// </summary>
        public void AddNewRowQuestion()
        {
            if (!SaveRow())
            {
            }
            else if (Zprava("INSERTQ") == LansaNor.Tools.DialogResult.Yes)
            {
                AddNewRow();
            }

        }
        /// <summary>
        /// On the paging list a new row is passed to the editing form with key 0. On the main
        /// record the tables are emptied and reloaded for a fresh temporary key, and a blank row
        /// carrying that key is added. On a child table a row is appended whose foreign key comes
        /// from the current parent row.
        /// </summary>
        public void AddNewRow()
        {
            // An empty alias is treated as the main table.
            if (AliasActual == "")
            {
                aliasactual = AliasMainTable;
            }
            if (IsPageActual)
            {
                EditRow(this, new PVDBFormEditArgs(0, TypeofEDN.New, Filter, Order));
            }
            else if (AliasActual == AliasMainTable)
            {

                // The old record is left before anything is cleared, so exit handlers still see
                // its row and its lock is released.
                ExitRow();
                typeofedn = TypeofEDN.New;
                PVDBTable infotable = GetInfoTable(this.AliasMainTable);
                // A handler can cancel the insert before any data is cleared.
                if (this.OnBeforeInsertRow != null)
                {
                    PVDBRowActionArgs pvdbrea = CreateActionArgs();
                    this.OnBeforeInsertRow(this, pvdbrea);
                    if (pvdbrea.Akce != PVAkce.Ok)
                    {
                        return;
                    }
                }

                // Removes the registered DataTables from the DataSet before they are filled again
                // below.
                ClearDataSet(true, true);
                // GetNewFreeKey gives a negative key, which marks the record as unsaved; Normalize
                // swaps it for a key from the Manager when UpdateTable runs.
                ikeyformaintable = GetNewFreeKey(AliasMainTable);
                FillTable();
                // The blank main row receives only its key; its other columns keep the DataTable's
                // defaults.
                DataRow dr = this.dataset.Tables[this.AliasMainTable].NewRow();
                dr[GetKeyName(AliasMainTable)] = ikeyformaintable;
                this.dataset.Tables[AliasMainTable].Rows.Add(dr);
                // Makes the new row current before editing starts, so the lock and the events act
                // on it.
                infotable.Setposition(this.dataset.Tables[AliasMainTable].Rows.Count - 1);
                // Forces the full transition into edit mode, including the lock attempt and
                // OnChangeEditAbleforMain.
                this.SetEditAble(true);
                if (OnAfterInsertRow != null)
                {
                    PVDBRowNoActionArgs pvdbrna = CreateNoActionArgs();
                    // The arguments get the new row explicitly instead of relying on the position.
                    pvdbrna.DataRow = dr;
                    OnAfterInsertRow(this, pvdbrna);
                }
                EnterRow();
            }
            else
            {
                // Child insert: a handler can cancel it before anything changes.
                if (OnBeforeInsertRowChild != null)
                {
                    PVDBRowActionArgs pvdbrea = CreateActionArgs();
                    OnBeforeInsertRowChild(this, pvdbrea);
                    if (pvdbrea.Akce != PVAkce.Ok)
                    {
                        return;
                    }
                }
                PVDBTable tbl = GetInfoTable(this.AliasActual);
                // Called before the row is added and the position moved, which happens twice
                // below.
                tbl.Disable_PositionChanged();
                // Exit handlers see the child row that was current before the insert.
                PVDBRowNoActionArgs pvdbrna = CreateNoActionArgs();
                if (OnExitRowChild != null)
                {
                    if (pvdbrna.DataRow != null)
                    {
                        OnExitRowChild(this, pvdbrna);
                    }
                }

                DataRow dr = this.dataset.Tables[this.AliasActual].NewRow();
                // A negative key below every live key of the child table keeps the new row unique
                // until Normalize runs at save time.
                int ikey = GetNewFreeKey(AliasActual);
                object o_foreignkeymatka = null;
                // The foreign key is read from the parent's current row, column ForeignKeyMatka,
                // so the new child belongs to the record on screen. Without a parent alias the
                // value stays null.
                if ((tbl.AliasMatka != null) && (tbl.AliasMatka != ""))
                {
                    PVDBTable infotable = GetInfoTable(tbl.AliasMatka);
                    o_foreignkeymatka = this.dataset.Tables[tbl.AliasMatka].Rows[this.PositionforAlias(infotable.Alias)][tbl.ForeignKeyMatka];
                }
                dr[tbl.ForeignKey] = o_foreignkeymatka;
                dr[tbl.KeyName] = ikey;
                this.dataset.Tables[AliasActual].Rows.Add(dr);
                if (tbl.TableType == PVDBTableType.Children)
                {
                    tbl.Setposition(tbl.DataTable.Rows.Count - 1);
                }
                if (OnAfterInsertRowChild != null)
                {
                    PVDBRowNoActionArgs pvdbrna2 = CreateNoActionArgs();
                    pvdbrna2.DataRow = dr;
                    OnAfterInsertRowChild(this, pvdbrna2);
                }
                if (OnEnterRowChild != null)
                {
                    PVDBRowNoActionArgs pvdbrna2 = CreateNoActionArgs();
                    pvdbrna2.DataRow = dr;
                    OnEnterRowChild(this, pvdbrna2);
                }
                // The new row becomes current after the insert and enter events.
                tbl.Setposition(tbl.DataTable.Rows.Count - 1);
            }
        }

        /// <summary>
        /// Returns true when any non-paging table has a row whose state is not Unchanged. In that
        /// case, when the main table holds exactly one Unchanged row, that row is marked Modified,
        /// so SaveRow and the row-state checks treat the whole record as changed, for example when
        /// only a child row was edited.
        /// </summary>
        public bool AnythingforWrite()
        {
            /*musi dohledat pokud není uz pokud neni state=unchanged nastavit poslední na modified*/
            int i;
            PVDBTable tbl;
            bool lpodminka = false;
            bool lsestav = false;
            for (i = 0; i < this.InfoTables.Count; i++)
            {
                tbl = this.InfoTables[i];
                if (tbl.TableType == PVDBTableType.Paging)
                {
                    continue;
                }
                if ((!lpodminka) && (!lsestav))
                {
                    for (i = 0; i < this.InfoTables.Count; i++)
                    {
                        tbl = this.InfoTables[i];
                        if (tbl.TableType == PVDBTableType.Paging)
                        {
                            continue;
                        }
                        for (int j = 0; j < tbl.DataTable.Rows.Count; j++)
                        {
                            if (tbl.DataTable.Rows[j].RowState != DataRowState.Unchanged)
                            {
                                lsestav = true;
                                break;
                            }
                        }
                    }
                }
                if ((!lpodminka) & (lsestav))
                {

                    // SetModified is allowed only on an Unchanged row, which the second test makes
                    // sure of.
                    if ((this.DataSet.Tables[this.AliasMainTable].Rows.Count == 1) &&
                        (this.DataSet.Tables[this.AliasMainTable].Rows[0].RowState == DataRowState.Unchanged))
                    {
                        //nastavit na modified 
                        this.DataSet.Tables[this.AliasMainTable].Rows[0].SetModified();
                    }
                    lpodminka = true;
                }
            }

            return lpodminka;
        }

        /// <summary>
        /// Saves pending changes first, and asks the DUPLICATEQ question only after a successful
        /// save; a duplicated main record is put into editing.
        /// </summary>
        public void DuplicateRowQuestion()
        {
            if (!SaveRow())
            {
            }
            else if (Zprava("DUPLICATEQ") == LansaNor.Tools.DialogResult.Yes)
            {
                DuplicateRow();
                if (IsMainActual)
                {
                    SetEditAble(true);
                }
            }
        }
        /// <summary>
        /// Duplicates the current row of AliasActual in one of three ways: from the list as a
        /// Duplicate request to OnEditRow, for the main record by turning the loaded record tree
        /// into new rows, and for a child table by copying the row and its descendants.
        /// </summary>
        public void DuplicateRow()
        {
            if (AliasActual == "")
            {
                aliasactual = AliasMainTable;
            }
            // Without a live current row only a message is shown.
            if (!IsOnRow(AliasActual))
            {
                Zprava("NOACTIVEROW");
            }
            else if (IsPageActual)
            {
                EditRow(this, new PVDBFormEditArgs(IKeyforMainTable, TypeofEDN.Duplicate, Filter, Order));
            }
            else if (IsMainActual)
            {
                // Leaves the source row and enters editing before any key is changed.
                ExitRow();
                EditAble = true;
                typeofedn = TypeofEDN.Duplicate;
                int odpG, odpK, odpCt, od1, od2;
                /*Oprava klíčů všech reálných tabulek na -klíč */
                if (this.OnBeforeInsertRow !=null)
                {
                    PVDBRowActionArgs pvdbrea = CreateActionArgs();
                    this.OnBeforeInsertRow(this, pvdbrea);
                    if (pvdbrea.Akce != PVAkce.Ok )
                    {
                        return;
                    }
                }
                UnlockTable(); // the source record's lock; the duplicate is a new record
                // -1 marks the main record as unsaved; Normalize sets the real key on save.
                ikeyformaintable = -1;
              
                ClearDataSet(false, true);
                PVDBTable infotable = GetInfoTable(AliasMainTable);
                for (int i = 0; i < this.infotables.Count; i++)
                {
                    od2 = -1;
                    PVDBTable table = this.infotables[i];
                    // Every live row of the main and child tables becomes an Added row, and
                    // positive keys and foreign keys are negated. Example: main key 42 becomes
                    // -42, and its child with key 7 and foreign key 42 becomes key -7 with foreign
                    // key -42, so it still points at the copy; Normalize later relinks the
                    // children with foreign key -42 to the new main key.
                    if ((table.TableType == PVDBTableType.Main) || (table.TableType == PVDBTableType.Children))
                    {
                        // Relies on infotables and DataSet.Tables sharing one order, as the
                        // Add...Table methods create both together.
                        odpG = GetInfoTableIndex(table.Alias);
                        DataTable dt = this.DataSet.Tables[odpG];
                        // AcceptChanges drops rows that were already deleted and makes the others
                        // Unchanged, which SetAdded requires.
                        dt.AcceptChanges();
                        if (table.ForeignKey != "")
                        {
                            od2 = dt.Columns[table.ForeignKey].Ordinal;
                        }
                        od1 = dt.Columns[table.KeyName].Ordinal;
                        for (int j = 0; j < dt.Rows.Count; j++)
                        {
                            if ((dt.Rows[j].RowState == DataRowState.Detached) | (dt.Rows[j].RowState == DataRowState.Deleted))
                            {
                                continue;
                            }
                            dt.Rows[j].SetAdded();
                            odpK = (int)dt.Rows[j][od1];
                            // Keys of rows that were never saved are already negative and are kept
                            // as they are.
                            if (odpK > 0)
                            {
                                dt.Rows[j][od1] = -odpK;
                            }
                            if (od2 > -1)
                            {
                                odpCt = (int)dt.Rows[j][od2];
                                if (odpCt > 0)
                                {
                                    dt.Rows[j][od2] = -odpCt;
                                }
                            }
                        }
                    }
                }
                SetRelations();
                if (OnAfterInsertRow != null)
                {
                    OnAfterInsertRow(this, CreateNoActionArgs());
                }
                EnterRow();
            }
            else
            {
                // Child duplicate: exit handlers run for the source row first.
                ExitRowChild();
                int i;
                if (OnBeforeInsertRowChild != null)
                {
                    PVDBRowActionArgs pvdbrea = CreateActionArgs();
                    OnBeforeInsertRowChild(this, pvdbrea);
                    if(pvdbrea.Akce != PVAkce.Ok)
                    {
                        return;
                    }
                }
                i = this.PositionforAlias(AliasActual);
                PVDBTable tbl = GetInfoTable(this.AliasActual);
                tbl.Disable_PositionChanged();
                DataRow dr;
                // The copy and its copied descendants get fresh negative keys, and the copy is
                // added last in its table.
                dr = DuplicateRow(tbl, i, GetNewFreeKey(tbl.Alias));
                tbl.Enable_PositionChanged();


                if (this.OnAfterInsertRowChild != null)
                {
                    OnAfterInsertRowChild(this, CreateNoActionArgs());
                }
                EnterRowChild();
            }
        }
        /// <summary>
        /// Copies the row at nposition together with all its descendants. Children are found by
        /// comparing the text of their foreign key with the source key; each copy gets a fresh key
        /// from GetNewFreeKey and then o_key as its foreign key, and the source row's own copy is
        /// appended last with key o_key. The loop re-reads Rows.Count, so copies appended during it
        /// are visited too, but by then their foreign key is o_key, which lies below every existing
        /// key and so differs from the source key.
        /// </summary>
        protected DataRow DuplicateRow(PVDBTable tbl, int nposition, object o_key)
        {
            int i, j, odpG, odpK, odpCt;
            DataTable dt = tbl.DataTable;
            DataRow dr = dt.Rows[nposition];
            odpK = dt.Columns[tbl.KeyName].Ordinal;
            odpCt = (int)dt.Rows[nposition][odpK];
            for (i = 0; i < this.InfoTables.Count; i++)
            {
                PVDBTable tbl2 = (this.InfoTables[i]);
                if (tbl2.AliasMatka == tbl.Alias)
                {
                    odpG = tbl2.DataTable.Columns[tbl2.ForeignKey].Ordinal;
                    for (j = 0; j < tbl2.DataTable.Rows.Count; j++)
                    {
                        if ((tbl2.DataTable.Rows[j].RowState == DataRowState.Deleted)
                            | (tbl2.DataTable.Rows[j].RowState == DataRowState.Detached))
                        {
                            continue;
                        }
                        if (tbl2.DataTable.Rows[j][odpG].ToString() == odpCt.ToString())
                        {
                            // the copy of the source row's child belongs to the copy
                            DuplicateRow(tbl2, j, GetNewFreeKey(tbl2.Alias))[odpG] = o_key;
                        }
                    }
                }
            }
            // Copies every column value and then overwrites the key.
            DataRow dr2 = dt.NewRow();
            for (i = 0; i < dt.Columns.Count; i++)
            {
                dr2[i] = dr[i];
            }
            dr2[odpK] = o_key;
            dt.Rows.Add(dr2);
            return dr2;
        }/*Vrací informaci - má se pokračovat v akci*/
        /// <summary>
        /// Returns whether the caller may go on with its action, for example a move. With paging
        /// switched off it allows without saving. For any other current table it returns SaveRow's
        /// result. For the main record it asks only when the row state is not Unchanged, which the
        /// AnythingforWrite call below can cause. Declining returns false, so the caller stays
        /// where it is.
        /// </summary>
        public bool SaveRowQuestion()
        {
            if (!IsPagingActive)
            {
                return true;
            }
            // Marks the main row Modified when only dependent tables changed, so the row-state
            // test below notices the change.
            AnythingforWrite();
            if (AliasActual != AliasMainTable)
            {
                return SaveRow();
            }
            else if (RowStateforAliasActual == DataRowState.Unchanged)
            {
                return true;
            }
            else if (Zprava("SAVEQ") == LansaNor.Tools.DialogResult.Yes)
            {
                if (SaveRow())
                {
                    Zprava("SAVE");
                    if (IsMainActual)
                    {
                        // After a confirmed save of the main record editing is switched off, which
                        // also releases its lock.
                        EditAble = false;
                    }
                    return true;
                }
                else
                {
                    Zprava("SAVEFAIL");
                    return false;
                }
            }
            else
                return false;

        }
        /// <summary>
        /// Returns true when there is nothing to save or the current table is not the main one.
        /// Otherwise OnBeforeSaveRow runs, where Akce No cancels with false, and then UpdateTable.
        /// Success raises OnAfterSaveRow, releases the lock and returns to Preview; failure raises
        /// OnAfterNoSaveRow and returns false, and the changes stay in the DataSet.
        /// </summary>
        public bool SaveRow()
        {
            if ((DataSet == null) || (DataSet.Tables[AliasMainTable] == null) || (DataSet.Tables[AliasMainTable].Rows.Count == 0))
            {
                return true;
            }
            else if (!AnythingforWrite())
            {
                return true;
            }
            else if (!IsMainActual || (IsPageActual))
            {
                return true;
            }
            else
            {
                if (OnBeforeSaveRow != null)
                {
                    PVDBRowActionArgs actionargs = CreateActionArgs();
                    OnBeforeSaveRow(this, actionargs);
                    if (actionargs.Akce == PVAkce.No)
                    {
                        return false;
                    }
                }
                if (UpdateTable())/*Vrací počet aktualizovaných řádaků*/
                {/*Trvale uloží data*/
                    if (OnAfterSaveRow != null)
                    {
                        OnAfterSaveRow(this, CreateNoActionArgs());
                    }
                    // The lock is released only after the write succeeded.
                    UnlockTable();
                    typeofedn = TypeofEDN.Preview;
                }
                else
                {
                    if (this.OnAfterNoSaveRow != null)
                    {
                        OnAfterNoSaveRow(this, CreateNoActionArgs());
                    }
                    return false;
                }

                return true;
            }

        }
        /// <summary>
        /// Recursively deletes the rows of calias whose foreign key equals ikey. Each row's own
        /// child rows are deleted first, by the row's key, which must be read before Delete,
        /// because the current values of a deleted row can no longer be read.
        /// </summary>
        private void DeleteRowChild(string calias, int ikey)
        {
            PVDBTable tbl = GetInfoTable(calias);
            DataRow dr;
            int o, o_key;
            o = DataSet.Tables[calias].Columns[tbl.ForeignKey].Ordinal;
            for (int i = 0; i < DataSet.Tables[calias].Rows.Count; i++)
            {
                dr = DataSet.Tables[calias].Rows[i];
                if ((dr.RowState == DataRowState.Detached)
                    || (dr.RowState == DataRowState.Deleted))
                {
                    continue;
                }
                o_key = (int)dr[o];
                if (o_key == ikey)
                {
                    for (int j = 0; j < InfoTables.Count; j++)
                    {

                        if ((InfoTables[j].AliasMatka == calias) && (InfoTables[j].TableType == PVDBTableType.Children))
                            DeleteRowChild(InfoTables[j].Alias, (int)dr[tbl.KeyName]);
                    }
                    DataSet.Tables[calias].Rows[i].Delete();
                }
            }


        }
        /// <summary>
        /// Asks the DELETEQ question before DeleteRow; when no row is current it shows NOACTIVEROW
        /// and returns false.
        /// </summary>
        public bool DeleteRowQuestion()
        {
            if (!IsOnRow(AliasActual))
            {
                Zprava("NOACTIVEROW");
                return false;
            }
            else if (!(Zprava("DELETEQ") == LansaNor.Tools.DialogResult.Yes))
            {
                return false;
            }
            else
                return DeleteRow();
        }
        /// <summary>
        /// For the main or paging table the deletion is written to the database at once through
        /// UpdateTable. For a child table the row is only marked deleted in the DataSet and is
        /// written by the next save of the main record.
        /// </summary>
        public bool DeleteRow()
        {
            if (!IsOnRow(AliasActual))
            {
                Zprava("NOACTIVEROW");
                return false;
            }
            else
            {
                PVDBTable tbl;
                int j;

                if (IsMainActual || IsPageActual)
                {
                    tbl = GetInfoTable(AliasActual);
                    // A handler setting Akce to No cancels before anything is deleted.
                    if (OnBeforeDeleteRow != null)
                    {
                        PVDBRowActionArgs pvdbrea = CreateActionArgs();
                        OnBeforeDeleteRow(this, pvdbrea);
                        if (pvdbrea.Akce == PVAkce.No)
                        {
                            return false;
                        }
                    }

                    if (OnExitRow != null)
                    {
                        PVDBRowNoActionArgs pvdbr = CreateNoActionArgs();
                        if (pvdbr.DataRow != null)
                        {
                            OnExitRow(this, pvdbr);
                        }
                    }
                    if (this.IsMainActual)
                    {
                        tbl = this.GetInfoTable(AliasMainTable);
                        if ((tbl != null) && (tbl.Position > -1))
                        {
                            // Deletes the main row and cascades through every child table whose
                            // parent alias is the main one, matching the children on
                            // IKeyforMainTable.
                            tbl.DataTable.Rows[tbl.Position].Delete();
                            for (j = 0; j < InfoTables.Count; j++)
                            {
                                if ((InfoTables[j].AliasMatka == AliasActual) && (InfoTables[j].TableType == PVDBTableType.Children))
                                    DeleteRowChild(InfoTables[j].Alias, this.IKeyforMainTable);


                            }
                        }
                    }
                    else
                    {
                        PVDBTable tblp = this.GetInfoTable(AliasPagingTable);
                        if ((tblp != null) && (tblp.Position > -1))
                        {
                            // On the list, the paging table's row at the list position is deleted.
                            tbl.DataTable.Rows[tblp.Position].Delete();
                        }

                    }

                    if (UpdateTable())
                    {
                        // OnAfterDeleteRow runs only when a live row is still current afterwards.
                        if (OnAfterDeleteRow != null)
                        {
                            PVDBRowNoActionArgs pvdbrna = CreateNoActionArgs();
                            if (pvdbrna.DataRow != null)
                            {
                                OnAfterDeleteRow(this, pvdbrna);
                            }
                        }
                    }
                    EnterRow();
                    typeofedn = TypeofEDN.Preview;
                    return true;
                }
                else
                {
                    PVDBTable tbl2 = GetInfoTable(AliasActual);

                    int ikey2 = this.PositionforAlias(AliasActual);

                    if (ikey2 >= 0)
                    {
                        // The key is read before Delete, because the current values of a deleted
                        // row can no longer be read.
                        int ikey = (int)(this.DataSet.Tables[AliasActual].Rows[ikey2][tbl2.KeyName]);
                        int ipos = this.PositionforAlias(AliasActual);
                        PVDBRowNoActionArgs pvdourna;
                        if (OnBeforeDeleteRowChild != null)
                        {
                            PVDBRowActionArgs pvdbrea = CreateActionArgs();
                            OnBeforeDeleteRowChild(this, pvdbrea);
                            if (pvdbrea.Akce == PVAkce.No)
                            {
                                return false;
                            }
                        }
                        ExitRowChild();
                        AnythingforWrite();
                        this.dataset.Tables[AliasActual].Rows[ipos].Delete();
                        tbl = this.GetInfoTable(AliasMainTable);

                        // The main row is marked Modified, if it is Unchanged, so the record
                        // counts as changed and the child deletion is written on save; SetModified
                        // needs an Unchanged row.
                        if ((tbl != null) && (tbl.Position > -1))
                        {
                            if (tbl.DataTable.Rows[tbl.Position].RowState == DataRowState.Unchanged)
                                tbl.DataTable.Rows[tbl.Position].SetModified();
                        }
                        for (j = 0; j < InfoTables.Count; j++)
                        {
                            // Cascades to the tables whose parent alias is this child table,
                            // matching on the deleted row's key.
                            if ((InfoTables[j].AliasMatka == AliasActual) && (InfoTables[j].TableType == PVDBTableType.Children))
                                DeleteRowChild(InfoTables[j].Alias, ikey);
                        }
                        tbl2.Disable_PositionChanged();
                        // Moves to the first live row after the deleted one.
                        int npos = SkipToNotDeletedandDetached(WhatDataRead.Next);
                        if (npos < 0)
                        {
                            SkipToNotDeletedandDetached(WhatDataRead.Prior);
                        }


                        if (OnAfterDeleteRowChild != null)
                        {
                            OnAfterDeleteRowChild(this, CreateNoActionArgs());
                        }
                        if (npos > -1)
                            tbl2.Setposition(npos);
                        tbl2.Enable_PositionChanged();
                        // OnEnterRowChild runs only when a following live row was found.
                        if ((OnEnterRowChild != null) && (npos > -1))
                        {
                            pvdourna = CreateNoActionArgs();
                            if (pvdourna.DataRow != null)
                            {
                                OnEnterRowChild(this, pvdourna);
                            }
                        }
                        return true;
                    }
                    return false;
                }

            }
        }
        #endregion

        #region ==pouze pro vývojáře
        /// <summary>
        /// Propojovací reference do DataSets
        /// </summary>
        public DataSet DataSet
        {
            get
            {
                return this.dataset;
            }
        }
        #endregion

        #region**
        /// <summary>
        /// Registers the main table: an empty DataTable named calias in the DataSet and a
        /// descriptor in infotables. The alias is stored lower-cased, and a later call replaces the
        /// previous main alias.
        /// </summary>
        public void AddMainTable(string ctablename, string calias, string cfields, string cnofields)
        {

            this.dataset.Tables.Add(calias);
            PVDBTable infotable = new PVDBTable(ctablename, calias, cfields, cnofields, this);
            infotables.Add(infotable);
            aliasmaintable = calias.ToLower();
        }
        /// <summary>
        /// Registers the paging list the same way and marks its descriptor as Paging; the alias is
        /// stored lower-cased.
        /// </summary>
        public void AddPagingTable(string ctablename, string calias, string cfields, string cnofields)
        {
            this.dataset.Tables.Add(calias);
            PVDBTable infotable = new PVDBTable(ctablename, calias, cfields, cnofields, this);
            infotable.SetTableType(PVDBTableType.Paging);
            infotables.Add(infotable);
	        aliaspagingtable = calias.ToLower();
        }

        /// <summary>
        /// Registers a child of caliasmatka, which must be registered already. The table name and
        /// both aliases are lower-cased, and an empty alias falls back to the table name; a missing
        /// table name, parent alias or parent table is logged.
        /// </summary>
        public void AddChildTable(string ctablename, string calias, string caliasmatka, string cfields, string cnofields, string cforeignkey, string cforeignkeymatka)
        {
            if ((ctablename == null) || (ctablename == ""))
            {
                WriteError("Není zadána tabulka ctablename");
            }
            ctablename = ctablename.ToLower();
            calias = calias.ToLower();
            caliasmatka = caliasmatka.ToLower();
            
            if ((calias == null) || (calias == ""))
            {
                calias = ctablename;
            }

            if ((caliasmatka == null) || (caliasmatka == ""))
            {
                WriteError("Není zadán AliasMatky");
            }
            this.dataset.Tables.Add(calias);
            string ctablematka;
            PVDBTable infotablematka = GetInfoTable(caliasmatka);
            if (infotablematka == null)
            {
                WriteError("Nenalezena tabulka caliasmatka " + caliasmatka);
            }
            ctablematka = infotablematka.TableName;
            PVDBTable infotable = new PVDBTable(ctablename, calias, cfields, cnofields, ctablematka, caliasmatka, cforeignkey, this);
            infotables.Add(infotable);

        }

        /// <summary>
        /// Derives both key names as i + parent table name + key; for a parent table named orders
        /// both become iorderskey.
        /// </summary>
        public void AddChildTable(string ctablename, string calias, string caliasmatka, string cfields, string cnofields)
        {
            PVDBTable infotablematka = GetInfoTable(caliasmatka);
            string cklicmatka = "i" + infotablematka.TableName + "key";
            string cklicforeign = "i" + infotablematka.TableName + "key";
            this.AddChildTable(ctablename, calias, caliasmatka, cfields, cnofields, cklicmatka, cklicforeign);
        }


        #endregion
        #endregion
        #region Table func.
        public bool FillTable()
        {
            return FillTable(true);
        }
        /// <summary>
        /// Navigation and paging read the first sort column, so without a sort order the key column
        /// is used, ascending. A column with an SqlExpression sorts by that expression.
        /// </summary>
        private void FillOrderIfEmpty(PVDBTable tbl)
        {
            if (this.Order.Empty)
            {
                string ck_ordername = tbl.Columns[tbl.KeyName].ColumnName;
                string ck_sqlexpression=ck_ordername;
                PVDBColumn pvdbcol=tbl.Columns.GetColumn(ck_ordername);
                if (pvdbcol != null)
                {
                    ck_sqlexpression = pvdbcol.SqlExpression;
                }
                this.Order.Add(new PVDBSort(ck_ordername, true, ck_sqlexpression ));
            }
        }
        /// <summary>
        /// Fills the tables in registration order and stops at the first table whose fill fails;
        /// nactiipaging false skips the paging list. The paging and main tables each make
        /// themselves AliasActual, so the one registered later stays current. OnAfterRequery runs
        /// only when every fill succeeded.
        /// </summary>
        public bool FillTable(bool nactiipaging)
        {
            if (infotables.Count == 0)
            {
			    return false;
            }
            int i;
            PVDBTable tbl;
            bool lpodminka = true;
            for (i = 0; i < infotables.Count; i++)
            {
                tbl = infotables[i];
                switch (tbl.TableType)
                {
                    case PVDBTableType.Paging:
                        if (!nactiipaging)
                        {
                            continue;
                        }
                        lpodminka = tbl.CreateObsluhaPaging();
                        if (lpodminka)
                        {
                            FillOrderIfEmpty(tbl);
                            AliasActual = tbl.Alias;
                            // Records whether the list's fields already contain the key, for
                            // CreateSelectCommand.
                            keyfieldinFields = PVDBToolsforData.ExistsColumn(tbl.DataTable, tbl.KeyName);
                            
                            // The list's current row decides IKeyforMainTable.
                            SetKeyforPagingRow();
                        }
                        break;
                    case PVDBTableType.Main:
                        lpodminka = tbl.CreateObsluhaMain();
                        if (lpodminka)
                        {
                            AliasActual = tbl.Alias;
                            this.FillOrderIfEmpty(tbl);
                        }
                        break;
                    case PVDBTableType.Children:
                        lpodminka = tbl.CreateObsluhaChildren(this.DataSet);
                        break;
                    case PVDBTableType.Foreign:
                        lpodminka = tbl.CreateObsluhaForeign(DataSet);
                        break;
                }
                if (!lpodminka)
                {
                    break;
                }
            }
            if (lpodminka)
            {
                SetRelations();
            }
            if (lpodminka)
            {
                if (OnAfterRequery != null)
                {
                    OnAfterRequery(this, CreateNoActionArgs());
                }
            }
            return lpodminka;
        }
        /// <summary>
        /// Writes all changes in one pass: permanent keys are assigned, the key lists for the
        /// archive are built, each descriptor writes its table, and on success the changes are
        /// accepted. On failure the transaction is rolled back and each table's error text is
        /// logged. Returns false when nothing is registered or any step fails.
        /// </summary>
        public bool UpdateTable()
        {
            if (infotables.Count == 0)
            {
                return false;
            }
            int i;
            string kkeyformain = "";
            StringBuilder sc = new StringBuilder();
            StringBuilder sp = new StringBuilder();
            StringBuilder se = new StringBuilder();
            ClearDataSet(false, true);
            // Starts a fresh message list for this save.
            LongZprava.NewMessage();
            // The save's errors come back as messages through ErrorPrimaryKey and ErrorRuleField.
            Manager.OnErrorPrimaryKey += this.ErrorPrimaryKey;
            Manager.OnErrorRuleField += this.ErrorRuleField;

            for (i = 0; i < (infotables.Count); i++)
            {
                PVDBTable tbl = infotables[i];
                if (tbl.TableType == PVDBTableType.Paging)
                {
                    continue;
                }
                // Only the main table's keys are collected, as comma-separated lists of added,
                // modified and deleted keys for the archive calls.
                if (tbl.TableType == PVDBTableType.Main)
                {
                    kkeyformain = tbl.TableName;
                    // Normalize runs before the keys are collected, so the added list holds the
                    // permanent keys, not the negative temporary ones.
                    Normalize(tbl);
                    int j;
                    DataRow dr;
                    for (j = 0; j < tbl.DataTable.Rows.Count; j++)
                    {
                        dr = tbl.DataTable.Rows[j];
                        switch (dr.RowState)
                        {
                            case DataRowState.Added:
                                if (sc.Length > 0)
                                    sc.Append(",");
                                sc.Append(dr[tbl.KeyName]);
                                break;
                            case DataRowState.Modified:
                                if (se.Length > 0)
                                    se.Append(",");
                                se.Append(dr[tbl.KeyName]);
                                break;
                            case DataRowState.Deleted:
                                if (sp.Length > 0)
                                    sp.Append(",");
                                // A deleted row exposes only its original values, so the key is
                                // read from the Original version.
                                sp.Append(dr[tbl.KeyName, DataRowVersion.Original]);
                                break;
                        }
                    }
                }
                if (tbl.TableType == PVDBTableType.Children)
                {
                    Normalize(tbl);
                }
                if (tbl.TableType == PVDBTableType.Foreign)
                {
                    Normalize(tbl);
                }
            }
            SetRelations();
            // A transaction is opened only when more than one table is registered, the paging list
            // included; a single table is written without one.
            if (infotables.Count > 1)
            {
                Manager.BeginTransaction();
            }
            bool lpodminka = true;
            if (kkeyformain != "")
            {
                // The deleted keys are archived before the tables are written, inside the
                // transaction when there is one.
                Manager.SaveToArchive(kkeyformain, sp.ToString(), TypeofArchive.Delete);
            }
            for (i = 0; i < infotables.Count; i++)
            {
                // The first table whose Update fails stops the loop and the save.
                if (!(infotables[i].Update(DataSet)))
                {
                    lpodminka = false;
                    break;
                }
            }
            if (lpodminka)
            {
                if (kkeyformain != "")
                {
                    // Added and edited keys are archived only after every table was written.
                    Manager.SaveToArchive(kkeyformain, sc.ToString(), TypeofArchive.AddNew);
                    Manager.SaveToArchive(kkeyformain, se.ToString(), TypeofArchive.Edit);
                }
                if (infotables.Count > 1)
                {
                    Manager.EndTransaction();
                }
                i = 0;
                while (i < infotables.Count)
                {
                    if (infotables[i].TableType != PVDBTableType.Paging)
                    {
                        // AcceptChanges on every descriptor except the list makes the saved rows
                        // Unchanged. A failure here also makes the save return false, after the
                        // transaction has already ended.
                        if (!(infotables[i].AcceptChanges(DataSet)))
                        {
                            lpodminka = false;
                            break;
                        }
                    }
                    i++;
                }
            }
            else
            {
                // The DataSet is not restored: rows keep the keys Normalize gave them, so a later
                // save finds no non-positive keys to replace and reuses them.
                if (infotables.Count > 1)
                {
                    Manager.RollbackTransaction();
                }
                StringBuilder k = new StringBuilder(10000);
                for (i = 0; i < infotables.Count; i++)
                {
                    k.Append(infotables[i].ShowError());
                }
                if (k.Length > 0)
                {

                    WriteLine(k.ToString());
                }
            }
            // The handlers are detached on both paths, so they catch only errors raised during
            // this save.
            Manager.OnErrorPrimaryKey -= this.ErrorPrimaryKey;
            Manager.OnErrorRuleField -= this.ErrorRuleField;
            // The messages collected by the handlers are shown together, once, at the end.
            if (!(LongZprava.IsEmpty()))
            {
                FormMessage.Zprava(LongZprava.GetMessage());
            }
            return lpodminka;
        }
        /*Načte znovu data jen pro aktuální záznam, protože záznamy v tabulce nesouhlasí*/
        public void ReRead(int ikey)
        {
            // When paging is active and a sort order is set, and the key is not among the list's
            // rows, the list is replaced by a single row with that record's key and first sort
            // value read by GetTableRowByID. When the database returns nothing the list stays
            // empty. The key is then taken over and the current table reloaded.
            string ck_ordername = this.Order.GetFirstColumnName;
            if (ck_ordername != "")
            {
                if (this.IsPagingActive)
                {
                    PVDBTable tbl = GetInfoTable(AliasPagingTable);
                    if (tbl != null)
                    {
                        //posunout celý seznam na nejaktuálnější záznamy
                        bool lje = false;
                        string ck_ikey = ikey.ToString();
                        DataTable dtest = tbl.DataTable;
                        for (int i = 0; i < dtest.Rows.Count; i++)
                        {
                            if (ck_ikey == dtest.Rows[i][tbl.KeyName].ToString())
                            {
                                lje = true;
                                break;
                            }
                        }
                        if (!lje)
                        {
                            PVDBColumn column = tbl.Columns.GetColumn(this.Order.GetFirstColumnName);
                            if (column != null)
                            {
                                // Reads only the key and the sort column; an SqlExpression column
                                // is aliased to its column name, so the value can be copied by
                                // name.
                                DataTable dt = this.Manager.GetTableRowByID(tbl.TableName, tbl.Alias, ikey, tbl.KeyName +
                                    "," + (column.SqlExpression==column.ColumnName ?
                                        column.ColumnName : column.SqlExpression + " as " + column.ColumnName));
                                tbl.DataTable.Rows.Clear();
                                DataRow dr = tbl.DataTable.NewRow();
                                if (dt.Rows.Count > 0)
                                {
                                    dr[ck_ordername] = dt.Rows[0][ck_ordername];
                                    dr[tbl.KeyName] = dt.Rows[0][tbl.KeyName];
                                    tbl.DataTable.Rows.Add(dr);
                                }
                            }
                        }
                    }

                }
            }
            IKeyforMainTable = ikey;
            ReRead();
        }
        #endregion
        #region Record functions
        //Jen pro účely předání ikey!!.
        public void ReRead()
        {

            // Reloads what AliasActual points at without saving first: the main record through
            // GetDataRow(Current), the list through GetDataPage(Current).
            if (IsMainActual)
            {
                GetDataRow(WhatDataRead.Current);
            }
            if (IsPageActual)
            {
                GetDataPage(WhatDataRead.Current);
            }
        }
        /// <summary>
        /// Entry point for a form receiving a PVDBFormEditArgs, which takes over its key and mode.
        /// A positive key loads the record and edits it only in Edit mode; key 0, as sent by the
        /// list's AddNewRow, starts a new record; a negative key loads and edits.
        /// </summary>
        public void GetDataRow(PVDBFormEditArgs pvdbfeargs)
        {
            if (pvdbfeargs == null) return;
            if (AliasActual == "")
            {
                AliasActual = AliasMainTable;
            }
            ikeyformaintable = pvdbfeargs.IKey;
            typeofedn = pvdbfeargs.TypeofEDN;
            if (IKeyforMainTable > 0)
            {
                GetDataRow(WhatDataRead.Current);
                EditAble = pvdbfeargs.TypeofEDN == TypeofEDN.Edit;
            }
            else
            {
                if (IKeyforMainTable == 0)
                {
                    AddNewRow();
                }
                else
                {
                    GetDataRow(WhatDataRead.Current);
                    EditAble = true;
                }
            }
        }

        /// <summary>
        /// Moves the main record to the first, last, prior or next row in sort order, or reloads
        /// the current one, by asking the database for one key and then refilling the tables.
        /// Returns what happened: Next at the end comes back as Last and Prior at the start as
        /// First, with the key unchanged, so the same record is reloaded.
        /// </summary>
        public WhatDataRead GetDataRow(WhatDataRead what)
        {
            PVDBTable tbl;
            int i;
            bool lasce = Asce;
            string ck_curcol = "";
            AliasActual = AliasMainTable;
            if (AliasActual == "")
            {
                AliasActual = AliasPagingTable;
            }
            if (what != WhatDataRead.Current)
            {
                // Leaving the record saves pending changes first; Current skips this step.
                SaveRow();
            }

            string ck_alias_static = AliasActual;//Nezapomenout vrátit aktuální tabulku
            // Runs exit handling for the main and paging tables with InExit set, then restores the
            // alias that was current.
            for (i = 0; i < this.InfoTables.Count; i++)
            {
                tbl = this.InfoTables[i];
                AliasActual = tbl.Alias;
                GetInfoTable(AliasActual).InExit = true; ;
                if ((tbl.TableType == PVDBTableType.Main) || (tbl.TableType == PVDBTableType.Paging))
                {
                    ExitRow();
                }
                else
                {
                    GetInfoTable(AliasActual).InExit = true;
                }
                GetInfoTable(AliasActual).InExit = false;
            }
            AliasActual = ck_alias_static;//Nezapomenout vrátit aktuální tabulku
            tbl = GetInfoTable(AliasActual);/*aktuální tabulka definovaná v AliasActual*/
            string ck_o_ordername = "";
            int nmii = IKeyforMainTable; /*Aktuální key*/
            // The seek needs the current row's first sort value as an SQL literal, or a null
            // literal when no row is current.
            if (what != WhatDataRead.Current)
            {
                this.FillOrderIfEmpty(tbl);
                ck_curcol = this.GetOrderFirstColumnColumnName();
                if (this.IsOnRow(AliasActual))
                {

                    int ipos = this.PositionforAlias(AliasActual);
                    ck_o_ordername = PVDBToolsforData.Normalize(tbl.DataTable.Rows[ipos][ck_curcol], tbl.Columns [ck_curcol], TypeofNormalize.SQLValue);
                }
                else
                {
                    ck_o_ordername = PVDBToolsforData.Normalize(null, tbl.Columns[ck_curcol], TypeofNormalize.SQLValue);
                }
            }

            /*Odstranit všechny řádky a vlastnosti daného this.DataTable*/
            ClearDataSet(true, true);
            object odk;
            string sqlexpression = ck_curcol;
            if (ck_curcol != "")
            {
                PVDBColumn pvdbcol = tbl.Columns.GetColumn(ck_curcol);
                if (pvdbcol != null)
                {
                    sqlexpression = pvdbcol.SqlExpression;
                }

            }
            switch (what)
            {
                case WhatDataRead.Current:
                    break;
                case WhatDataRead.Next:
                    // Keyset seek with the key as tie-breaker. Ascending with sort value B and key
                    // 7, the condition keeps rows with value B and a key above 7, or a value above
                    // B, and the TOP 1 query returns the next key. Descending also keeps null
                    // values: SQL Server sorts nulls lowest, so they come last in that direction,
                    // and a comparison with null is never true.
                    if (lasce)
                        this.filter.ReplaceFilter("(" + sqlexpression + "=" + ck_o_ordername + " and " + tbl.KeyName + ">" + nmii + " or " +
                            sqlexpression + ">" + ck_o_ordername + ")", TypeofFilter.PageFilter);
                    else
                        this.filter.ReplaceFilter("(" + sqlexpression + "=" + ck_o_ordername + " and " + tbl.KeyName + "<" + nmii + " or " +
                            sqlexpression + "<" + ck_o_ordername + " or "+sqlexpression+" is null)", TypeofFilter.PageFilter);
                    odk = this.Manager.ExecuteScalar(CreateSelectCommand(what, tbl, lasce));
                    // No key means there is no next row: the result becomes Last and the key
                    // stays, so the same record is reloaded.
                    if (odk == null || odk == DBNull.Value)
                        what = WhatDataRead.Last;
                    else
                        IKeyforMainTable = (int)odk;
                    break;
                case WhatDataRead.Prior:
                    // Mirror of Next. Here the ascending direction walks towards lower values, so
                    // it is the one that also keeps null values.
                    if (lasce)
                        this.filter.ReplaceFilter("(" + sqlexpression + "=" + ck_o_ordername + " and " + tbl.KeyName + "<" + nmii + " or " +
                            sqlexpression + "<" + ck_o_ordername +" or "+ sqlexpression +" is null)", TypeofFilter.PageFilter);
                    else
                        this.filter.ReplaceFilter("(" + sqlexpression + "=" + ck_o_ordername + " and " + tbl.KeyName + ">" + nmii + " or " +
                            sqlexpression + ">" + ck_o_ordername + ")", TypeofFilter.PageFilter);

                    // No key means there is no prior row: the result becomes First and the key
                    // stays.
                    odk = this.Manager.ExecuteScalar(CreateSelectCommand(what, tbl, lasce));
                    if (odk == null || odk == DBNull.Value)
                        what = WhatDataRead.First;
                    else
                        this.IKeyforMainTable = (int)odk;/*Pokud pro defnovanou podmínku nebyla nalezena data vrací st null*/
                    break;
                case WhatDataRead.Last:
                    odk = this.Manager.ExecuteScalar(CreateSelectCommand(what, tbl, lasce));
                    // An empty result leaves the key and shows TABLEISEMPTY; a found key must be
                    // an integer, because it is cast to int.
                    if (odk != null && odk != DBNull.Value)
                        IKeyforMainTable = (int)odk;//výsledek vrací st null pokud nic nena 
                    else
                        this.Zprava("TABLEISEMPTY");
                    break;
                case WhatDataRead.First:
                    odk = this.Manager.ExecuteScalar(CreateSelectCommand(what, tbl, lasce));
                    if (odk != null && odk != DBNull.Value)
                        IKeyforMainTable = (int)odk;//výsledek vrací st null pokud nic nena 
                    else
                        this.Zprava("TABLEISEMPTY");
                    break;
            }//end switch(what)

            typeofedn = TypeofEDN.Preview;/*aby nepobihala vlastní editace pambiček*/
            // Refills the tables that were removed above.
            FillTable();
            // Ends editing, which also releases a lock that this instance holds.
            EditAble = false;
            ck_alias_static = AliasActual;//Nezapomenout vrátit aktuální tabulku
            // Enter handling runs for every table: EnterRow for the main table, which also takes
            // part in locking, and EnterRowChild for all others.
            for (i = 0; i < this.InfoTables.Count; i++)
            {
                tbl = this.InfoTables[i];
                AliasActual = tbl.Alias;
                if (tbl.TableType == PVDBTableType.Main)
                {
                    EnterRow();
                }
                else
                {
                    EnterRowChild();
                }
            }
            AliasActual = ck_alias_static;//Nezapomenout vrátit aktuální tabulku
            // OnChangeRow receives the possibly adjusted direction, so a handler can tell that the
            // end or the start was reached.
            if (OnChangeRow != null)
            {
                OnChangeRow(this, what, AliasActual);
            }
            return what;
        }
        private void DataGridViewPaging_OnColumnSort(object sender, PVDBColumnSortArgs columnsort)
        {
            PVDBTable tbl=GetInfoTable (AliasActual);
            this.Order.SetOrder(columnsort.OrderNameField, tbl.KeyName, columnsort.Asce);
            Manager.WriteLine(this.Order.GetOrderBySQLColumnNameWithKeyword(true));
            if (columnsort.Asce)
            {
                GetDataPage(WhatDataRead.ReSortAsce);
            }
            else
            {
                GetDataPage(WhatDataRead.ReSortDesc);
            }
        }

        private string PrepareCommandforPaging(WhatDataRead what, WhatDataRead whatpuv, object o_odorderkey, object o_doorderkey, int iodkudkey, int idokudkey)
        {
            /*zpracovava jen stranky-  pagetabulka bezi rychle jeji najiti je snadne - je poměrně maly */
            /* musi zpracovavat prubezna zminema ne vfolu tabulku*/
            string ck_odkeyrow, ck_odkeytable, ck1;
            int ilastwherekudkey = 0;
            string ck_colname = this.GetOrderFirstColumnColumnName();
            PVDBTable tbl = GetInfoTable(AliasActual);
            string ckwhere = "";
            if (o_doorderkey == null)
            {
                o_doorderkey = PVDBToolsforData.Normalize(null, tbl.Columns[ck_colname], TypeofNormalize.MinValue); /*DBNull*/
            }
            if (o_odorderkey == null)
            {
                o_odorderkey = PVDBToolsforData.Normalize(null, tbl.Columns[ck_colname], TypeofNormalize.MinValue);            
            }
            ck_odkeyrow = PVDBToolsforData.Normalize(o_odorderkey, tbl.Columns[ck_colname], TypeofNormalize.SQLValue); /*Hodnota v Orderkey aktuálního záznamu*/
            ck_odkeytable = PVDBToolsforData.Normalize(o_doorderkey, tbl.Columns[ck_colname], TypeofNormalize.SQLValue); /*OrderkeyDataTable Pages*/
            if (string.Compare(ck_odkeyrow, ck_odkeytable, true, this.CultureInfo) > 0)
            {
                ck1 = ck_odkeytable;
                ck_odkeytable = ck_odkeyrow;
                ck_odkeyrow = ck1;
                ck1 = "";
                int ix = idokudkey;
                idokudkey = iodkudkey;
                iodkudkey = ix;
            }
            else
            {
                if ((ck_odkeyrow == ck_odkeytable) && (iodkudkey > idokudkey))
                {
                    int ix = idokudkey;
                    idokudkey = iodkudkey;
                    iodkudkey = ix;
                }
            }
            string ck_oddr2 = ck_colname;
            PVDBColumn col = tbl.Columns.GetColumn (ck_colname);
            if (col != null)
            {
                ck_oddr2 = col.SqlExpression;
            }

            switch (what)
            {
                case WhatDataRead.Current:
                    if (this.ispagingactive)
                    {
                        int itest=string.Compare(ck_odkeyrow, ck_odkeytable, true, this.CultureInfo);
                        if (this.asce)
                        {
                            if (itest > 0)
                            {
                                ck1 = ck_odkeytable;//"<";
                                ilastwherekudkey = idokudkey;
                            }
                            else
                            {
                                ck1 = ck_odkeyrow;//">=";
                                if (itest==0)
                                {
                                    if (iodkudkey > idokudkey)
                                    {
                                        ilastwherekudkey = idokudkey;
                                    }
                                    else
                                    {
                                        ilastwherekudkey = iodkudkey;
                                    }
                                }
                                else
                                {
                                    ilastwherekudkey = iodkudkey;
                                }
                                
                            }

                            this.filter.ReplaceFilter("(" + ck_oddr2 + "=" + ck1 + " and " + tbl.KeyName + ">=" + ilastwherekudkey +
                                " or " + ck_oddr2 + ">" +
                                ck1 + " or " + ck_oddr2 + " is null)", TypeofFilter.PageFilter);
                        }
                        else
                        {
                            if (itest > 0)
                            {
                                ck1 = ck_odkeyrow; /*">";*/
                                ilastwherekudkey = iodkudkey;
                            }
                            else
                            {
                                ck1 = ck_odkeytable; /*"<=";*/
                                if(itest==0)
                                {
                                    if (iodkudkey > idokudkey)
                                    {
                                        ilastwherekudkey = iodkudkey;
                                    }
                                    else
                                    {
                                        ilastwherekudkey = idokudkey;
                                    }
                                }
                                else
                                {
                                    ilastwherekudkey = idokudkey;
                                }
                            }
                            this.filter.ReplaceFilter("(" + ck_oddr2 + "=" + ck1 + " and " + tbl.KeyName + "<=" + ilastwherekudkey +
                                " or " + ck_oddr2 + "<" + ck1 + ")", TypeofFilter.PageFilter);
                        }
                    }
                    ckwhere = CreateSelectCommand(what, tbl, this.asce);
                    break;
                case WhatDataRead.First:
                    this.filter.RemoveFilter(TypeofFilter.PageFilter);
                    ckwhere = CreateSelectCommand(what, tbl, this.asce);
                    break;
                case WhatDataRead.Last:
                    this.filter.RemoveFilter(TypeofFilter.PageFilter);
                    ckwhere = CreateSelectCommand(what, tbl, this.asce);
                    break;
                case WhatDataRead.Prior:
                    if (this.ispagingactive)
                    {
                        int itest=string.Compare(ck_odkeyrow, ck_odkeytable, true, this.CultureInfo);
                        /*odkeyrow db.orderkey*/
                        if (this.Asce)
                        {
                            if (itest < 0)
                            {
                                ilastwherekudkey = iodkudkey;
                                ck1 = ck_odkeyrow;
                            }
                            else
                            {
                                ck1 = ck_odkeytable;
                                if (itest==0)
                                {
                                    if (iodkudkey > idokudkey)
                                    {
                                        ilastwherekudkey = idokudkey;
                                    }
                                    else
                                    {
                                        ilastwherekudkey = iodkudkey;
                                    }
                                }
                                else
                                {
                                    ilastwherekudkey = idokudkey;
                                }
                                
                            }
                            this.filter.ReplaceFilter("(" + ck_oddr2 + "=" + ck1 + " and " + tbl.KeyName + (whatpuv == WhatDataRead.SearchandRestore
                                || what == WhatDataRead.Search ? "<=" : "<") + ilastwherekudkey + " or " + ck_oddr2 + "<" + ck1 + " or " +ck_oddr2 + " is null)",
                                TypeofFilter.PageFilter);

                        }
                        else
                        {
                            if (itest > 0)
                            {
                                ilastwherekudkey = iodkudkey; 
                                ck1 = ck_odkeyrow;
                            }
                            else
                            {
                                ck1 = ck_odkeytable;
                                if (o_odorderkey.ToString() == o_doorderkey.ToString())
                                {
                                    if (iodkudkey < idokudkey)
                                    {
                                        ilastwherekudkey = idokudkey;
                                    }
                                    else
                                    {
                                        ilastwherekudkey = iodkudkey;
                                    }
                                }
                                else
                                {
                                    ilastwherekudkey = idokudkey;
                                }
                            }
                            this.filter.ReplaceFilter("(" + ck_oddr2 + "=" + ck1 + " and " + tbl.KeyName + (whatpuv == WhatDataRead.SearchandRestore
                                || what == WhatDataRead.Search ? ">=" : ">") + ilastwherekudkey  + " or " +
                                ck_oddr2 + ">" + ck1 + ")", TypeofFilter.PageFilter);
                        }
                    }
                    ckwhere = CreateSelectCommand(what, tbl, this.asce);
                    break;
                case WhatDataRead.Next:
                    if (this.ispagingactive)
                    {
                        int itest = string.Compare(ck_odkeyrow, ck_odkeytable, true, this.CultureInfo);
                        if (this.Asce)
                        {
                            if (itest < 0)
                            {
                                ilastwherekudkey = idokudkey;
                                ck1 = ck_odkeytable;
                            }
                            else
                            {
                                ck1 = ck_odkeyrow;
                                if (itest == 0)
                                {
                                    if (iodkudkey < idokudkey)
                                    {
                                        ilastwherekudkey = idokudkey;
                                    }
                                    else
                                    {
                                        ilastwherekudkey = iodkudkey;
                                    }
                                }
                                else
                                {
                                    ilastwherekudkey = iodkudkey;
                                }
                                
                            }
                            this.filter.ReplaceFilter("(" + ck_oddr2 + "=" + ck1 + " and " + tbl.KeyName + (whatpuv == WhatDataRead.SearchandRestore
                                || what == WhatDataRead.Search ? ">=" : ">") +
                                ilastwherekudkey + " or " + ck_oddr2 + ">" + ck1 + ")", TypeofFilter.PageFilter);
                            
                        }
                        else
                        {
                            if (itest < 0)
                            {
                                ilastwherekudkey = iodkudkey;
                                ck1 = ck_odkeyrow;
                            }
                            else
                            {
                                ck1 = ck_odkeytable;
                                if (itest==0)
                                {
                                    if (iodkudkey > idokudkey)
                                    {
                                        ilastwherekudkey = idokudkey;
                                    }
                                    else
                                    {
                                        ilastwherekudkey = iodkudkey;
                                    }
                                }
                                else
                                {
                                    ilastwherekudkey = idokudkey;
                                }
                                
                            }

                            this.filter.ReplaceFilter("(" + ck_oddr2 + "=" + ck1 + " and " + tbl.KeyName + (whatpuv == WhatDataRead.SearchandRestore
                                || what == WhatDataRead.Search ? "<=" : "<") + ilastwherekudkey +
                                " or " + ck_oddr2 + "<" + ck1 + " or " +ck_oddr2  + " is null)",
                                TypeofFilter.PageFilter);

                        }
                    }
                    ckwhere = CreateSelectCommand(what, tbl, this.asce);
                    break;
            }/*end of switch*/
            return ckwhere;
        }
        /// <summary>
        /// Loads page nstrana of the paging table in the given sort order and recomputes maxPage
        /// from the row count under the filters without the page filter. For example, 100 rows at 25 per page give 4
        /// pages. A requested page past the end is clamped to the last page.
        /// </summary>
        public void GetPage(int nstrana, SortOrder sortorder)
        {
            
            // Removes every registered DataTable from the DataSet before the list is refilled.
            ClearDataSet(true, false);
            PVDBTable tbl = GetInfoTable(AliasPagingTable);
            actualPage = nstrana;
            string ck1;
            // Counted before the query, which needs the count to size the last page.
            countrowspage = (GetCountRows (false,tbl));
            AliasActual = tbl.Alias;
            maxPage = (int)Math.Ceiling((double)countrowspage / RowsOnPage);
            if (actualPage > MaxPage)
            {
                actualPage = MaxPage; /*ak v miste 100 ct zaznamu na pge 25 ct zaznamu je 4str- maxpage dá poslední a data se načítají posle posledního záznamu*/
            }
            ck1 = CreateSelectCommand(WhatDataRead.Page,
                tbl, sortorder == SortOrder.Ascending);
            // The dmy date format is set in the same batch, so SQL Server reads date literals in
            // the filters as day-month-year.
            tbl.FillTable("set dateformat dmy" + Environment.NewLine + ck1);/*Aby se nenačítala vždy celá informace a rychle fungovalo i ve VPN*/
            // The key of the list's current row becomes IKeyforMainTable.
            SetKeyforPagingRow();
        }

        #endregion


        #region ** WhatDataRead TypeofTablePaging.Strankovani
        /// <summary>
        /// Turns a list request into a page number. First is page 1, Last is MaxPage, Prior and
        /// Next step one page within 1 and MaxPage, and Search computes the page holding the
        /// searched value; other requests read nothing. The direction comes from the first sort
        /// column.
        /// </summary>
        private WhatDataRead GetDataPageStrankovani(WhatDataRead what)
        {
            /*pouzivat pouze pokud,  TypeofTablePaging=Strankovani*/
            SortOrder sr = (this.Order.GetFirstColumnOrder ? SortOrder.Ascending : SortOrder.Descending);
            switch (what)
            {
                case WhatDataRead.First:
                    GetPage(1, sr);
                    break;
                case WhatDataRead.Last:
                    GetPage(MaxPage, sr);
                    break;
                case WhatDataRead.Prior:
                    // Nothing happens on page 1; the pre-decrement stores the new page before
                    // GetPage sets it again.
                    if (ActualPage > 1)
                        GetPage(--actualPage, sr);
                    break;
                case WhatDataRead.Next:
                    if (ActualPage < MaxPage)
                        GetPage(++actualPage, sr);
                    break;
                case WhatDataRead.Search:
                    // The page holding the first row at or after the searched value (and key).
                    PVDBTable tbl = GetInfoTable(AliasPagingTable);
                    PVDBColumn col = tbl.Columns.GetColumn(this.Order.GetFirstColumnName);
                    string cwhere = this.filter.GetFilterWHEREWithoutPageFilter();
                    // Counts the rows sorting before the searched value: nulls, smaller values
                    // and, when a key is given, equal values with a smaller key. For example, 45
                    // such rows at 20 per page give 45 / 20 + 1 = page 3.
                    string cpred = "(" + col.SqlExpression + " is null or " + col.SqlExpression + "<@hodnota" +
                        (ikeysaveod > 0 ? " or " + col.SqlExpression + "=@hodnota and " + tbl.KeyName + "<@klic" : "") + ")";
                    System.Data.SqlClient.SqlCommand cmd = Manager.SqlCommand("Select count(*) from " + tbl.TableName + " " + tbl.Joins.GetJoins() + " " +
                        (cwhere == "" ? " where " : cwhere + " and ") + cpred);
                    // The value and the key go in as parameters, not into the SQL text.
                    cmd.Parameters.AddWithValue("@hodnota", osearchobject);
                    cmd.Parameters.AddWithValue("@klic", ikeysaveod);
                    int npred = (int)Manager.ExecuteScalar(cmd);
                    // The tie-break key applies to this one search only.
                    ikeysaveod = ikeysavedo = -1;
                    GetPage(npred / RowsOnPage + 1, sr);
                    break;
            }
            return what;
        }
        #endregion

        #region** WhatDataRead pro funkce not TypeofTablePaging= Strankovani
        /// <summary>
        /// Page requests act only for TypeofTablePaging.Paging; for any other paging type nothing
        /// is read and the request comes back unchanged.
        /// </summary>
        public WhatDataRead GetDataPage(WhatDataRead what)
        {
            if (this.TypeofTablePaging == TypeofTablePaging.Paging)
            {
                return GetDataPageStrankovani(what);
            }
            else
            {
                return what;
            }
        }
        #endregion

        #region ** navigace = first,last...
        /// <summary>
        /// Routes by the current table: the main record saves or asks first and then seeks in the
        /// database, the list loads a page, and a child table moves within its loaded rows.
        /// </summary>
        public void FirstRow()
        {
            if (this.IsMainActual)
            {
                if (SaveRowQuestion())
                {
                    GetDataRow(WhatDataRead.First);
                }
            }
            else if (IsPageActual)
            {
                GetDataPage(WhatDataRead.First);
            }
            else
                Move(WhatDataRead.First, !(this.IsMainActual));
        }
        public void LastRow()
        {
            if (IsPageActual)
            {
                GetDataPage(WhatDataRead.Last);
            }
            else if (this.IsMainActual)
            {
                if (SaveRowQuestion())
                {
                    GetDataRow(WhatDataRead.Last);
                }
            }
            else
                Move(WhatDataRead.Last, !(IsMainActual));
        }
        /// <summary>
        /// Returns the adjusted direction. None comes back when the save question was declined and
        /// also when the list is current.
        /// </summary>
        public WhatDataRead PriorRow()
        {
            if (IsPageActual)
            {
                PVDBTable tbl = GetInfoTable (AliasActual);
                return WhatDataRead.None;
            }
            else if (IsMainActual)
            {
                if (SaveRowQuestion())
                {
                    return GetDataRow(WhatDataRead.Prior);
                }
                else
                    return WhatDataRead.None;
            }
            else
                return Move(WhatDataRead.Prior, true);

        }
        public WhatDataRead NextRow()
        {
            if (IsPageActual)
            {
                PVDBTable tbl = GetInfoTable(AliasActual);
                return WhatDataRead.None;
            }
            else if (IsMainActual)
            {
                if (SaveRowQuestion())
                {
                    return GetDataRow(WhatDataRead.Next);
                }
                else
                    return WhatDataRead.None;
            }
            else
                return Move(WhatDataRead.Next, !(IsMainActual));
        }
        /// <summary>
        /// Page steps work only while the list is current and paging is active; otherwise the
        /// result is None.
        /// </summary>
        public WhatDataRead NextPage()
        {
            if (IsPageActual && this.IsPagingActive)
            {
                return GetDataPage(WhatDataRead.Next);
            }
            return WhatDataRead.None;
        }
        public WhatDataRead PriorPage()
        {
            if (IsPageActual && this.IsPagingActive)
            {
                return GetDataPage(WhatDataRead.Prior);
            }
            return WhatDataRead.None;
        }
        /// <summary>
        /// Adds a full-text condition built against the list's columns and reloads from the first
        /// page.
        /// </summary>
        public void AddFullTextFilter(string cfilter, string cfiltertext, TypeofFilter tof)
        {

            Filter.AddFullText(cfilter, cfiltertext, tof, GetInfoTable (AliasPagingTable).Columns);
            GetDataPage(WhatDataRead.First);
        }

        /// <summary>
        /// Shows the paging list again from its first page under the filters as they now stand;
        /// DeleteUserCondition drops the user's conditions first.
        /// </summary>
        public void FilterRows(TypeofFind tof)
        {
            PVDBTable infotable = GetInfoTable(AliasActual);
            if (tof == TypeofFind.DeleteUserCondition)
            {
                Filter.RemoveFilter(TypeofFilter.UserFilter);
            }
            GetDataPage(WhatDataRead.First);
        }



        #region ** nakonec firstrow priorrow nextrow lastrow odstraneny tam vstupuje
        /// <summary>
        /// Like NextPage, it acts only while the list is current and paging is active.
        /// </summary>
        public WhatDataRead FirstPage()
        {
            if (IsPageActual && this.IsPagingActive)
            {
                return GetDataPage(WhatDataRead.First);
            }
            return WhatDataRead.None;
        }
        public WhatDataRead LastPage()
        {
            if (IsPageActual && this.IsPagingActive)
            {
                return GetDataPage(WhatDataRead.Last);
            }
            return WhatDataRead.None;
        }


        /// <summary>
        /// The list's current row is the record a form opens: its key becomes IKeyforMainTable,
        /// 0 when the list has no current row.
        /// </summary>
        private void SetKeyforPagingRow()
        {
            PVDBTable tbl = GetInfoTable(AliasPagingTable);
            ikeyformaintable = (tbl.ActualDataRow == null ? 0 : (int)tbl.ActualDataRow[tbl.KeyName]);
        }
        /// <summary>
        /// Moves among the rows already loaded in AliasActual's table, skipping deleted ones,
        /// between Disable_PositionChanged and Enable_PositionChanged. Exit handling runs before
        /// the move and enter handling after it. Returns the adjusted direction, or None when there
        /// is no row to move to.
        /// </summary>
        public WhatDataRead Move(WhatDataRead what, bool moveinchild)
        {
            if (what == WhatDataRead.None)
            {
                return what;
            }
            PVDBTable infotable = GetInfoTable(AliasActual);
            if (infotable == null)
            {
                return WhatDataRead.None;
            }
            infotable.Disable_PositionChanged();
            if (infotable.DataTable.Rows.Count > 0)
            {
                if (moveinchild)
                {
                    ExitRowChild();
                }
                else
                {
                    ExitRow();
                }

            }
            int pos3 = -1;
            int pos2 = infotable.Position;

            switch (what)
            {
                case WhatDataRead.First:
                    pos3 = SkipToNotDeletedandDetached(WhatDataRead.First);
                    break;
                case WhatDataRead.Last:
                    pos3 = SkipToNotDeletedandDetached(WhatDataRead.Last);
                    break;
                case WhatDataRead.Next:
                    pos3 = SkipToNotDeletedandDetached(WhatDataRead.Next);
                    break;
                case WhatDataRead.Prior:
                    pos3 = SkipToNotDeletedandDetached(WhatDataRead.Prior);
                    break;
            }
            //Pokud vraci -1 zpusobi v odeslani dat na form- a pri prechodu mezi recordy se posle delete atd.
            if (pos3 > -1)
            {
                infotable.Setposition(pos3);
                if (IsPageActual)
                {
                    // On the list, moving also changes which record a form would open.
                    SetKeyforPagingRow();
                }
                int nm = infotable.DataTable.Rows.Count;
                // Reports an edge position. In a table of 5 rows, a move landing on index 4
                // returns Last and one landing on index 0 returns First; the count includes
                // deleted rows.
                if (what == WhatDataRead.Next && pos3 == pos2)
                {
                    what = WhatDataRead.Last;
                }
                else if (what == WhatDataRead.Prior && pos3 == pos2)
                {
                    what = WhatDataRead.First;
                }

                else if (pos3 == 0)
                {
                    what = WhatDataRead.First; /*Pokud je v prvim zaznamu tak suppress pripadne EOF*/
                }
                else if (pos3 == nm - 1)
                {
                    what = WhatDataRead.Last;
                }
                if (OnChangeRow != null)
                {

                    OnChangeRow(this, what, AliasActual);

                }
            }
            else
            {
                what = WhatDataRead.None;
            }

            if (what != WhatDataRead.None && infotable.DataTable.Rows.Count>0)
            {
                if (moveinchild)
                {
                    EnterRowChild();
                }
                else
                {
                    // The main branch raises OnEnterRow itself instead of calling EnterRow, so a
                    // move takes no lock.
                    if (OnEnterRow != null)
                    {
                        PVDBRowNoActionArgs pos = CreateNoActionArgs();
                        if (pos.DataRow != null)
                        {
                            OnEnterRow(this, pos);
                        }
                    }
                }

            }
            infotable.Enable_PositionChanged();
            return what;
        }

        /// <summary>
        /// Reloads the current list page or the main record from the database. GetDataRow(Current)
        /// does not save before it clears the tables.
        /// </summary>
        public bool RestoreRow()
        {
            if (IsPageActual)
            {
                GetDataPage(WhatDataRead.Current);
                return true;
            }
            else if (IsMainActual)
            {
                GetDataRow(WhatDataRead.Current);
                if (EditAble)
                {
                    UnlockTable();
                }
                return true;
            }
            return true;
        }
        #endregion


        #region Report Manager
        public void ReportRows()
        {
        }
        public void ReportRow()
        {
        }

        #endregion
        #region ** search and restore position
        /*Pokud nic nevraci - pouze dohledává p¨uvodní záznamy*/
        public void SetSearch(object osearch)
        {
            // The value bound as @hodnota by the next search page computation.
            osearchobject = osearch;
        }
        public void SaveGrid()
        {
        }
        public bool LoadGrid()
        {
            return true;
        }
        /// <summary>
        /// Converts the text to the type of the list's first sort column and jumps to the page
        /// holding it, parsing with the current thread culture. A failed date parse yields
        /// DateTime.MinValue and a failed int or decimal parse yields 0, so zero is accepted only
        /// when typed as 0: abc and 00 in a numeric column both show PROBLEMNUMERIC. Returns false
        /// without a list, a sort column or a matching column type.
        /// </summary>
        public bool Search(string search)
        {
            PVDBTable tbl;
            tbl = this.GetInfoTable(this.AliasPagingTable);
            if (tbl == null)
            {
                return false;
            }
            string cordername = this.GetOrderFirstColumnColumnName();
            if (cordername == "")
            {
                return false;
            }
            bool lt = false;
            PVDBColumn col = tbl.Columns.GetColumn(cordername);

            if (col==null)
            {
                return false;
            }
            if (col.IsDateTime)
            {
                DateTime dt;
                DateTime.TryParse(search, out dt);
                if (dt == DateTime.MinValue)
                {
                    Zprava("PROBLEMDATETIME");
                    return false;
                }
                this.SetSearch(dt);
                lt = true;
            }
            if (col.IsNumeric)
            {
                int i;
                int.TryParse(search, out i);
                if (i == 0 && search != "0")
                {
                    Zprava("PROBLEMNUMERIC");
                    return false;
                }
                this.SetSearch(i);
                lt = true;
            }
            if (col.IsMoney)
            {
                decimal i;
                decimal.TryParse(search, out i);
                if (i == 0 && search != "0")
                {
                    Zprava("PROBLEMMONEY");
                    return false;
                }
                this.SetSearch(i);
                lt = true;
            }
            if (col.IsString)
            {
                this.SetSearch(search);
                lt = true;
            }
            if (lt)
            {
                GetDataPage(WhatDataRead.Search);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Empty string when no sort order is set.
        /// </summary>
        public string GetOrderFirstColumnColumnName()
        {
            PVDBSort sort= Order.GetFirstColumn();
            if (sort == null)
            {
                return "";
            }
            return sort.ColumnName; 
        }
        public void Search(string cordername, object osearch)
        {
            Search(cordername, osearch, true);
        }
        /// <summary>
        /// Stores the value and sorts the list ascending by cordername with the key as tie-breaker,
        /// without reading a page.
        /// </summary>
        public void PrepareSearch(string cordername, object osearch)
        {
            this.osearchobject = osearch;
            PVDBTable tbl = GetInfoTable(AliasPagingTable);
            Order.SetOrder(cordername, tbl.KeyName, true);
        }
        /// <summary>
        /// With lgetdatapageihned false, reading the page is left to the caller.
        /// </summary>
        public void Search(string cordername, object osearch, bool lgetdatapageihned)
        {
            this.osearchobject = osearch;
            PVDBTable tbl = GetInfoTable(AliasPagingTable);
            Order.SetOrder(cordername, tbl.KeyName, true);
            if (lgetdatapageihned)
            {
                GetDataPage(WhatDataRead.Search);
            }
        }
        /// <summary>
        /// Also passes ikey as tie-breaker, so the page read is the one holding that exact row
        /// among the rows with an equal sort value.
        /// </summary>
        public void Search(string cordername, object osearch, int ikey)
        {
            this.osearchobject = osearch;
            PVDBTable tbl = GetInfoTable(AliasPagingTable);
            Order.SetOrder(cordername, tbl.KeyName, true);
            ikeysaveod = ikey; ikeysavedo = ikey;
            GetDataPage(WhatDataRead.Search);
        }
        /// <summary>
        /// Caption of the list's first sort column, or an empty string when no sort is set or the
        /// column is not among the list's columns.
        /// </summary>
        public string GetOrderFirstColumnCaption()
        {
            PVDBSort s=Order.GetFirstColumn();
            if (s == null)
            {
                return "";
            }
            PVDBTable tbl = GetInfoTable(AliasPagingTable);
            PVDBColumn column = tbl.Columns.GetColumn(s.ColumnName);
            if (column == null)
            {
                return "";
            }
            return column.ColumnCaptionOrName;
        }
        #endregion
        #region**
        /*Filluje informace na nestandardní zobrazení z cizích polí*/
        public void FillInfotoDataTable(string alias, DataTable datatable)
        {

            // Delegates to the descriptor of alias; an unknown alias does nothing.
            PVDBTable tbl = GetInfoTable(alias);
            if (tbl != null)
            {
                tbl.FillInfotoDataTable(datatable);
            }

        }

        #endregion
        #endregion

        #region Internal PVDBTable functions
        /// <summary>
        /// Returns the index of the first live row in the given direction from the table's
        /// position, or -1 when there is none, when the alias is empty or for other directions. A
        /// deleted DataRow stays in Rows until AcceptChanges, which is why deleted rows are
        /// skipped. With position 2, row 3 deleted and row 4 live, Next gives 4.
        /// </summary>
        public int SkipToNotDeletedandDetached(WhatDataRead what)
        {
            if (AliasActual == "")
            {
                return -1;
            }
            PVDBTable tbl = GetInfoTable(AliasActual);
            DataTable dt = DataSet.Tables[AliasActual];
            int i;
            int npos = -1;
            switch (what)
            {
                case WhatDataRead.Next:
                    for (i = tbl.Position + 1; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i].RowState != DataRowState.Deleted && dt.Rows[i].RowState != DataRowState.Detached)
                        {
                            npos = i;
                            break;
                        }
                    }
                    break;
                case WhatDataRead.First:
                    for (i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i].RowState != DataRowState.Deleted && dt.Rows[i].RowState != DataRowState.Detached)
                        {
                            npos = i;
                            break;
                        }
                    }
                    break;
                case WhatDataRead.Prior:
                    for (i = tbl.Position - 1; i >= 0; i--)
                    {
                        if (dt.Rows[i].RowState != DataRowState.Deleted && dt.Rows[i].RowState != DataRowState.Detached)
                        {
                            npos = i;
                            break;
                        }
                    }
                    break;
                case WhatDataRead.Last:
                    for (i = dt.Rows.Count - 1; i >= 0; i--)
                    {
                        if (dt.Rows[i].RowState != DataRowState.Deleted && dt.Rows[i].RowState != DataRowState.Detached)
                        {
                            npos = i;
                            break;
                        }
                    }
                    break;
            }
            return npos;
        }
        public void SetRelations()
        {
        }
        /// <summary>
        /// Counts rows whose key is null or not above 0 into npocet, and deleted rows into
        /// npocetdeleted instead; returns npocet. index is the ordinal of the key column.
        /// </summary>
        private int CountZaporneOrDeleted(int index, DataTable dt, out int npocet, out int npocetdeleted)
        {
            npocet = 0;
            npocetdeleted = 0;
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                if (dt.Rows[j].RowState == DataRowState.Deleted)
                {
                    npocetdeleted++;
                    continue;
                }
                else
                    if (dt.Rows[j].RowState == DataRowState.Detached)
                    {
                        continue;
                    }
                if (dt.Rows[j][index] == DBNull.Value || int.Parse(dt.Rows[j][index].ToString()) <= 0)
                {
                    npocet++;
                }

            }
            return npocet;
        }
        /// <summary>
        /// Replaces temporary keys with keys from the Manager before a save. When rows with null or
        /// non-positive keys exist, that many keys are requested in one call and handed out upwards
        /// from the returned value; for the main table that value becomes IKeyforMainTable. With
        /// keys -1 and -2 and 100 returned, children with foreign key -1 and their parent get 100,
        /// then children of -2 and their parent get 101.
        /// </summary>
        private void Normalize(PVDBTable tbl)
        {
            DataTable dt, dt2;
            int nkey = 0;
            dt = (DataSet.Tables[tbl.Alias]);
            int j, k, m, i2;
            int i1 = dt.Columns[tbl.KeyName].Ordinal;
            int nc; int nd;
            CountZaporneOrDeleted(i1, dt, out nc, out nd);
            if ((nc > 0) || (nd > 0))
            {
                if (nc > 0)
                {
                    nkey = Manager.GetKeysForTableName(tbl.TableName, nc);
                    if (tbl.TableType == PVDBTableType.Main)
                    {
                        IKeyforMainTable = nkey;
                    }
                }
                for (j = 0; j < dt.Rows.Count; j++)
                {
                    DataRowState t = dt.Rows[j].RowState;
                    i2 = -1;
                    if ((t != DataRowState.Deleted) && (dt.Rows[j][i1] != DBNull.Value))
                    {
                        i2 = (int)dt.Rows[j][i1];
                    }
                    // Child rows pointing at this row are relinked before the row takes nkey, so
                    // both end up with the same value; relinked children become Added, so they are
                    // inserted along with the new parent.
                    if (i2 < 0 || t == DataRowState.Deleted)
                    {
                        for (m = 0; m < this.infotables.Count; m++)
                        {
                            if ((this.infotables[m].AliasMatka == tbl.Alias) && (this.infotables[m].TableType == PVDBTableType.Children))
                            {
                                dt2 = DataSet.Tables[this.infotables[m].Alias];
                                int o2 = dt2.Columns[this.infotables[m].ForeignKeyMatka].Ordinal;
                                for (k = 0; k < dt2.Rows.Count; k++)
                                {
                                    if (dt2.Rows[k].RowState == DataRowState.Deleted)
                                    {
                                        dt2.Rows[k].Delete();
                                    }
                                    else if ((int)dt2.Rows[k][o2] == i2)
                                    {
                                        if (dt2.Rows[k].RowState != DataRowState.Added)
                                        {
                                            dt2.Rows[k].SetAdded();
                                        }
                                        dt2.Rows[k][o2] = nkey;
                                    }
                                }
                                continue;
                            }
                        }
                    }
                    // The row is marked Added, unless it already is, and receives the next key.
                    if ((i2 < 0) && (dt.Rows[j].RowState != DataRowState.Deleted))
                    {
                        if (dt.Rows[j].RowState != DataRowState.Added)
                        {
                            dt.Rows[j].SetAdded();
                        }
                        //spojovací tabulky nemají vyplněná primarní pole nutné pro rozlišení editovaných záznamů
                        if (!((tbl.TableType != PVDBTableType.Children) &&
                            (tbl.TableType != PVDBTableType.Foreign)) ||
                            (tbl.TableType == PVDBTableType.Main))
                        {
                            dt.Rows[j][i1] = nkey++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns one less than the smallest key among live rows and never more than -1, so
        /// temporary keys stay negative and unique within the table. Keys 5, -1 and -3 give -4, and
        /// positive keys only give -1.
        /// </summary>
        public int GetNewFreeKey(string calias)
        {
            int i;
            int odpk = 0;
            int i2;
            PVDBTable tbl = GetInfoTable(calias);
            DataTable dt = tbl.DataTable;
            string kkey = tbl.KeyName;
            int i1 = dt.Columns[tbl.KeyName].Ordinal;
            for (i = 0; i < dt.Rows.Count; i++)
            {
                if ((dt.Rows[i].RowState == DataRowState.Detached)
                    || (dt.Rows[i].RowState == DataRowState.Deleted))
                {
                    continue;
                }
                i2 = (int)dt.Rows[i][i1];
                if (i2 < odpk)
                {
                    odpk = i2;
                }
            }
            odpk--;
            return odpk;
        }

        /// <summary>
        /// Text dump of each descriptor's names, keys and type, meant for the log.
        /// </summary>
        public string DebugInfo_tables()
        {
            StringBuilder s = new StringBuilder(5000);
            s.AppendLine("Výpis obsahu tables " + InfoTables.Count.ToString());
            PVDBTable tbl;
            for (int i = 0; i < InfoTables.Count; i++)
            {
                tbl = InfoTables[i];
                s.AppendLine(tbl.Alias + " TableName: " + tbl.TableName + " KeyName " + tbl.KeyName + " TableType: " + tbl.TableType.ToString());
                s.AppendLine(" AliasMatka=" + tbl.AliasMatka + " TableMatka: " + tbl.TableMatka);
                s.AppendLine(" ForeignKey: " + tbl.ForeignKey + " ForeignKeyMatka: " + tbl.ForeignKeyMatka.ToString ());
                s.AppendLine("------");
            }
            return s.ToString();
        }
        /// <summary>
        /// Lists every changed row per table with the first three letters of its state, such as R3:
        /// Mod; for a Modified row. It calls AnythingforWrite first, which can mark the main row
        /// Modified.
        /// </summary>
        public string DebugRowState()
        {
            StringBuilder s = new StringBuilder(35000);
            AnythingforWrite();
            s.AppendLine("Výpis obsahu tables - rowstate" + InfoTables.Count.ToString());
            PVDBTable tbl;
           
            for (int i = 0; i < InfoTables.Count; i++)
            {
                tbl = InfoTables[i];
                s.AppendLine("Tabulka " + tbl.Alias);
                s.AppendLine("Aktuální pozice " + tbl.Position.ToString () + " poslední " + tbl.Getposition ().ToString ());
                DataTable dt = DataSet.Tables[tbl.Alias];
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    if (dt.Rows[j].RowState == DataRowState.Unchanged)
                    {
                        continue;
                    }
                    s.AppendFormat("R{0}: {1};", j, dt.Rows[j].RowState.ToString().Substring(0,3));
                }
                s.AppendLine("");
            }
            return s.ToString();
        }
        #endregion
        #region ** ClearDataSet
        /// <summary>
        /// With ltable true, removes each registered DataTable from the DataSet, the last
        /// registered first; aliases that are not in the DataSet are skipped.
        /// </summary>
        public void ClearDataSet(bool ltable, bool lrelation)
        {
            if (ltable)
            {
                int i;
                for (i = infotables.Count - 1; i >= 0; i--)
                {
                    int o = dataset.Tables.IndexOf(infotables[i].Alias);
                    if (o > -1)
                    {
                        DataSet.Tables.Remove(infotables[i].Alias);
                    }
                }
            }
        }
        #endregion
        #region**
        /// <summary>
        /// True only for a registered table whose position points at an existing row that is
        /// neither deleted nor detached; an unknown alias is also logged.
        /// </summary>
        protected bool IsOnRow(string calias)
        {
            PVDBTable infotable = GetInfoTable(calias);
            if (infotable==null)
            {
                this.WriteError("IsOnRow - nenalezena tabulka");
                return false;
            }
            int pos = infotable.Position;
            if (infotable.DataTable == null)
            {
                return false;
            }
            if (infotable.DataTable.Rows.Count <= pos ||pos<0 )
            {
                return false;
            }
            DataRow dr = infotable.DataTable.Rows[pos];
            if (dr.RowState == DataRowState.Deleted || dr.RowState == DataRowState.Detached)
                return false;
            return true;
        }
        #endregion

        #region Events This
        public event PVDBManagerErrorHandler OnErrorPrimarykey;
        public event PVDBManagerErrorHandler OnErrorRuleField;
        /// <summary>
        /// Forwarded to this instance's OnErrorRuleField when that has handlers. Otherwise, for an
        /// error naming a table and a field, a message is added to LongZprava, with the column
        /// caption when the table is registered and the raw names when it is not, and the error is
        /// marked handled.
        /// </summary>
        public void ErrorRuleField(object sender, PVDBManagerErrorArgs managererror)
        {
            if (OnErrorRuleField!=null)
            {
                OnErrorRuleField(sender, managererror);
            }
            else
            {
                if (managererror.TableName != "" && managererror.Field != "")
                {
                    PVDBTable tbl = GetInfoTablebySQLTableName(managererror.TableName);
                    if (tbl == null)
                    {
                        LongZprava.AddMessage("Tabulka: " + managererror.TableName + " field: " + managererror.Field);
                        managererror.Zpracovano = true;
                    }
                    else
                    {
                        LongZprava.AddMessage("Není vyplněno správně políčko " + tbl.Columns[managererror.Field].ColumnCaptionOrName + ".");
                        managererror.Zpracovano = true;
                    }
                }
            }

        }
        /// <summary>
        /// Forwarded to OnErrorPrimarykey when that has handlers. Otherwise an error that is not
        /// yet handled and carries a table name and info text adds a message with that info to
        /// LongZprava and is marked handled.
        /// </summary>
        public void ErrorPrimaryKey(object sender, PVDBManagerErrorArgs managererror)
        {
            if (OnErrorPrimarykey != null)
            {
               OnErrorPrimarykey(sender, managererror);
            }
            else
            {
                if (!managererror.Zpracovano && managererror.TableName != "" && managererror.Info != "")
                {
                    PVDBTable tbl = GetInfoTablebySQLTableName(managererror.TableName);
                    LongZprava.AddMessage("Problém s indexem " + managererror.Info + ".");
                    managererror.Zpracovano = true;
                }
            }

        }

        #endregion
        #region ** SQL Commands and manipulation
        public int GetCountRows(PVDBTable tbl)
        {
            return GetCountRows(false, tbl);
        }
        /// <summary>
        /// Row count of tbl with its joins, under all filters except the page filter, or under the
        /// system filter alone when lonlysystemfilter is true; -1 when the query returns nothing.
        /// </summary>
        public int GetCountRows(bool lonlysystemfilter, PVDBTable tbl)
        {
            string ck_where="";
            if (!lonlysystemfilter)
            {
                ck_where = this.filter.GetFilterWHEREWithoutPageFilter();
            }
            else
            {
                ck_where = this.filter.GetFilterWHERE(TypeofFilter.SystemFilter);
            }
            object odpcount = Manager.ExecuteScalar("Select count(*) from " + tbl.TableName + " " + tbl.Joins.GetJoins()+ " " + ck_where);
            if (odpcount == null)
            {
                return -1;
            }
            return (int)odpcount;
        }
        public void Debug_Paging(string kdy, WhatDataRead what, bool lasce)
        {
        }
        /// <summary>
        /// Query for printing the list under all filters except the page filter, in the current
        /// sort order; an empty cfields takes the descriptor's fields. Returns an empty string and
        /// logs when no list is registered.
        /// </summary>
        public string CreateSelectCommandforReportRows(string cfields)
        {
            if (AliasPagingTable == "")
            {
                this.WriteException("Není definován this.AliasPagingTable");
                return "";
            }
            PVDBTable tbl = GetInfoTable(AliasPagingTable);
            if (tbl == null)
            {
                this.WriteException("Není definován InfoTable");
                return "";
            }
            if(cfields=="")
            {
                cfields = tbl.Fields;
            }
            return "Select " + cfields + " from " + tbl.TableName + " " + this.filter.GetFilterWHEREWithoutPageFilter() + " " +
                this.CreateOrderBySQL(tbl, true) + "   ";
        }
        /// <summary>
        /// Query for the current main record by IKeyforMainTable; an empty string with a log entry
        /// when no main table is registered.
        /// </summary>
        public string CreateSelectCommandforReportRow()
        {
            if (AliasMainTable == "")
            {
                this.WriteException("Není definován this.AliasMainTable");
                return "";
            }
            PVDBTable tbl= GetInfoTable(AliasMainTable);
            if (tbl == null)
            {
                this.WriteException("Není definován InfoTable");
                return "";
            }

            return "Select " + tbl.Fields + " from " + tbl.TableName + " where " + tbl.KeyName + "=" + IKeyforMainTable + " ";
        }
        /// <summary>
        /// Vyjmuje informace co jsou v aktuální editaci do datasetu- s orginálními názvy tabulek
        /// </summary>
        /// <param name="datasetout"></param>
        public void CreateSelectCommandforReportRow(DataSet datasetout)
        {
            if (AliasMainTable == "")
            {
                this.WriteException("Není definován this.AliasMainTable");
                return;
            }
            PVDBTable tbl = GetInfoTable(AliasMainTable);
            if (tbl == null)
            {
                this.WriteException("Není definován InfoTable");
                return;
            }
            for (int i = 0; i < InfoTables.Count; i++)
            {
              if( InfoTables[i].TableType == PVDBTableType.Main || 
                InfoTables [i].TableType == PVDBTableType.Children ||
                InfoTables [i].TableType == PVDBTableType.Foreign )
              {
                // A copy is added because a DataTable can belong to only one DataSet; it carries
                // the table's name and current rows into datasetout.
                DataTable dt= InfoTables[i].DataTable.Copy ();

                datasetout.Tables.Add(dt);
              }
            }
        }
        /// <summary>
        /// Builds the SELECT for one read of tbl; lasce is relative to Asce, which flips it when
        /// false. On the list, the select covers the list fields, the key unless already included,
        /// and a TOP of RowsOnPage while paging is active. Elsewhere it is TOP 1 of the key plus
        /// the first sort column, so ExecuteScalar returns the key.
        /// </summary>
        public string CreateSelectCommand(WhatDataRead what, PVDBTable tbl, bool lasce)
        {
            string ck_result = "";
            string ck_where = "";
            string ck_dr = "";
            string ck_col = "";
            bool lisasce = this.Asce;
            if (!lisasce)
            {
                lasce = !(lasce);
            }
            string ck_colname = this.Order[0].ColumnName;
            string sqlexpression = ck_colname;
            if (ck_colname != "")
            {
                PVDBColumn pvdbcol = tbl.Columns.GetColumn(ck_colname);
                if (pvdbcol != null)
                {
                    sqlexpression = pvdbcol.SqlExpression;
                }
            }
            if (IsPageActual)
            {
                ck_where = "";
                
                ck_dr = (this.keyfieldinFields ? "" : tbl.KeyName + ",");
                ck_col = tbl.FieldsSQL ;
                ck_where = (this.ispagingactive ? " TOP " + this.rowsonpage.ToString() + " " : "");
            }
            else
            {
                ck_where = "";
                ck_where = " TOP 1 ";
                ck_col = "";
                ck_dr = tbl.KeyName;
                // The sort column is added only when it is not the key, aliased to its column name
                // when it is given by an SqlExpression.
                if (ck_dr.ToLower() != ck_colname.ToLower())
                ck_col ="," +  (ck_colname == sqlexpression ? ck_colname : sqlexpression + " as " + ck_colname);
            }

            switch (what)
            {
                // Reads page N by taking the first RowsOnPage*N rows, keeping the last RowsOnPage
                // of them by reversing the order, and then restoring the order. For example, page
                // 3 with 20 rows per page takes TOP 60 and keeps rows 41 to 60; a last page that is
                // not full keeps only the rows after the earlier pages.
                case WhatDataRead.Page:
                    // After this step lasce is true in the Page case, so the inner query uses the
                    // order with true, the middle one the order with false, and the outer wrapping
                    // below is always added.
                    if (!(lasce))
                    {
                        lasce = !lasce;
                    }
                    int npage = this.ActualPage;
                    ck_result = "Select TOP " + (RowsOnPage *
                        npage).ToString() + " " + ck_dr + " " + ck_col + " from " + tbl.TableName +
                        "  " + tbl.Joins.GetJoins() + " " +
                        this.filter.GetFilterWHERE() + " " + this.CreateOrderBySQL(tbl, lasce) + "  ";
                    // For 45 rows, 20 per page and page 3, the inner query takes TOP 60, which
                    // yields 45 rows, and this step keeps min(20, 45 - 40) = 5 of them in reversed
                    // order.
                    ck_result = "select top " + Math.Min(this.rowsonpage, countrowspage - RowsOnPage * (npage - 1)) + " * from (" + ck_result + ") as b "
                            + CreateOrderBySQL(tbl, !lasce);
                    if (lasce)
                    {
                        ck_result = "Select * from (" + ck_result + ") as x " + CreateOrderBySQL(tbl, lasce);
                    }
                    break;
                case WhatDataRead.Current:
                    ck_result = "Select " + ck_where + " " + ck_dr + " " + ck_col + " from " + tbl.TableName + "  " +
                        tbl.Joins.GetJoins() + " " +
                        this.filter.GetFilterWHERE() + " " + this.CreateOrderBySQL(tbl, lasce) + "  ";
                    break;
                case WhatDataRead.First:
                    this.filter.RemoveFilter(TypeofFilter.PageFilter);
                    ck_result = "Select " + ck_where + " " + ck_dr + " " + ck_col + " from " + tbl.TableName + "  " +
                        tbl.Joins.GetJoins() + " " +
                        this.filter.GetFilterWHEREWithoutPageFilter() + " " +
                        this.CreateOrderBySQL(tbl, lasce) + " ";
                    break;
                // Last reads in reversed order, so TOP picks the final rows; the wrapper restores
                // the normal order.
                case WhatDataRead.Last:
                    this.filter.RemoveFilter(TypeofFilter.PageFilter);
                    ck_result = "Select " + ck_where + " " + ck_dr + " " + ck_col + " from " + tbl.TableName + "  " +
                        tbl.Joins.GetJoins() + " " +
                        this.filter.GetFilterWHEREWithoutPageFilter() + " " +
                        this.CreateOrderBySQL(tbl, !lasce);
                    ck_result = "Select * from (" + ck_result + ") as x " + CreateOrderBySQL(tbl, lasce);
                    break;
                // Prior reads in reversed order from the page filter's boundary, so TOP takes the
                // rows just before it; the wrapper turns them back when lasce is true.
                case WhatDataRead.Prior:
                    ck_result = "Select " + ck_where + " " + ck_dr + " " + ck_col + " from " + tbl.TableName + "  " +
                        tbl.Joins.GetJoins() + " " +
                        this.filter.GetFilterWHERE() + " " + this.CreateOrderBySQL(tbl, !lasce);
                    if (lasce)
                    {
                        ck_result = "Select * from (" + ck_result + ") as x " + CreateOrderBySQL(tbl, lasce);
                    }
                    break;
                // Next reads forward from the boundary; only the reversed direction gets a wrapper
                // that restores the order.
                case WhatDataRead.Next:
                    ck_result = "Select " + ck_where + " " + ck_dr + " " + ck_col + " from " + tbl.TableName + "  " + tbl.Joins.GetJoins() + " " +
                        this.filter.GetFilterWHERE() + " " + this.CreateOrderBySQL(tbl, lasce);
                    if (!lasce)
                    {
                        ck_result = "Select * from (" + ck_result + ") as x " + CreateOrderBySQL(tbl, !lasce);
                    }
                    break;

            }

            return ck_result;
        }
        /// <summary>
        /// Adds a join to the descriptor of calias, which the counts and reads include through
        /// Joins.GetJoins; an unknown alias is ignored.
        /// </summary>
        public void AddJoin(string calias, string cjoin)
        {
            PVDBTable tbl = GetInfoTable(calias);
            if (tbl != null)
            {
                tbl.Joins.AddJoin(cjoin);
            }
        }
        public string CreateOrderBySQL(PVDBTable tbl, bool lasce)
        {
            return this.Order.GetOrderBySQLColumnNameWithKeyword(lasce);
        }
        /// <summary>
        /// Removes the page and report filters from Filter, where they stay removed, and returns a
        /// text with two counts: rows under the remaining filters and rows under the system filter
        /// alone.
        /// </summary>
        public string Sumace()
        {
            this.Filter.RemoveFilter(TypeofFilter.PageFilter);
            this.Filter.RemoveFilter(TypeofFilter.ReportFilter);
            string ck1 = this.Filter.GetFilterWHERE();
            PVDBTable tbl = GetInfoTable(AliasActual);
            int n = (int)this.Manager.ExecuteScalar("SELECT Count(*) from " + tbl.TableName + " " + ck1);
            ck1 = this.Filter.GetFilterWHERE(TypeofFilter.SystemFilter);
            int o = (int)this.Manager.ExecuteScalar("SELECT Count(*) from " + tbl.TableName + " " + ck1);
            return "Zobrazených řádků " + n.ToString() + " z " + o.ToString();
        }

        #endregion

        #region Zprava
        /// <summary>
        /// Handlers can replace the code in the arguments' Message with their own text.
        /// </summary>
        public event PVDBTranslateMessageHandler OnTranslateMessage;

        public void Zprava(string textik, bool silent)
        {
        }
        /// <summary>
        /// Shows a message through FormMessage.Zprava and returns the chosen button. The code
        /// passes through OnTranslateMessage first; a result that is still one of the known codes
        /// is then replaced by its built-in text, and any other text is shown as it is, so an
        /// unknown code appears verbatim.
        /// </summary>
        public LansaNor.Tools.DialogResult Zprava(string preklad)
        {
            PVDBTranslateMessageArgs translate = new PVDBTranslateMessageArgs(preklad);
            if (OnTranslateMessage != null)
            {
                OnTranslateMessage(this, translate);
            }
            switch (translate.Message)
            {
                case "DELETE":
                    translate.Message = "Řádek zrušen.";
                    break;
                case "DELETEFAIL":
                    translate.Message = "Řádek se nepodařilo zrušit-";
                    break;
                case "DELETEDENY":
                    translate.Message = "Nemáte právo zrušit řádek!";
                    break;
                case "DELETEQ":
                    translate.Message = "Chcete zrušit řádek?";
                    break;
                case "DUPLICATE":
                    translate.Message = "Řádek zduplikován.";
                    break;
                case "DUPLICATEQ":
                    translate.Message = "Chcete duplikovat řádek?";
                    break;
                case "EDITDENY":
                    translate.Message = "Nemáte povolenu editaci!";
                    break;
                case "INSERTDENY":
                    translate.Message = "Nemáte právo přidávat řádek!";
                    break;
                case "INSERTQ":
                    translate.Message = "Chcete přidat řádek?";
                    break;
                case "RESTOREQ":
                    translate.Message = "Chcete neuložit změny?";
                    break;
                case "OUTOFRANGE":
                    translate.Message = "Žádný řádek není aktuální.";
                    break;
                case "SAVE":
                    translate.Message = "Řádek uložen.";
                    break;
                case "SAVEFAIL":
                    translate.Message = "Řádek se nepodařilo uložit-";
                    break;
                case "SAVEQ":
                    translate.Message = "Chcete uložit řádek?";
                    break;
                case "TABLEISEMPTY":
                    translate.Message = "Tabulka je prázdná.";
                    break;
                case "NOACTIVEROW":
                    translate.Message = "Žádný řádek není dostupný.";
                    break;
                case "DELETEUSERFILTER":
                    translate.Message = "Ruším uživatelský filtr.";
                    break;
                case "PROBLEMDATETIME":
                    translate.Message = "Problém - špatně zadaný datum!";
                    break;
                case "PROBLEMNUMERIC":
                    translate.Message = "Problém - špatně zadané číslo!";
                    break;
                case "PROBLEMMONEY":
                    translate.Message = "Problém - špatně zadaná měna!";
                    break;
            }
            return FormMessage.Zprava(translate.Message);
        }
        public void SetMultiSelect(DataTable dtMulti)
        {
            MultiSelect = true;
        }
        #endregion
    }
}//namespace
