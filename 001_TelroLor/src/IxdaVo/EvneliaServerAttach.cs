/*
 * Stores and reads file attachments as binary blobs in a SQL table whose rows are tied to an
 * owning record by the alias text plus the integer alias key. The table name is passed in by the
 * caller and spliced into each statement as is; the alias is embedded as a literal with single
 * quotes doubled in the read queries and bound as a parameter in the writes. Attachments travel in
 * and out as hex text: the save and update methods turn a hex string into bytes, and the read
 * method wraps the stored bytes in a BinHex-encoded "Picture" XML element. Both writes open the
 * shared manager connection and restore its previous state in a finally block.
 */
using TelroLor;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml;

namespace IxdaVo
{
    public class EvneliaServerAttach
    {
        private static string AttachmentTable()
        {
            return PVStatic.Manager.DatabaseDocsandAttachment;
        }

        //alias je dokument, skladová, prodejí nabídka, prodejka 
        public static int GetCountAttachments(string cAttachmentTable, string calias, int ialiaskey)
        {
            // Builds the count over the alias pair; a null alias is treated as an empty string and
            // quotes in it are doubled so the literal stays intact.
            string cSQL = " Select count(*) from " + cAttachmentTable + " where ialiaskey = " + ialiaskey.ToString() + " and calias='" + (calias ?? "").Replace("'", "''") + "'";

            object o = PVStatic.Manager.ExecuteScalar(cSQL);
            // A null scalar means no result came back, which is reported as zero attachments.
            if (o == null)
            {
                return 0;
            }
            return int.Parse(o.ToString());
        }

        public static string GetAttachmentsListKey(string cAttachmentTable, string calias, int ialiaskey)
        {
            string cSQL = " Select iattachmentkey from " + cAttachmentTable + " where ialiaskey = " + ialiaskey.ToString() + " and calias='" + (calias ?? "").Replace("'", "''") + "'";

            string seznamklicu = "";
            DataTable data = PVStatic.Manager.GetTablebySQLCommand("prilohy", cSQL);
            for (int i = 0; i < data.Rows.Count; i++)
            {
                // Joins the keys with commas and no trailing separator, so rows 3 and 7 give "3,7"
                // and no rows give "".
                seznamklicu = seznamklicu + (i > 0 ? "," : "") + data.Rows[i][0].ToString();
            }
            return seznamklicu;
        }

        public static string GetAttachmentfromSQL(string cAttachmentTable, string calias, int ialiaskey, int iattachmentkey)
        {
            string cSQL = " Select gattachment from " + cAttachmentTable + " where ialiaskey = " + ialiaskey.ToString() + " and iattachmentkey = " + iattachmentkey.ToString() + " and calias='" + (calias ?? "").Replace("'", "''") + "'";

            object o = PVStatic.Manager.ExecuteScalar(cSQL);

            // When no row matches the key triple, the result is an empty string rather than an
            // empty element.
            if (o != null)
            {
                byte[] b = (byte[])o;
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                // The writer is closed before the builder is read so that the end element is
                // flushed into the returned text.
                XmlWriter writer = EvneliaServerParser.CreateXmlWriter(sw);
                writer.WriteStartElement("Picture");
                writer.WriteBinHex(b, 0, b.Length);
                writer.WriteEndElement();
                writer.Close();
                sw.Close();
                return sb.ToString();
            }
            else
            {
                return "";
            }
        }

        public static bool SaveNewAttachmenttoSQL(string cAttachmentTable, string calias, int ialiaskey, string cfilename, string coznaceni, string gattachment)
        {
            //převod Hex na stream
            int z = 0;
            int b = 0;
            // Decodes the hex text two characters per byte, so "0aFF" becomes the bytes 0x0A and
            // 0xFF; the loop needs a full pair, so a trailing odd character is skipped.
            byte[] buffer = new byte[gattachment.Length / 2];

            while (gattachment.Length > z + 1)
            {
                long l = Convert.ToInt32(gattachment.Substring(z, 2), 16);
                buffer[b] = Convert.ToByte(l);
                z = z + 2;
                b++;
            }
            //tady uložím zaznam
            int ikey = 0;

            //dáme pořady u této fotky
            string lPozadi = cAttachmentTable.Substring(cAttachmentTable.IndexOf("..") + 2);
            // The table name must have the form "database..table": for "Docs..attachment" the code
            // gets "attachment" for key generation and the "iattachmentkey" column, and "Docs" as
            // the database.
            string ldBase = cAttachmentTable.Substring(0, cAttachmentTable.IndexOf(".."));
            int n = 0;

            ikey = PVStatic.Manager.GetKeyForTableName(lPozadi, ldBase);
            string calek = string.Format("Select max(nporadi) from {0} where calias='{1}' and ialiaskey={2}", cAttachmentTable, (calias ?? "").Replace("'", "''"), ialiaskey);
            object o = PVStatic.Manager.ExecuteScalar(calek);
            n = 0;
            // With no attachments yet for this owner, max() returns DBNull, so the order starts
            // from zero and the new row gets order number 1.
            if (o == DBNull.Value)
            {
                n = 0;
            }
            else
            {
                n = int.Parse(o.ToString());
            }
            n++;

            SqlCommand command = PVStatic.Manager.SqlCommand(string.Format(
                " insert into " + cAttachmentTable + " (i{0}key,calias,ialiaskey,{1},cfilename,cext,nporadi,cnazev)  values (@ikey,@calias,@ialiaskey,@gobrazek,@cfilename,@cext,@nporadi,@coznaceni) "
                , lPozadi, "gattachment"));
            command.Parameters.AddWithValue("@ikey", ikey);
            command.Parameters.AddWithValue("@calias", calias);
            command.Parameters.AddWithValue("@ialiaskey", ialiaskey);
            command.Parameters.AddWithValue("@cfilename", cfilename);
            command.Parameters.AddWithValue("@cext", Path.GetExtension(cfilename));
            command.Parameters.AddWithValue("@nporadi", n);
            command.Parameters.AddWithValue("@coznaceni", coznaceni);

            // The content is bound with the Image type so the byte array is written as binary
            // data; the extension column is taken from the file name, for example ".pdf".
            SqlParameter parameter1 = command.Parameters.Add("@gobrazek", SqlDbType.Image);

            parameter1.Value = buffer;

            // The previous connection state is saved, the connection is opened for the command,
            // and the finally block puts the old state back even if the insert throws.
            System.Data.ConnectionState backup = PVStatic.Manager.ConnectionState;
            PVStatic.Manager.SetConnectionState(System.Data.ConnectionState.Open);
            bool vratit;
            try
            {
                // Success means exactly one row was inserted.
                vratit = command.ExecuteNonQuery() == 1;
            }
            finally
            {
                PVStatic.Manager.SetConnectionState(backup);
            }
            return vratit;
        }

        public static bool UpdateAttachmentinSQL(string cAttachmentTable, string calias, int ialiaskey, int iattachmentkey, string gattachment)
        {

            //převod Hex na stream
            int z = 0;
            int b = 0;
            byte[] buffer = new byte[gattachment.Length / 2];

            while (gattachment.Length > z + 1)
            {
                long l = Convert.ToInt32(gattachment.Substring(z, 2), 16);
                buffer[b] = Convert.ToByte(l);
                z = z + 2;
                b++;
            }

            // A key of zero or less returns false without touching the database, although the hex
            // text has already been decoded by then.
            if (iattachmentkey > 0)
            {
                string lPozadi = cAttachmentTable.Substring(cAttachmentTable.IndexOf("..") + 2);
                string ldBase = cAttachmentTable.Substring(0, cAttachmentTable.IndexOf("..") - 1);

                // The update matches on the attachment key, the alias and the alias key together,
                // so a key that belongs to another owner changes nothing and the method returns
                // false.
                SqlCommand command = PVStatic.Manager.SqlCommand(string.Format(
                 " update {0} set {1}=@gobrazek where iattachmentkey=@ikey and calias=@calias and ialiaskey=@ialiaskey", cAttachmentTable, "gattachment"));

                command.Parameters.AddWithValue("@ikey", iattachmentkey);
                command.Parameters.AddWithValue("@calias", calias);
                command.Parameters.AddWithValue("@ialiaskey", ialiaskey);
                SqlParameter parameter1 = command.Parameters.Add("@gobrazek", SqlDbType.Image);

                parameter1.Value = buffer;


                System.Data.ConnectionState backup = PVStatic.Manager.ConnectionState;
                PVStatic.Manager.SetConnectionState(System.Data.ConnectionState.Open);
                bool vratit;
                try
                {
                    vratit = command.ExecuteNonQuery() == 1;
                }
                finally
                {
                    PVStatic.Manager.SetConnectionState(backup);
                }
                return vratit;
            }
            return false;
        }
    }
}
