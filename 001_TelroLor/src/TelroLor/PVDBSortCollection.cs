using System.Collections.Generic;

namespace TelroLor
{
    /// <summary>
    /// One sort column: its name and direction (true = ascending).
    /// </summary>
    public class PVDBSort
    {
        private string columnname;
        private bool asce;

        public PVDBSort(string columnname, bool asce, string sqlexpression)
        {
            this.columnname = columnname;
            this.asce = asce;
        }
        public string ColumnName
        {
            get { return columnname; }
        }
        public bool Asce
        {
            get { return asce; }
        }
    }

    /// <summary>
    /// Sort columns in order: the first one drives paging, the key column after it breaks ties.
    /// </summary>
    public class PVDBSortCollection
    {
        private List<PVDBSort> sorts = new List<PVDBSort>();

        public bool Empty
        {
            get { return sorts.Count == 0; }
        }
        public void Add(PVDBSort sort)
        {
            sorts.Add(sort);
        }
        public PVDBSort this[int index]
        {
            get { return sorts[index]; }
        }
        public PVDBSort GetFirstColumn()
        {
            return (sorts.Count > 0 ? sorts[0] : null);
        }
        public string GetFirstColumnName
        {
            get { return (sorts.Count > 0 ? sorts[0].ColumnName : ""); }
        }
        public bool GetFirstColumnOrder
        {
            get { return (sorts.Count > 0 ? sorts[0].Asce : true); }
        }
        /// <summary>
        /// Sets the order to the column and then the key, both in the same direction.
        /// </summary>
        public void SetOrder(string column, string keyname, bool asce)
        {
            sorts.Clear();
            sorts.Add(new PVDBSort(column, asce, column));
            if (keyname != null && keyname != "" && keyname.ToLower() != column.ToLower())
            {
                sorts.Add(new PVDBSort(keyname, asce, keyname));
            }
        }
        /// <summary>
        /// "order by" every column in the direction asked for (true = ascending).
        /// </summary>
        public string GetOrderBySQLColumnNameWithKeyword(bool asce)
        {
            if (sorts.Count == 0)
            {
                return "";
            }
            List<string> items = new List<string>();
            foreach (PVDBSort sort in sorts)
            {
                items.Add(sort.ColumnName + (asce ? " ASC" : " DESC"));
            }
            return " order by " + string.Join(",", items) + " ";
        }
        /// <summary>
        /// The columns each in its own direction, without the keyword.
        /// </summary>
        public string GetOrderBySQLColumnNameWithoutKeyword()
        {
            List<string> items = new List<string>();
            foreach (PVDBSort sort in sorts)
            {
                items.Add(sort.ColumnName + (sort.Asce ? " ASC" : " DESC"));
            }
            return string.Join(",", items);
        }
    }
}
