using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Runtime.Serialization.Json;

#pragma warning disable SYSLIB0011 // Type or member is obsolete
namespace Silver.BusinessEntities
{
    /// <summary>
    /// Only static members; the type holds no state.
    /// </summary>
    [Serializable]
    public class DataAdapter
    {
        /// <summary>
        /// Converts a list of dictionaries representing JSON objects into a DataSet.
        /// </summary>
        /// <remarks>Each dictionary in the input list should represent a record with column names as
        /// keys and column values as dictionary values. The method assumes that all dictionaries have the same set of
        /// keys as the first dictionary in the list, which is used to define the DataTable schema. If the input list is
        /// null or empty, the DataTable in the returned DataSet is empty.</remarks>
        /// <param name="jsonDictionaryList">A list of dictionaries, where each dictionary represents a JSON object with column names as keys and
        /// column values as values. The first dictionary in the list is used to determine the DataTable schema.</param>
        /// <returns>A DataSet containing a single DataTable created from the provided list of dictionaries.</returns>
        public static DataSet JsonDictionaryToDataSet(List<Dictionary<string, object>> jsonDictionaryList)
        {
            // Stays null only if no table is built; since JsonDictionaryToDataTable always returns
            // a table, a null or empty list still gives a set with one empty table.
            DataSet dataSet = null;
            var dataTable = JsonDictionaryToDataTable(jsonDictionaryList);

            if (dataTable != null)
            {
                dataSet = new DataSet();
                dataSet.Tables.Add(dataTable);
            }
            return dataSet;
        }

        /// <summary>
        /// Converts a list of dictionaries representing JSON objects into a DataTable.
        /// </summary>
        /// <remarks>The method uses the keys of the first dictionary in the list to define the columns
        /// of the resulting DataTable. If the input list is null or empty, an empty DataTable is returned. Missing keys in
        /// subsequent dictionaries result in empty values for those columns in the corresponding rows.</remarks>
        /// <param name="jsonDictionaryList">A list of dictionaries, where each dictionary represents a row of data with column names as keys and
        /// column values as dictionary values. The first dictionary in the list is used to determine the schema of the
        /// resulting DataTable.</param>
        /// <returns>A DataTable containing the data from the specified list of dictionaries. The table structure is defined by
        /// the keys of the first dictionary.</returns>
        public static DataTable JsonDictionaryToDataTable(List<Dictionary<string, object>> jsonDictionaryList)
        {
            // The columns are untyped, so every column defaults to string and each value is stored
            // in that column.
            var result = new DataTable();

            // build the table schema
            if (jsonDictionaryList != null && jsonDictionaryList.Count > 0)
            {
                // Only the first record's keys define the columns; a key that appears only in
                // later records makes the row assignment throw ArgumentException.
                foreach (var key in jsonDictionaryList[0].Keys)
                {
                    var column = new DataColumn();
                    column.ColumnName = key;
                    result.Columns.Add(column);
                }

                foreach (var record in jsonDictionaryList)
                {
                    var row = result.NewRow();
                    foreach (var key in record.Keys)
                    {
                        // A null value throws because DataRow needs DBNull.Value; keys missing
                        // from a record leave that column DBNull.
                        row[key] = record[key];
                    }
                    result.Rows.Add(row);
                }

            }

            return result;
        }
    }
}
#pragma warning restore SYSLIB0011 // Type or member is obsolete
