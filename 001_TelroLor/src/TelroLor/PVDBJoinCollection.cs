using System.Collections.Generic;

namespace TelroLor
{
    /// <summary>
    /// JOIN clauses of one table, written after "from table".
    /// </summary>
    public class PVDBJoinCollection
    {
        private List<string> joins = new List<string>();

        public void AddJoin(string cjoin)
        {
            joins.Add(cjoin);
        }

        public string GetJoins()
        {
            return string.Join(" ", joins);
        }
    }
}
