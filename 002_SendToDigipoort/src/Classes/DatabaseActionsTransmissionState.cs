/*
 * Keeps program settings, per-user settings and transmission history in the NL tables, overriding
 * DatabaseActions so that normal reads and writes go there instead of the base storage.
 * GetTransactionHistoryFromOldSetting still reaches the base implementation, which lets the
 * migration read the old data. Most statements are built as T-SQL text whose named parameters are
 * filled by a matching Add…Params method, so a builder and its parameter method must always be
 * used together on the same command. The migration-status row in ReportingSettings, the database
 * version lookup and ExecuteNonQueryWithTransaction support the one-time copy, and that copy runs
 * every insert in a single transaction and records a failed status on error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using ServiceStack;

namespace SendToDigipoort.Classes
{
    public class DatabaseActionsTransmissionState : DatabaseActions
    {
        public DatabaseActionsTransmissionState(string strConn, string strPassword) : base(strConn, strPassword)
        {
        }

        /// <summary>
        /// The returned Users carries only programSettings, taken from the newest NLProgramSettings
        /// row, or a new ProgramSettings when the table is empty.
        /// </summary>
        public override object getTransactionHistory(string strTypeName)
        {
            var programSettings = GetProgramSettings();

            Users clsUsers = new Users
            {
                programSettings = programSettings ?? new ProgramSettings()
            };

            return clsUsers;
        }

        /// <summary>
        /// Calls the base implementation directly, skipping the override above, so the data comes
        /// from the storage used before the NL tables.
        /// </summary>
        public object GetTransactionHistoryFromOldSetting(string strTypeName)
        {
            return base.getTransactionHistory(strTypeName);
        }

        /// <summary>
        /// objInput must be a Users, or the cast throws. Only its programSettings are saved.
        /// </summary>
        public override bool updateTransactionHistory(object objInput, string strTypeName)
        {
            Users clsuserInput = (Users)objInput;
            return UpdateProgramSettings(clsuserInput.programSettings);
        }

        private bool UpdateProgramSettings(ProgramSettings programSettings)
        {
            // One batch does the upsert: it inserts when the table has no rows and otherwise
            // updates. The password values are placed in the SQL text by the two builders, and
            // every other value is a parameter.
            string strSQLQuery = "IF NOT EXISTS(SELECT [Id] FROM [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLProgramSettings] )" +
                                 InsertNLProgramSettingsQuery(programSettings) +
                                 " ELSE " + UpdateNLProgramSettingsQuery(programSettings);

            SqlCommand dbCommand = new SqlCommand(strSQLQuery);
            AddProgramSettingsParams(programSettings, dbCommand);
            return executeNonQuery(dbCommand);
        }

        public override bool UpdateUserSetting(UserSettings userSettings, string userName)
        {
            // An upsert keyed on UserName. The insert and update branches share the parameter set
            // built by AddUserSettingParametersToCommand.
            string strSQLQuery = "IF NOT EXISTS(SELECT [Id] FROM [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLUserSettings] WHERE [UserName] = @userName) "
             + InsertNLUserSettingsQuery() + " ELSE " + UpdateNLUserSettingsQuery();

            SqlCommand dbCommand = new SqlCommand(strSQLQuery);
            AddUserSettingParametersToCommand(userSettings, userName, dbCommand);

            return executeNonQuery(dbCommand);
        }

        private void AddUserSettingParametersToCommand(UserSettings userSettings, string userName, SqlCommand dbCommand)
        {
            dbCommand.Parameters.Add("userName", SqlDbType.NVarChar).Value = userName;
            // Only the exact text "1" stores bit 1. Any other value, including null, stores 0, and
            // GetUserSettings maps the bit back to "1" or "0".
            if (userSettings.userSettingsChoice == "1")
            {
                dbCommand.Parameters.Add("userSettingsChoice", SqlDbType.Bit).Value = 1;
            }
            else
            {
                dbCommand.Parameters.Add("userSettingsChoice", SqlDbType.Bit).Value = 0;
            }
            dbCommand.Parameters.Add("lastSourceFile", SqlDbType.NVarChar).Value = userSettings.lastSourceFile;
            dbCommand.Parameters.Add("lastIdentityRole", SqlDbType.Int).Value = userSettings.lastIdentityRole;
            dbCommand.Parameters.Add("lastTaxonomyIdentifier", SqlDbType.NVarChar).Value = userSettings.lastTaxonomyIdentifier;
        }

        public override bool AddTransaction(UserTransaction userTransaction, string userName)
        {
            string strSQLQuery = InsertNLTransmissionStateQuery();

            SqlCommand dbCommand = new SqlCommand(strSQLQuery);
            AddUserTransactionParametersToCommand(userTransaction, userName, dbCommand);

            // The status details are written only when the state insert returned true, because &&
            // short-circuits.
            return executeNonQuery(dbCommand) && AddTransactionStatusDetails(userTransaction.kenmerk, userTransaction.statusInfo, userName);
        }

        private void AddUserTransactionParametersToCommand(UserTransaction userTransaction, string userName, SqlCommand dbCommand)
        {
            Guid guid;
            // A kenmerk that is not a GUID, such as "abc", is stored as Guid.Empty.
            if (!Guid.TryParse(userTransaction.kenmerk, out guid))
            {
                guid = Guid.Empty;
            }
            dbCommand.Parameters.Add("userName", SqlDbType.NVarChar).Value = userName;
            dbCommand.Parameters.Add("kenmerk", SqlDbType.UniqueIdentifier).Value = guid;
            // VAT number and type come from the first status detail, so statusDetail must hold at
            // least one entry, or indexing [0] throws.
            dbCommand.Parameters.Add("identiteitbelanghebbendeNummer", SqlDbType.NVarChar).Value = userTransaction.statusInfo.statusDetail[0].identiteitbelanghebbende.nummer;
            dbCommand.Parameters.Add("identiteitbelanghebbendeType", SqlDbType.NVarChar).Value = userTransaction.statusInfo.statusDetail[0].identiteitbelanghebbende.type;
            dbCommand.Parameters.Add("transactionDate", SqlDbType.NVarChar).Value = userTransaction.transactionDate;
            dbCommand.Parameters.Add("conditions", SqlDbType.NVarChar).Value = userTransaction.statusInfo.conditions;
            dbCommand.Parameters.Add("documentTitle", SqlDbType.NVarChar).Value = userTransaction.documentTitle;
            dbCommand.Parameters.Add("reportingFault", SqlDbType.NVarChar).Value = (object)userTransaction.statusInfo.reportingFault ?? DBNull.Value;
        }

        /// <summary>
        /// The statement holds one guarded insert per status detail, and
        /// AddTransactionStatusDetailsParams fills the numbered parameters that those inserts refer
        /// to.
        /// </summary>
        public override bool AddTransactionStatusDetails(string transactionId, StatusProcessInfo statusProcessInfo, string userName)
        {
            string strSQLQuery = InsertNLTransmissionStatusDetailsQuery(transactionId, statusProcessInfo, userName);

            using (SqlCommand dbCommand = new SqlCommand(strSQLQuery))
            {
                AddTransactionStatusDetailsParams(transactionId, statusProcessInfo, userName, dbCommand);
                return executeNonQuery(dbCommand);
            }
        }

        private void AddTransactionStatusDetailsParams(string transactionId, StatusProcessInfo statusProcessInfo, string userName, SqlCommand dbCommand)
        {
            dbCommand.Parameters.Add("statusUserName", SqlDbType.NVarChar).Value = userName ?? string.Empty;
            dbCommand.Parameters.Add("statusTransactionId", SqlDbType.NVarChar).Value = transactionId ?? string.Empty;
            // The suffix must match InsertNLTransmissionStatusDetailsQuery, which counts from 0
            // over the same list in the same order: three details give statusCode0 through
            // statusCode2. Null status code and error description become DBNull, while a null
            // timestamp or error code becomes an empty string. statusFoutcode is dereferenced, so
            // it must not be null.
            var index = 0;
            foreach (var statusDetail in statusProcessInfo.statusDetail)
            {
                dbCommand.Parameters.Add("statusCode" + index, SqlDbType.NVarChar).Value = (object)statusDetail.statusCode ?? DBNull.Value;
                dbCommand.Parameters.Add("statusDescription" + index, SqlDbType.NVarChar).Value = statusDetail.statusOmschrijving;
                dbCommand.Parameters.Add("statusTimestamp" + index, SqlDbType.NVarChar).Value = statusDetail.tijdstempelStatus ?? string.Empty;
                dbCommand.Parameters.Add("errorCode" + index, SqlDbType.NVarChar).Value = statusDetail.statusFoutcode.foutCode ?? string.Empty;
                dbCommand.Parameters.Add("errorDescription" + index, SqlDbType.NVarChar).Value = (object)statusDetail.statusFoutcode.foutBeschrijving ?? DBNull.Value;
                index++;
            }
        }

        private ProgramSettings GetProgramSettings()
        {
            // Passwords are stored as varbinary, converted to varchar in SQL and then passed
            // through sSerDec. Ordering by Id descending makes the single row read the newest one.
            string strSQLQuery = "SELECT  [UserName], CONVERT(varchar(max),[Password]) as Password ,[proxyChoice] ,[proxyAddress] ,[proxyPort] ,[proxyUsername] , CONVERT(varchar(max),[proxyPassword]) as [proxyPassword],[saveLoginDetails] " +
                  "FROM [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLProgramSettings] order by Id desc";

            ProgramSettings programSettings = null;
            using (SqlConnection dbConnection = new SqlConnection(ConnectionStringBuilder.ConnectionString))
            {
                dbConnection.Open();
                using (SqlCommand dbCommand = new SqlCommand(strSQLQuery, dbConnection))
                {
                    using (var reader = dbCommand.ExecuteReader())
                    {
                        // Returns null when the table is empty. UserName and saveLoginDetails are
                        // read without a DBNull check, while the other columns fall back to empty
                        // strings.
                        if (reader.HasRows)
                        {
                            reader.Read();

                            programSettings = new ProgramSettings
                            {
                                defaultLogin = reader.GetString(reader.GetOrdinal("UserName")),
                                saveLoginDetails = reader.GetBoolean(reader.GetOrdinal("saveLoginDetails")),
                                defaultPassword = sSerDec((reader.GetNullString(reader.GetOrdinal("Password")))),
                                proxyAddress = reader.GetNullString(reader.GetOrdinal("proxyAddress")),
                                proxyUsername = reader.GetNullString(reader.GetOrdinal("proxyUsername")),
                                proxyChoice = reader.GetNullString(reader.GetOrdinal("proxyChoice")),
                                proxyPort = reader.GetNullString(reader.GetOrdinal("proxyPort")),
                                proxyPassword = sSerDec((reader.GetNullString(reader.GetOrdinal("proxyPassword"))))
                            };
                        }
                    }
                }
                dbConnection.Close();
            }

            return programSettings;
        }

        public override UserSettings GetUserSettings(string userName)
        {
            // Returns null when the user has no row. LastSourceFile is read without a DBNull
            // check.
            string strSQLQuery = "SELECT  [UserName], [UserSettingsChoice] ,[LastSourceFile] ,[LastIdentityRole] ,[LastTaxonomyIdentifier] " +
                  "FROM [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLUserSettings] WHERE [UserName] = @pUser";

            UserSettings userSettings = null;
            using (SqlConnection dbConnection = new SqlConnection(ConnectionStringBuilder.ConnectionString))
            {
                dbConnection.Open();
                using (SqlCommand dbCommand = new SqlCommand(strSQLQuery, dbConnection))
                {
                    dbCommand.Parameters.Add("pUser", SqlDbType.NVarChar).Value = userName;

                    using (var reader = dbCommand.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            userSettings = new UserSettings
                            {
                                lastSourceFile = reader.GetString(reader.GetOrdinal("LastSourceFile")),
                                lastIdentityRole = reader.GetInt32(reader.GetOrdinal("LastIdentityRole")),
                                lastTaxonomyIdentifier = reader.GetInt32(reader.GetOrdinal("LastTaxonomyIdentifier")),
                                userSettingsChoice = reader.GetBoolean(reader.GetOrdinal("UserSettingsChoice"))
                                ? "1" : "0"
                            };
                        }
                    }
                }
                dbConnection.Close();
            }

            return userSettings;
        }

        public override UserTransactions GetTransmissionState(string userName)
        {
            // The inner join keeps, for each TransmissionStateId, only the detail row with the
            // highest StatusCode. Each transaction therefore carries one status detail, and its
            // code becomes currentState.
            string strSQLQuery = "SELECT [TransactionId],[VATNumber], [Type] ,ts.[CreatedDatetime] ,[StatusCode] " +
                  ",[StatusDescription] ,[Condition] ,[DocumentName] ,[ErrorCode],[ErrorDescription], [ReportingFault] " +
                  "FROM [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLTransmissionState] ts inner join ( Select  d.* from " +
                  "[" + ConnectionStringBuilder.InitialCatalog + "]. [dbo].[NLTransmissionStatusDetails] d inner join (Select TransmissionStateId, max(statuscode) as statuscode " +
                  "from [dbo].[NLTransmissionStatusDetails] group by TransmissionStateId) ds on ds.statuscode = d.statuscode AND ds.TransmissionStateId = d.TransmissionStateId" +
                  ") td on ts.Id = td.[TransmissionStateId] where [UserName] = @pUser";

            UserTransactions NLUserTransactions = new UserTransactions
            {
                userTransaction = new List<UserTransaction>()
            };
            using (SqlConnection dbConnection = new SqlConnection(ConnectionStringBuilder.ConnectionString))
            {
                dbConnection.Open();
                using (SqlCommand dbCommand = new SqlCommand(strSQLQuery, dbConnection))
                {
                    dbCommand.Parameters.Add("pUser", SqlDbType.NVarChar).Value = userName;

                    using (var reader = dbCommand.ExecuteReader())
                    {
                        // nCount advances on every row, including rows skipped as repeats of a
                        // TransactionId already read. Rows A, A, B therefore give ids 1 and 3.
                        var nCount = 1;
                        while (reader.Read())
                        {
                            var transactionId = reader.GetGuid(reader.GetOrdinal("TransactionId")).ToString();
                            // Two detail rows that share the maximum StatusCode would return the
                            // same transaction twice, and this check keeps only the first.
                            var existingTransaction = NLUserTransactions.userTransaction.FirstOrDefault(t => t.kenmerk.Equals(transactionId));

                            if (existingTransaction == null)
                            {
                                var userTransaction = new UserTransaction
                                {
                                    id = nCount.ToString(),
                                    transactionDate = reader.GetString(reader.GetOrdinal("CreatedDatetime")),
                                    kenmerk = transactionId,
                                    documentTitle = reader.GetString(reader.GetOrdinal("DocumentName")),
                                    statusInfo = new StatusProcessInfo()
                                    {
                                        conditions = reader.GetString(reader.GetOrdinal("Condition")),
                                        reportingFault = reader.GetNullString(reader.GetOrdinal("ReportingFault"))
                                    },
                                    currentState = reader.GetInt32(reader.GetOrdinal("StatusCode")).ToString()
                                };
                                userTransaction.statusInfo.statusDetail = new List<StatusProcessDetail>() {
                                    GetStatusProcessDetail(reader, transactionId)
                                };
                                NLUserTransactions.userTransaction.Add(userTransaction);
                            }
                            nCount++;
                        }
                    }
                }
                dbConnection.Close();
            }

            return NLUserTransactions;
        }

        private StatusProcessDetail GetStatusProcessDetail(SqlDataReader sqlDataReader, string transactionId)
        {
            // StatusDescription fills both statusDetails and statusOmschrijving. VATNumber and
            // Type are read without a DBNull check.
            return new StatusProcessDetail
            {
                kenmerk = transactionId,
                statusCode = sqlDataReader.GetInt32(sqlDataReader.GetOrdinal("StatusCode")).ToString(),
                statusDetails = sqlDataReader.GetNullString(sqlDataReader.GetOrdinal("StatusDescription")),
                statusOmschrijving = sqlDataReader.GetNullString(sqlDataReader.GetOrdinal("StatusDescription")),
                statusFoutcode = new StatusFoutCodeDetails
                {
                    foutCode = sqlDataReader.GetNullString(sqlDataReader.GetOrdinal("ErrorCode")),
                    foutBeschrijving = sqlDataReader.GetNullString(sqlDataReader.GetOrdinal("ErrorDescription"))
                },
                identiteitbelanghebbende = new IndentiteitbelanghebbendeDetails
                {
                    nummer = sqlDataReader.GetString(sqlDataReader.GetOrdinal("VATNumber")),
                    type = sqlDataReader.GetString(sqlDataReader.GetOrdinal("Type"))
                }
            };
        }

        public string GetNLDigiportMigrationStatus(string defaultStatus)
        {
            // Returns defaultStatus when no setting row exists. A DBNull value becomes an empty
            // string through ToString.
            string strStatus = defaultStatus;
            string strSQLQuery = "SELECT ReportingSettingsValue FROM " +
                " [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[ReportingSettings] WHERE ReportingSettingsName = @reportingSettingsName";

            using (SqlCommand dbCommand = new SqlCommand(strSQLQuery))
            {
                dbCommand.Parameters.Add("reportingSettingsName", SqlDbType.NVarChar).Value = "NLDigiPortDataMigrationStatus";

                System.Data.DataTable dt = readFromDatabase(dbCommand);
                if (dt.Rows.Count > 0)
                {
                    strStatus = dt.Rows[0].ItemArray[0].ToString();
                }
            }

            return strStatus;
        }

        public Version GetRMVersion()
        {
            Version curVersion = new Version(0, 0);
            // Reads the version from DatabaseState when that table exists, and otherwise from the
            // table named "Database State".
            string strSQLQuery = "IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='DatabaseState') " +
                  "SELECT [KeyValue] FROM [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[DatabaseState] WHERE [KeyName] = 'LatestRMVersion'" +
                  "ELSE " +
                  "SELECT [LatestRMVersion] FROM [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[Database State]";

            using (SqlCommand dbCommand = new SqlCommand(strSQLQuery))
            {
                DataTable dt = readFromDatabase(dbCommand);
                if (dt.Rows.Count > 0)
                {
                    Version newVersion = new Version(0, 0);
                    try
                    {
                        newVersion = new Version(dt.Rows[0].ItemArray[0].ToString());
                    }
                    catch { newVersion = new Version(0, 0); }

                    curVersion = new Version(newVersion.Major, newVersion.Minor);
                }
            }

            return curVersion;
        }


        public bool CheckNLDigiportTransactionHistoryExists()
        {
            string strSQLQuery = "SELECT 1 FROM " +
                " [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[ReportingSettings] WHERE ReportingSettingsName in ('DigiportTransactionHistoryNew','DigiportTransactionHistory')";

            // True only when the scalar result equals 1, that is when a row with either old
            // setting name is found.
            return executeScalarQuery(strSQLQuery) == 1;
        }

        /// <summary>
        /// Returns SQL text without running it. Single quotes are doubled, so O'k becomes 'O''k',
        /// and a null flag concatenates as an empty literal. The insert branch stores type 0 and an
        /// empty Owner.
        /// </summary>
        public string CreateNLDigiportMigrationStatusQuery(string flag)
        {
            var escapedFlag = flag?.Replace("'", "''");
            var strSQLQuery = "IF EXISTS(SELECT 1 FROM " +
                    "[" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[ReportingSettings] WHERE ReportingSettingsName = 'NLDigiPortDataMigrationStatus') " +
                "UPDATE " +
                "[" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[ReportingSettings] SET [ReportingSettingsValue] = '" + escapedFlag + "' WHERE [ReportingSettingsName] = 'NLDigiPortDataMigrationStatus' " +
                    "ELSE " +
                "INSERT INTO " +
                "[" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[ReportingSettings] ([ReportingSettingsName],[ReportingSettingsValue],[ReportingSettingsType],[Owner]) " +
                "VALUES('NLDigiPortDataMigrationStatus','" + escapedFlag + "',0,'') ";

            return strSQLQuery;
        }

        private void AddProgramSettingsParams(ProgramSettings programSettings, SqlCommand dbCommand)
        {
            // Both passwords are missing here on purpose, because InsertNLProgramSettingsQuery and
            // UpdateNLProgramSettingsQuery put them into the SQL text. The bool is stored as bit 1
            // or 0.
            dbCommand.Parameters.Add("defaultLogin", SqlDbType.NVarChar).Value = programSettings.defaultLogin;
            dbCommand.Parameters.Add("proxyChoice", SqlDbType.NVarChar).Value = (object)programSettings.proxyChoice ?? DBNull.Value;
            dbCommand.Parameters.Add("proxyAddress", SqlDbType.NVarChar).Value = (object)programSettings.proxyAddress ?? DBNull.Value;
            dbCommand.Parameters.Add("proxyPort", SqlDbType.NVarChar).Value = (object)programSettings.proxyPort ?? DBNull.Value;
            dbCommand.Parameters.Add("proxyUsername", SqlDbType.NVarChar).Value = (object)programSettings.proxyUsername ?? DBNull.Value;
            dbCommand.Parameters.Add("saveLoginDetails", SqlDbType.Bit).Value = programSettings.saveLoginDetails ? 1 : 0;
        }

        private string InsertNLProgramSettingsQuery(ProgramSettings programSettings)
        {

            // A null or empty password is stored as SQL null. Any other value goes through sSerEnc
            // and is wrapped in CONVERT(varbinary(max), '…'), which GetProgramSettings reverses
            // with CONVERT(varchar(max)).
            string strDefaultPassword = string.IsNullOrEmpty(programSettings.defaultPassword) ? "null" : " CONVERT(varbinary(max),'" + sSerEnc(programSettings.defaultPassword) + "')";
            string strProxyPassword = string.IsNullOrEmpty(programSettings.proxyPassword) ? "null" : " CONVERT(varbinary(max),'" + sSerEnc(programSettings.proxyPassword) + "')";
            return "INSERT INTO [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLProgramSettings] " +
                "([UserName],[Password],[proxyChoice],[proxyAddress],[proxyPort],[proxyUsername],[proxyPassword],[saveLoginDetails]) VALUES (" +
                "@defaultLogin," + strDefaultPassword + ",@proxyChoice,@proxyAddress,@proxyPort,@proxyUsername," + strProxyPassword + ",@saveLoginDetails)";
        }

        /// <summary>
        /// The state insert comes first, so the subquery in the detail inserts finds the new row's
        /// Id within the same batch. The command needs both AddUserTransactionParametersToCommand
        /// and AddTransactionStatusDetailsParams.
        /// </summary>
        public string CreateUserTransactionQuery(UserTransaction userTransaction, string userName)
        {
            string strInsertUSerTransctionSQL = InsertNLTransmissionStateQuery();

            string strInsertStatusDetailsSQL = InsertNLTransmissionStatusDetailsQuery(userTransaction.kenmerk, userTransaction.statusInfo, userName);

            return strInsertUSerTransctionSQL + strInsertStatusDetailsSQL;
        }

        private string InsertNLTransmissionStatusDetailsQuery(string transactionId, StatusProcessInfo statusProcessInfo, string userName)
        {
            List<string> statusQueries = new List<string>();
            // The subquery finds the parent state row by UserName and TransactionId, so the
            // details must run after that row exists.
            var transmissionStateIDQuery = "(SELECT ID from" +
                                   "[dbo].[NLTransmissionState] where" +
                                   " [UserName] = @statusUserName AND" +
                                    " [TransactionId] = @statusTransactionId)";

            var index = 0;
            foreach (var statusDetail in statusProcessInfo.statusDetail)
            {
                // Each insert is skipped when the same state row already has that StatusCode, so
                // running it again adds no duplicates.
                statusQueries.Add("IF NOT EXISTS(SELECT [Id] FROM " +
                                  "[" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLTransmissionStatusDetails] " +
                                  "WHERE " +
                                  "[TransmissionStateId] = " + transmissionStateIDQuery + " AND [StatusCode] = @statusCode" + index + ") " +
                    "INSERT INTO [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLTransmissionStatusDetails] " +
                    "([TransmissionStateId],[StatusCode],[StatusDescription],[StatusTimestamp],[ErrorCode],[ErrorDescription]) VALUES" +
                    "(" + transmissionStateIDQuery + ",@statusCode" + index +
                    ",@statusDescription" + index +
                    ",@statusTimestamp" + index +
                    ",@errorCode" + index +
                    ",@errorDescription" + index + ")\n\n");
                index++;
            }
            // The per-detail statements are joined with a space. An empty statusDetail list yields
            // empty text.
            return statusQueries.Join(" ");
        }

        private string UpdateNLProgramSettingsQuery(ProgramSettings programSettings)
        {
            string strDefaultPassword = string.IsNullOrEmpty(programSettings.defaultPassword) ? "null" : " CONVERT(varbinary(max),'" + sSerEnc(programSettings.defaultPassword) + "')";
            string strProxyPassword = string.IsNullOrEmpty(programSettings.proxyPassword) ? "null" : " CONVERT(varbinary(max),'" + sSerEnc(programSettings.proxyPassword) + "')";
            // This UPDATE has no WHERE clause, so it sets every row in NLProgramSettings.
            // Passwords are handled as in InsertNLProgramSettingsQuery.
            return "UPDATE [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLProgramSettings] SET " +
                  "[UserName] = @defaultLogin, " +
                  "[proxyChoice] = @proxyChoice, " +
                  "[Password] = " + strDefaultPassword + "," +
                  "[proxyAddress] = @proxyAddress, " +
                  "[proxyPort] = @proxyPort, " +
                  "[proxyUsername] = @proxyUsername, " +
                  "[proxyPassword] =  " + strProxyPassword + ", " +
                  "[saveLoginDetails] = @saveLoginDetails";
        }

        private string InsertNLTransmissionStateQuery()
        {
            // The insert is skipped when the TransactionId is already present, whichever user owns
            // that row.
            return "IF NOT EXISTS(SELECT [Id] FROM [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLTransmissionState] " +
                   "WHERE [TransactionId] = @kenmerk ) " +
                  "INSERT INTO [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLTransmissionState] " +
                  "([UserName],[TransactionId],[VATNumber],[Type],[CreatedDatetime],[Condition],[DocumentName],[ReportingFault]) VALUES" +
                  "(@userName,@kenmerk,@identiteitbelanghebbendeNummer,@identiteitbelanghebbendeType,@transactionDate,@conditions,@documentTitle,@reportingFault)";
        }

        private string UpdateNLUserSettingsQuery()
        {
            // Expects the parameter names that AddUserSettingParametersToCommand adds.
            return "UPDATE [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLUserSettings] SET " +
                "[userSettingsChoice] = @userSettingsChoice, " +
                "[lastSourceFile] = @lastSourceFile, " +
                "[lastIdentityRole] = @lastIdentityRole, " +
                "[lastTaxonomyIdentifier] = @lastTaxonomyIdentifier" +
                " WHERE [UserName] = @userName";
        }

        private string InsertNLUserSettingsQuery()
        {
            return "INSERT INTO [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLUserSettings] " +
            "([UserName],[UserSettingsChoice],[LastSourceFile],[LastIdentityRole],[LastTaxonomyIdentifier])" +
            "VALUES(@userName,@userSettingsChoice,@lastSourceFile,@lastIdentityRole,@lastTaxonomyIdentifier)";
        }


        /// <summary>
        /// Runs the statement instead of returning it. The statement is insert-only, so an existing
        /// row for the user is left unchanged. A failure is logged with the query text and returns
        /// false.
        /// </summary>
        public bool CreateUserSettingQuery(UserSettings userSettings, string userName)
        {
            string logPathName = SendToDigipoortWindow.getAssemblyDirectory + "\\" + SendToDigipoortWindow.getLogName + ".txt";
            string strSQLQuery = "IF NOT EXISTS(SELECT [Id] FROM [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLUserSettings] WHERE [UserName] = @userName) " +
             InsertNLUserSettingsQuery() + "\n\n";
            try
            {

                SqlCommand dbCommand = new SqlCommand(strSQLQuery);
                AddUserSettingParametersToCommand(userSettings, userName, dbCommand);
                return executeNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                var errortag = string.Format("Error occurred in below query execution ,Error message is {0} {1} For query ", ex.Message, ex.InnerException);
                GeneralFunctions.writeToLog(logPathName, (int)GeneralFunctions.bpiTreeViewCreator.bpiDigipoort, errortag + " " + strSQLQuery + ".");
                return false;
            };

        }

        /// <summary>
        /// Program settings, user transactions and user settings are written through one command on
        /// one connection inside one transaction, so either all of them are committed or none are.
        /// failedQuery always holds the text most recently set, so the log names the statement that
        /// failed.
        /// </summary>
        public bool ExecuteNonQueryWithTransaction(ProgramSettings programSettings, List<UserData> userData, string failedStatus)
        {
            SqlTransaction transaction = null;
            bool success = false;
            string logPathName = SendToDigipoortWindow.getAssemblyDirectory + "\\" + SendToDigipoortWindow.getLogName + ".txt";
            string failedQuery = string.Empty;
            using (SqlConnection dbConnection = new SqlConnection(ConnectionStringBuilder.ConnectionString))
            {
                try
                {
                    SqlCommand dbCommand = dbConnection.CreateCommand();
                    dbCommand.CommandTimeout = 60;
                    dbConnection.Open();
                    transaction = dbConnection.BeginTransaction();
                    dbCommand.Transaction = transaction;

                    #region Insert Program settings
                    // A plain INSERT, not an upsert: a row already in NLProgramSettings stays, and
                    // a second one is added.
                    if (programSettings != null)
                    {
                        failedQuery = InsertNLProgramSettingsQuery(programSettings);
                        dbCommand.CommandText = failedQuery;
                        AddProgramSettingsParams(programSettings, dbCommand);
                        dbCommand.ExecuteNonQuery();
                        GeneralFunctions.writeToLog(logPathName, (int)GeneralFunctions.bpiTreeViewCreator.bpiDigipoort, "Digipoort program setting data has been successfully migrated to new schema.");
                    }
                    #endregion

                    foreach (UserData oUser in userData)
                    {
                        // Only the user whose name equals the default login from the program
                        // settings is migrated. All other entries in userData are skipped.
                        if (oUser.userName == programSettings?.defaultLogin)
                        {
                            #region Insert user transaction data 

                            var sTypeName = typeof(UserTransactions).AssemblyQualifiedName;
                            UserTransactions NLUserTransactions = (UserTransactions)sSerDec(oUser.userTransactions, sTypeName);

                            if (NLUserTransactions.userTransaction.Any())
                            {
                                // Keeps only transactions dated after this same date one year ago.
                                // Because the comparison is strict, a transaction at midnight
                                // exactly one year back is dropped. A date text that fails to
                                // parse throws and rolls back the whole copy.
                                var NLUserTransactionsList = NLUserTransactions.userTransaction.Where(t => DateTime.Parse(t.transactionDate) > DateTime.Today.AddYears(-1)).ToList();

                                foreach (UserTransaction userTransaction in NLUserTransactionsList)
                                {
                                    // Create & execute query
                                    dbCommand.Parameters.Clear();
                                    failedQuery = CreateUserTransactionQuery(userTransaction, oUser.userName);
                                    dbCommand.CommandText = failedQuery;
                                    AddUserTransactionParametersToCommand(userTransaction, oUser.userName, dbCommand);
                                    AddTransactionStatusDetailsParams(userTransaction.kenmerk, userTransaction.statusInfo, oUser.userName, dbCommand);
                                    dbCommand.ExecuteNonQuery();
                                }
                            }
                            #endregion

                            #region Insert user settings
                            // The user-settings insert is skipped only for an empty string. Any
                            // other value is passed to sSerDec.
                            if (oUser.userSettings != string.Empty)
                            {
                                sTypeName = typeof(UserSettings).AssemblyQualifiedName;
                                UserSettings userSettings = (UserSettings)sSerDec(oUser.userSettings, sTypeName);
                                failedQuery = "IF NOT EXISTS(SELECT [Id] FROM [" + ConnectionStringBuilder.InitialCatalog + "].[dbo].[NLUserSettings] WHERE [UserName] = @userName) " +
                                     InsertNLUserSettingsQuery() + "\n\n";

                                dbCommand.Parameters.Clear();
                                dbCommand.CommandText = failedQuery;
                                AddUserSettingParametersToCommand(userSettings, oUser.userName, dbCommand);

                                dbCommand.ExecuteNonQuery();
                            }
                            #endregion
                        }
                    }

                    GeneralFunctions.writeToLog(logPathName, (int)GeneralFunctions.bpiTreeViewCreator.bpiDigipoort, "Digipoort user setting & transaction data has been successfully migrated to new schema.");
                    // success becomes true only after the commit, so every exception path returns
                    // false.
                    transaction.Commit();
                    success = true;
                }
                catch (Exception ex)
                {
                    var errortag = string.Format("Failed to load settings data into new schema table. Error occurred in below query execution ,Error message is {0} {1} For query ", ex.Message, ex.InnerException);
                    GeneralFunctions.writeToLog(logPathName, (int)GeneralFunctions.bpiTreeViewCreator.bpiDigipoort, errortag + " " + failedQuery + ".");

                    //Rollback transcation if exception occurs
                    transaction?.Rollback();

                    // This new command is not attached to the rolled-back transaction. It records
                    // failedStatus, so the next run sees the migration as failed.
                    using (SqlCommand dbCommand = new SqlCommand(CreateNLDigiportMigrationStatusQuery(failedStatus)))
                    {
                        executeNonQuery(dbCommand);
                    }
                }
                finally { dbConnection.Close(); }
            };
            return success;
        }
    }
}
