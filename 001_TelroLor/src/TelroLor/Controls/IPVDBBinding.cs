/*
 * Contract to read a control's source, alias, field and editable state.
 */
namespace TelroLor.Controls
{
    public interface IPVDBBinding
    {
        void SetEditable(bool editable);

        string GetControlSource();
        string GetAlias();
        string GetField();
        bool GetEditAble();
    }
}
