/*
 * Contract: CreateXML returns XML text; SetbyXML applies such text.
 */
namespace TelroLor.Controls
{
    public interface IPVDBXML
    {
        string CreateXML();

        void SetbyXML(string cxml);
    }
}
