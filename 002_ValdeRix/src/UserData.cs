/*
 * Looks up one row of the Users table through the shared App.Connection and maps it to a UserData.
 * The method opens the connection for the query and closes it afterwards; the class keeps no
 * connection of its own.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;

namespace ValdeRix
{
    /// <summary>
    /// A user of the login window (table Users of the user database); Id -1 means no user.
    /// </summary>
    public class UserData
    {
        public UserData()
        {
            Id = -1;
        }

        public int Id { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The user with that login, or null.
        /// </summary>
        public static UserData Fetch(string userId)
        {
            UserData user = null;
            try
            {
                App.Connection.Open();
                // Password is bracketed because PASSWORD is a reserved word in Access SQL.
                OleDbCommand cmd = new OleDbCommand("Select Id, UserId, [Password] From Users Where UserId=@UserId", App.Connection);
                cmd.CommandType = CommandType.Text;
                // OleDb matches parameters by position, not by the @UserId name.
                cmd.Parameters.AddWithValue("@UserId", userId);
                OleDbDataReader dr = cmd.ExecuteReader();
                // Only the first matching row is read. GetString throws on a NULL UserId or
                // Password, and that error goes to ThrowProcError.
                if (dr.Read())
                {
                    user = new UserData { Id = dr.GetInt32(0), UserId = dr.GetString(1), Password = dr.GetString(2) };
                }
                dr.Close();
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
            }
            finally
            {
                // Closing in finally happens on every path, which keeps the shared connection
                // ready for the next Open; opening a connection that is already open would throw.
                if (App.Connection.State == ConnectionState.Open)
                    App.Connection.Close();
            }
            return user;
        }
    }
}
