using System;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace ValdeRix
{
    /// <summary>
    /// Creates a missing Access (Jet 4.0) database from its schema script, the embedded resource
    /// ValdeRix.Data.&lt;scriptName&gt;.sql. In a script, lines starting with "--" are comments
    /// and each statement ends with ';'.
    /// </summary>
    public static class SchemaScripts
    {
        public static void CreateIfMissing(string fileName, string connectionString, string scriptName)
        {
            if (File.Exists(fileName))
            {
                return;
            }
            bool created = false;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

                // ADOX is late-bound, so the project needs no COM reference. The password in the
                // connection string becomes the database password.
                Type catalogType = Type.GetTypeFromProgID("ADOX.Catalog", true);
                object catalog = Activator.CreateInstance(catalogType);
                try
                {
                    catalogType.InvokeMember("Create", BindingFlags.InvokeMethod, null, catalog, new object[] { connectionString });
                    created = true;
                    object activeConnection = catalogType.InvokeMember("ActiveConnection", BindingFlags.GetProperty, null, catalog, null);
                    activeConnection.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, activeConnection, null);
                    Marshal.ReleaseComObject(activeConnection);
                }
                finally
                {
                    Marshal.ReleaseComObject(catalog);
                }

                StringBuilder script = new StringBuilder();
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ValdeRix.Data." + scriptName + ".sql"))
                {
                    if (stream == null)
                    {
                        throw new FileNotFoundException("Script de criação do banco de dados não encontrado: " + scriptName + ".sql");
                    }
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (!line.TrimStart().StartsWith("--"))
                            {
                                script.AppendLine(line);
                            }
                        }
                    }
                }

                // Pooling is turned off so that closing the connection really closes the file,
                // which the caller may copy right afterwards.
                OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder(connectionString);
                builder["OLE DB Services"] = -4;
                using (OleDbConnection con = new OleDbConnection(builder.ConnectionString))
                {
                    con.Open();
                    foreach (string statement in script.ToString().Split(';'))
                    {
                        if (statement.Trim().Length > 0)
                        {
                            using (OleDbCommand cmd = new OleDbCommand(statement.Trim(), con))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A half-built file is removed, so the next start creates it again.
                if (created)
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch
                    {
                    }
                }
                Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
            }
        }
    }
}
