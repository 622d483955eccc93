/*
 * Gives SQL Server access from a connection string that is parsed once into
 * ConnectionStringBuilder. Each query method opens its own SqlConnection, binds the caller's
 * SqlCommand to it and disposes the connection when the call ends. Stored settings are strings
 * encrypted by an Authentication built from the constructor's password. Typed values are also
 * JSON-serialised with ServiceStack.Text, so sSerDec decrypts first and then deserialises. Derived
 * classes supply the per-user storage of settings, transactions and status details through the
 * abstract members.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using ServiceStack.Text;

namespace SendToDigipoort.Classes
{
    /// <summary>
    /// Database access of Send To Digipoort: connection, queries and the encryption of stored values
    /// </summary>
    public abstract class DatabaseActions
    {
        /// <summary>
        /// Holds the encryption key given to the constructor; only sSerEnc and sSerDec use it.
        /// </summary>
        private readonly Authentication _clsAuthentication;

        public SqlConnectionStringBuilder ConnectionStringBuilder { get; }

        protected DatabaseActions(string strConn, string strPassword)
        {
            ConnectionStringBuilder = new SqlConnectionStringBuilder(strConn);
            _clsAuthentication = new Authentication(strPassword);
        }

        /// <summary>
        /// Returns false only for a SqlException; any other exception reaches the caller. The
        /// command is only bound to the temporary connection here and is not disposed, so the
        /// caller still owns it.
        /// </summary>
        public bool executeNonQuery(SqlCommand dbCommand)
        {
            using (SqlConnection dbConnection = new SqlConnection(ConnectionStringBuilder.ConnectionString))
            {
                try
                {
                    dbConnection.Open();
                    dbCommand.Connection = dbConnection;
                    dbCommand.ExecuteNonQuery();
                    return true;
                }
                catch (SqlException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// There is no explicit Open because SqlDataAdapter.Fill opens a closed connection and
        /// closes it again. Errors are not caught, and an empty result set gives a table with
        /// columns but no rows.
        /// </summary>
        public DataTable readFromDatabase(SqlCommand dbCommand)
        {
            DataTable dt = new DataTable();
            using (SqlConnection dbConnection = new SqlConnection(ConnectionStringBuilder.ConnectionString))
            {
                dbCommand.Connection = dbConnection;
                using (SqlDataAdapter dbAdapter = new SqlDataAdapter(dbCommand))
                {
                    dbAdapter.Fill(dt);
                }
            }
            return dt;
        }

        public int executeScalarQuery(string strSQLQuery)
        {
            using (SqlConnection dbConnection = new SqlConnection(ConnectionStringBuilder.ConnectionString))
            using (SqlCommand dbCommand = new SqlCommand(strSQLQuery, dbConnection))
            {
                dbConnection.Open();
                object objValue = dbCommand.ExecuteScalar();
                // ExecuteScalar gives null when no row comes back, and Convert.ToInt32(null) is 0.
                // A NULL column is turned into 0 as well, so "no row" and "NULL" cannot be told
                // apart from the result.
                return Convert.IsDBNull(objValue) ? 0 : Convert.ToInt32(objValue);
            }
        }

        public string sSerEnc(string strInput)
        {
            return _clsAuthentication.encrypt(strInput);
        }

        public string sSerDec(string strInput)
        {
            // A null or empty stored value comes back as an empty string without calling decrypt.
            return string.IsNullOrEmpty(strInput) ? string.Empty : _clsAuthentication.decrypt(strInput);
        }

        public object sSerDec(string strInput, string strTypeName)
        {
            // Decrypts first, then deserialises into the type named by strTypeName. Type.GetType
            // needs an assembly-qualified name to find a type in another assembly, which is why
            // callers pass AssemblyQualifiedName.
            return JsonSerializer.DeserializeFromString(sSerDec(strInput), Type.GetType(strTypeName));
        }

        /// <summary>
        /// Settings of the old schema: the encrypted Users stored in ReportingSettings
        /// </summary>
        public virtual object getTransactionHistory(string strTypeName)
        {
            // The newer setting name is tried first and the older one is the fallback. The first
            // name whose row has a non-NULL value wins.
            foreach (string strSettingName in new[] { "DigiportTransactionHistoryNew", "DigiportTransactionHistory" })
            {
                // The catalog name from the connection string is pasted into the bracketed table
                // path, while the setting name goes in as a typed parameter.
                using (SqlCommand dbCommand = new SqlCommand("SELECT [ReportingSettingsValue] FROM [" + ConnectionStringBuilder.InitialCatalog +
                    "].[dbo].[ReportingSettings] WHERE [ReportingSettingsName] = @reportingSettingsName"))
                {
                    dbCommand.Parameters.Add("reportingSettingsName", SqlDbType.NVarChar).Value = strSettingName;
                    DataTable dt = readFromDatabase(dbCommand);
                    if (dt.Rows.Count > 0 && !Convert.IsDBNull(dt.Rows[0][0]))
                    {
                        return sSerDec(dt.Rows[0][0].ToString(), strTypeName);
                    }
                }
            }
            // Null means neither setting row exists or both values are NULL.
            return null;
        }

        /// <summary>
        /// Counterpart of getTransactionHistory: stores objInput under the given type name and
        /// reports whether that worked.
        /// </summary>
        public abstract bool updateTransactionHistory(object objInput, string strTypeName);

        public abstract bool UpdateUserSetting(UserSettings userSettings, string userName);

        public abstract bool AddTransaction(UserTransaction userTransaction, string userName);

        public abstract bool AddTransactionStatusDetails(string transactionId, StatusProcessInfo statusProcessInfo, string userName);

        public abstract UserSettings GetUserSettings(string userName);

        public abstract UserTransactions GetTransmissionState(string userName);
    }
}
