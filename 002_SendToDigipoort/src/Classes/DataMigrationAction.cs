/*
 * Migrates stored settings and transaction history from the older storage into the new NL tables,
 * and records the outcome in a migration-status setting. doMigration builds one shared instance
 * under a lock, runs MigrateDataToNewSchema, and shows an error box when that returns false. The
 * instance reads the migration status once, in its constructor, so every later call decides on
 * that cached value and does not read it again. DatabaseActionsTransmissionState does the reads,
 * the writes and the status updates, and its ExecuteNonQueryWithTransaction performs the copy
 * inside one SQL transaction.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

namespace SendToDigipoort.Classes
{
    public class DataMigrationAction
    {
        private static DataMigrationAction _instance;
        private DatabaseActionsTransmissionState _clsDatabaseActionsTranState;
        private Users _clsUserList;
        private readonly string _strLogPath;
        private enum DataMigrationStatus
        {
            Pending,
            Success,
            Failed,
        }

        private readonly string _isDataMigrated;
        /// <summary>
        /// Lowest major.minor at which a migration already marked Failed is tried again: 21.5 is
        /// below it and gets no retry, while 21.6 and 21.7 are retried.
        /// </summary>
        private readonly Version _fixedVersion = new Version(21, 6);
        private static string _error_message;
        /// <summary>
        /// Pending is the fallback status, so a database with no status row is treated as not yet
        /// migrated.
        /// </summary>
        private DataMigrationAction(string _strConnection)
        {
            _clsDatabaseActionsTranState = new DatabaseActionsTransmissionState(_strConnection, "ENCRYPTION_PASSWORD_PLACEHOLDER");
            _strLogPath = SendToDigipoortWindow.getAssemblyDirectory + "\\" + SendToDigipoortWindow.getLogName + ".txt";
            _isDataMigrated = _clsDatabaseActionsTranState.GetNLDigiportMigrationStatus(DataMigrationStatus.Pending.ToString());
        }

        private static object _syncLock = new object();
        /// <summary>
        /// Only the connection string from the first call builds the instance, and later calls
        /// ignore their argument. Returns false after showing the error box, so the caller can go
        /// on with the previous settings.
        /// </summary>
        public static bool doMigration(string _strConnection)
        {
            if (_instance == null)
            {
                lock (_syncLock)
                {
                    // Checked again inside the lock so that two threads that both passed the outer
                    // check still build only one instance.
                    if (_instance == null)
                    {
                        _instance = new DataMigrationAction(_strConnection);
                    }
                }
            }
            if (!_instance.MigrateDataToNewSchema())
            {
                _error_message = "Error occurred during settings data migration to new schema, please log with support team.\n\nYou can still continue with settings from previous schema.";
                MessageBox.Show(_error_message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        private bool MigrateDataToNewSchema()
        {
            //if migration is already success then exit
            if (_isDataMigrated == DataMigrationStatus.Success.ToString()) return true;

            try
            {
                GeneralFunctions.writeToLog(_strLogPath, (int)GeneralFunctions.bpiTreeViewCreator.bpiDigipoort, "Current NL Digiport DataMigrationStatus- " + _isDataMigrated);

                // With neither old history setting present there is nothing to carry over, so
                // Success is written and later runs return at the first check.
                if (!_clsDatabaseActionsTranState.CheckNLDigiportTransactionHistoryExists())
                {
                    using (SqlCommand dbCommand = new SqlCommand())
                    {
                        dbCommand.CommandText = _clsDatabaseActionsTranState.CreateNLDigiportMigrationStatusQuery(DataMigrationStatus.Success.ToString());
                        _clsDatabaseActionsTranState.executeNonQuery(dbCommand);
                    }
                    return true;
                }

                // When neither migration case below applies, for example Failed on version 21.5 or
                // a status text that matches no enum name, control reaches the last return, which
                // yields false because Success was already handled at the top.
                var rmVersion = _clsDatabaseActionsTranState.GetRMVersion();

                //if migration status is Pending, or Failed with rm version 21.6 or later, continue migration.
                if (_isDataMigrated == DataMigrationStatus.Pending.ToString() || (_isDataMigrated.Equals(DataMigrationStatus.Failed.ToString()) && !(rmVersion.CompareTo(_fixedVersion) < 0)))
                {
                    var sTypeName = typeof(Users).AssemblyQualifiedName;
                    _clsUserList = (Users)_clsDatabaseActionsTranState.GetTransactionHistoryFromOldSetting(sTypeName);
                        
                    // No old data counts as success, but no status is written, so a later run goes
                    // through this path again.
                    if (_clsUserList == null)
                    {
                       return true;
                    }
                    // Failed is the status to record if the transactional copy throws. Success is
                    // written only after the copy returns true.
                    if (_clsDatabaseActionsTranState.ExecuteNonQueryWithTransaction(_clsUserList.programSettings, _clsUserList.userData, DataMigrationStatus.Failed.ToString()))
                    {
                        using (SqlCommand dbCommand = new SqlCommand(_clsDatabaseActionsTranState.CreateNLDigiportMigrationStatusQuery(DataMigrationStatus.Success.ToString())))
                        {
                            _clsDatabaseActionsTranState.executeNonQuery(dbCommand);
                        }
                        GeneralFunctions.writeToLog(_strLogPath, (int)GeneralFunctions.bpiTreeViewCreator.bpiDigipoort, "Digiport reporting setting data has been successfully migrated to new schema.");
                        return true;
                    }
                    
                     return false;
                }

                return _isDataMigrated == DataMigrationStatus.Success.ToString();
            }
            catch (Exception ex)
            {
                // The stored status is left unchanged here, and the false result makes doMigration
                // show the error box.
                GeneralFunctions.writeToLog(_strLogPath, (int)GeneralFunctions.bpiTreeViewCreator.bpiDigipoort, "Failed to load settings data into new schema table, with error message " + ex);
                return false;
            }
        }
    }
}
