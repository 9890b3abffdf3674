/*
 * Holds the name parts that qualify tables and columns, plus an alias and a collation, all
 * defaulting to empty strings. Copy takes all six fields from another instance, and Reduce blanks
 * the server, then the database, where they match another instance, so names in the same location
 * are written shorter. The two-argument constructor copies, then reduces.
 */
namespace Silver.BusinessEntities
{
	public class SQLQualifiers
	{
		// server
		public string ServerName = "";
		public string DatabaseName = "";
		public string SchemaName = "";
		public string TableName = "";
		public string TableAlias = "";
		public string Collation = "";

		// ctor's
		public SQLQualifiers()
		{
		}
		public SQLQualifiers(SQLQualifiers qualifiers)
		{
			Copy(qualifiers);
		}
		public SQLQualifiers(SQLQualifiers qualifiers, SQLQualifiers reduceQualifiers)
		{
			Copy(qualifiers);
			Reduce(reduceQualifiers);
		}

		// methods
		public void Copy(SQLQualifiers qualifiers)
		{
			// A null source leaves every field at its current value.
			if (qualifiers != null)
			{
				this.ServerName = qualifiers.ServerName;
				this.DatabaseName = qualifiers.DatabaseName;
				this.SchemaName = qualifiers.SchemaName;
				this.TableName = qualifiers.TableName;
				this.TableAlias = qualifiers.TableAlias;
				this.Collation = qualifiers.Collation;
			}
		}
		public void Reduce(SQLQualifiers qualifiers)
		{
			if (qualifiers != null)
			{
				// The database is cleared only when the server also matches: {S, D} reduced by {S,
				// D} gives {"", ""}, while by {S, E} it gives {"", D}. Schema, table, alias and
				// collation are never touched.
				if (qualifiers.ServerName == this.ServerName)
				{
					this.ServerName = "";
					if (qualifiers.DatabaseName == this.DatabaseName)
					{
						this.DatabaseName = "";
					}
				}
			}
		}
	}

}
