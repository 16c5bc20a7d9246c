/*
 * Contract giving a control's filter as SQL and as text.
 */
namespace TelroLor.Controls
{
    public interface IPVDBFilter
    {
        string GetFilterSQL();
        string GetFilterText();
    }
}
