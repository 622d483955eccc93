/*
 * Supplies the database connection string, either from a fixed registry value or from a caller,
 * and strips parts that the Entity Framework context is not meant to receive.
 */
using System.Linq;
using Microsoft.Win32;

namespace VATReportingFiler
{
    public class ConnectionStrings
    {
        public static string GetEngineWarehouseConnectionString()
        {
            // Registry.GetValue returns the "" default when the value name is missing but null
            // when the key itself is missing.
            return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\VAT Applications\ReportingCheck\Settings",
                "EngineWarehouse Connection String",
                "");
        }
        
        public static string CleanupConnectionString(string connectionString)
        {
            // Drops segments that begin exactly with "Provider" or "DataTypeCompatibility"; e.g.
            // "Provider=X;Data Source=Y" becomes "Data Source=Y"; a leading space or other casing
            // is not removed.
            var cons = connectionString.Split(';').ToList().Where(s => !s.StartsWith("Provider")).ToArray();
            cons = cons.ToList().Where(s => !s.StartsWith("DataTypeCompatibility")).ToArray();
            return string.Join(";", cons);
        }
    }
}
