/*
 * Holds the shared RecordIndex and writes any derived record into a named SQLite table, returning
 * false instead of throwing on failure.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;

namespace GALTETOR.Entities
{
	public class RecordBase
	{
		internal UInt32 RecordIndex { get; set; }

		internal bool Save(string tableName)
		{
			try
			{
				using (SQLiteDB.SQLiteDatabase db = new SQLiteDB.SQLiteDatabase())
				{
					Dictionary<string, object> dBValues = new Dictionary<string, object>();

					// Non-public properties count too, so internal ones such as RecordIndex and
					// SerialNumber become columns named after the property.
					foreach (var prop in this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
					{
						dBValues.Add(prop.Name, prop.GetValue(this, null));
					}

					db.Insert(tableName, dBValues);
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

	}
}
