/*
 * Extends the XML contract with GetTyp and GetKlic string getters.
 */
namespace TelroLor.Controls
{
    public interface IPVDBXMLinSQL: IPVDBXML
    {
        string GetTyp();
        string GetKlic();
    }
}
