using System;
using System.Collections.Specialized;
using Telerik.Blogs;
using Telerik.Blogs.Data;
using Telerik.Cms.Engine;

namespace BlogHost
{
	/// <summary>
	/// Does the CMS's part: loads the blog provider by name and settings, then saves and lists blogs through it.
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			DefaultBlogProvider provider = new DefaultBlogProvider();
			NameValueCollection config = new NameValueCollection();
			config["applicationName"] = "/Blogs";
			config["metaFields"] = "Author,Publication_Date";
			provider.Initialize("Blogs", config);
			ContentManager.Providers.Add(provider);

			if (args.Length == 0)
				Console.WriteLine("Give the names of the blogs to save on the command line.");
			foreach (string name in args)
			{
				IBlog blog = provider.CreateBlog();
				blog.Name = name;
				provider.SaveBlog(blog);
			}

			foreach (IBlog blog in provider.GetBlogs("Name"))
				Console.WriteLine(blog.Name);
		}
	}
}
