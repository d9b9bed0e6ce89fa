using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace FenreTia.SimpleCms
{
	[System.Diagnostics.DebuggerNonUserCode]
	[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	internal class Resources
	{
		private static ResourceManager resourceMan;
		private static CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					ResourceManager manager = new ResourceManager("FenreTia.SimpleCms.Resources", typeof(Resources).Assembly);
					resourceMan = manager;
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		internal static string ConfigSection
		{
			get { return ResourceManager.GetString("ConfigSection", resourceCulture); }
		}

		internal static string DefaultContentPlaceHolder
		{
			get { return ResourceManager.GetString("DefaultContentPlaceHolder", resourceCulture); }
		}

		internal static string ErrorMessage404
		{
			get { return ResourceManager.GetString("ErrorMessage404", resourceCulture); }
		}

		internal static string PageIdQueryString
		{
			get { return ResourceManager.GetString("PageIdQueryString", resourceCulture); }
		}

	}
}
