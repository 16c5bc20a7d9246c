namespace TelroLor.Controls
{
    /// <summary>Načítání a ukládání kontrolu</summary>
    public interface IPVDBParam
    {
        /// <summary>Pro načítání</summary>
        bool LoadParamDefault();

        /// <summary>Pro ukládání</summary>
        bool SaveParamDefault();

        /// <summary>
        /// Reads the flag that SetParamSaveandLoad writes.
        /// </summary>
        bool GetParamSaveandLoad();

        void SetParamSaveandLoad(bool ano);
    }
}
