/*
 * Checks whether a database table has rows for the given platform. If it does, it rebuilds
 * config.ini in the application folder from those rows, asserts a JTAG request, and prompts a
 * manual target reset when the JTAG library can't reset the target. It then runs dctinit.pl. It
 * returns false, leaving the old config.ini in place, when no rows match. Otherwise it returns
 * true, even when the script throws; that exception is only shown in a message box.
 */
using System;
using System.Text;
using System.Data.Odbc;
using System.Windows.Forms;
using System.IO;

namespace LANLETRA.HDT.Features.ScriptConsole
{
    public class DCTInit
    {
        public DCTInit()
        {
        }
        public bool DoDCTInit(string platform)
        {
            string connString = "DSN=HDTDataStore;Uid=HDTUser;Pwd=<password>";
            OdbcConnection myConnection = new OdbcConnection(connString);

            string cmdString = "SELECT DISTINCT Platform " +
                 "FROM DCTInitData";

            myConnection.Open();
            OdbcCommand cmd = new OdbcCommand(cmdString, myConnection);
            OdbcDataReader ret = cmd.ExecuteReader();

            // Check if this platform's DCTInitData exists in the DB.
            bool found = false;
            while (ret.Read())
            {
                // The "as" cast yields null for non-string values such as DBNull, so those rows
                // can never match.
                string str = ret.GetValue(0) as String;
                if (str == platform)
                {
                    found = true;
                }
            }
            if (!found)
            {
                ret.Close();
                myConnection.Close();
                return false;
            }
            ret.Close();
            myConnection.Close();

            // Remove old config.ini, if any
            try
            {
                // A failed delete is ignored, since File.Create below overwrites any remaining
                // file anyway.
                File.Delete(Application.StartupPath + "\\config.ini");
            }
            catch (Exception)
            {
            }

            // Create a new config.ini.
            FileStream fileStream = File.Create(Application.StartupPath + "\\config.ini");
            StreamWriter writer = new StreamWriter(fileStream);

            // Import INI data from database.
            myConnection = new OdbcConnection(connString);

            // Ordering by Index keeps the lines in stored order, and rows are written back to back
            // with no separator, so each Data value must carry its own line break.
            cmdString = "SELECT * " +
                 "FROM DCTInitData WHERE Platform = ?" + " ORDER BY `Index`";

            Encoding asciiEncoding = Encoding.ASCII;
            Encoding unicodeEncoding = Encoding.Unicode;

            myConnection.Open();
            cmd = new OdbcCommand(cmdString, myConnection);
            cmd.Parameters.AddWithValue("@Platform", (object)platform ?? DBNull.Value);

            ret = cmd.ExecuteReader();
            while (ret.Read())
            {
                string line = ret["Data"] as String;

                byte[] unicodeBytes = unicodeEncoding.GetBytes(line);
                // Characters outside ASCII become '?' under the default replacement fallback.
                byte[] asciiBytes = Encoding.Convert(unicodeEncoding, asciiEncoding, unicodeBytes);
                fileStream.Write(asciiBytes, 0, asciiBytes.Length);
            }
            ret.Close();
            myConnection.Close();
            fileStream.Flush();
            fileStream.Close();

            ScriptEngine se = new ScriptEngine();

            LANLETRA.HDT.Functions.JTAG.JTagOperation.AssertDBReqAll(true);

            // The prompt comes before the script runs, so the user resets the target first.
            if (!LANLETRA.HDT.Functions.JTAG.JTagLib.Current.IsResetTargetSupported())
            {
                MessageBox.Show("Reset your target system now.");
            }

            try
            {
                se.ExecuteScriptFile(Application.StartupPath + "\\dctinit.pl", null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return true;
        }

    }
}
