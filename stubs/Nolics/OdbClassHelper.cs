// Stands in for the Nolics ORMapper: the state machine that generated persistent classes call.
using System;
using System.ComponentModel;

namespace Nolics.ORMapper.Base
{
	public static class OdbClassHelper
	{
		public static void ContructClass(IOdbView view)
		{
		}

		public static void CheckCPAssign(IOdbView view, string property, object oldValue, object newValue)
		{
			OdbObjectStates state = ((IOdbClass)view).CurrentState;
			if (state != OdbObjectStates.NotManaged && state != OdbObjectStates.New && !object.Equals(oldValue, newValue))
				throw new InvalidOperationException("The key " + property + " of a stored object cannot change.");
		}

		public static void CheckAssign(IOdbView view, string property, object oldValue, object newValue)
		{
			if (((IOdbClass)view).CurrentState == OdbObjectStates.Deleted)
				throw new InvalidOperationException("The object is deleted: " + property + " cannot change.");
		}

		public static void PropertyChanged(PropertyChangedEventHandler handler, IOdbClass obj, string property)
		{
			if (handler != null)
				handler(obj, new PropertyChangedEventArgs(property));
		}

		public static void BeginLoadClass(IOdbClass obj, OdbSerializationLoad serInfo)
		{
		}

		public static IOdbView EndLoadClass(IOdbClass obj, OdbSerializationLoad serInfo, ref OdbObjectStates state,
			ref Transaction tran, ref OdbDataProvider provider, ref ObDataCache cache)
		{
			provider = serInfo.Provider;
			cache = serInfo.Cache;
			tran = null;
			state = OdbObjectStates.Attached;
			return cache.Find(obj.GetPrimaryKey()) ?? obj;
		}

		public static void SaveClass(IOdbView view, OdbSerializationSave serInfo)
		{
		}

		public static void CreateClass(IOdbClass obj, Transaction tran, OdbDataProvider provider, ObDataCache cache,
			ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
		{
			objProvider = provider;
			objCache = cache;
			state = OdbObjectStates.New;
			tran.Join(obj);
		}

		public static void UndeleteClass(IOdbClass obj, ref OdbObjectStates state)
		{
			if (state == OdbObjectStates.Deleted)
				state = OdbObjectStates.Joined;
		}

		public static void AttachProvider(IOdbClass obj, OdbDataProvider provider, ObDataCache cache,
			ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
		{
			objProvider = provider;
			objCache = cache;
			if (state == OdbObjectStates.NotManaged)
				state = OdbObjectStates.Attached;
		}

		public static void DeleteClass(IOdbClass obj, ref OdbObjectStates state)
		{
			state = OdbObjectStates.Deleted;
		}

		public static void VerifyClass(IOdbClass obj)
		{
			IOdbEventVerify verify = obj as IOdbEventVerify;
			if (verify != null)
				verify.VerifyObject();
		}

		public static void JoinTransaction(IOdbClass obj, Transaction tran, ref Transaction objTran, ref OdbObjectStates state)
		{
			if (objTran != null && objTran != tran)
				throw new InvalidOperationException("The object is in another transaction.");
			objTran = tran;
			if (state == OdbObjectStates.Attached)
				state = OdbObjectStates.Joined;
		}

		public static void LeaveTransaction(IOdbClass obj, Transaction tran, bool undo, ref Transaction objTran, ref OdbObjectStates state)
		{
			objTran = null;
			state = (undo ? state == OdbObjectStates.New : state == OdbObjectStates.Deleted)
				? OdbObjectStates.NotManaged : OdbObjectStates.Attached;
		}
	}
}
