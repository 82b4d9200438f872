// Stands in for the Nolics ORMapper: the contracts of a persistent class and of its key.
using System;

namespace Nolics.ORMapper.Base
{
	public enum OdbObjectStates
	{
		NotManaged,
		New,
		Joined,
		Attached,
		Deleted
	}

	public interface IOdbView
	{
		OdbDataProvider Provider { get; }
		ObDataCache Cache { get; }
		IOdbView LoadDSData(OdbSerializationLoad serInfo);
		void LoadedDSData(GroupLoader loader);
		void SaveDSData(OdbSerializationSave serInfo);
		void Attach(OdbDataProvider provider, ObDataCache cache);
	}

	public interface IOdbClass : IOdbView
	{
		OdbObjectStates CurrentState { get; }
		Transaction CurrentTransaction { get; }
		ObKey GetPrimaryKey();
		ObKey GetForeignKey(int index);
		ObKey GetForeignKey(Type keyType);
		void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache);
		void Delete();
		void Undelete();
		void BeginCommit();
		void Join(Transaction tran);
		void Leave(Transaction tran, bool undo);
	}

	public interface IOdbEventDelete
	{
		void DeleteObject();
	}

	public interface IOdbEventVerify
	{
		void VerifyObject();
	}

	public class GroupLoader
	{
	}

	public abstract class ObKey
	{
		private OdbDataProvider provider;
		private bool isNull;

		protected ObKey(OdbDataProvider provider)
		{
			this.provider = provider;
		}

		protected ObKey(ObKey key)
		{
			this.provider = key.provider;
			this.isNull = key.isNull;
		}

		protected ObKey(OdbDataProvider provider, DBNull value)
		{
			this.provider = provider;
			this.isNull = true;
		}

		internal bool IsNull
		{
			get { return this.isNull; }
		}

		protected abstract bool KeysEqual(ObKey key);

		protected abstract int KeysHash();

		public abstract object[] Keys();

		public static int AddHash(int hash, int other)
		{
			return hash * 31 + other;
		}

		public override bool Equals(object obj)
		{
			ObKey other = obj as ObKey;
			return other != null && other.GetType() == this.GetType() && other.provider == this.provider
				&& !this.isNull && !other.isNull && this.KeysEqual(other);
		}

		public override int GetHashCode()
		{
			return this.isNull ? 0 : this.KeysHash();
		}
	}
}
