// Stands in for the Nolics ORMapper: an in-memory database of tables of rows, keyed by ObKey, and the schema registry.
using System;
using System.Collections.Generic;
using System.Reflection;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Schema;

namespace Nolics.ORMapper.Base
{
	public class OdbDataProvider
	{
		private Dictionary<string, Dictionary<ObKey, Dictionary<string, object>>> tables =
			new Dictionary<string, Dictionary<ObKey, Dictionary<string, object>>>();

		public OdbDataProvider(string name)
		{
			this.Name = name;
		}

		public string Name { get; private set; }

		public void Upgrade()
		{
			foreach (Type type in DataConnection.Classes)
			{
				if (!this.tables.ContainsKey(TableName(type)))
					this.tables.Add(TableName(type), new Dictionary<ObKey, Dictionary<string, object>>());
			}
		}

		internal IEnumerable<Dictionary<string, object>> Rows(Type type)
		{
			return this.Table(type).Values;
		}

		internal Dictionary<string, object> Find(Type type, ObKey key)
		{
			Dictionary<string, object> row;
			this.Table(type).TryGetValue(key, out row);
			return row;
		}

		internal void Write(IOdbClass obj)
		{
			Dictionary<ObKey, Dictionary<string, object>> table = this.Table(obj.GetType());
			if (obj.CurrentState == OdbObjectStates.Deleted)
			{
				table.Remove(obj.GetPrimaryKey());
				return;
			}
			OdbSerializationSave serInfo = new OdbSerializationSave();
			obj.SaveDSData(serInfo);
			table[obj.GetPrimaryKey()] = serInfo.Row;
		}

		private Dictionary<ObKey, Dictionary<string, object>> Table(Type type)
		{
			Dictionary<ObKey, Dictionary<string, object>> table;
			if (!this.tables.TryGetValue(TableName(type), out table))
				throw new InvalidOperationException("The table " + TableName(type) + " does not exist in " + this.Name + ".");
			return table;
		}

		private static string TableName(Type type)
		{
			return ((NObjectAttribute)Attribute.GetCustomAttribute(type, typeof(NObjectAttribute))).TableName;
		}
	}

	public class OdbSerializationSave
	{
		private Dictionary<string, object> row = new Dictionary<string, object>();

		internal Dictionary<string, object> Row
		{
			get { return this.row; }
		}

		public void SetValue(string name, IOdbView view, object value, object original, Type type)
		{
			this.row[name] = value;
		}
	}

	public class OdbSerializationLoad
	{
		private Dictionary<string, object> row;

		internal OdbSerializationLoad(Dictionary<string, object> row, OdbDataProvider provider, ObDataCache cache)
		{
			this.row = row;
			this.Provider = provider;
			this.Cache = cache;
		}

		public OdbDataProvider Provider { get; private set; }

		public ObDataCache Cache { get; private set; }

		internal IEnumerable<string> Names
		{
			get { return this.row.Keys; }
		}

		public object GetValue(string name, bool original)
		{
			object value;
			return this.row.TryGetValue(name, out value) ? value : DBNull.Value;
		}
	}

	public static class OdbClass
	{
		public static IOdbClass LoadByPrimaryKey(IOdbClass obj, OdbDataProvider provider, ObDataCache cache)
		{
			obj.Attach(provider, cache);
			Dictionary<string, object> row = provider.Find(obj.GetType(), obj.GetPrimaryKey());
			return row == null ? null : (IOdbClass)obj.LoadDSData(new OdbSerializationLoad(row, provider, cache));
		}
	}
}

namespace Nolics.ORMapper.Schema
{
	public static class DataConnection
	{
		private static List<Type> classes = new List<Type>();

		internal static IEnumerable<Type> Classes
		{
			get { return classes; }
		}

		/// <summary>
		/// Registers the persistent classes of the assembly; OdbDataProvider.Upgrade creates their tables.
		/// </summary>
		public static void Initialize(bool createSchema, Assembly assembly)
		{
			foreach (Type type in assembly.GetTypes())
			{
				if (Attribute.IsDefined(type, typeof(NObjectAttribute), false) && !classes.Contains(type))
					classes.Add(type);
			}
		}
	}
}
