/*
 * Splits a semicolon-separated connection string into name/value pairs that Contains and Value
 * then look up, so Parse must run before either lookup gives results.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Silver.BusinessEntities;
public class OleDBConnectionString {
	string oleDBType = "";
	private NameValueCollection components = [];
	public OleDBConnectionString(string oleDBType) {
		this.oleDBType = oleDBType;
	}
	public void Parse(string connectionString) {
		components.Clear();
		if (connectionString.Length > 0) {
			string[] pairs = connectionString.Split(';');
			foreach (string pair in pairs) {
				// Segments with no '=' or a leading '=' are skipped; with several '=' signs only
				// the text between the first two is kept as the value.
				if (pair.IndexOf('=') > 0) {
					string[] item = pair.Split('=');
					string name = item[0].Trim();
					string value = item[1].Trim();
					// A repeated name replaces the earlier value, except Provider, whose first
					// occurrence wins.
					if (components.Get(name) == null) {
						components.Add(name, value);
					}
					else {
						if (name.ToLower() != "provider") {
							components.Remove(name);
							components.Add(name, value);
						}
					}
				}
			}
		}
	}
	public bool Contains(string keyWord) {
		return (components.Get(keyWord) != null);
	}
	public string Value(string keyWord) {
		// A missing key yields an empty string rather than null.
		return components.Get(keyWord) != null ? components.Get(keyWord) : "";
	}
}
