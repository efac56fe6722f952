// Stand-in for the SQLite4Unity3d plug-in: a thin bridge naming the served sqlite-net-pcl types (namespace SQLite) as SQLite4Unity3d.*.
using System;
using System.Linq;
using System.Reflection;
using SQLite;

namespace SQLite4Unity3d {
	public class TableAttribute : SQLite.TableAttribute { public TableAttribute(string name) : base(name) {} }
	public class PrimaryKeyAttribute : SQLite.PrimaryKeyAttribute {}
	public class AutoIncrementAttribute : SQLite.AutoIncrementAttribute {}
	public class IndexedAttribute : SQLite.IndexedAttribute {}
	public class MaxLengthAttribute : SQLite.MaxLengthAttribute { public MaxLengthAttribute(int length) : base(length) {} }

	// Same values as SQLite.SQLiteOpenFlags; a separate enum because an alias cannot be named from the app's assembly.
	[Flags]
	public enum SQLiteOpenFlags {
		ReadOnly = 1, ReadWrite = 2, Create = 4, Uri = 0x40, Memory = 0x80,
		NoMutex = 0x8000, FullMutex = 0x10000, SharedCache = 0x20000, PrivateCache = 0x40000,
		ProtectionComplete = 0x00100000, ProtectionCompleteUnlessOpen = 0x00200000,
		ProtectionCompleteUntilFirstUserAuthentication = 0x00300000, ProtectionNone = 0x00400000
	}

	public class SQLiteConnection : SQLite.SQLiteConnection {
		public SQLiteConnection(string databasePath, bool storeDateTimeAsTicks) : base(databasePath, storeDateTimeAsTicks) { mapBridgeKeys(); }
		public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks) : base(databasePath, (SQLite.SQLiteOpenFlags)openFlags, storeDateTimeAsTicks) { mapBridgeKeys(); }

		// sqlite-net finds [PrimaryKey] and [AutoIncrement] by exact attribute type, so the derived ones above are
		// missed. The mapping of every loaded type that carries them is made here and its key columns are set.
		private void mapBridgeKeys() {
			string self = typeof(SQLiteConnection).Assembly.GetName().Name;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				if (a.IsDynamic || (a.GetName().Name != self && !a.GetReferencedAssemblies().Any(n => n.Name == self))) continue;
				foreach (Type t in a.GetTypes()) {
					if (t.IsAbstract || t.ContainsGenericParameters) continue;
					if (t.GetProperties().Any(p => p.IsDefined(typeof(PrimaryKeyAttribute)) || p.IsDefined(typeof(AutoIncrementAttribute)))) setKeys(GetMapping(t));
				}
			}
		}

		private static void set(object o, string name, object v) {
			Type t = o.GetType();
			PropertyInfo p = t.GetProperty(name);
			if (p != null) p.SetValue(o, v);
			else t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, v);
		}

		private static void setKeys(TableMapping map) {
			foreach (TableMapping.Column c in map.Columns) {
				PropertyInfo p = c.PropertyInfo;
				if (p == null) continue;
				if (p.IsDefined(typeof(PrimaryKeyAttribute))) {
					set(c, "IsPK", true);
					set(c, "IsNullable", false);
					set(map, "PK", c);
					set(map, "GetByPrimaryKeySql", string.Format("select * from \"{0}\" where \"{1}\" = ?", map.TableName, c.Name));
				}
				if (p.IsDefined(typeof(AutoIncrementAttribute))) set(c, "IsAutoInc", true);
				if (c.IsPK && c.IsAutoInc) {
					set(map, "_autoPk", c);
					set(map, "HasAutoIncPK", true);
				}
			}
			set(map, "_insertColumns", map.Columns.Where(c => !c.IsAutoInc).ToArray());
		}
	}
}
