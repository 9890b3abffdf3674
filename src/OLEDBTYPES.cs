/*
 * Provider names that builders compare against their upper-cased OLE DB type.
 */
namespace Silver.BusinessEntities;
public class OLEDBTYPES {
	public static readonly string MSSQLSERVER = "MSSQLSERVER";
	public static readonly string MSACCESS = "MSACCESS";
	public static readonly string SQLBASE = "SQLBASE";
}
