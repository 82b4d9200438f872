/*
 * Maps a blog record to the sf_Blogs table through an object mapper, and fetches its posts and
 * comments from the content provider whose name matches the blog's own data provider. Each stored
 * column keeps two copies: a current value that setters change, and an original value that is
 * refreshed on load, create and commit and put back on undo. The mapper drives the lifecycle
 * through the explicit interface members: LoadDSData fills both copies, BeginCommit checks string
 * lengths, SaveDSData writes both copies, and Leave either rolls back or accepts the changes. The
 * nested PrimaryKey joins Application and ID into one composite key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Web;
using Nolics.ORMapper.Base;
using Telerik.Cms.Engine;
using Telerik.DataAccess.CustomTypes;

namespace Telerik.Blogs.Data
{
	/// <summary>
	/// A typed query over Blog with no members of its own, so all of its behaviour comes from
	/// Query&lt;Blog&gt;.
	/// </summary>
	public class Blogs : Query<Blog>
	{
        public Blogs()
        {
        }
	}
}

namespace Telerik.Blogs.Data
{
	/// <summary>
	/// Binds the class to the sf_Blogs table; each column below is described by the value attribute
	/// on its property.
	/// </summary>
	[Nolics.ORMapper.Base.NObjectAttribute( TableName="sf_Blogs" )]
	[Nolics.ORMapper.Base.DataSource()]
	public class Blog : IBlog, IOdbEventDelete, IOdbEventVerify, IOdbClass, IOdbView, INotifyPropertyChanged
	{
        /// <summary>
        /// Filled lazily by Posts and assigned nowhere else in this class, so after the first read
        /// it keeps returning that same list.
        /// </summary>
        private IList posts;
        /// <summary>
        /// The provider, cache, transaction and state are written only through ref arguments passed
        /// to OdbClassHelper in Create, Attach, Join, Leave and LoadDSData, and are read back
        /// through the explicit interface properties.
        /// </summary>
        private OdbDataProvider nn_provider;
        private ObDataCache nn_cache;
        private Transaction nn_transaction;
        private OdbObjectStates nn_state;
        /// <summary>
        /// Each column has a _fld__ field holding the current value and an _org__ field holding the
        /// value as last loaded or committed; SaveDSData hands both to the serializer, and nn_undo
        /// copies _org__ back into _fld__.
        /// </summary>
        private string _fld__Application;
        private string _org__Application;
        private Guid _fld__ID;
        private Guid _org__ID;
        private string _fld__Name;
        private string _org__Name;
        private string _fld__Description;
        private string _org__Description;
        private string _fld__Owner;
        private string _org__Owner;
        private string _fld__PostPage;
        private string _org__PostPage;
        private string _fld__BlogPage;
        private string _org__BlogPage;
        private DateTime _fld__DateCreated;
        private DateTime _org__DateCreated;
        private bool _fld__AllowComments;
        private bool _org__AllowComments;
        private bool _fld__CommentsModeration;
        private bool _org__CommentsModeration;
        private string _fld__Author;
        private string _org__Author;
        private int _fld__PostsCount;
        private int _org__PostsCount;
        /// <summary>
        /// Backing delegate for PropertyChanged; handlers are added and removed under a lock on the
        /// instance.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        public IList Posts
        {
            get
            {
                if (posts == null)
                {
                    // Only a New or Joined blog is queried. In any other state an empty list is
                    // stored, and because it is cached, a blog read before it joins a transaction
                    // keeps returning that empty list.
                    if ((this as IOdbClass).CurrentState == OdbObjectStates.Joined || (this as IOdbClass).CurrentState == OdbObjectStates.New)
                    {
                        string providerName = (this as IOdbView).Provider.Name;
                        // Looks up the content provider by the data provider's name and asks it
                        // for content, passing this blog's ID as the only element of the ID array,
                        // sorted by Publication_Date descending.
                        posts = ContentManager.Providers[providerName].GetContent(0, 0, "Publication_Date DESC", string.Empty, null, new Guid[] { ID }, null);
                    }
                    else
                    {
                        posts = new List<IContent>(0);
                    }
                }

                return posts;
            }
        }

        public IList Comments
        {
            get
            {
                // Unlike Posts, nothing is cached here, so every read of Comments or CommentsCount
                // runs a fresh provider query.
                if ((this as IOdbClass).CurrentState == OdbObjectStates.Joined || (this as IOdbClass).CurrentState == OdbObjectStates.New)
                {

                    string providerName = (this as IOdbView).Provider.Name;
                    // Comments are matched by a text filter built from the ID, for example
                    // "GroupID:" followed by the GUID in its default hyphenated form, sorted by
                    // DateCreated, with a page size of Int32.MaxValue.
                    return ContentManager.Providers[providerName].GetComments("DateCreated", 0, Int32.MaxValue, "GroupID:" + this.ID.ToString());
                }

                return new List<IContent>(0);

            }
        }

        /// <summary>
        /// Counts by loading the whole comment list, so it is as expensive as reading Comments.
        /// </summary>
        public int CommentsCount
        {
            get
            {
                return this.Comments.Count;
            }
        }

        /// <summary>
        /// Deletes every post inside this blog's current transaction. Each post is first made to
        /// leave any transaction it already belongs to, so that it can be deleted through this one.
        /// If the blog has no transaction but does have posts, the first Delete call throws; with
        /// no posts, nothing happens.
        /// </summary>
        public void DeleteObject()
        {
            Transaction tran = (this as IOdbClass).CurrentTransaction;
            foreach (IOdbClass o in this.Posts)
            {
                if (o.CurrentTransaction != null)
                {
                    o.CurrentTransaction.Leave(o);
                }
                tran.Delete(o);
            }
        }

        /// <summary>
        /// A live count taken from Posts, and cached with it, as opposed to the stored PostsCount
        /// column.
        /// </summary>
        public int DynamicPostCount
        {
            get
            {
                return this.Posts.Count;
            }
        }

        /// <summary>
        /// Only a Joined blog is checked. It recounts published content under this blog's ID and
        /// writes PostsCount only when the stored value differs, so an unchanged count causes no
        /// assignment check and no change notification. For example, a stored 3 and a provider
        /// count of 5 set PostsCount to 5.
        /// </summary>
        public void VerifyObject()
        {
            var view = this as IOdbClass;
            if (view.CurrentState == OdbObjectStates.Joined)
            {
                var provider = ContentManager.Providers[view.Provider.Name];
                int count = provider.ContentCount(ContentStatus.Published, new Guid[] {ID}, null);
                if (count != PostsCount)
                    PostsCount = count;
            }
        }

        public Blog()
        {
            // Hands the new instance to the mapper helper for setup before any property is used.
            OdbClassHelper.ContructClass(this);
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

        /// <summary>
        /// One of the two primary-key columns. Its setter goes through CheckCPAssign, which only
        /// the key properties use; every other property uses CheckAssign.
        /// </summary>
        [StringValue(Length = 50)]
        [NControlProperty(NControlPropertyTypes.PrimaryKey)]
        public virtual string Application
        {
            get { return _fld__Application; }
            set
            {
                OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
                _fld__Application = value;
                FirePropertyChanged("Application");
            }
        }

        /// <summary>
        /// The second key column, ordinal 1 after Application; Create also fills in a new GUID when
        /// it is still Guid.Empty.
        /// </summary>
        [GuidValue(AutoGenGUID = true)]
        [NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 1)]
        public virtual Guid ID
        {
            get { return _fld__ID; }
            set
            {
                OdbClassHelper.CheckCPAssign(this, "ID", _fld__ID, value);
                _fld__ID = value;
                FirePropertyChanged("ID");
            }
        }

        /// <summary>
        /// Each setter below follows the same order: the helper checks the assignment against the
        /// old value, the field is stored, and then PropertyChanged fires, so handlers already see
        /// the new value.
        /// </summary>
        [StringValue(Length = 50)]
        public virtual string Name
        {
            get { return _fld__Name; }
            set
            {
                OdbClassHelper.CheckAssign(this, "Name", _fld__Name, value);
                _fld__Name = value;
                FirePropertyChanged("Name");
            }
        }

        [StringValue(Length = 256)]
        public virtual string Description
        {
            get { return _fld__Description; }
            set
            {
                OdbClassHelper.CheckAssign(this, "Description", _fld__Description, value);
                _fld__Description = value;
                FirePropertyChanged("Description");
            }
        }

        [StringValue(Length = 50)]
        public virtual string Owner
        {
            get { return _fld__Owner; }
            set
            {
                OdbClassHelper.CheckAssign(this, "Owner", _fld__Owner, value);
                _fld__Owner = value;
                FirePropertyChanged("Owner");
            }
        }

        [StringValue(Length = 512)]
        public virtual string PostPage
        {
            get { return _fld__PostPage; }
            set
            {
                OdbClassHelper.CheckAssign(this, "PostPage", _fld__PostPage, value);
                _fld__PostPage = value;
                FirePropertyChanged("PostPage");
            }
        }

        [StringValue(Length = 512)]
        public virtual string BlogPage
        {
            get { return _fld__BlogPage; }
            set
            {
                OdbClassHelper.CheckAssign(this, "BlogPage", _fld__BlogPage, value);
                _fld__BlogPage = value;
                FirePropertyChanged("BlogPage");
            }
        }

        /// <summary>
        /// Read and written through the UTC date converters in nn_LoadDSData and nn_SaveDSData.
        /// </summary>
        [UtcDateTimeValue]
        public virtual DateTime DateCreated
        {
            get { return _fld__DateCreated; }
            set
            {
                OdbClassHelper.CheckAssign(this, "DateCreated", _fld__DateCreated, value);
                _fld__DateCreated = value;
                FirePropertyChanged("DateCreated");
            }
        }

        [BooleanValue]
        public virtual bool AllowComments
        {
            get { return _fld__AllowComments; }
            set
            {
                OdbClassHelper.CheckAssign(this, "AllowComments", _fld__AllowComments, value);
                _fld__AllowComments = value;
                FirePropertyChanged("AllowComments");
            }
        }

        [BooleanValue]
        public virtual bool CommentsModeration
        {
            get { return _fld__CommentsModeration; }
            set
            {
                OdbClassHelper.CheckAssign(this, "CommentsModeration", _fld__CommentsModeration, value);
                _fld__CommentsModeration = value;
                FirePropertyChanged("CommentsModeration");
            }
        }

        [StringValue(Length = 50)]
        public virtual string Author
        {
            get { return _fld__Author; }
            set
            {
                OdbClassHelper.CheckAssign(this, "Author", _fld__Author, value);
                _fld__Author = value;
                FirePropertyChanged("Author");
            }
        }

        /// <summary>
        /// The stored post count; VerifyObject brings it in line with the provider's count of
        /// published content.
        /// </summary>
        [IntegerValue]
        public virtual int PostsCount
        {
            get { return _fld__PostsCount; }
            set
            {
                OdbClassHelper.CheckAssign(this, "PostsCount", _fld__PostsCount, value);
                _fld__PostsCount = value;
                FirePropertyChanged("PostsCount");
            }
        }

        /// <summary>
        /// Both accessors are synchronized on the instance, so concurrent subscribe and unsubscribe
        /// calls do not lose handlers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { propertyChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { propertyChanged -= value; }
        }

        /// <summary>
        /// Virtual, so a subclass can change how notifications are raised; every property setter
        /// routes through here.
        /// </summary>
        public virtual void FirePropertyChanged(string propertyName)
        {
            OdbClassHelper.PropertyChanged(propertyChanged, this, propertyName);
        }

        /// <summary>
        /// A key is incomplete when Application is null or ID is Guid.Empty, and then a DBNull key
        /// is returned. For example, a set Application with an empty ID still yields the DBNull
        /// key.
        /// </summary>
        ObKey IOdbClass.GetPrimaryKey()
        {
            if (_fld__Application == null || _fld__ID == Guid.Empty)
            {
                return new PrimaryKey(nn_provider, DBNull.Value);
            }
            return new PrimaryKey(nn_provider, _fld__Application, _fld__ID);
        }

        /// <summary>
        /// The order matters: the helper begins the load, nn_LoadDSData fills the fields, and
        /// EndLoadClass then sets state, transaction, provider and cache and returns the resulting
        /// view.
        /// </summary>
        IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
        {
            OdbClassHelper.BeginLoadClass(this, serInfo);
            nn_LoadDSData(serInfo);
            return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
        }

        protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
        {
            // The second GetValue argument selects the copy: false fills the _fld__ field and true
            // fills the _org__ field. Strings are cast directly, while GUID, date, boolean and
            // integer values go through their attribute's ValueFromDS converter.
            _fld__Application = (string)serInfo.GetValue("Application", false);
            _org__Application = (string)serInfo.GetValue("Application", true);
            _fld__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", false));
            _org__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", true));
            _fld__Name = (string)serInfo.GetValue("Name", false);
            _org__Name = (string)serInfo.GetValue("Name", true);
            _fld__Description = (string)serInfo.GetValue("Description", false);
            _org__Description = (string)serInfo.GetValue("Description", true);
            _fld__Owner = (string)serInfo.GetValue("Owner", false);
            _org__Owner = (string)serInfo.GetValue("Owner", true);
            _fld__PostPage = (string)serInfo.GetValue("PostPage", false);
            _org__PostPage = (string)serInfo.GetValue("PostPage", true);
            _fld__BlogPage = (string)serInfo.GetValue("BlogPage", false);
            _org__BlogPage = (string)serInfo.GetValue("BlogPage", true);
            _fld__DateCreated = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateCreated", false));
            _org__DateCreated = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateCreated", true));
            _fld__AllowComments = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("AllowComments", false));
            _org__AllowComments = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("AllowComments", true));
            _fld__CommentsModeration = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("CommentsModeration", false));
            _org__CommentsModeration = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("CommentsModeration", true));
            _fld__Author = (string)serInfo.GetValue("Author", false);
            _org__Author = (string)serInfo.GetValue("Author", true);
            _fld__PostsCount = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("PostsCount", false));
            _org__PostsCount = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("PostsCount", true));
        }

        void IOdbView.LoadedDSData(GroupLoader loader)
        {
            nn_LoadedDSData(loader);
        }

        protected virtual void nn_LoadedDSData(GroupLoader loader)
        {
        }

        /// <summary>
        /// The helper's SaveClass runs before the column values are written by nn_SaveDSData.
        /// </summary>
        void IOdbView.SaveDSData(OdbSerializationSave serInfo)
        {
            OdbClassHelper.SaveClass(this, serInfo);
            nn_SaveDSData(serInfo);
        }

        protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
        {
            // Each column passes the current and the original value together with its CLR type,
            // using the converter that matches the one in nn_LoadDSData.
            serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
            serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(_fld__ID), GuidValueAttribute.ValueToDS(_org__ID), typeof(Guid));
            serInfo.SetValue("Name", this, _fld__Name, _org__Name, typeof(string));
            serInfo.SetValue("Description", this, _fld__Description, _org__Description, typeof(string));
            serInfo.SetValue("Owner", this, _fld__Owner, _org__Owner, typeof(string));
            serInfo.SetValue("PostPage", this, _fld__PostPage, _org__PostPage, typeof(string));
            serInfo.SetValue("BlogPage", this, _fld__BlogPage, _org__BlogPage, typeof(string));
            serInfo.SetValue("DateCreated", this, UtcDateTimeValueAttribute.ValueToDS(_fld__DateCreated), UtcDateTimeValueAttribute.ValueToDS(_org__DateCreated), typeof(DateTime));
            serInfo.SetValue("AllowComments", this, BooleanValueAttribute.SaveAsBool(_fld__AllowComments), BooleanValueAttribute.SaveAsBool(_org__AllowComments), typeof(bool));
            serInfo.SetValue("CommentsModeration", this, BooleanValueAttribute.SaveAsBool(_fld__CommentsModeration), BooleanValueAttribute.SaveAsBool(_org__CommentsModeration), typeof(bool));
            serInfo.SetValue("Author", this, _fld__Author, _org__Author, typeof(string));
            serInfo.SetValue("PostsCount", this, IntegerValueAttribute.ValueToDS(_fld__PostsCount), IntegerValueAttribute.ValueToDS(_org__PostsCount), typeof(int));
        }

        /// <summary>
        /// A missing ID is generated before nn_committed, so the original copy also holds the new
        /// GUID. Syncing the originals before registration means an undo right after creation
        /// restores the values the object was created with.
        /// </summary>
        public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
        {
            if (_fld__ID == Guid.Empty)
            {
                _fld__ID = Guid.NewGuid();
            }
            nn_committed();
            OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
        }

        void IOdbClass.Undelete()
        {
            OdbClassHelper.UndeleteClass(this, ref nn_state);
        }

        void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
        {
            OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
        }

        /// <summary>
        /// The nn_DeleteObject hook runs before the helper marks the object deleted; it is empty
        /// here, so it is an override point only.
        /// </summary>
        public virtual void Delete()
        {
            nn_DeleteObject();
            OdbClassHelper.DeleteClass(this, ref nn_state);
        }

        protected virtual void nn_DeleteObject()
        {
        }

        /// <summary>
        /// The helper's verification runs first, and the length checks in nn_verifyData follow it.
        /// </summary>
        void IOdbClass.BeginCommit()
        {
            OdbClassHelper.VerifyClass(this);
            nn_verifyData();
        }

        /// <summary>
        /// These limits match the StringValue lengths on the properties, and null values pass. For
        /// example, a 51-character Name throws LengthException("Name", 50), and a 257-character
        /// Description fails against 256.
        /// </summary>
        protected virtual void nn_verifyData()
        {
            if (Application != null && Application.Length > 50)
                throw new LengthException("Application", 50);
            if (Name != null && Name.Length > 50)
                throw new LengthException("Name", 50);
            if (Description != null && Description.Length > 256)
                throw new LengthException("Description", 256);
            if (Owner != null && Owner.Length > 50)
                throw new LengthException("Owner", 50);
            if (PostPage != null && PostPage.Length > 512)
                throw new LengthException("PostPage", 512);
            if (BlogPage != null && BlogPage.Length > 512)
                throw new LengthException("BlogPage", 512);
            if (Author != null && Author.Length > 50)
                throw new LengthException("Author", 50);
        }

        void IOdbClass.Join(Transaction tran)
        {
            OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
        }

        /// <summary>
        /// The helper updates the transaction and state first. An undo then restores the original
        /// values; otherwise the current values become the new originals.
        /// </summary>
        void IOdbClass.Leave(Transaction tran, bool undo)
        {
            OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
            if (undo)
            {
                nn_undo();
                return;
            }
            nn_committed();
        }

        /// <summary>
        /// Restores the column fields only. It neither clears the cached Posts list nor raises
        /// PropertyChanged, so bound listeners are not told about the rollback.
        /// </summary>
        protected virtual void nn_undo()
        {
            _fld__Application = _org__Application;
            _fld__ID = _org__ID;
            _fld__Name = _org__Name;
            _fld__Description = _org__Description;
            _fld__Owner = _org__Owner;
            _fld__PostPage = _org__PostPage;
            _fld__BlogPage = _org__BlogPage;
            _fld__DateCreated = _org__DateCreated;
            _fld__AllowComments = _org__AllowComments;
            _fld__CommentsModeration = _org__CommentsModeration;
            _fld__Author = _org__Author;
            _fld__PostsCount = _org__PostsCount;
        }

        /// <summary>
        /// Makes the current values the new baseline; it is called on Create and on a Leave without
        /// undo.
        /// </summary>
        protected virtual void nn_committed()
        {
            _org__Application = _fld__Application;
            _org__ID = _fld__ID;
            _org__Name = _fld__Name;
            _org__Description = _fld__Description;
            _org__Owner = _fld__Owner;
            _org__PostPage = _fld__PostPage;
            _org__BlogPage = _fld__BlogPage;
            _org__DateCreated = _fld__DateCreated;
            _org__AllowComments = _fld__AllowComments;
            _org__CommentsModeration = _fld__CommentsModeration;
            _org__Author = _fld__Author;
            _org__PostsCount = _fld__PostsCount;
        }

        /// <summary>
        /// Blog has no foreign keys, so both overloads delegate to hooks that return null unless
        /// they are overridden.
        /// </summary>
        ObKey IOdbClass.GetForeignKey(int index)
        {
            return nn_GetForeignKey(index);
        }

        ObKey IOdbClass.GetForeignKey(Type keyType)
        {
            return nn_GetForeignKey(keyType);
        }

        protected virtual ObKey nn_GetForeignKey(int index)
        {
            return null;
        }

        protected virtual ObKey nn_GetForeignKey(Type keyType)
        {
            return null;
        }

        /// <summary>
        /// A composite key of Application and ID, with that order used by Keys and by the copying
        /// constructor.
        /// </summary>
        public class PrimaryKey : ObKey
        {
            private string f__Application;
            private Guid f__ID;

            public PrimaryKey(OdbDataProvider _provider, string p__Application, Guid p__ID) : base(_provider)
            {
                f__Application = p__Application;
                f__ID = p__ID;
            }

            /// <summary>
            /// Copies another key by position, so keys[0] must be a string and keys[1] a Guid; any
            /// other types fail the casts.
            /// </summary>
            public PrimaryKey(ObKey key) : base(key)
            {
                object[] keys = key.Keys();
                f__Application = (string)keys[0];
                f__ID = (Guid)keys[1];
            }

            /// <summary>
            /// Builds the empty key that GetPrimaryKey uses when Application or ID is missing.
            /// </summary>
            public PrimaryKey(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
            {
            }

            /// <summary>
            /// The cast assumes the other key is also a PrimaryKey. Application is compared with
            /// ordinal string equality and ID by value.
            /// </summary>
            protected override bool KeysEqual(ObKey key)
            {
                PrimaryKey other = (PrimaryKey)key;
                return f__Application == other.f__Application && f__ID == other.f__ID;
            }

            /// <summary>
            /// Combines the hashes of the same two fields that KeysEqual compares, so equal keys
            /// hash alike.
            /// </summary>
            protected override int KeysHash()
            {
                return ObKey.AddHash(f__Application.GetHashCode(), f__ID.GetHashCode());
            }

            public override object[] Keys()
            {
                return new object[] { f__Application, f__ID };
            }
        }
	}
}
