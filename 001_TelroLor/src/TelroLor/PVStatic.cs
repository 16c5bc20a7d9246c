/*
 * Declares the event delegates and enums shared across the TelroLor controls, and a static holder
 * for the database connection settings and the running application. Every delegate except
 * PVDBChangeRowHandler follows the sender-plus-arguments-object pattern. The connection properties
 * return fixed values on every read. Manager reads through the Aplikace field, so Aplikace has to
 * be assigned before anything asks for the manager.
 */
using System;

namespace TelroLor
{
    using SelvaZa;
    using System.Data.Common;
    using System.Data.SqlClient;

    public delegate void PVDBTranslateMessageHandler(object sender, PVDBTranslateMessageArgs tranmess);
    public delegate void PVDBAkceHandler(object sender, PVDBAkceArgs akce);
    public delegate void PVDBActionXmlHandler(object sender, PVDBActionXmlArgs action);
    public delegate void PVDBNoActionXmlHandler(object sender, PVDBNoActionXmlArgs noaction);
    public delegate void PVDBRowActionHandler(object sender, PVDBRowActionArgs action);
    public delegate void PVDBRowNoActionHandler(object sender, PVDBRowNoActionArgs noaction);
    public delegate void PVDBFormEditHandler(object sender, PVDBFormEditArgs formeditargs);
    public delegate void PVDBEditAbleHandler(object sender, PVDBEditAbleArgs editableargs);
    public delegate void PVDBManagerErrorHandler(object sender, PVDBManagerErrorArgs managererror);
    public delegate void PVDBColumnSortHandler(object sender, PVDBColumnSortArgs columnsort);
    public delegate void PVDBFormCiselnikHandler(object sender, PVDBFormCiselnikArgs formciselnikargs);

    /// <summary>
    /// Unlike the other delegates, this one passes the kind of row movement and the affected alias
    /// directly, with no arguments object.
    /// </summary>
    public delegate void PVDBChangeRowHandler(object sender, WhatDataRead what, string actualalias);

    public enum PVDBTableType { None=0, Main=1, Children=2, Foreign=3, Paging=4}
    public enum TypeofEDN { None = -1, Edit = 0, New = 1, Duplicate = 2, Preview =3 }
    /// <summary>
    /// Plain actions use 1 to 3, Auto variants add 10 and Tranzit variants add 20. For example,
    /// AutoEdit is 13 and TranzitEdit is 23. Delete and Edit are numbered 2 and 3, unlike the D/E
    /// order of the short codes.
    /// </summary>
    public enum TypeofArchive { None = 0, AddNew = 1, Delete = 2, Edit = 3, AutoAddNew = 11, AutoDelete = 12, AutoEdit = 13, TranzitAddNew=21, TranzitDelete=22, TranzitEdit=23 }
    public enum TypeofNormalize { None = 0, MaxValue = 1, MinValue = 2, SQLValue = 3, SQLVariable = 4, SQLVarString = 5 }

    // klasifkace sloupců
    public enum TypeofFilter { None = 0, SystemFilter = 1, PageFilter = 2, UserFilter = 3, ReportFilter = 4}                                
    /// <summary>
    /// These are the texts PVDBTools.GetTypeofFind parses. Its input has to equal these names
    /// exactly.
    /// </summary>
    public enum TypeofFind { None = 0, NewCond = 1, ConditionPlus = 2, ConditionMinus = 3, Filter = 4, DeleteUserCondition=5 }
    public enum TypeofGridPage { None = 0, Dynamic = 1, Always = 2 }
    public enum StyleofFullText { Freetext = 1, Like = 2, Contains = 3 }
    public enum TypeofTablePaging { None = 0, Dynamic =1, Always = 2, Paging =3 }
    public enum ArchivManager { Neurceno = 0, Firemni = 1, Moje = 2 }
    public enum WhatDataRead { None=0, Current=1, Prior=2, Next=3, Last=4, First=5, Search=6, ReSortAsce=7, ReSortDesc=8, 
        Restore = 9, ChangeColumns = 10, SearchandRestore = 11, Page=12 }
    
    // Podle ní se potom klasifikuje sloupec jak se nastavuje
    [Flags]
    public enum PriznakField { None = 0, Key = 1, Povinne = 2, Visible = 4, MustEditable = 8, AddInGrid = 16, Default=32 }

    // sort order
    public enum SortOrder { None = 0, Ascending = 1, Descending = 2 }

    // statické proměnné

    public static class PVStatic
    {
        /// <summary>
        /// Each connection property returns a constant, so no setting can be changed at run time
        /// through this class.
        /// </summary>
        static public string Database { get { return "KIN"; } }
        static public string Uzivatel { get { return "sa"; } }
        static public string Password { get { return "<password>"; } }
        static public string Server { get { return "dbserver.example\\SQLINSTANCE"; } }
        /// <summary>
        /// A public mutable field with no initializer. It stays null until some caller assigns it.
        /// </summary>
        static public PVKernel.PVApplication Aplikace;
        /// <summary>
        /// Dereferences Aplikace on each read, so reading Manager while Aplikace is null throws a
        /// NullReferenceException.
        /// </summary>
        static public PVDBManager Manager { get { return Aplikace.Manager; } }
    }
}
