using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Linq;
using TelroLor;
using System.Globalization;

namespace PVKernel
{
    /// <summary>
    /// Holds application-wide settings such as decimals, currency and paging limits, together with
    /// the database manager and the parameter service.
    /// </summary>
    public class PVApplication
    {
        private string modul = "PV";
        private string nazevmodulu = "Moje aplikace";
        private int rowsonpage = 25;
        private int rowsonresult = 1000;
        private int rowsforcombo = 50;
        private TelroLor.PVDBManager manager = null;
        private TelroLor.TypeofGridPage typeofgridpage = TelroLor.TypeofGridPage.Dynamic;

        private byte pocetDesDommena = 2;
        private byte pocetDesMJ = 3;
        private byte pocetDesVal = 1;
        private string domMena = "Kč";

        /// <summary>
        /// This is a default of the current year minus 1990. TryGetSubset overwrites it with the
        /// key of the ucobd period that contains today.
        /// </summary>
        private int iucobdkey = DateTime.Now.Year - 1990;

        //Obálka nad tabulkou Parameter

        private PVDBApplicationParameterService parameter;

        private CultureInfo cultureinfo;

        public PVDBApplicationParameterService Parameter
        {
            get { return parameter; }

        }

        public int IUcobdKey
        {
            get { return iucobdkey; }
            set { iucobdkey = value; }
        }

        public string DomMena
        {
            get { return domMena; }
            set { domMena = value; }
        }

        public byte PocetDesVal
        {
            get { return pocetDesVal; }
            set { pocetDesVal = value; }
        }

        public byte PocetDesMJ
        {
            get { return pocetDesMJ; }
            set { pocetDesMJ = value; }
        }

        public byte PocetDesDommena
        {
            get { return pocetDesDommena; }
            set { pocetDesDommena = value; }
        }

        /// <summary>
        /// Konstruktor pro evnelia aplikaci - není nutno znásobně přístupovat
        /// Nevytvářejte instanci stejné třídy vícekrát.- je to chyba.
        /// </summary>

        public PVApplication(PVDBManager manager)
        {
            cultureinfo = new CultureInfo("cs-CZ");
            this.manager = manager;
            parameter = new PVDBApplicationParameterService();
        }
        public PVApplication()
        {
            cultureinfo = new CultureInfo("cs-CZ");
            manager = new TelroLor.PVDBManager();
            parameter = new PVDBApplicationParameterService();
        }


        private string cestasestav = "";

        [BrowsableAttribute(true)]
        [CategoryAttribute("PVData")]
        [DescriptionAttribute("Uložení standardních tiskových sestav")]
        public string CestaSestav
        {
            set { cestasestav = value; }
        }

        //tato metoda vrací cestu k sestavám
        public string GetCestySestav(string sestava)
        {
            return cestasestav;
        }

        //vrací úplnou cestu podle zadané sestavy
        public string GetCestaSestavy(string sestava)
        {
            sestava = sestava.Trim();
            // The list comes from PVStatic.Aplikace, not from this instance.
            string[] cesty = PVStatic.Aplikace.GetCestySestav(sestava).Split(';');
            foreach (string d in cesty)
            {
                if (System.IO.File.Exists(d + sestava + ".rdlc"))
                {
                    return d;
                }
            }
            return "";
        }

        /// <summary>
        /// Metoda vrací sestavení lokalizace
        /// </summary>
        [BrowsableAttribute(false)]
        public CultureInfo CultureInfo
        {
            get
            {
                if (cultureinfo == null)
                {
                    cultureinfo = new CultureInfo("cs-CZ");
                }
                return cultureinfo;
            }
        }

        /// <summary>
        /// Vrací to co je nastaveno v nastavení Main nebo musí byt nastaveno při napojení v PVStatic
        /// </summary>
        [BrowsableAttribute(false)]
        public PVDBManager Manager
        {
            get { return manager; }
        }

        /// <summary>
        /// zkratka aplikace
        /// </summary>
        [BrowsableAttribute(true)]
        [CategoryAttribute("PVData")]
        [DefaultValue("Zkr.apl.")]
        [DescriptionAttribute("Zkratka aplikace")]
        public string Modul
        {
            get { return modul; }
            set { modul = value; }
        }

        /// <summary>
        /// nazev modulu
        /// </summary>
        [BrowsableAttribute(true)]
        [CategoryAttribute("PVData")]
        [DefaultValue("Název modulu")]
        [DescriptionAttribute("Název modulu")]
        public string NazevModulu
        {
            get { return nazevmodulu; }
            set { nazevmodulu = value; }
        }


        /// <summary>
        /// Při dynamickém stránkování = počet řádků na jedné stránce.
        /// </summary>
        [BrowsableAttribute(true)]
        [CategoryAttribute("PVData")]
        [DefaultValue(25)]
        [DescriptionAttribute("Při stránkování - počet řádků v mřížce")]
        public int RowsOnPage
        {
            get { return rowsonpage; }
        }

        /// <summary>
        /// Při dynamickém stránkování = Kolik řádku se má vrátit v první dotazu, aby bylo možné přecházet na další dávky „warning se může vyskytnout jen tady“
        /// </summary>
        [BrowsableAttribute(true)]
        [CategoryAttribute("PVData")]
        [DefaultValue(1000)]
        [DescriptionAttribute("Počet řádků, které se mají vrátit pro zapnutní stránkování")]
        public int RowsOnResult
        {
            get { return rowsonresult; }
        }

        /// <summary>
        /// Při MS comobaboxu povolení jen do určitého počtu záznamů
        /// </summary>
        [BrowsableAttribute(true)]
        [CategoryAttribute("PVData")]
        [DefaultValue(50)]
        [DescriptionAttribute("Počet řádků pro Combo číselník")]
        public int RowsforCombo
        {
            get { return rowsforcombo; }
        }

        [BrowsableAttribute(true)]
        [CategoryAttribute("PVData")]
        [DefaultValue(TelroLor.TypeofGridPage.Dynamic)]
        [DescriptionAttribute("Typ stránkování")]
        public TypeofGridPage TypeofGridPage
        {
            get { return typeofgridpage; }
            set { typeofgridpage = value; }
        }

        /// <summary>
        /// tato metoda vrací ID uživatele na základě apliklace
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public int LoginToUzivatel(string user)
        {
            //a musí si umět najit uzivatele v evnelia
            SqlCommand command = Manager.SqlCommand("select iuzivatelid from " + Manager.DatabaseCommontt + "kelsys as u where u.clogin=@clogin");
            command.Parameters.AddWithValue("@clogin", (object)user ?? DBNull.Value);
            ConnectionState backup = Manager.ConnectionState;
            Manager.SetConnectionState(ConnectionState.Open);
            object o = command.ExecuteScalar();
            Manager.SetConnectionState(backup);
            if (o == null || o == DBNull.Value)
            {
                return 0;
            }
            return (int)o;
        }

        //Tato metoda vrací nejvyšší povolení nebo 2 když nic nenajde
        public int PristupModul(int iuzivatelid, string cmodulid)
        {
            //Kontrola práva pro uživatele na modulu

            //správa firmy v programu může přeč!!!!!! -4
            //Tak nesmí se povolit ERR

            string cSql = string.Format(@" 
select nPravo,iuzivatelid,nporadi from (
 select pristup.nPravo ,uz.iuzivatelid,0 as nporadi from {0}uzivatel as uz
                       inner join Pristup on pristup.iUzivatelID =uz.iuzivatelid 
                        where uz.iuzivatelid = -4 and 
                        Pristup.cModulid=@cmodulid
union all 
             
 select pristup.nPravo,uz.iuzivatelid,50 as nporadi from {0}uzivatel as uz
                       inner join Pristup on pristup.iUzivatelID =uz.iuzivatelid 
                        where uz.iuzivatelid = {1} and 
                        Pristup.cModulid=@cmodulid
                         
            
                              union all
select pristup.nPravo,
         ug.igroupid,ug.nporadi from {0}uzivatel as uz
                       inner join {0}UserGroup as ug on ug.iuzivatelkey = uz.iuzivatelkey 
                       inner join Pristup on pristup.iUzivatelID =ug.igroupid 
                       where uz.iuzivatelid = {1} and Pristup.cModulid=@cmodulid
)as x
  order by x.nporadi  desc  
                          ", Manager.DatabaseCommontt, iuzivatelid);

            SqlCommand command = Manager.SqlCommand(cSql);
            command.Parameters.AddWithValue("@cmodulid", (object)cmodulid ?? DBNull.Value);
            ConnectionState backup = Manager.ConnectionState;
            Manager.SetConnectionState(ConnectionState.Open);
            object o = command.ExecuteScalar();
            Manager.SetConnectionState(backup);

            if (o == null || o == DBNull.Value)
            {
                //Nemá právo
                return 2;
            }
            return int.Parse(o.ToString());
        }

        /// <summary>
        /// tato funkce vrací boolean na základě parametru modul!
        /// </summary>
        /// <returns></returns>
        public bool DenyPristupToModul(string cmodulid)
        {
            // Access is denied only when the resolved right is exactly 0, and the fallback of 2
            // does not deny it.
            return PristupModul(manager.UzivatelID, cmodulid) == 0;
        }

        public void WindowInMenuShowOpen()
        {
        }

    }

    /// <summary>
    /// Holds one XML parameter set for a module, period and user combination. A null period or user
    /// means the set is not bound to one.
    /// </summary>
    public class PVDBApplicationParameterSubset
    {
        //výstupní objekt pro jednoduchou získávání parametrů z xml grafu "Parameter/Value"

        private int? iuzivatelid = null;

        public int? IuzivatelID
        {
            get { return iuzivatelid; }
        }

        private int? iucobdkey = null;

        public int? IUcobdKey
        {
            get { return iucobdkey; }
        }

        private string cmodul = "??";

        public string Modul
        {
            get { return cmodul; }
        }

        private string cXml;
        public string Xml
        {
            get { return cXml; }
        }

        //Konstruktor
        public PVDBApplicationParameterSubset(string cmodul, int? iucobdkey, int? iuzivatelid, string cXml)
        {
            this.cmodul = cmodul;
            this.iucobdkey = iucobdkey;
            this.iuzivatelid = iuzivatelid;
            this.cXml = cXml;
        }

    }

    public class PVDBApplicationParameterService
    {
        private DataTable seznamparametru; //Předání seznamu dostupných parametrů ze systému

        private List<PVDBApplicationParameterSubset> parameterSubset;//seznam jednotlivých xml stringů


        public PVApplication Aplikace
        {
            get { return TelroLor.PVStatic.Aplikace; }
        }

        public PVDBApplicationParameterService()
        {
            parameterSubset = new List<PVDBApplicationParameterSubset>();
        }

        /// <summary>
        /// The cispar table is loaded on the first call and never reloaded. Returns null unless
        /// exactly one row matches, so a duplicate row is treated as missing.
        /// </summary>
        public DataRowView InfoParameter(string cparameter, string cmodul)
        {
            if (seznamparametru == null)
            {
                seznamparametru = Aplikace.Manager.GetTablebySQLCommand("xCisPar", "select cModul,cKod as cparamname,cTyp,cWidth,lUcObd as lucobdset,luserset,lIsArray,lUserChange,lUserChange,cDefaultPar from " + Aplikace.Manager.DatabaseCommontt + "cispar");
            }
            seznamparametru.DefaultView.RowFilter = "cparamname='" + cparameter + "' and cmodul='" + cmodul + "'";
            if (seznamparametru.DefaultView.Count == 1)
            {
                return seznamparametru.DefaultView[0];
            }
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the inner text of the child element named cparameter under the document's first
        /// node. Returns null for a missing subset, empty or malformed XML, or a missing element.
        /// </summary>
        public object FindParameter(PVDBApplicationParameterSubset subset, string cparameter)
        {
            if (subset == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(subset.Xml))
            {
                return null;
            }
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // No external entities or DTDs are resolved while parsing stored XML.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(subset.Xml);
            }
            catch
            {
                return null;
            }

            if (doc.HasChildNodes)
            {

                System.Xml.XmlNode neprohledavej = doc.FirstChild.SelectSingleNode(cparameter);

                if (neprohledavej != null)
                {
                    return neprohledavej.InnerText;
                }
            }
            return null;
        }


        /// <summary>
        /// Metoda pokusí se z databáze vytvořit objekt subset typu PVDBApplicationParameterSubset
        /// Záměr je naplnit seznam objektu Subset (List<PVDBApplicationParameterSubset>() parameterSubset),
        /// Tam musí odpovídat modul a musí odpovídat typ subsetu a pokud se něco najde tak se předá.
        /// </summary>
        /// <param name="ctypSubset"></param>
        /// <param name="cmodul"></param>
        /// <returns></returns>
        public PVDBApplicationParameterSubset TryGetSubset(string ctypSubset, string cmodul)
        {
            //vytahni si cislo aktualniho obdobi a pokud se lisi od stareho tak zmen a vloz do tridy vse

            System.DateTime datum_AKT= TelroLor.PVStatic.Manager.GetDateTime;
            string cNowDate= TelroLor.Utility.PVDBToolsforData.Normalize(datum_AKT);
            object o1 = TelroLor.PVStatic.Manager.ExecuteScalar("select iucobdkey from ucobd where ddatumod<=" + cNowDate + " and " + cNowDate + "<=ddatumdo");

            // IUcobdKey changes only when some ucobd period contains today; otherwise the previous
            // value stays.
            if (o1 != DBNull.Value && o1 != null)
            {
                PVStatic.Aplikace.IUcobdKey=(int)o1;
            }
    
            /*použil jsem takto abych k tomu mohl přidat podmínky
             objekt pvdbapplicationsubset neobsahuje vše ale svoji vlastní xml parametr
             exitují 4 typy subsetu a do tabulky se ukládají samozřejmě čtyři v následujících kombinacích
             vytáhnou se podle iuzivatelid a iucobdkey s těmi kteří odpovídají parametru (klíči,a pokud je něco
             nalezeno, tak se hodnota vrací, pokud ne tak můžou být ještě podmínky a ukládají se subseet - bez obdobi,bez uživatele
             to se vrací do parametru jinak se vrací jen null a seznam s ukládá bez opakování.
             
             Prostě nejde jen tak použít jednu tabulku DBParameter, kterou lze do xml rozebrat a podle bitů zjistit, pro kterého uživatele byla uložena !bit 1, jaké parametry nebo bit 2 nebo bit 3 nebo bit 4
             se počítá použití databáze klasické, a čitelné je zde uplatněno něco co lze interpretovat jako filtr. Je to vždy o použití dat.*/
            //== [User][obdobi]
            PVDBApplicationParameterSubset p = null;
            string filter = "iuzivatelid " + (ctypSubset.Contains("[User]") ? " =" + Aplikace.Manager.UzivatelID.ToString() : " is null ") +" and iucobdkey " + (ctypSubset.Contains("[Obdobi]") ? " =" + Aplikace.IUcobdKey.ToString() : " is null ")+ " and cmodul='"+(cmodul ?? "").Replace("'", "''")+"'";
            DataTable data = Aplikace.Manager.GetTablebySQLCommand("xres", "select * from parameter where " + filter);

            for(int i=0; i < data.Rows.Count; i++)
            {
                int? iucobd = null;
                int? iuzivat = null;
                iucobd = data.Rows[i]["iucobdkey"] != DBNull.Value ? (int)data.Rows[i]["iucobdkey"] : (int?)null;
                iuzivat = data.Rows[i]["iuzivatelid"] != DBNull.Value ? (int?)data.Rows[i]["iuzivatelid"] : (int?)null;
                p = new PVDBApplicationParameterSubset(cmodul,iucobd,iuzivat,data.Rows[i]["cvalue"].ToString());
                parameterSubset.Add(p);
            }
            return p;
        }

        /// <summary>
        /// Metoda, která by vyhledala a naplnila subsety 
        /// </summary>
        /// <param name="cparameter"></param>
        /// <param name="cmodul"></param>
        /// <returns></returns>
        public object GetParameter(string cparameter, string cmodul)
        {

            //co se zadaným subsetem dělat
            //metoda provede nastavení objektu subset

            object o = null; //Pokud je nalezen tak se vrací nalezaný parametr, nezpracovaný v textovém formátu
            // cmodul must be at least two characters, and the lookup uses its first two in upper
            // case. Parameter names are lowercased and cut to 15 characters.
            cmodul = cmodul.ToUpper().Substring(0, 2);
            cparameter = cparameter.ToLower().Trim();
            if (cparameter.Length > 15)
            {
                cparameter = cparameter.Substring(0, 15);
            }

            //1.Zjistím info (nalezení)Hlavička info s hodnotou
            DataRowView d = InfoParameter(cparameter, cmodul); //jeden parametr předan

            if (d != null)
            {
                bool lusermodul = (bool)d["luserset"];//užvatelský modul a modul se liší!!!!!!!!!!!!!!
                bool locoduzivatel = (bool)d["lucobdset"];
                //následuje kontrola na [User][Ucobd]
                char t = d["ctyp"].ToString().ToUpper()[0];
                //t je typ hodnoty
                PVDBApplicationParameterSubset subset = null;
                // The cache is checked first only when cispar marks the parameter as both user-
                // and period-dependent. A cached entry with empty XML falls back to the period
                // entry with no user.
                if (subset == null & lusermodul && locoduzivatel)
                {
                    object o1 = parameterSubset.FirstOrDefault(x => x.Modul == cmodul && x.IUcobdKey == Aplikace.IUcobdKey && x.IuzivatelID == Aplikace.Manager.UzivatelID);
                    subset = o1 as PVDBApplicationParameterSubset;
                    if (subset != null && subset.Xml == "")
                    {
                        subset = parameterSubset.FirstOrDefault(x => x.Modul == cmodul && x.IUcobdKey == Aplikace.IUcobdKey && x.IuzivatelID == null) ?? subset;
                    }
                }
                if (subset == null)
                {
                    subset = TryGetSubset("[User][Obdobi]", cmodul);
                }
                // A cache entry with empty XML is added when the database has none. FindParameter
                // treats such an entry as not found.
                if (subset == null)
                {
                    parameterSubset.Add(new PVDBApplicationParameterSubset(cmodul, Aplikace.IUcobdKey, Aplikace.Manager.UzivatelID, ""));
                }
                if (subset == null)
                {
                    subset = TryGetSubset("[UserNULL][Obdobi]", cmodul);
                }
                if (subset == null)
                {
                    // This entry stores user 0, not null, so the null-user search in the cache
                    // does not find it.
                    parameterSubset.Add(new PVDBApplicationParameterSubset(cmodul, Aplikace.IUcobdKey, 0, ""));
                }

                o = FindParameter(subset, cparameter);

                if (o == null)
                {
                    // The search restarts without a period. The cache is checked only for
                    // parameters that are user-dependent but not period-dependent.
                    subset = null;
                    if (subset == null && lusermodul && !locoduzivatel)
                    {
                        object o1 = parameterSubset.FirstOrDefault(x => x.Modul == cmodul && x.IUcobdKey == null && x.IuzivatelID == Aplikace.Manager.UzivatelID);
                        subset = o1 as PVDBApplicationParameterSubset;
                    }
                    if (subset == null)
                    {
                        subset = TryGetSubset("[User][ObdobiNULL]", cmodul);
                    }
                    if (subset == null)
                    {
                        parameterSubset.Add(new PVDBApplicationParameterSubset(cmodul, null, Aplikace.Manager.UzivatelID, ""));
                    }
                    o = FindParameter(subset, cparameter);
                    if (o == null)
                    {
                        object o1 = parameterSubset.FirstOrDefault(x => x.Modul == cmodul && x.IUcobdKey == null && x.IuzivatelID == null);
                        subset = o1 as PVDBApplicationParameterSubset;
                        if (subset == null)
                        {
                            subset = TryGetSubset("[UserNULL][ObdobiNULL]", cmodul);
                        }
                        if (subset == null)
                        {
                            parameterSubset.Add(new PVDBApplicationParameterSubset(cmodul, null, null, ""));

                        }
                        o = FindParameter(subset, cparameter);
                    }

                }
                if (o == null)
                {
                    // When no subset holds the value, the cispar default is used. It comes back as
                    // text, possibly "".
                    o = d["cDefaultPar"].ToString();
                }
                // For type L, ".T."/".t." become true and ".F."/".f." become false. Other text
                // stays as a string.
                if (t == 'L' && o != null) { if (o.ToString() == ".T." || o.ToString() == ".t.") { o = true; } if (o.ToString() == ".F." || o.ToString() == ".f.") { o = false; } }
            }

            //Pokud najde musí se zakompilovat do specifikaci souhlasného parametru
            return o;
        }

 

        /// <summary>
        /// Funkce vrací string
        /// </summary>
        /// <param name="cparameter"></param>
        /// <param name="cmodul"></param>
        /// <returns></returns>
        public string GetParameterString(string cparameter, string cmodul)
        {
            object o = GetParameter(cparameter, cmodul);
            if (o != null)
            {
                return o.ToString();
            }
            return null;
        }

        /// <summary>
        /// Funkce vrací int
        /// </summary>
        /// <param name="cparameter"></param>
        /// <param name="cmodul"></param>
        /// <returns></returns>
        public int GetParameterInt(string cparameter, string cmodul)
        {
            object o = GetParameter(cparameter, cmodul);
            if (o != null && o.ToString() != "")
            {
                return int.Parse(o.ToString());
            }
            return int.MinValue;
        }


        /// <summary>
        /// Funkce vrací bool
        /// </summary>
        /// <param name="cparameter"></param>
        /// <param name="cmodul"></param>
        /// <returns></returns>
        public bool GetParameterBool(string cparameter, string cmodul)
        {
            object o = GetParameter(cparameter, cmodul);
            if (o != null)
            {

                string okopiruj = o.ToString();
                switch (okopiruj)
                {
                    case "0":
                    case ".f.":
                    case ".F.":
                        {
                            return false;
                        }
                    case "1":
                    case ".t.":
                    case ".T.":
                        {
                            return true;
                        }
                    default:
                        {
                            return bool.Parse(o.ToString());
                        }
                }
            }
            return false;
        }

        /// <summary>
        /// Funkce vrací DateTime
        /// </summary>
        /// <param name="cparameter"></param>
        /// <param name="cmodul"></param>
        /// <returns></returns>
        public DateTime GetParameterDateTime(string cparameter, string cmodul)
        {
            object o = GetParameter(cparameter, cmodul);
            if (o != null && o.ToString() != "")
            {
                return DateTime.Parse(o.ToString());
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Vrací Decimal
        /// </summary>
        /// <param name="cparameter"></param>
        /// <param name="cmodul"></param>
        /// <returns></returns>
        public decimal GetParameterDecimal(string cparameter, string cmodul)
        {
            object o = GetParameter(cparameter, cmodul);
            if (o != null && o.ToString() != "")
            {
                return decimal.Parse(o.ToString());
            }
            return decimal.MinValue;
        }

    }
}
