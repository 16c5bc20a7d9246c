/*
 * Keeps a list of SQL conditions, each tagged with a TypeofFilter so that conditions of one kind
 * can be replaced or dropped together. It renders them as one clause: each condition is put in
 * parentheses and all are joined with "and". The GetFilter methods differ only in which types they
 * include and whether the where keyword is added.
 */
using System.Collections.Generic;
using TelroLor.Utility;

namespace TelroLor
{
    /// <summary>
    /// The conditions of a table, each kept with its TypeofFilter, joined by "and" when rendered
    /// as SQL.
    /// </summary>
    public class PVDBFilterCollection
    {
        private List<PVDBFilter> filters = new List<PVDBFilter>();

        public void AddFilter(string cfilter, TypeofFilter tof)
        {
            // Null or empty conditions are dropped, so no empty "()" term is ever rendered.
            if (!string.IsNullOrEmpty(cfilter))
            {
                filters.Add(new PVDBFilter(cfilter, tof));
            }
        }
        /// <summary>
        /// Puts cfilter in place of every condition of that type.
        /// </summary>
        public void ReplaceFilter(string cfilter, TypeofFilter tof)
        {
            // When cfilter is empty, this only removes the conditions of that type.
            RemoveFilter(tof);
            AddFilter(cfilter, tof);
        }
        public void RemoveFilter(TypeofFilter tof)
        {
            filters.RemoveAll(f => f.TypeofFilter == tof);
        }
        /// <summary>
        /// Searches ctext in every string column of the table with LIKE (StyleofFullText.Like).
        /// </summary>
        public void AddFullText(string ctext, string cfiltertext, TypeofFilter tof, PVDBColumns columns)
        {
            List<string> items = new List<string>();
            foreach (PVDBColumn col in columns)
            {
                if (col.IsString)
                {
                    items.Add(PVDBToolsforData.SQLLike(col.ColumnName, ctext, false, false));
                }
            }
            // A table with no string columns adds no condition at all.
            if (items.Count > 0)
            {
                filters.Add(new PVDBFilter("(" + string.Join(" or ", items) + ")", cfiltertext, tof));
            }
        }
        private string Render(System.Predicate<PVDBFilter> which)
        {
            List<string> items = new List<string>();
            foreach (PVDBFilter f in filters)
            {
                if (which(f))
                {
                    // The parentheses keep an "or" inside one condition from binding across the
                    // "and". For example, "a=1 or b=2" and "c=3" become "(a=1 or b=2) and (c=3)".
                    items.Add("(" + f.FilterTerm + ")");
                }
            }
            return string.Join(" and ", items);
        }
        private static string WithKeyword(string cwhere)
        {
            // With no conditions, this returns "" instead of a bare " where ". The spaces around
            // the clause let it be placed directly between the from part and an order by.
            return (cwhere == "" ? "" : " where " + cwhere + " ");
        }
        public string GetFilterWHERE()
        {
            return WithKeyword(Render(f => true));
        }
        public string GetFilterWHERE(TypeofFilter tof)
        {
            return WithKeyword(Render(f => f.TypeofFilter == tof));
        }
        public string GetFilterWHEREWithoutPageFilter()
        {
            return WithKeyword(Render(f => f.TypeofFilter != TypeofFilter.PageFilter));
        }
        public string GetFilterWithoutKeyword()
        {
            return Render(f => true);
        }
    }
}
