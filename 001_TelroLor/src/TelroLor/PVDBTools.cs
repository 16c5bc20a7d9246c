/*
 * Converts between the TelroLor enums and the texts that stand for them, in both directions. Each
 * parser matches its input exactly and case-sensitively, as a C# string switch does. Unknown or
 * null input falls back to the None member. The SortOrder pair and the archive pair with the
 * short-code flag are inverses of each other. A value turned into text and parsed back gives the
 * same member. The long archive labels and the Czech sort labels are output texts. Only the sort
 * labels have a parser, through the lcesky flag.
 */
using TelroLor;
using TelroLor.Utility;
using System;
using System.Data.SqlClient;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace TelroLor
{
    // statické metody (PVDBTools)
    public class PVDBTools
    {
        /// <summary>
        /// Gives the Czech label for a sort order, and an empty string for None.
        /// GetSortOrder(string, true) reads these labels back.
        /// </summary>
        public static string GetSortOrder(TelroLor.SortOrder sortorder)
        {
            switch (sortorder)
            {
                case TelroLor.SortOrder.Ascending:
                    return "Vzestupně";
                case TelroLor.SortOrder.Descending:
                    return "Sestupně";
                default:
                    // An empty text parses back to None in either language, so None also survives
                    // the round trip.
                    return "";
            }
        }

        /// <summary>
        /// lcesky chooses the label set. True expects the Czech labels produced by the overload
        /// above. False expects the English enum names. For example, "Ascending" with lcesky true
        /// gives None, because only "Vzestupně" is accepted in that mode.
        /// </summary>
        public static SortOrder GetSortOrder(string sortorder, bool lcesky)
        {
            if (lcesky)
            {
                switch (sortorder)
                {
                    case "Vzestupně":
                        return SortOrder.Ascending;
                    case "Sestupně":
                        return SortOrder.Descending;
                    default:
                        return SortOrder.None;
                }
            }
            else
            {
                switch (sortorder)
                {
                    case "Ascending":
                        return SortOrder.Ascending;
                    case "Descending":
                        return SortOrder.Descending;
                    default:
                        return SortOrder.None;
                }
            }
        }

        // pro PVDBPanelGrid
        public static TypeofFilter GetTypeofFilter(string typeoffilter)
        {
            // Accepts the enum member names exactly as written. "pagefilter" in lower case is not
            // matched and gives None.
            switch (typeoffilter)
            {
                case "None":
                    return TypeofFilter.None;
                case "PageFilter":
                    return TypeofFilter.PageFilter;
                case "ReportFilter":
                    return TypeofFilter.ReportFilter;
                case "SystemFilter":
                    return TypeofFilter.SystemFilter;
                case "UserFilter":
                    return TypeofFilter.UserFilter;
                default:
                    return TypeofFilter.None;
            }
        }

        public static TypeofTablePaging GetTypeofTablePaging(string value)
        {
            // The explicit "None" case and the default give the same result, so any unlisted text
            // also means no paging.
            switch (value)
            {
                case "Paging":
                    return TypeofTablePaging.Paging;
                case "Always":
                    return TypeofTablePaging.Always;
                case "Dynamic":
                    return TypeofTablePaging.Dynamic;
                case "None":
                    return TypeofTablePaging.None;
                default:
                    return TypeofTablePaging.None;
            }
        }

        /// <summary>
        /// Unlike the other parsers, this switch has no case for the text "None". That text reaches
        /// None through the default.
        /// </summary>
        public static TypeofFind GetTypeofFind(string typeoffind)
        {
            switch (typeoffind)
            {
                case "ConditionMinus":
                    return TypeofFind.ConditionMinus;
                case "ConditionPlus":
                    return TypeofFind.ConditionPlus;
                case "DeleteUserCondition":
                    return TypeofFind.DeleteUserCondition;
                case "Filter":
                    return TypeofFind.Filter;
                case "NewCond":
                    return TypeofFind.NewCond;
                default:
                    return TypeofFind.None;
            }
        }

        // pro EDNForm
        /// <summary>TypeofArchiv ze stringu</summary>
        public static TypeofArchive GetTypeofArchive(string ctyparchiv)
        {
            // Decodes the archive codes. A single letter is a plain action, with X meaning no
            // archiving. An A prefix marks the Auto variants and a T prefix the Tranzit variants.
            // For example, "TE" gives TranzitEdit (23).
            switch (ctyparchiv)
            {
                case "X":
                    return TypeofArchive.None;
                case "N":
                    return TypeofArchive.AddNew;
                case "E":
                    return TypeofArchive.Edit;
                case "D":
                    return TypeofArchive.Delete;
                // The letter after the prefix follows the same N/E/D scheme as the single-letter
                // codes.
                case "AN":
                    return TypeofArchive.AutoAddNew;
                case "AE":
                    return TypeofArchive.AutoEdit;
                case "AD":
                    return TypeofArchive.AutoDelete;
                case "TN":
                    return TypeofArchive.TranzitAddNew;
                case "TE":
                    return TypeofArchive.TranzitEdit;
                case "TD":
                    return TypeofArchive.TranzitDelete;
                default:
                    return TypeofArchive.None;
            }
        }

        /// <summary>String pro TypeofArchiv</summary>
        public static string GetTypeofArchive(TypeofArchive toa, bool lshort)
        {
            // lshort true yields the code understood by GetTypeofArchive(string). lshort false
            // yields a Czech label, which no method here parses back.
            if (lshort)
            {
                switch (toa)
                {
                    case TypeofArchive.None:
                        return "X";
                    case TypeofArchive.AddNew:
                        return "N";
                    case TypeofArchive.Edit:
                        return "E";
                    case TypeofArchive.Delete:
                        return "D";
                    case TypeofArchive.AutoAddNew:
                        return "AN";
                    case TypeofArchive.AutoEdit:
                        return "AE";
                    case TypeofArchive.AutoDelete:
                        return "AD";
                    case TypeofArchive.TranzitAddNew:
                        return "TN";
                    case TypeofArchive.TranzitEdit:
                        return "TE";
                    case TypeofArchive.TranzitDelete:
                        return "TD";

                    // Every member has its own case, so this default is reached only by a numeric
                    // value outside the enum. It maps to the same code as None.
                    default:
                        return "X";
                }
            }
            else
            {
                switch (toa)
                {
                    case TypeofArchive.None:
                        return "Bez archivace";
                    case TypeofArchive.AddNew:
                        return "Nový";
                    case TypeofArchive.Edit:
                        return "Editace";
                    case TypeofArchive.Delete:
                        return "Zrušení";
                    case TypeofArchive.AutoAddNew:
                        return "Auto-Nový";
                    case TypeofArchive.AutoEdit:
                        return "Auto-Editace";
                    case TypeofArchive.AutoDelete:
                        return "Auto-Zrušení";
                    case TypeofArchive.TranzitAddNew:
                        return "Tranzit-Nový";
                    case TypeofArchive.TranzitEdit:
                        return "Tranzit-Editace";
                    case TypeofArchive.TranzitDelete:
                        return "Tranzit-Zrušení";

                    // The long form also falls back to the short code "X", not to a label.
                    default:
                        return "X";
                }
            }
        }
    }
}
