using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using TelroLor;

namespace EvneliaCenotvorba
{
    /// <summary>
    /// Ceny a sazby DPH. The selling price is the stock card's own: ycenaprod without VAT and
    /// ykcproddph with it. The pricing XML (cenotvorbavxml) is taken and not read.
    /// </summary>
    public static class EvneliaCenotvorba
    {
        // Platnost sazeb DPH v ČR: od data, základní, snížená.
        private static readonly DateTime[] platnostod = { new DateTime(2004, 5, 1), new DateTime(2008, 1, 1), new DateTime(2010, 1, 1),
            new DateTime(2012, 1, 1), new DateTime(2013, 1, 1), new DateTime(2024, 1, 1) };
        private static readonly decimal[] sazbazakladni = { 19, 19, 20, 20, 21, 21 };
        private static readonly decimal[] sazbasnizena = { 5, 9, 10, 14, 15, 12 };

        /// <summary>
        /// Sazba DPH v procentech platná k datu: 1 základní, 2 snížená; 0 před 1.5.2004 nebo pro jinou sazbu.
        /// </summary>
        public static decimal GetDPHSazba(DateTime datum, int sazba)
        {
            for (int i = platnostod.Length - 1; i >= 0; i--)
            {
                if (datum.Date >= platnostod[i])
                {
                    return (sazba == 1 ? sazbazakladni[i] : (sazba == 2 ? sazbasnizena[i] : 0));
                }
            }
            return 0;
        }

        public static decimal GetProdejniCena(string ckod, string ctyp, string cenotvorbavxml)
        {
            SqlCommand cmd = PVStatic.Manager.SqlCommand("select ycenaprod from sklkarta where ckod=@ckod and ctyp=@ctyp");
            cmd.Parameters.AddWithValue("@ckod", ckod);
            cmd.Parameters.AddWithValue("@ctyp", ctyp);
            return Cena(PVStatic.Manager.ExecuteScalar(cmd));
        }

        public static decimal GetProdejniCena(int isklkartakey, string cenotvorbavxml)
        {
            SqlCommand cmd = PVStatic.Manager.SqlCommand("select ycenaprod from sklkarta where isklkartakey=@isklkartakey");
            cmd.Parameters.AddWithValue("@isklkartakey", isklkartakey);
            return Cena(PVStatic.Manager.ExecuteScalar(cmd));
        }

        /// <summary>
        /// Fills the price columns of each stock card row (by isklkartakey): ycenabezdph and
        /// ycenasdph, the original prices ycenabezdphpuv and ycenasdphpuv, and a new column ycena.
        /// </summary>
        public static void GetProdejniCena(DataTable dt, string cenotvorbavxml)
        {
            dt.Columns.Add("ycena", typeof(decimal));
            // One query for the prices of all the rows' cards.
            DataTable ceny = GetProdejniCenybyKeys(string.Join(",", dt.Rows.Cast<DataRow>().Select(dr => dr["isklkartakey"])), cenotvorbavxml);
            foreach (DataRow dr in dt.Rows)
            {
                DataRow cena = ceny.Select("isklkartakey=" + dr["isklkartakey"])[0];
                dr["ycenabezdph"] = dr["ycenabezdphpuv"] = dr["ycena"] = Cena(cena["ycenabezdph"]);
                dr["ycenasdph"] = dr["ycenasdphpuv"] = Cena(cena["ycenasdph"]);
            }
        }

        /// <summary>
        /// Ceny karet, jejichž typ a kód (ctyp, ckod) nese tabulka v XML.
        /// </summary>
        public static DataTable GetProdejniCenybyXml(string ctypkodvxml, string cenotvorbavxml)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(new StringReader(ctypkodvxml));
            DataTable result = null;
            if (ds.Tables.Count == 0 || !ds.Tables[0].Columns.Contains("ckod") || !ds.Tables[0].Columns.Contains("ctyp"))
            {
                return result;
            }
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                DataTable dt = Ceny("ckod=@k0 and ctyp=@k1", new object[] { dr["ckod"].ToString(), dr["ctyp"].ToString() });
                if (result == null)
                {
                    result = dt;
                }
                else
                {
                    result.Merge(dt);
                }
            }
            return result;
        }

        /// <summary>
        /// Ceny karet podle klíčů isklkartakey oddělených čárkou.
        /// </summary>
        public static DataTable GetProdejniCenybyKeys(string csklkartakeys, string cenotvorbavxml)
        {
            string[] keys = csklkartakeys.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (keys.Length == 0)
            {
                return null;
            }
            object[] hodnoty = new object[keys.Length];
            string[] nazvy = new string[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                hodnoty[i] = int.Parse(keys[i].Trim());
                nazvy[i] = "@k" + i;
            }
            return Ceny("isklkartakey in (" + string.Join(",", nazvy) + ")", hodnoty);
        }

        private static DataTable Ceny(string cwhere, object[] hodnoty)
        {
            SqlCommand cmd = PVStatic.Manager.SqlCommand("select isklkartakey,ctyp,ckod,ycenaprod as ycenabezdph,ykcproddph as ycenasdph from sklkarta where " + cwhere);
            for (int i = 0; i < hodnoty.Length; i++)
            {
                cmd.Parameters.AddWithValue("@k" + i, hodnoty[i]);
            }
            return PVStatic.Manager.GetTablebySQLCommand("sklkarta", cmd);
        }

        private static decimal Cena(object o)
        {
            return (o == null || o == DBNull.Value ? 0 : Convert.ToDecimal(o));
        }
    }
}
