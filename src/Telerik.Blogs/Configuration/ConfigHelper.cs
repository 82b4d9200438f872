/*
 * Supplies the blog module's streaming settings, taken from section telerik/blogs of the
 * application's configuration, or from a new instance holding the attribute defaults when that
 * section is not declared. Handler loads the section on first use and caches it, so every later
 * caller shares that one object and any values set on it.
 */
using System.Configuration;

namespace Telerik.Blogs.Configuration
{
	/// <summary>
	/// The module's settings: section <c>telerik/blogs</c> of the application's configuration when it is declared, else the defaults.
	/// </summary>
	public class ConfigHelper : ConfigurationSection
	{
		private static ConfigHelper handler;

		public static ConfigHelper Handler
		{
			get
			{
				if (handler == null)
					handler = (ConfigHelper)ConfigurationManager.GetSection("telerik/blogs") ?? new ConfigHelper();
				return handler;
			}
		}

		[ConfigurationProperty("streamingChunkSize", DefaultValue = 1048576L)]
		public long StreamingChunkSize
		{
			get { return (long)this["streamingChunkSize"]; }
			set { this["streamingChunkSize"] = value; }
		}

		[ConfigurationProperty("streamingIsEnabled", DefaultValue = false)]
		public bool StreamingIsEnabled
		{
			get { return (bool)this["streamingIsEnabled"]; }
			set { this["streamingIsEnabled"] = value; }
		}

		[ConfigurationProperty("streamingProviderName", DefaultValue = "")]
		public string StreamingProviderName
		{
			get { return (string)this["streamingProviderName"]; }
		}

		/// <summary>
		/// Returning false lets the setters change values even on a section loaded from
		/// configuration, which would otherwise be read-only.
		/// </summary>
		public override bool IsReadOnly()
		{
			return false;
		}
	}
}
