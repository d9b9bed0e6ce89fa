/*
 * Drives the page-management endpoints over HTTP against the sites of the shared Sites fixture,
 * one site per configuration state (Main, Unconfigured, Fresh, Unreachable). Most tests create
 * pages on Main through the Create helper and then read the admin list or the served page. Main
 * keeps its pages from test to test, so counts are compared with a value taken earlier rather than
 * with fixed numbers. StoredPages and AssertWebResourcesLoad are shared checks that each issue
 * extra GET requests against Main.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace TorneVex.SimpleCms.Tests
{
	/// <summary>
	/// The page jobs, used over HTTP as a site owner uses them.
	/// </summary>
	[Collection("Sites")]
	public class SiteTests
	{
		/// <summary>
		/// Comes from the "Sites" collection fixture, so every test in the collection sees the same
		/// sites and the same stored pages.
		/// </summary>
		readonly Sites _sites;

		public SiteTests(Sites sites)
		{
			_sites = sites;
		}

		/// <summary>Creates a page through the edit form; extra "name", "value" pairs are posted too.</summary>
		Response Create(string url, string title, string content, params string[] more)
		{
			// Posts the form as one flat name/value list ending with the "save" button pair. Extra
			// pairs are appended, e.g. "Enabled","on" ticks the checkbox; leaving it out stores
			// the page disabled, as the unlisted row checked below shows.
			return _sites.Main.Post("/edit.cmsx", new[] { "TitleBox", title, "UrlBox", url, "ContentBox", content,
				"description", title + " description", "Keywords", title + " keywords", "save", "Save" }.Concat(more).ToArray());
		}

		void AssertWebResourcesLoad(string html)
		{
			// The match stops at a quote or an ampersand, so only the d= token is taken. Distinct
			// fetches each resource once, and Assert.All passes when nothing matches.
			Assert.All(Regex.Matches(html, @"/WebResource\.axd\?d=[^'""&]+").Cast<Match>().Select(m => m.Value).Distinct(),
				resource => Assert.Equal(200, _sites.Main.Get(resource).Status));
		}

		int StoredPages()
		{
			// Counts one per admin row, since each row holds a single edit link with IDCode. The
			// two "Create New Page" links carry no IDCode and are not counted.
			return Regex.Matches(_sites.Main.Get("/admin.cmsx").Body, @"IDCode=\d+").Count;
		}

		[Fact]
		public void AdminListShowsEveryStoredPage()
		{
			Create("~/listed.cmsx", "Listed", "x", "Enabled", "on");
			Create("~/unlisted.cmsx", "Unlisted", "x");
			// Points the static connection string at Main's database, so the direct CmsPage.Save
			// on the next line stores a URL with an apostrophe and quotes without going through
			// the form.
			CmsSettings.StaticConnectionString = _sites.Main.ConnectionString;
			new FenreTia.SimpleCms.CmsPage { Url = "~/it's \"quoted\".cmsx", Title = "Quoted", Enabled = true }.Save(PublicCallTests.PageWithCache());

			string admin = _sites.Main.Get("/admin.cmsx").Body;
			Assert.Matches(@"<a href=""edit\.cmsx\?IDCode=\d+""><img [^>]*></a></td><td><img [^>]*alt='Click to disable' onclick='DisablePage\(""~/listed\.cmsx""\)' /></td>"
				+ @"<td><a href=""listed\.cmsx"">Listed</a></td><td><a href=""listed\.cmsx"">~/listed\.cmsx</a></td>", admin);
			Assert.Matches(@"alt='Click to enable' onclick='EnablePage\(""~/unlisted\.cmsx""\)' /></td><td>Unlisted</td><td>~/unlisted\.cmsx</td>", admin);
			Assert.Contains(@"onclick='DisablePage(""~/it\u0027s \&quot;quoted\&quot;.cmsx"")' />", admin);
			Assert.Equal(2, Regex.Matches(admin, @"<a href=""edit\.cmsx"">Create New Page</a>").Count);
			Assert.Contains("<strong>Simple CMS</strong> Version 1.0.0.0 Copyright", admin);
			Assert.Matches(@"<link href=""/WebResource\.axd\?d=[^""]+"" rel=""stylesheet""", admin);
			AssertWebResourcesLoad(admin);
		}

		[Fact]
		public void AdminWithoutConfigurationShowsTheConfigurationHelp()
		{
			string admin = _sites.Unconfigured.Get("/admin.cmsx").Body;

			Assert.Contains("Simple CMS was unable to find all or part of its custom configuration settings.", admin);
			Assert.Contains("&lt;section name=&quot;SimpleCms&quot; type=&quot;TorneVex.SimpleCms.CmsConfigSectionHandler, TorneVex.SimpleCms&quot;/&gt;", admin);
		}

		[Fact]
		public void MissingTableShowsTheDatabaseHelpAndSetupCreatesIt()
		{
			// Before setup, Fresh renders the help with a setup button; setupdb=1 then creates the
			// table and redirects back.
			Assert.Contains("<input type='button' value='Setup Database' onclick='SetupDB()' />", _sites.Fresh.Get("/admin.cmsx").Body);

			Response setup = _sites.Fresh.Get("/admin.cmsx?setupdb=1");

			Assert.Equal(302, setup.Status);
			Assert.Equal("/admin.cmsx", setup.Location);
			string admin = _sites.Fresh.Get("/admin.cmsx").Body;
			Assert.Contains("Managed Pages", admin);
			Assert.DoesNotContain("Setup Database", admin);
		}

		[Fact]
		public void UnreachableDatabaseShowsTheDatabaseHelpAndPagesAreNotFound()
		{
			Assert.Contains("Simple CMS cannot establish a connection to the Database.", _sites.Unreachable.Get("/admin.cmsx").Body);

			Response page = _sites.Unreachable.Get("/any.cmsx");

			Assert.Equal(404, page.Status);
			Assert.Contains("Something went wrong but don&#39;t panic", page.Body);
		}

		[Fact]
		public void ToggleFlipsTheEnabledFlag()
		{
			Create("~/toggled.cmsx", "Toggled", "x", "Enabled", "on");

			// Toggling by URL disables the enabled page, so its row then offers EnablePage and
			// shows the title without a link.
			Response toggle = _sites.Main.Get("/admin.cmsx?toggle=~/toggled.cmsx");

			Assert.Equal("/admin.cmsx", toggle.Location);
			Assert.Contains("EnablePage(\"~/toggled.cmsx\")' /></td><td>Toggled</td>", _sites.Main.Get("/admin.cmsx").Body);
		}

		[Fact]
		public void CreatePageSavesAndRedirects()
		{
			string form = _sites.Main.Get("/edit.cmsx").Body;
			// Newlines are removed because "." does not match them. A new form starts with Enabled
			// checked and the master page filled in.
			Assert.Matches("name=\"TitleBox\".*name=\"UrlBox\".*name=\"ContentBox\".*name=\"Enabled\" checked=\"checked\".*value=\"~/MasterPage.master\"", form.Replace("\n", ""));
			AssertWebResourcesLoad(form);
			int before = StoredPages();

			// Cancel redirects without storing anything, so the count below rises by two, not
			// three.
			Assert.Equal("/admin.cmsx", _sites.Main.Post("/edit.cmsx", "TitleBox", "Kept", "UrlBox", "~/cancelled.cmsx", "cancel", "Cancel").Location);
			Assert.Equal("/admin.cmsx", Create("~/created.cmsx", "Created", "x").Location);
			// Save and View redirects to the page itself: ~/viewed.cmsx becomes /viewed.cmsx.
			Assert.Equal("/viewed.cmsx", Create("~/viewed.cmsx", "Viewed", "x", "saveview", "Save and View").Location);
			Assert.Equal(before + 2, StoredPages());
			Assert.Contains("~/viewed.cmsx</td>", _sites.Main.Get("/admin.cmsx").Body);
		}

		[Theory]
		[InlineData("", "~/untitled.cmsx", "Error: A title must be specified.")]
		[InlineData("Title", "relative.cmsx", "Error: The Url field is required and must contain '~/' (ex: ~/default.cmsx).")]
		[InlineData("Title", "~/taken.cmsx", "Error: This Url already exists in the system.")]
		[InlineData("Title", "~/MasterPage.master", "Error: A File with this name exists on the host server.")]
		public void CreatePageRejectsInvalidInput(string title, string url, string error)
		{
			// Each case runs this; after the first, the call fails as a duplicate, but the page
			// stays stored, so the "taken" case still applies.
			Create("~/taken.cmsx", "Taken", "x");
			int before = StoredPages();

			Response save = Create(url, title, "<p>typed</p>");

			Assert.Equal(200, save.Status);
			Assert.Contains(error, save.Body);
			// A rejected save re-renders the form with the typed content HTML-encoded and leaves
			// the count unchanged.
			Assert.Contains(">&lt;p&gt;typed&lt;/p&gt;</textarea>", save.Body);
			Assert.Equal(before, StoredPages());
		}

		[Fact]
		public void EditPageShowsStoredFieldsAndSaveChangesThePage()
		{
			Create("~/edited.cmsx", "Before", "<p>before</p>", "MasterPage", "~/MasterPage.master");
			Assert.Contains("<p>before</p>", _sites.Main.Get("/edited.cmsx").Body);
			// [^\n]* keeps the match within one line, so the captured IDCode belongs to the edited
			// page's row.
			string id = Regex.Match(_sites.Main.Get("/admin.cmsx").Body, @"IDCode=(\d+)[^\n]*~/edited\.cmsx").Groups[1].Value;

			string edit = _sites.Main.Get("/edit.cmsx?IDCode=" + id).Body;
			Assert.Contains("value=\"Before\"", edit);
			Assert.Contains("value=\"~/edited.cmsx\"", edit);
			Assert.Contains("Before description</textarea>", edit);
			Assert.Contains(">&lt;p&gt;before&lt;/p&gt;</textarea>", edit);
			Response save = _sites.Main.Post("/edit.cmsx?IDCode=" + id, "TitleBox", "After", "UrlBox", "~/edited.cmsx",
				"ContentBox", "<p>after</p>", "MasterPage", "~/MasterPage.master", "save", "Save");

			Assert.Equal("/admin.cmsx", save.Location);
			string page = _sites.Main.Get("/edited.cmsx").Body;
			Assert.Contains("<p>after</p>", page);
			Assert.Matches(@"<title>\s*After\s*</title>", page);
		}

		[Fact]
		public void StoredPagesAreServedInsideTheMasterPage()
		{
			Assert.DoesNotContain("Served content", _sites.Main.Get("/served.cmsx").Body);
			Create("~/served.cmsx", "Served", "<h2>Served content</h2>");
			Create("~/CMS/about.aspx", "About", "<h2>About content</h2>");

			string page = _sites.Main.Get("/served.cmsx").Body;

			// The title and meta tags come from the title, description and keywords that Create
			// posted.
			Assert.Matches(@"<title>\s*Served\s*</title><meta name=""Description"" content=""Served description""/><meta name=""Keywords"" content=""Served keywords""/>", page);
			// (?s:.*) lets the match span lines, so the stored content must be the last thing
			// inside the master page's form.
			Assert.Matches(@"<form method=""post"" action=""served.cmsx"" id=""ctl00_form1"">(?s:.*)<h2>Served content</h2>\s*</form>", page);
			Assert.Contains("<h2>About content</h2>", _sites.Main.Get("/CMS/about.aspx").Body);
		}

		[Fact]
		public void MissingMasterPageIsAConfigurationError()
		{
			Create("~/masterless.cmsx", "Masterless", "x", "MasterPage", "~/Missing.master");

			Response page = _sites.Main.Get("/masterless.cmsx");

			// Naming a master page that does not exist yields a 500 with the configuration
			// message, not a 404.
			Assert.Equal(500, page.Status);
			Assert.Contains("The master page file for this page does not exist.", page.Body);
		}
	}
}
