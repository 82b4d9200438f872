// Stands in for the Nolics ORMapper: a unit of work over the in-memory store, and the cache of the objects in one.
using System.Collections.Generic;

namespace Nolics.ORMapper.Base
{
	public class Transaction
	{
		private List<IOdbClass> members = new List<IOdbClass>();

		public void Create(IOdbClass obj, OdbDataProvider provider)
		{
			obj.Create(this, provider, ObDataCache.Current);
		}

		public void Join(IOdbClass obj)
		{
			obj.Join(this);
			if (!this.members.Contains(obj))
			{
				this.members.Add(obj);
				ObDataCache.Current.Add(obj);
			}
		}

		public void Leave(IOdbClass obj)
		{
			this.Leave(obj, true);
		}

		public void Delete(IOdbClass obj)
		{
			this.Join(obj);
			IOdbEventDelete deleting = obj as IOdbEventDelete;
			if (deleting != null)
				deleting.DeleteObject();
			obj.Delete();
		}

		public void Commit()
		{
			try
			{
				foreach (IOdbClass obj in this.members.ToArray())
				{
					obj.BeginCommit();
					if (obj.CurrentState == OdbObjectStates.New && obj.Provider.Find(obj.GetType(), obj.GetPrimaryKey()) != null)
						throw new System.InvalidOperationException("An object with the same key is already stored.");
				}
			}
			catch
			{
				foreach (IOdbClass obj in this.members.ToArray())
					this.Leave(obj, true);
				throw;
			}

			foreach (IOdbClass obj in this.members.ToArray())
			{
				obj.Provider.Write(obj);
				this.Leave(obj, false);
			}
		}

		private void Leave(IOdbClass obj, bool undo)
		{
			this.members.Remove(obj);
			ObDataCache.Current.Remove(obj);
			obj.Leave(this, undo);
		}
	}

	public class ObDataCache
	{
		private static ObDataCache current = new ObDataCache();
		private Dictionary<ObKey, IOdbClass> objects = new Dictionary<ObKey, IOdbClass>();

		public static ObDataCache Current
		{
			get { return current; }
		}

		internal IOdbClass Find(ObKey key)
		{
			IOdbClass obj;
			this.objects.TryGetValue(key, out obj);
			return obj;
		}

		internal void Add(IOdbClass obj)
		{
			ObKey key = obj.GetPrimaryKey();
			if (!key.IsNull)
				this.objects[key] = obj;
		}

		internal void Remove(IOdbClass obj)
		{
			ObKey key = obj.GetPrimaryKey();
			if (this.Find(key) == obj)
				this.objects.Remove(key);
		}
	}
}
