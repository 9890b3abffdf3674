// Stand-in for System.Data.OleDb (Windows-only): OleDbDataAdapter; Fill reads through OleDbCommand, which hands on to Microsoft.Data.Sqlite.
using System.Data.Common;

namespace System.Data.OleDb;

/// <summary>
/// DbDataAdapter over an <see cref="OleDbCommand"/>: Fill(DataSet) and Fill(DataTable) run the select
/// command's reader, whose columns carry the OLE DB types, opening and closing a closed connection itself.
/// </summary>
public sealed class OleDbDataAdapter : DbDataAdapter {
	public OleDbDataAdapter() { }

	public OleDbDataAdapter(OleDbCommand selectCommand) {
		SelectCommand = selectCommand;
	}
}
