// Stands in for the Nolics ORMapper: a query over one table of the in-memory store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Nolics.ORMapper.Base
{
	public enum QueryCondition
	{
		EqualTo
	}

	public class Query<T> : List<T> where T : IOdbView, new()
	{
		// Each group holds the conditions of which one must hold; every group must hold.
		private List<List<KeyValuePair<string, object>>> groups = new List<List<KeyValuePair<string, object>>>();

		public OdbDataProvider Provider { get; set; }

		public string OrderBy { get; set; }

		public void AndCondition(string field, QueryCondition condition, object value)
		{
			this.groups.Add(new List<KeyValuePair<string, object>>());
			this.OrCondition(field, condition, value);
		}

		public void OrCondition(string field, QueryCondition condition, object value)
		{
			this.groups[this.groups.Count - 1].Add(new KeyValuePair<string, object>(field, value));
		}

		public void LoadAll()
		{
			IEnumerable<Dictionary<string, object>> rows = this.Provider.Rows(typeof(T))
				.Where(row => this.groups.All(group => group.Any(condition => Text(Value(row, condition.Key)) == Text(condition.Value))));
			IOrderedEnumerable<Dictionary<string, object>> ordered = rows.OrderBy(row => 0);
			foreach (string part in (this.OrderBy ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] words = part.Trim().Split(' ');
				if (words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase))
					ordered = ordered.ThenByDescending(row => Value(row, words[0]), Comparer<object>.Default);
				else
					ordered = ordered.ThenBy(row => Value(row, words[0]), Comparer<object>.Default);
			}

			this.Clear();
			foreach (Dictionary<string, object> row in ordered.ToList())
				this.Add((T)new T().LoadDSData(new OdbSerializationLoad(row, this.Provider, ObDataCache.Current)));
		}

		private static object Value(Dictionary<string, object> row, string field)
		{
			object value;
			row.TryGetValue(field, out value);
			return value is DBNull ? null : value;
		}

		private static string Text(object value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
