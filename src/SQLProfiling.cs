/*
 * Writes a SQL statement to its own log file, but only when the folder C:\TSQL exists and a table
 * name is given, naming the file after the UTC time to the millisecond, the operation and the
 * table.
 */
namespace Silver.BusinessEntities;

 
 using System;
 using System.IO;
 using System.Globalization;
 
 public class SQLProfiling
   {
     public static void ProfileStatement(string sqlOperation, string tableName, string sqlStatement)
       {
                  string logPath = @"C:\TSQL";

                  if (Directory.Exists(logPath) && tableName.Length > 0)
                    {
                    // For a table list like "[dbo].[Orders] AS o, Items" only "[dbo].[Orders] AS
                    // o" is kept; the alias is then cut and brackets and dots removed, giving
                    // "dboOrders".
                    if (tableName.Contains(","))
                      {
                      tableName = tableName.Split(',')[0].Trim();
                      }

                    if (tableName.Contains(" AS "))
                      {
                      tableName = tableName.Substring(0, tableName.IndexOf(" AS ")).Trim();
                      }

                    tableName = tableName.Replace("[", "").Replace("]", "").Replace(".", ""); 

                    string filename = string.Format("{0}_{1}_{2}.log", DateTime.UtcNow.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture), sqlOperation, tableName);

                    File.WriteAllText(Path.Combine(logPath, filename), sqlStatement);
                    }
       }
   }
