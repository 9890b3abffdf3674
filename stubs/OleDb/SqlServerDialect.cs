// Stand-in for System.Data.OleDb (Windows-only): rewrites the SQL Server forms the library emits into SQLite before OleDbCommand hands on to Microsoft.Data.Sqlite.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb;

/// <summary>
/// Rewrites only the SQL Server forms that the library's builders and queries emit and SQLite lacks:
/// N'...' literals, WITH(NOLOCK), COLLATE DATABASE_DEFAULT, dbo. prefixes, @@SERVERNAME, CONVERT(type, x),
/// string concatenation with + next to a string literal, SELECT TOP n, OFFSET n ROWS [FETCH NEXT m ROWS
/// ONLY] (TOP and OFFSET in one SELECT are refused, as SQL Server refuses them), the positional ? markers,
/// and [names] holding a doubled ]] (given as "quoted" names). In CREATE TABLE, uniqueidentifier columns
/// get COLLATE NOCASE, so GUID text compares without case as in SQL Server. String literals, [bracketed]
/// and "quoted" names are set aside first and left as they are; comments are dropped.
/// </summary>
static class SqlServerDialect {
	const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
	// A set-aside literal or name: \u0001index\u0002.
	static readonly Regex SetAside = new("\u0001(\\d+)\u0002");
	static readonly Regex ServerName = new(@"@@SERVERNAME\b", Options);
	static readonly Regex NoLock = new(@"\s*\bWITH\s*\(\s*NOLOCK\s*\)", Options);
	static readonly Regex DatabaseDefault = new(@"\s*\bCOLLATE\s+DATABASE_DEFAULT\b", Options);
	static readonly Regex SchemaPrefix = new("(?<![\\w.\u0002])(?:dbo|\u0001(\\d+)\u0002)\\s*\\.\\s*(?=[\\w\u0001])", Options);
	static readonly Regex Plus = new("(\u0001(\\d+)\u0002)?(\\s*)\\+(?=\\s*\u0001(\\d+)\u0002|)");
	static readonly Regex ConvertCall = new(@"\bCONVERT\s*\(\s*(\w+)(?:\s*\(\s*(?:\d+|max)\s*(?:,\s*\d+\s*)?\))?\s*,", Options);
	static readonly Regex OffsetFetch = new(@"\bOFFSET\s+(\d+)\s+ROWS?\b(?:\s+FETCH\s+(?:NEXT|FIRST)\s+(\d+)\s+ROWS?\s+ONLY\b)?", Options);
	static readonly Regex Top = new(@"\bSELECT(\s+(?:DISTINCT|ALL)\b)?\s+TOP\s*(?:\(\s*(\d+)\s*\)|(\d+))", Options);
	static readonly Regex Marker = new(@"\?"); // every ? left is a marker: the set-aside parts hold the others
	static readonly Regex CreateTable = new(@"^\s*CREATE\s+TABLE\b", Options);
	static readonly Regex GuidColumn = new(@"\buniqueidentifier\b(?!\s+COLLATE\b)", Options);

	/// <summary>The name the index-th (from 0) ? marker is given in the rewritten SQL.</summary>
	public static string ParameterName(int index) => "@p" + (index + 1);

	public static string Rewrite(string sql, out int parameterCount) {
		List<string> parts = [];
		string text = Mask(sql ?? "", parts);
		text = ServerName.Replace(text, "SERVERNAME()");
		text = NoLock.Replace(text, "");
		text = DatabaseDefault.Replace(text, "");
		text = SchemaPrefix.Replace(text, match => !match.Groups[1].Success || parts[int.Parse(match.Groups[1].Value)].Equals("[dbo]", StringComparison.OrdinalIgnoreCase) ? "" : match.Value);
		text = Plus.Replace(text, match => IsLiteral(match.Groups[2], parts) || IsLiteral(match.Groups[4], parts)
			? match.Groups[1].Value + match.Groups[3].Value + "||"
			: match.Value);
		text = Converts(text);
		text = Tops(text);
		text = OffsetFetch.Replace(text, match => "LIMIT " + (match.Groups[2].Success ? match.Groups[2].Value : "-1") + " OFFSET " + match.Groups[1].Value);
		if (CreateTable.IsMatch(text)) {
			text = GuidColumn.Replace(text, "uniqueidentifier COLLATE NOCASE");
		}
		int markers = 0;
		text = Marker.Replace(text, _ => ParameterName(markers++));
		parameterCount = markers;
		return SetAside.Replace(text, match => parts[int.Parse(match.Groups[1].Value)]);
	}

	/// <summary>
	/// Sets aside 'literals' (N'...' loses its N), [names] and "names" as \u0001index\u0002, so the rewrites
	/// never touch their contents, and drops -- and /* */ comments.
	/// </summary>
	static string Mask(string sql, List<string> parts) {
		StringBuilder text = new();
		for (int index = 0; index < sql.Length; index++) {
			char c = sql[index];
			char next = index + 1 < sql.Length ? sql[index + 1] : '\0';
			if ((c == 'N' || c == 'n') && next == '\'' && (index == 0 || !(char.IsLetterOrDigit(sql[index - 1]) || sql[index - 1] == '_'))) {
				continue; // N'...': the literal follows
			}
			if (c == '-' && next == '-') {
				int end = sql.IndexOf('\n', index);
				index = end < 0 ? sql.Length : end - 1;
				text.Append(' ');
			}
			else if (c == '/' && next == '*') {
				int end = sql.IndexOf("*/", index + 2, StringComparison.Ordinal);
				index = end < 0 ? sql.Length : end + 1;
				text.Append(' ');
			}
			else if (c == '\'' || c == '[' || c == '"') {
				int end = Closing(sql, index, c == '[' ? ']' : c);
				string part = sql.Substring(index, end - index + 1);
				// SQLite takes [names] but not a doubled ]] inside one: such a name goes in "quotes".
				parts.Add(c == '[' && part.Contains("]]") ? "\"" + part[1..^1].Replace("]]", "]").Replace("\"", "\"\"") + "\"" : part);
				text.Append('\u0001').Append(parts.Count - 1).Append('\u0002');
				index = end;
			}
			else {
				text.Append(c);
			}
		}
		return text.ToString();
	}

	/// <summary>Where a quote or bracket opened at start closes (a doubled closing character is part of the text).</summary>
	static int Closing(string sql, int start, char close) {
		for (int index = start + 1; index < sql.Length; index++) {
			if (sql[index] == close) {
				if (index + 1 < sql.Length && sql[index + 1] == close) {
					index++;
				}
				else {
					return index;
				}
			}
		}
		return sql.Length - 1;
	}

	static bool IsLiteral(Group group, List<string> parts) => group.Success && parts[int.Parse(group.Value)].StartsWith('\'');

	/// <summary>CONVERT(type, x[, style]) becomes CAST(x AS type).</summary>
	static string Converts(string text) {
		for (Match match = ConvertCall.Match(text); match.Success; match = ConvertCall.Match(text)) {
			int start = match.Index + match.Length;
			int end = Close(text, start, out int comma);
			if (end == text.Length || text[end] != ')') {
				break; // unbalanced: SQLite reports it
			}
			string value = text.Substring(start, (comma < 0 ? end : comma) - start).Trim();
			text = text[..match.Index] + "CAST(" + value + " AS " + match.Groups[1].Value + ")" + text[(end + 1)..];
		}
		return text;
	}

	/// <summary>SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n, at the end of that SELECT.</summary>
	static string Tops(string text) {
		for (Match match = Top.Match(text); match.Success; match = Top.Match(text)) {
			int start = match.Index + match.Length;
			int end = Close(text, start, out _);
			if (OffsetFetch.IsMatch(TopLevel(text[start..end]))) {
				throw new OleDbException("A TOP can not be used in the same query or sub-query as a OFFSET.");
			}
			string count = match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value;
			text = text[..match.Index] + "SELECT" + match.Groups[1].Value + text[start..end].TrimEnd() + " LIMIT " + count + text[end..];
		}
		return text;
	}

	/// <summary>The text outside parentheses.</summary>
	static string TopLevel(string text) {
		StringBuilder outside = new();
		int depth = 0;
		foreach (char c in text) {
			depth += c == '(' ? 1 : 0;
			if (depth == 0) {
				outside.Append(c);
			}
			depth -= c == ')' && depth > 0 ? 1 : 0;
		}
		return outside.ToString();
	}

	/// <summary>
	/// The index of the ')' that closes the parenthesis open before start, else of a ';' at that depth,
	/// else the length of the text; comma is the first ',' at that depth.
	/// </summary>
	static int Close(string text, int start, out int comma) {
		comma = -1;
		int depth = 0;
		for (int index = start; index < text.Length; index++) {
			switch (text[index]) {
				case '(':
					depth++;
					break;
				case ')':
					if (depth == 0) {
						return index;
					}
					depth--;
					break;
				case ',':
					if (depth == 0 && comma < 0) {
						comma = index;
					}
					break;
				case ';':
					if (depth == 0) {
						return index;
					}
					break;
			}
		}
		return text.Length;
	}
}
