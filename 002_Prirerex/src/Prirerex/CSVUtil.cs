using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Prirerex
{
	/// <summary>
	/// Reads comma separated text into rows of T: the first line names T's public fields, each
	/// further line is one row. Columns that name no field are skipped, empty cells keep the field's
	/// default, blank lines are skipped.
	/// </summary>
	public static class CSVUtil
	{
		public static List<T> ToObject<T>(string csv) where T : new()
		{
			List<T> result = new List<T>();
			if (string.IsNullOrEmpty(csv)) {
				return result;
			}
			string[] lines = Util.RemoveUTF8BOM(csv).Split('\n');
			FieldInfo[] fields = null;
			foreach (string line in lines) {
				string text = line.TrimEnd('\r');
				if (text.Trim().Length == 0) {
					continue;
				}
				string[] cells = text.Split(',');
				if (fields == null) {
					// ヘッダー行
					fields = new FieldInfo[cells.Length];
					for (int i = 0; i < cells.Length; i++) {
						fields[i] = typeof(T).GetField(cells[i].Trim(), BindingFlags.Public | BindingFlags.Instance);
					}
					continue;
				}
				T row = new T();
				for (int i = 0; i < cells.Length && i < fields.Length; i++) {
					string cell = cells[i].Trim();
					if (fields[i] == null || cell.Length == 0) {
						continue;
					}
					try {
						fields[i].SetValue(row, Convert.ChangeType(cell, fields[i].FieldType, CultureInfo.InvariantCulture));
					} catch (Exception e) {
						Log.Warning("CSV値が異常 type:{0} field:{1} value:{2} e:{3}", typeof(T).Name, fields[i].Name, cell, e.Message);
					}
				}
				result.Add(row);
			}
			return result;
		}
	}
}
