// Stands in for the CMS host (Sitefinity): the generic content item, persisted through the Nolics replacement.
using System;
using System.Collections.Generic;
using Nolics.ORMapper.Base;

namespace Telerik.Cms.Engine
{
	public enum ContentStatus
	{
		Draft,
		Published
	}

	public interface IContent
	{
		Guid ID { get; }
		Guid ParentID { get; set; }
		DateTime DateCreated { get; set; }
		ContentStatus Status { get; set; }
		object GetMetaData(string key);
		void SetMetaData(string key, object value);
	}
}

namespace Telerik.Cms.Engine.Data
{
	public class ContentQuery : Query<Content>
	{
	}

	/// <summary>
	/// Keeps its fields and its meta data alike as the values of its row.
	/// </summary>
	[NObject(TableName = "sf_CmsContentBase")]
	public class Content : IContent, IOdbClass
	{
		private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;
		private Dictionary<string, object> values = new Dictionary<string, object>();
		private Dictionary<string, object> original = new Dictionary<string, object>();

		public Guid ID
		{
			get { return this.Get<Guid>("ID"); }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "ID", this.ID, value);
				this.values["ID"] = value;
			}
		}

		public string Application
		{
			get { return this.Get<string>("Application"); }
			set { this.SetMetaData("Application", value); }
		}

		public Guid ParentID
		{
			get { return this.Get<Guid>("ParentID"); }
			set { this.SetMetaData("ParentID", value); }
		}

		public DateTime DateCreated
		{
			get { return this.Get<DateTime>("DateCreated"); }
			set { this.SetMetaData("DateCreated", value); }
		}

		public ContentStatus Status
		{
			get { return this.Get<ContentStatus>("Status"); }
			set { this.SetMetaData("Status", value); }
		}

		public object GetMetaData(string key)
		{
			object value;
			this.values.TryGetValue(key, out value);
			return value;
		}

		public void SetMetaData(string key, object value)
		{
			OdbClassHelper.CheckAssign(this, key, this.GetMetaData(key), value);
			this.values[key] = value;
		}

		protected T Get<T>(string key)
		{
			object value = this.GetMetaData(key);
			return value == null ? default(T) : (T)value;
		}

		OdbDataProvider IOdbView.Provider
		{
			get { return nn_provider; }
		}

		ObDataCache IOdbView.Cache
		{
			get { return nn_cache; }
		}

		OdbObjectStates IOdbClass.CurrentState
		{
			get { return nn_state; }
		}

		Transaction IOdbClass.CurrentTransaction
		{
			get { return nn_transaction; }
		}

		ObKey IOdbClass.GetPrimaryKey()
		{
			if (this.ID == Guid.Empty)
				return new PrimaryKey(nn_provider, DBNull.Value);
			return new PrimaryKey(nn_provider, this.ID);
		}

		ObKey IOdbClass.GetForeignKey(int index)
		{
			return null;
		}

		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return null;
		}

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			this.values.Clear();
			foreach (string name in serInfo.Names)
				this.values[name] = serInfo.GetValue(name, false);
			this.original = new Dictionary<string, object>(this.values);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			foreach (KeyValuePair<string, object> value in this.values)
				serInfo.SetValue(value.Key, this, value.Value, this.GetOriginal(value.Key), typeof(object));
		}

		private object GetOriginal(string key)
		{
			object value;
			this.original.TryGetValue(key, out value);
			return value;
		}

		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		public void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			if (this.ID == Guid.Empty)
				this.ID = Guid.NewGuid();
			this.original = new Dictionary<string, object>(this.values);
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		public void Delete()
		{
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this, ref nn_state);
		}

		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			if (undo)
				this.values = new Dictionary<string, object>(this.original);
			else
				this.original = new Dictionary<string, object>(this.values);
		}

		public class PrimaryKey : ObKey
		{
			private Guid f__ID;

			public PrimaryKey(OdbDataProvider _provider, Guid p__ID) : base(_provider)
			{
				f__ID = p__ID;
			}

			public PrimaryKey(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				return f__ID == ((PrimaryKey)key).f__ID;
			}

			protected override int KeysHash()
			{
				return f__ID.GetHashCode();
			}

			public override object[] Keys()
			{
				return new object[] { f__ID };
			}
		}
	}

	[NObject(TableName = "sf_CmsComments")]
	public class Comment : Content
	{
		public Guid GroupID
		{
			get { return this.Get<Guid>("GroupID"); }
			set { this.SetMetaData("GroupID", value); }
		}
	}
}
