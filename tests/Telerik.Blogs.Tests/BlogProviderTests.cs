/*
 * Runs DefaultBlogProvider against the in-memory OdbDataProvider and asserts on what it gives
 * back. Each test builds its own provider with NewProvider and fills it through the SaveBlog and
 * SavePost helpers. It then reads back through the provider's queries and compares names, IDs and
 * counts. Posts are generic content whose ParentID holds the blog's ID, and comments come from
 * CreateComment. Shared state is kept apart: the static ContentManager.Providers collection by
 * unique provider names, and Thread.CurrentPrincipal by restoring it after use.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Web.UI;
using Nolics.ORMapper.Base;
using Telerik.Blogs;
using Telerik.Blogs.Data;
using Telerik.Cms.Engine;
using Xunit;

namespace Telerik.Blogs.Tests
{
	public class BlogProviderTests
	{
		/// <summary>
		/// The Guid suffix keeps names unique because ContentManager.Providers is static across
		/// tests and ProviderCollection.Add throws on a name it already holds; the base Initialize
		/// also creates a new OdbDataProvider on each call and makes Author and Publication_Date
		/// meta keys.
		/// </summary>
		private static DefaultBlogProvider NewProvider()
		{
			DefaultBlogProvider provider = new DefaultBlogProvider();
			NameValueCollection config = new NameValueCollection();
			config["applicationName"] = "/Blogs";
			config["metaFields"] = "Author,Publication_Date";
			provider.Initialize("Blogs" + Guid.NewGuid().ToString("N"), config);
			ContentManager.Providers.Add(provider);
			return provider;
		}

		/// <summary>
		/// Casts to Blog because Owner is not part of IBlog, as ForeignBlog below implements IBlog
		/// without it; tests that never look up owners pass null.
		/// </summary>
		private static Blog SaveBlog(DefaultBlogProvider provider, string name, string owner)
		{
			Blog blog = (Blog)provider.CreateBlog();
			blog.Name = name;
			blog.Owner = owner;
			provider.SaveBlog(blog);
			return blog;
		}

		/// <summary>
		/// The post is tied to its blog only through ParentID, and the same day goes into
		/// Publication_Date, the sort field of the adjacent-post test; all days fall in one month,
		/// so day order is date order.
		/// </summary>
		private static IContent SavePost(DefaultBlogProvider provider, IBlog blog, int day, ContentStatus status)
		{
			IContent post = provider.CreateContent();
			post.ParentID = blog.ID;
			post.Status = status;
			post.DateCreated = new DateTime(2026, 1, day);
			post.SetMetaData("Publication_Date", post.DateCreated);
			provider.SaveContent(post);
			return post;
		}

		private static string[] Names(IList blogs)
		{
			return blogs.Cast<IBlog>().Select(blog => blog.Name).ToArray();
		}

		/// <summary>
		/// An IBlog made outside the provider, for SaveBlog to refuse; its ID is never assigned and
		/// so stays Guid.Empty.
		/// </summary>
		private class ForeignBlog : IBlog
		{
			public Guid ID { get; }
			public string Name { get; set; }
			public string Author { get; set; }
			public string BlogPage { get; set; }
		}

		[Fact]
		public void Initialize_UpgradesTheSchemaAndRecordsItsVersion()
		{
			DefaultBlogProvider provider = NewProvider();

			// The recorded version is the Build part of the Blog assembly's version, as a string.
			Assert.Equal(typeof(Blog).Assembly.GetName().Version.Build.ToString(), provider.GetVariable("BlogsSchemaVersion", true));
			Assert.Empty(provider.GetBlogs());
		}

		[Fact]
		public void SaveBlog_StoresANewBlogWithItsDefaultsAndThenItsChanges()
		{
			DefaultBlogProvider provider = NewProvider();
			Blog blog = (Blog)provider.CreateBlog();
			blog.Name = "First";
			provider.SaveBlog(blog);

			Blog stored = (Blog)provider.GetBlog(blog.ID);
			Assert.NotSame(blog, stored);
			// Object arrays are compared element by element, so the boxed flags and DateCreated
			// compare by value; the expected defaults are comments allowed, no moderation and the
			// configured applicationName.
			Assert.Equal(new object[] { "First", "/Blogs", true, false, blog.DateCreated },
				new object[] { stored.Name, stored.Application, stored.AllowComments, stored.CommentsModeration, stored.DateCreated });

			stored.Name = "Second";
			provider.SaveBlog(stored);
			Assert.Equal("Second", provider.GetBlog(blog.ID).Name);
		}

		[Fact]
		public void GetBlog_GivesNullForAnEmptyOrUnknownId()
		{
			DefaultBlogProvider provider = NewProvider();

			Assert.Null(provider.GetBlog(Guid.Empty));
			Assert.Null(provider.GetBlog(Guid.NewGuid()));
		}

		[Fact]
		public void GetBlogs_SortsPagesAndSelectsByIdsOrOwner()
		{
			DefaultBlogProvider provider = NewProvider();
			IBlog c = SaveBlog(provider, "C", "ann");
			IBlog a = SaveBlog(provider, "A", "bob");
			SaveBlog(provider, "B", "ann");

			Assert.Equal(new[] { "A", "B", "C" }, Names(provider.GetBlogs("Name")));
			int total = 0;
			// Saved as C, A, B, a Name sort gives A, B, C; starting at 1 and taking 1 therefore
			// gives B, while total counts all three blogs, not just the page.
			Assert.Equal(new[] { "B" }, Names(provider.GetBlogs(1, 1, ref total, "Name")));
			Assert.Equal(3, total);
			// Sorted here because the test does not rely on the order GetBlogs gives for a list of
			// IDs; the empty list that follows must select nothing, not every blog.
			Assert.Equal(new[] { "A", "C" }, Names(provider.GetBlogs(new[] { a.ID, c.ID })).OrderBy(name => name));
			Assert.Empty(provider.GetBlogs(new Guid[0]));
			Assert.Equal(2, ((IBlogProvider)provider).GetBlogsForOwner("ann").Count);
		}

		[Fact]
		public void DeleteBlog_RemovesTheBlogWithItsPosts()
		{
			DefaultBlogProvider provider = NewProvider();
			IBlog byId = SaveBlog(provider, "By id", null);
			IContent post = SavePost(provider, byId, 1, ContentStatus.Published);
			IBlog byObject = SaveBlog(provider, "By object", null);

			provider.DeleteBlog(byId.ID);
			provider.DeleteBlog(provider.GetBlog(byObject.ID));

			Assert.Empty(provider.GetBlogs());
			// The post belonged to the blog deleted by ID, so its absence shows that deleting a
			// blog removes its posts too.
			Assert.Null(provider.GetContent(post.ID));
		}

		[Fact]
		public void Blog_GivesItsPostsNewestFirstWithCommentsAndRecountsPublishedPostsOnSave()
		{
			DefaultBlogProvider provider = NewProvider();
			IBlog saved = SaveBlog(provider, "Posts", null);
			IContent older = SavePost(provider, saved, 1, ContentStatus.Published);
			IContent newer = SavePost(provider, saved, 2, ContentStatus.Draft);
			// The base CreateComment sets the comment's ParentID to the older post and its GroupID
			// to that post's ParentID, which is the blog's ID.
			provider.SaveContent(provider.CreateComment(older));

			Blog blog = (Blog)provider.GetBlog(saved.ID);
			Assert.Equal(new[] { newer.ID, older.ID }, new[] { ((IContent)blog.Posts[0]).ID, ((IContent)blog.Posts[1]).ID });
			// The draft of day 2 comes before the published post of day 1, so posts run newest
			// first and include drafts; DynamicPostCount counts both, while the PostsCount stored
			// by the SaveBlog below counts only the published one.
			Assert.Equal(2, blog.DynamicPostCount);
			Assert.Equal(1, blog.CommentsCount);

			provider.SaveBlog(blog);
			Assert.Equal(1, ((Blog)provider.GetBlog(saved.ID)).PostsCount);
		}

		[Fact]
		public void AdjacentPosts_FollowTheSortOfTheBlogsPostsAreNullAtTheEndsAndRefuseEmptyIds()
		{
			DefaultBlogProvider provider = NewProvider();
			IBlog blog = SaveBlog(provider, "Adjacent", null);
			IContent first = SavePost(provider, blog, 1, ContentStatus.Published);
			IContent second = SavePost(provider, blog, 2, ContentStatus.Published);
			IContent third = SavePost(provider, blog, 3, ContentStatus.Published);

			// Sorted by Publication_Date, days 1, 2 and 3 run first, second, third, so the middle
			// post has both neighbours and the ends give null.
			Assert.Equal(first.ID, provider.GetPreviousPost(second.ID, blog.ID, "Publication_Date").ID);
			Assert.Equal(third.ID, provider.GetNextPost(second.ID, blog.ID, "Publication_Date").ID);
			Assert.Null(provider.GetPreviousPost(first.ID, blog.ID, "Publication_Date"));
			Assert.Null(provider.GetNextPost(third.ID, blog.ID, "Publication_Date"));
			// Guid.Empty as either the post or the blog ID throws ArgumentException, here with a
			// null sort expression.
			Assert.Throws<ArgumentException>(() => provider.GetNextPost(Guid.Empty, blog.ID, null));
			Assert.Throws<ArgumentException>(() => provider.GetPreviousPost(first.ID, Guid.Empty, null));
		}

		[Fact]
		public void GetPostsForDateRange_TakesThePostsOfOneBlogOrAll()
		{
			DefaultBlogProvider provider = NewProvider();
			IBlog one = SaveBlog(provider, "One", null);
			IBlog other = SaveBlog(provider, "Other", null);
			IContent inRange = SavePost(provider, one, 10, ContentStatus.Published);
			SavePost(provider, one, 20, ContentStatus.Published);
			SavePost(provider, other, 11, ContentStatus.Published);

			IBlogProvider blogs = provider;
			IList ofOne = blogs.GetPostsForDateRange(one.ID, new DateTime(2026, 1, 5), new DateTime(2026, 1, 15));
			Assert.Equal(inRange.ID, ((IContent)Assert.Single(ofOne)).ID);
			// Posts fall on day 10 and day 20 in One and day 11 in Other, against a range from day
			// 5 to day 15: for One only day 10 is found, and Guid.Empty as the blog ID takes every
			// blog, so days 10 and 11 give 2.
			Assert.Equal(2, blogs.GetPostsForDateRange(Guid.Empty, new DateTime(2026, 1, 5), new DateTime(2026, 1, 15)).Count);
		}

		[Fact]
		public void GetUrlPart_GivesTheBloggerAndTheBlogPage()
		{
			DefaultBlogProvider provider = NewProvider();
			Blog blog = (Blog)provider.CreateBlog();
			blog.Author = "Ann Lee";
			blog.BlogPage = "~/ann";
			provider.SaveBlog(blog);
			IContent post = SavePost(provider, blog, 1, ContentStatus.Published);

			// SavePost sets no Author on the post, and the blogger part is the Author with its
			// space removed, Ann Lee giving AnnLee; once the post carries its own Author, the part
			// follows it instead.
			Assert.Equal("AnnLee", provider.GetUrlPart("{Blogger}", post));
			Assert.Equal("~/ann", provider.GetUrlPart("{BlogPage}", post));
			post.SetMetaData("Author", "Bob Ray");
			Assert.Equal("BobRay", provider.GetUrlPart("{Blogger}", post));
		}

		[Fact]
		public void ExportedBlogs_ImportIntoAnotherProvider()
		{
			DefaultBlogProvider source = NewProvider();
			IBlog blog = SaveBlog(source, "Moving", "ann");
			DataSet dataSet = new DataSet();
			// Import goes into a second provider that has its own OdbDataProvider, so the blog can
			// only be found there through the DataSet, and it must keep its ID.
			source.Export(dataSet);

			DefaultBlogProvider target = NewProvider();
			target.Import(dataSet);

			Assert.Equal("Moving", target.GetBlog(blog.ID).Name);
		}

		[Fact]
		public void Streaming_ComesFromTheBlogsSectionAndCanBeChanged()
		{
			DefaultBlogProvider provider = NewProvider();
			Assert.Equal(65536, provider.StreamingChunkSize);
			Assert.True(provider.StreamingIsEnabled);
			Assert.Equal("Attachments", provider.DefaultStreamingProvider);

			provider.StreamingChunkSize = 4096;
			provider.StreamingIsEnabled = false;
			Assert.Equal(4096, provider.StreamingChunkSize);
			Assert.False(provider.StreamingIsEnabled);
		}

		[Fact]
		public void DialogTemplates_ComeFromTheEmbeddedControls()
		{
			DefaultBlogProvider provider = NewProvider();
			Control share = new Control();
			Control select = new Control();
			// ControlUtils.GetTemplate adds the embedded markup as one LiteralControl, so
			// Controls[0] holds the whole text and the checks look for the dialog names in it.
			provider.ShareContentDialogLayoutTemplate.InstantiateIn(share);
			provider.SelectContentDialogLayoutTemplate.InstantiateIn(select);

			Assert.Contains("newContentDialog", ((LiteralControl)share.Controls[0]).Text);
			Assert.Contains("selectContentDialog", ((LiteralControl)select.Controls[0]).Text);
		}

		[Fact]
		public void SaveBlog_RefusesWhatItCannotStoreAndRollsBackAFieldOverItsLength()
		{
			DefaultBlogProvider provider = NewProvider();
			IBlog stored = SaveBlog(provider, "Kept", null);

			Assert.Throws<ArgumentNullException>(() => provider.SaveBlog(null));
			Assert.Contains("ForeignBlog", Assert.Throws<NotSupportedException>(() => provider.SaveBlog(new ForeignBlog())).Message);
			// A blog stored by one provider and saved through another is refused with exactly this
			// message.
			Assert.Equal("The post/item does not belong to the provider.",
				Assert.Throws<InvalidOperationException>(() => NewProvider().SaveBlog(stored)).Message);

			IBlog blog = provider.GetBlog(stored.ID);
			blog.Name = new string('x', 51);
			Assert.Throws<LengthException>(() => provider.SaveBlog(blog));
			// The failed save must also undo the change on the object: Transaction.Commit leaves
			// every member with undo when a BeginCommit throws, and Content.Leave with undo copies
			// back the values kept at load or last commit.
			Assert.Equal("Kept", blog.Name);
			Assert.Equal("Kept", provider.GetBlog(stored.ID).Name);
		}

		[Fact]
		public void GetBlogsForOwner_RefusesAnEmptyOwner()
		{
			Assert.Throws<ArgumentException>(() => ((IBlogProvider)NewProvider()).GetBlogsForOwner(string.Empty));
		}

		[Fact]
		public void GetMyBlogs_GivesTheUsersOwnUnlessAnAdministrator()
		{
			DefaultBlogProvider provider = NewProvider();
			SaveBlog(provider, "Own", "ann");
			SaveBlog(provider, "Other", "bob");
			// Restored in finally because the SecurityManager here reads the user name and the
			// Administrators role from Thread.CurrentPrincipal; without roles ann sees only her
			// blog, and in that role she sees both.
			IPrincipal principal = Thread.CurrentPrincipal;
			try
			{
				Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("ann"), new string[0]);
				Assert.Equal(new[] { "Own" }, Names(provider.GetMyBlogs("Name")));

				Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("ann"), new[] { "Administrators" });
				Assert.Equal(2, provider.GetMyBlogs("Name").Count);
			}
			finally
			{
				Thread.CurrentPrincipal = principal;
			}
		}
	}
}
