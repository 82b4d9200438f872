// Stands in for the CMS host (Sitefinity) framework pieces that the module names: the dialogs, templates,
// the sign-in (answered from Thread.CurrentPrincipal), the benchmark, the upgrade error and the UTC date value.
using System;
using System.Configuration.Provider;
using System.IO;
using System.Threading;
using System.Web.UI;

namespace Telerik.Cms.Engine.WebControls
{
	public class ShareContentDialog : Control
	{
	}

	public class SelectContentDialog : Control
	{
	}
}

namespace Telerik.Framework.Web
{
	public static class ControlUtils
	{
		/// <summary>
		/// The template of the embedded resource <paramref name="embeddedPath"/> of the assembly of <paramref name="assemblyInfo"/>.
		/// Its markup is instantiated as it stands: the page parser is the host's.
		/// </summary>
		public static ITemplate GetTemplate(string path, string embeddedPath, Type assemblyInfo, Type resourcesInfo, Type controlType, string providerName)
		{
			Stream stream = assemblyInfo.Assembly.GetManifestResourceStream(embeddedPath);
			if (stream == null)
				throw new ArgumentException("The resource " + embeddedPath + " is not embedded in " + assemblyInfo.Assembly.GetName().Name + ".");
			using (StreamReader reader = new StreamReader(stream))
				return new MarkupTemplate(reader.ReadToEnd());
		}

		private class MarkupTemplate : ITemplate
		{
			private string markup;

			public MarkupTemplate(string markup)
			{
				this.markup = markup;
			}

			public void InstantiateIn(Control container)
			{
				container.Controls.Add(new LiteralControl(this.markup));
			}
		}
	}
}

namespace Telerik.Security
{
	public static class SecurityManager
	{
		public static string GetCurrentUserName()
		{
			return Thread.CurrentPrincipal.Identity.Name;
		}

		public static bool IsCurrentUserUnrestricted()
		{
			return Thread.CurrentPrincipal.IsInRole("Administrators");
		}
	}
}

namespace Telerik.Utilities
{
	public class CodeBenchmark : IDisposable
	{
		public static CodeBenchmark Start()
		{
			return new CodeBenchmark();
		}

		public void Dispose()
		{
		}
	}
}

namespace Telerik.Framework.Contracts
{
	public class ProviderDatabaseUpgradeException : Exception
	{
		public ProviderDatabaseUpgradeException(ProviderBase provider)
			: base("The database of the provider " + provider.Name + " cannot be upgraded.")
		{
		}
	}
}

namespace Telerik.DataAccess.CustomTypes
{
	/// <summary>
	/// Stores a date as UTC and gives it back as local time.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class UtcDateTimeValueAttribute : Attribute
	{
		public static DateTime ValueFromDS(object value)
		{
			return value is DateTime ? ((DateTime)value).ToLocalTime() : DateTime.MinValue;
		}

		public static object ValueToDS(DateTime value)
		{
			return value == DateTime.MinValue ? DBNull.Value : (object)value.ToUniversalTime();
		}
	}
}
