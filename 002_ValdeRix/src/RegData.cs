using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using ValdeRix.ViewModels;

namespace ValdeRix
{
    /// <summary>
    /// The registration of this copy, kept encrypted in the RegData table of the stock database. A
    /// copy is unregistered until a registration file (.srg) is imported; unregistering keeps the
    /// Id, so that file cannot register the copy again.
    /// </summary>
    [Serializable]
    public class RegData
    {
        public const string NoRegistrationName = "sem registro";

        public RegData()
        {
            Id = Util.NewGuid();
            RegistrationName = NoRegistrationName;
            RegisteredApp = false;
        }

        public string Id { get; set; }

        public string RegistrationName { get; set; }

        public bool RegisteredApp { get; set; }

        /// <summary>
        /// The stored record, or an unregistered one when there is none or it cannot be read.
        /// </summary>
        public static RegData LoadRegistrationInfo()
        {
            RegData reg = null;
            try
            {
                App.ResConnection.Open();
                OleDbDataReader dr = Util.GetResDataReader("Select Data From RegData", null);
                if (dr.Read() && !dr.IsDBNull(0))
                {
                    reg = Util.DesserializeObject<RegData>(Util.DecryptBytes(Util.GetLongBinaryValue(dr, 0), null));
                }
                dr.Close();
            }
            catch
            {
                reg = null;
            }
            finally
            {
                if (App.ResConnection.State == ConnectionState.Open)
                    App.ResConnection.Close();
            }
            return reg ?? new RegData();
        }

        /// <summary>
        /// A record without Id or name does not count as registered.
        /// </summary>
        public void VerifyRegistrationInfo()
        {
            if (string.IsNullOrEmpty(Id) || string.IsNullOrEmpty(RegistrationName) || RegistrationName == NoRegistrationName)
            {
                RegisteredApp = false;
            }
        }

        /// <summary>
        /// Replaces the stored record by this one.
        /// </summary>
        public void Save(bool overwrite)
        {
            try
            {
                App.ResConnection.Open();
                OleDbCommand cmd = new OleDbCommand("Delete * From RegData", App.ResConnection);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
                cmd.CommandText = "Insert Into RegData (Id, Data) Values (@Id, @Data)";
                cmd.Parameters.AddWithValue("@Id", Id);
                cmd.Parameters.AddWithValue("@Data", Util.EncryptBytes(Util.SerializeObject(this), null));
                if (cmd.ExecuteNonQuery() == 0)
                    throw new LocalHandledException("Erro no salvamento das informações de registro.");
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
            }
            finally
            {
                if (App.ResConnection.State == ConnectionState.Open)
                    App.ResConnection.Close();
            }
        }

        /// <summary>
        /// Marks this copy unregistered and stores it with its Id.
        /// </summary>
        public void Unregister()
        {
            RegisteredApp = false;
            Save(true);
        }

        /// <summary>
        /// Registration files are made by the vendor, not by this program: it refuses, and the
        /// caller shows the message.
        /// </summary>
        public static void GenerateRegdataFile(string customerName)
        {
            throw new LocalHandledException("A geração de arquivos de registro não está disponível nesta cópia do programa.");
        }
    }
}
