/*
 * Stores and queries blogs for a content provider whose posts are content items, with every blog
 * read through the object-relational mapper provider `odbProvider`. Most queries are limited to
 * this provider's Application. Blog objects come from `CreateBlog` or `GetBlog` and go to
 * `SaveBlog` or `DeleteBlog`, which commit through the transaction bound to each object.
 * `Initialize` upgrades the database schema when the stored version differs from the assembly
 * build. `Export` and `Import` move blog rows through a DataSet around the base content export and
 * import.
 */
namespace Telerik.Blogs.Data
{
	using System;
	using System.Collections.Generic;
	using System.Collections;
	using System.Data;
	using System.Configuration.Provider;
	using Nolics.ORMapper.Base;
	using Nolics.ORMapper.Schema;
	using Telerik.Framework.Contracts;
	using Telerik.Utilities;
	using Telerik.Blogs;
	using Telerik.Security;
	using Telerik.Cms.Engine;
	using Telerik.Cms.Engine.Data;
	using Telerik.Cms.Engine.Data.Providers;
	using Telerik.Cms.Engine.WebControls;
	using Telerik.DataAccess;
	using Telerik.Cms.Engine.Collections;
	using Telerik.Framework.Web;
	using Telerik.Blogs.Configuration;
    using Telerik.Blogs.Data.Resources;
	using System.Collections.Specialized;
	using System.Web.UI;
    using System.Web.UI.WebControls;
	using System.Security;
	using System.Security.Permissions;
	using System.Reflection;

	/// <summary>
	/// Extends the default content provider with blog records; post navigation, date ranges and url
	/// parts read posts through the inherited content queries and match them to blogs by
	/// `ParentID`.
	/// </summary>
	public class DefaultBlogProvider : DefaultProvider, IBlogProvider
	{
        #region Constants
        /// <summary>
        /// Keys that identify blog items and this provider type to the content engine.
        /// </summary>
        public override string ContentItemKey
		{
			get { return "BlogItem"; }
		}

		public override string ContentProviderKey
		{
			get { return "BlogProv"; }
        }
        #endregion

        /// <summary>
        /// Builds the share dialog from the embedded template at this resource path, passing this
        /// provider's Name so the template is tied to this instance.
        /// </summary>
        public override ITemplate ShareContentDialogLayoutTemplate
        {
            get
            {
                return ControlUtils.GetTemplate(
                   null,
                   "Telerik.Blogs.Resources.ControlTemplates.Backend.NewContentDialog.ascx",
                   typeof(BlogManager),
                   typeof(BlogManager),
                   typeof(ShareContentDialog),
                   this.Name
                   );
            }
        }

        public override ITemplate SelectContentDialogLayoutTemplate
        {
            get
            {
                return ControlUtils.GetTemplate(
                   null,
                   "Telerik.Blogs.Resources.ControlTemplates.Backend.SelectContentDialog.ascx",
                   typeof(BlogManager),
                   typeof(BlogManager),
                   typeof(SelectContentDialog),
                   this.Name
                   );
            }
        }

    /// <summary>
    /// Returns every blog of this Application without sorting or paging.
    /// </summary>
    public IList GetBlogs()
		{
			return GetBlogs(string.Empty);
		}

		public IList GetBlogs(string sortExp)
		{
			int total = 0;
			// Zero for both `from` and `max` turns paging off, so the full list is returned.
			return GetBlogs(0, 0, ref total, sortExp);
		}

		public IList GetMyBlogs(string sortExp)
		{
			int total = 0;
			// Same as `GetBlogs`, but `onlyOwners` limits the list to the current user's blogs.
			return GetBlogs(0, 0, ref total, sortExp, true);
		}

		/// <summary>
		/// Loads all matching rows, sets `total` to that count, then pages in memory. Example: with
		/// 10 blogs, `from` 8 and `max` 5 give a `total` of 10 and return indexes 8 and 9; `from` 3
		/// with `max` 0 returns indexes 3 to 9.
		/// </summary>
		public IList GetBlogs(int from, int max, ref int total, string sortExp, bool onlyOwners)
		{
			Blogs blogs = new Blogs();
			blogs.Provider = this.odbProvider;

			if (!string.IsNullOrEmpty(sortExp))
				blogs.OrderBy = sortExp;
			blogs.AndCondition("Application", QueryCondition.EqualTo,
				this.Application);

			// Unrestricted users and requests with an empty user name get no Owner condition, so
			// they see every blog of the Application.
			if (onlyOwners)
			{
				if (!Telerik.Security.SecurityManager.IsCurrentUserUnrestricted())
				{
					string user = Telerik.Security.SecurityManager.GetCurrentUserName();
					if (!string.IsNullOrEmpty(user))
						blogs.AndCondition("Owner", QueryCondition.EqualTo,
							user);
				}
			}

			blogs.LoadAll();
			total = blogs.Count;

			// Paging copies the wanted items into a second collection bound to the same provider,
			// so callers still get a mapper collection.
			if (max > 0 || from > 0)
			{
				Blogs refined = new Blogs();

				refined.Provider = this.odbProvider;

				if (max == 0)
					max = blogs.Count;

				int index = from;
				while (index < from + max && index < blogs.Count)
				{
					refined.Add(blogs[index++]);
				}

				blogs = refined;
			}

			return blogs;
		}

		public IList GetBlogs(int from, int max, ref int total, string sortExp)
		{
			return this.GetBlogs(from, max, ref total, sortExp, false);
		}

		/// <summary>
		/// A null or empty array returns an empty list without a query; otherwise the first ID is
		/// added with AndCondition and each further ID with OrCondition.
		/// </summary>
		public IList GetBlogs(Guid[] ids)
		{
			if (ids == null || ids.Length == 0)
				return new List<IBlog>();

			Blogs blogs = new Blogs();
			blogs.Provider = base.odbProvider;


			blogs.AndCondition("Application", QueryCondition.EqualTo,
				this.Application);

			blogs.AndCondition("ID", QueryCondition.EqualTo,
				ids[0]);

			for (int index = 1; index < ids.Length; index++)
				blogs.OrCondition("ID", QueryCondition.EqualTo, ids[index]);

			blogs.LoadAll();

			return blogs;
		}

		/// <summary>
		/// Fills defaults for a new blog: current user as Owner, current time, comments allowed and
		/// unmoderated, empty pages. Nothing is stored until `SaveBlog` is called.
		/// </summary>
		public IBlog CreateBlog()
		{
			Blog blog = new Blog();
			blog.Application = this.Application;
			blog.Owner = Telerik.Security.SecurityManager.GetCurrentUserName();
			blog.DateCreated = DateTime.Now;
			blog.AllowComments = true;
			blog.CommentsModeration = false;
			blog.PostPage = string.Empty;
			blog.BlogPage = string.Empty;
			return blog;
		}

		/// <summary>
		/// An unmanaged object, as returned by `CreateBlog`, is created under a new transaction. A
		/// managed object without a transaction is joined to a new one. An existing transaction is
		/// reused, so the commit also commits any other work already in it.
		/// </summary>
		public void SaveBlog(IBlog blog)
		{
			if (blog == null)
				throw new ArgumentNullException("blog");

			IOdbClass odbBlog = blog as IOdbClass;
			if (odbBlog == null)
				throw new NotSupportedException(string.Format(
					Telerik.Blogs.Data.Resources.Messages.NotSupportedType, blog.GetType().Name));

			// Objects loaded by another mapper provider are rejected; unmanaged objects have no
			// provider yet, so they pass.
			if (odbBlog.CurrentState != OdbObjectStates.NotManaged && 
				odbBlog.Provider != this.odbProvider)
			{
				throw new InvalidOperationException(
					Telerik.Blogs.Data.Resources.Messages.ItemBelongsToOtherProvider);
			}

			Transaction transaction = odbBlog.CurrentTransaction;
			if (transaction == null)
			{
				transaction = new Transaction();
				if (odbBlog.CurrentState == OdbObjectStates.NotManaged)
					transaction.Create(odbBlog, this.odbProvider);
				else
					transaction.Join(odbBlog);
			}

			transaction.Commit();
		}

		/// <summary>
		/// `GetBlog` returns null for an empty or unknown ID, so this overload then throws
		/// ArgumentNullException.
		/// </summary>
		public void DeleteBlog(Guid id)
		{
			DeleteBlog(GetBlog(id));
		}

		public void DeleteBlog(IBlog blog)
		{
			if (blog == null)
				throw new ArgumentNullException("blog");

			IOdbClass odbBlog = blog as IOdbClass;
			if (odbBlog == null)
				throw new NotSupportedException(string.Format(
					Telerik.Blogs.Data.Resources.Messages.NotSupportedType, blog.GetType().Name));

			if (odbBlog.Provider != this.odbProvider)
			{
				throw new InvalidOperationException(
					Telerik.Blogs.Data.Resources.Messages.ItemBelongsToOtherProvider);
			}

			// Deletes inside the blog's own transaction when it has one, so the commit includes
			// pending work in that transaction.
			Transaction transaction = odbBlog.CurrentTransaction;
			if (transaction == null)
				transaction = new Transaction();

			transaction.Delete(odbBlog);
			transaction.Commit();
		}

		/// <summary>
		/// Loads by primary key, ID plus Application, through the current data cache. Each loaded
		/// blog is joined to a transaction so that a later `SaveBlog` or `DeleteBlog` commits it.
		/// </summary>
		public IBlog GetBlog(Guid id)
		{
			using (CodeBenchmark bm = CodeBenchmark.Start())
			{				
				if (id == Guid.Empty)
					return null;

				Blog blog = new Blog();
				blog.ID = id;

				blog.Application = this.Application;

				blog = (Blog)OdbClass.LoadByPrimaryKey(blog, this.odbProvider, ObDataCache.Current);
				if (blog != null)
				{
					IOdbClass blogAsOdb = blog;

					if (blogAsOdb.CurrentTransaction == null)
						new Transaction().Join(blogAsOdb);
				}

				return blog;
			}
		}

		/// <summary>
		/// Index offset -1 selects the post before the current one in `sortExp` order.
		/// </summary>
		public IContent GetPreviousPost(Guid currentPostId, Guid parentId, string sortExp)
		{
			return this.GetAdjacentPost(-1, currentPostId, parentId, 
				sortExp);
		}

		/// <summary>
		/// Index offset +1 selects the post after the current one.
		/// </summary>
		public IContent GetNextPost(Guid currentPostId, Guid parentId, string sortExp)
		{
			return this.GetAdjacentPost(1, currentPostId, parentId, 
				sortExp);
		}

        /// <summary>
        /// Deprecated method. The functionality is now found in DefaultBlogProvider.GetAdjacentPost
        /// </summary>
        /// <param name="indexAddition"></param>
        /// <param name="currentPostId"></param>
        /// <param name="parentId"></param>
        /// <param name="sortExp"></param>
        /// <returns></returns>
        [Obsolete("Use the DefaultBlogProvider.GetAdjacentPost instead.")]
        private IContent GetAdjecantPost(int indexAddition, Guid currentPostId, Guid parentId, string sortExp)
        {
            if (currentPostId == Guid.Empty)
                throw new ArgumentException("currentPost");
            if (parentId == Guid.Empty)
                throw new ArgumentException("parentId");

            IContent currentPost = this.GetContent(currentPostId);
            ContentQuery posts = new ContentQuery();

            if (!String.IsNullOrEmpty(sortExp))
                posts.OrderBy = sortExp;


            posts.Provider = this.odbProvider;
            posts.AndCondition("Application", QueryCondition.EqualTo, this.Application);
           
            posts.AndCondition("ParentID", QueryCondition.EqualTo, parentId);
            posts.LoadAll();
            IList list = posts;

            int idx = list.IndexOf(currentPost);
            if (indexAddition > 0 && idx + indexAddition >= list.Count)
                return null;
            if (indexAddition < 0 && idx + indexAddition < 0)
                return null;

            return (IContent)(list[idx + indexAddition]);
        }

		/// <summary>
		/// Loads every post with this `ParentID` in `sortExp` order, finds the current post with
		/// IndexOf, and returns its neighbour, or null past either end. Example: with 3 posts and
		/// the current one at index 2, +1 gives 3, which is at least the count of 3, so it returns
		/// null.
		/// </summary>
		private IContent GetAdjacentPost(int indexAddition, Guid currentPostId, Guid parentId, string sortExp)
		{
			if (currentPostId == Guid.Empty)
				throw new ArgumentException("currentPost");
			if (parentId == Guid.Empty)
				throw new ArgumentException("parentId");

			IContent currentPost = this.GetContent(currentPostId);
			ContentQuery posts = new ContentQuery();

            if (!String.IsNullOrEmpty(sortExp))
                posts.OrderBy = sortExp;


            posts.Provider = this.odbProvider;
			posts.AndCondition("Application", QueryCondition.EqualTo, this.Application);
			posts.AndCondition("ParentID", QueryCondition.EqualTo, parentId);
			posts.LoadAll();
			IList list = posts;

			// When IndexOf does not find the current post it returns -1; +1 then yields index 0,
			// and -1 yields -2, which returns null.
			int idx = list.IndexOf(currentPost);
			if (indexAddition > 0 && idx + indexAddition >= list.Count)
				return null;
			if (indexAddition < 0 && idx + indexAddition < 0)
				return null;

			return (IContent)(list[idx + indexAddition]);
		}

		#region IBlogProvider members

		/// <summary>
		/// Locks the instance while querying; an empty owner throws. The only condition is Owner,
		/// with no Application condition.
		/// </summary>
		IList IBlogProvider.GetBlogsForOwner(string owner)
		{
			lock (this)
			{
				if (String.IsNullOrEmpty(owner))
					throw new ArgumentException("Must provide a owner for the blog");

				Blogs BlogCollection = new Blogs();

				BlogCollection.Provider = this.odbProvider;
				BlogCollection.AndCondition("Owner", QueryCondition.EqualTo, owner);
				BlogCollection.LoadAll();

				return BlogCollection;
			}
		}


		/// <summary>
		/// Loads all posts, or only those of one blog when `blogId` is not empty, ordered by
		/// DateCreated, then keeps those with both ends inclusive. Example: a range from the 1st to
		/// the 31st keeps a post created exactly on either bound.
		/// </summary>
		IList IBlogProvider.GetPostsForDateRange(Guid blogId, DateTime startDate, DateTime endDate)
		{
			ContentQuery postsQuery = new ContentQuery();
			postsQuery.Provider = this.odbProvider;
			postsQuery.AndCondition("Application", Nolics.ORMapper.Base.QueryCondition.EqualTo, this.Application);
			if (blogId != Guid.Empty)
				postsQuery.AndCondition("ParentID", Nolics.ORMapper.Base.QueryCondition.EqualTo, blogId);

			postsQuery.OrderBy = "DateCreated";
			postsQuery.LoadAll();

			IList posts = new List<IContent>();

			foreach (IContent post in postsQuery)
			{
				if (post.DateCreated >= startDate && post.DateCreated <= endDate)
					posts.Add(post);
			}

			return posts;
		}
		#endregion

		#region Streaming

		/// <summary>
		/// Gets or sets the local streaming buffer size.
		/// </summary>
		/// <value>The local streaming buffer size.</value>
		public override long StreamingChunkSize
		{
			// Streaming settings are read and written through `ConfigHelper.Handler`, not stored
			// on this instance.
			get
			{
				return ConfigHelper.Handler.StreamingChunkSize;
			}
			set
			{
				ConfigHelper.Handler.StreamingChunkSize = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether streaming of multimedia attachments is enabled.
		/// </summary>
		/// <value><c>true</c> if streaming is enabled; otherwise, <c>false</c>.</value>
		public override bool StreamingIsEnabled
		{
			get
			{
				return ConfigHelper.Handler.StreamingIsEnabled;
			}
			set
			{
				ConfigHelper.Handler.StreamingIsEnabled = value;
			}
		}

		/// <summary>
		/// Gets the default name of the streaming provider used when attachments are uploaded.
		/// </summary>
		/// <value>The name of the default streaming provider.</value>
		public override string DefaultStreamingProvider
		{
			get
			{
				return ConfigHelper.Handler.StreamingProviderName;
			}
		}

		#endregion

		#region Custom url parts

		/// <summary>
		/// `{Blogger}` uses the post's Author metadata when that key is registered. Otherwise, or
		/// when the value is empty, it uses the parent blog's Author with spaces removed, so "Blog
		/// Author" becomes "BlogAuthor". `{BlogPage}` returns the parent blog's page; other keys go
		/// to the base provider.
		/// </summary>
		public override string GetUrlPart(string key, IContent item)
		{
			switch (key)
			{
				case "{Blogger}":
					string blogger = string.Empty;

					if (this.MetaKeys.ContainsKey("Author"))
						blogger = (string)item.GetMetaData("Author");

					if (string.IsNullOrEmpty(blogger))
					{
						IBlog parent = GetBlog(item.ParentID);
						blogger = parent.Author;
					}

					return blogger.Replace(" ", "");
				case "{BlogPage}":
					IBlog blog = GetBlog(item.ParentID);
					return blog.BlogPage;
			}

			return base.GetUrlPart(key, item);
		}

		#endregion

		#region Export/Import to DataSet

		/// <summary>
		/// Initializes the data connection for this assembly before the base provider runs. It then
		/// compares the stored BlogsSchemaVersion with the assembly build number.
		/// </summary>
		public override void Initialize(string name, NameValueCollection config)
		{
			lock (this)
			{
				Assembly core = Assembly.GetExecutingAssembly();
				DataConnection.Initialize(false, core);

				base.Initialize(name, config);

				bool needUpgrade = false;
				try
				{
					// A missing, unparsable or different value triggers the upgrade, with parse
					// errors caught as well. Example: a stored "120" against build 125 upgrades.
					string value = GetVariable("BlogsSchemaVersion", true);
					if (String.IsNullOrEmpty(value) ||
						int.Parse(value) != core.GetName().Version.Build)
					{
						needUpgrade = true;
					}
				}
				catch (Exception)
				{
					needUpgrade = true;
				}
				
				if (needUpgrade)
				{
					// If the version has changed some upgrade may be required.
					SecurityPermission requiredPermission = new SecurityPermission(PermissionState.Unrestricted);
					// Upgrading needs unrestricted permission; without it the provider reports
					// that the database needs upgrading instead of changing the schema.
					if (!System.Security.SecurityManager.IsGranted(requiredPermission))
						throw new ProviderDatabaseUpgradeException(this);

					odbProvider.Upgrade();
					// Stores the new build after a successful upgrade, so the next start skips it.
					SetVariable("BlogsSchemaVersion", core.GetName().Version.Build.ToString(), true);				
				}
			}
		}

		/// <summary>
		/// Adds the base content tables first, then one table of this Application's blogs under the
		/// provider-specific exported name.
		/// </summary>
		public override void Export(DataSet dataSet)
		{
			base.Export(dataSet);

			DataTable blogsTable = new DataTable(this.GetExportedTableName("Blogs"));
			dataSet.Tables.Add(blogsTable);
			blogsTable.Columns.Add("ID", typeof(Guid));
			blogsTable.Columns.Add("Name", typeof(string));
			blogsTable.Columns.Add("Author", typeof(string));
			blogsTable.Columns.Add("Description", typeof(string));
			blogsTable.Columns.Add("AllowComments", typeof(bool));
			blogsTable.Columns.Add("CommentsModeration", typeof(bool));
			blogsTable.Columns.Add("PostPage", typeof(string));
			blogsTable.Columns.Add("BlogPage", typeof(string));
			
			IList blogs = GetBlogs();
			foreach (Blog blog in blogs)
			{
				DataRow row = blogsTable.NewRow();
				row["ID"] = blog.ID;
				row["Name"] = blog.Name;
				row["Author"] = blog.Author;
				row["Description"] = blog.Description;
				row["AllowComments"] = blog.AllowComments;
				row["CommentsModeration"] = blog.CommentsModeration;
				row["BlogPage"] = blog.BlogPage;
				row["PostPage"] = blog.PostPage;

				blogsTable.Rows.Add(row);
			}			
		}

		/// <summary>
		/// Each row becomes a new blog that keeps the row's ID, while Owner and DateCreated come
		/// from `CreateBlog`. Null Description, Author, PostPage and BlogPage become empty strings,
		/// but Name and both flags are cast directly. Blogs are saved before `base.Import` runs.
		/// </summary>
		public override void Import(DataSet dataSet)
		{
			DataTable blogsTable = dataSet.Tables[this.GetExportedTableName("Blogs")];
			foreach (DataRow row in blogsTable.Rows)
			{
				Blog blog = (Blog)this.CreateBlog();
				blog.ID = (Guid)row["ID"];
				blog.Name = (string)row["Name"];
				blog.Description = row["Description"] == DBNull.Value ? string.Empty : (string)row["Description"];
				blog.Author = row["Author"] == DBNull.Value ? string.Empty : (string)row["Author"];
				blog.AllowComments = (bool)row["AllowComments"];
				blog.CommentsModeration = (bool)row["CommentsModeration"];
				blog.PostPage = row["PostPage"] == DBNull.Value ? string.Empty : (string)row["PostPage"];
				blog.BlogPage = row["BlogPage"] == DBNull.Value ? string.Empty : (string)row["BlogPage"];

				this.SaveBlog(blog);
			}

			base.Import(dataSet);
		}

		#endregion
	}

}
