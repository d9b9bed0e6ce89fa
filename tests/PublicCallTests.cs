/*
 * Calls the CMS classes directly, without HTTP, against the database of the Main site from the
 * shared Sites fixture. The constructor points the static connection string at that database, and
 * the page tests pass a Page whose cache is the application cache. This lets the tests check that
 * lookups are cached and that Save returns fresh objects afterward. The remaining tests cover
 * duplicate removal and printing, the OleDb provider, CmsContent, and the errors raised while
 * reading the configuration section.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Xml;
using Xunit;

namespace TorneVex.SimpleCms.Tests
{
	/// <summary>
	/// The public calls and the configuration, called directly; the CmsPage classes store their pages
	/// through the SQL Server stand-in of the main test site.
	/// </summary>
	[Collection("Sites")]
	public class PublicCallTests
	{
		public PublicCallTests(Sites sites)
		{
			// The field is static, so it is set again for each test instance and holds for every
			// test that runs afterward.
			CmsSettings.StaticConnectionString = sites.Main.ConnectionString;
		}

		/// <summary>A page whose Cache is the application cache, as it is while a request runs.</summary>
		internal static Page PageWithCache()
		{
			Page page = new Page();
			// Page offers no setter for its cache, so the private _cache field is set by
			// reflection; the test depends on that field name existing in the runtime's Page.
			typeof(Page).GetField("_cache", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, HttpRuntime.Cache);
			return page;
		}

		[Fact]
		public void TorneVexCmsPageSavesSelectsAndTogglesThroughTheCache()
		{
			Page page = PageWithCache();
			// An unknown url gives an object whose Title is null, not a null page.
			Assert.Null(CmsPage.SelectByUrl("~/torne.cmsx", page).Title);
			new CmsPage { Url = "~/torne.cmsx", Title = "Torne", Enabled = true }.Save(page);

			CmsPage stored = CmsPage.SelectByUrl("~/torne.cmsx", page);
			Assert.Equal("Torne", stored.Title);
			// The second lookup returns the same instance, so it came from the cache.
			Assert.Same(stored, CmsPage.SelectByUrl("~/torne.cmsx", page));
			stored.Title = "Torne updated";
			stored.Save(page);
			Assert.Equal("Torne updated", CmsPage.SelectByUrl("~/torne.cmsx", page).Title);
			// After Save, the lookup gives a new instance, so the cached entry was replaced.
			Assert.NotSame(stored, CmsPage.SelectByUrl("~/torne.cmsx", page));
			CmsPage.ToggleStatus("~/torne.cmsx", page);

			Assert.False(CmsPage.SelectByUrl("~/torne.cmsx", page).Enabled);
			Assert.Equal("Torne updated", CmsPage.SelectAll().Single(p => p.Url == "~/torne.cmsx").Title);
		}

		[Fact]
		public void FenreTiaCmsPageSavesSelectsAndTogglesThroughTheCache()
		{
			Page page = PageWithCache();
			// This is 5001 characters, or 10002 bytes in UTF-16, which is longer than one
			// 4096-byte TDS packet. The trailing non-ASCII character checks that the encoding
			// survives the round trip.
			string content = new string('x', 5000) + "\u00e9";
			new FenreTia.SimpleCms.CmsPage { Url = "~/fenre.cmsx", Title = "Fenre", ContentText = content, Enabled = true }.Save(page);

			// This SelectByUrl takes the Cache itself rather than the Page.
			FenreTia.SimpleCms.CmsPage stored = FenreTia.SimpleCms.CmsPage.SelectByUrl("~/fenre.cmsx", page.Cache);
			Assert.Equal(content, stored.ContentText);
			Assert.Same(stored, FenreTia.SimpleCms.CmsPage.SelectByUrl("~/fenre.cmsx", page.Cache));
			stored.Title = "Fenre updated";
			stored.Save(page);
			Assert.Equal("Fenre updated", FenreTia.SimpleCms.CmsPage.SelectByUrl("~/fenre.cmsx", page.Cache).Title);
			FenreTia.SimpleCms.CmsPage.ToggleStatus("~/fenre.cmsx", page);

			Assert.False(FenreTia.SimpleCms.CmsPage.SelectByUrl("~/fenre.cmsx", page.Cache).Enabled);
			Assert.False(FenreTia.SimpleCms.CmsPage.SelectAll().Single(p => p.Url == "~/fenre.cmsx").Enabled);
		}

		/// <summary>
		/// ColumnB holds each row's index, so the surviving rows can be identified afterward.
		/// </summary>
		static DataTable Table(params string[] columnA)
		{
			DataTable table = new DataTable("Rows");
			table.Columns.Add("ColumnA");
			table.Columns.Add("ColumnB", typeof(int));
			for (int i = 0; i < columnA.Length; i++)
			{
				table.Rows.Add(columnA[i], i);
			}
			return table;
		}

		[Fact]
		public void RemoveDuplicatesKeepsTheFirstRowOfEachKey()
		{
			DataTable table = Table("a", "b", "a", "c", "b", "a");

			Duplicates.RemoveDuplicates(table, new[] { table.Columns["ColumnA"] });

			// The keys a, b, a, c, b, a sit at indexes 0 to 5, and the first of each is a at 0, b
			// at 1 and c at 3.
			Assert.Equal(new object[] { 0, 1, 3 }, table.Rows.Cast<DataRow>().Select(row => row["ColumnB"]).ToArray());
		}

		[Fact]
		public void DuplicatesPrintsTheRows()
		{
			DataTable table = Table("a", "b");
			StringWriter console = new StringWriter();
			TextWriter output = Console.Out;
			// Console output is captured in a StringWriter and restored in finally, so a failure
			// doesn't leave later tests writing into it.
			Console.SetOut(console);
			try
			{
				Duplicates.ConsolePrintRows(table);
			}
			finally
			{
				Console.SetOut(output);
			}

			// The caption is the table name given in Table.
			Assert.Equal("<table><caption>Rows</caption><tr><td>a</td><td>0</td></tr><tr><td>b</td><td>1</td></tr></table>", Duplicates.WebPrintRows(table));
			Assert.Equal("row: 0, ColumnA: a, ColumnB: 0" + Environment.NewLine + "row: 1, ColumnA: b, ColumnB: 1" + Environment.NewLine, console.ToString());
		}

		[Fact]
		public void OleDbProviderGivesOleDbParameters()
		{
			AdoHelper provider = new OleDb();

			Assert.IsType<OleDbParameter>(provider.GetParameter());
		}

		[Fact]
		public void CmsContentAddsItsContentToTheContainer()
		{
			Control container = new Control();

			((ITemplate)new CmsContent("<p>content</p>")).InstantiateIn(container);

			Assert.Equal("<p>content</p>", ((LiteralControl)container.Controls.Cast<Control>().Single()).Text);
		}

		[Theory]
		[InlineData("connectionStringName", "The connectionStringName attribute is missing from the SimpleCms configuration section.")]
		[InlineData("masterPage", "The masterPage attribute is missing from the SimpleCms configuration section.")]
		[InlineData("adminPage", "The adminPage attribute is missing from the SimpleCms configuration section.")]
		[InlineData("editPage", "The editPage attribute is missing from the SimpleCms configuration section.")]
		[InlineData("defaultFileExtension", "Default File Extension not specified in Cms Configuration")]
		[InlineData("", "No connection string in the connectionStrings section has the name given by connectionStringName.")]
		public void ConfigurationWithoutASettingThrowsItsMessage(string missing, string message)
		{
			XmlDocument section = new XmlDocument();
			section.LoadXml("<SimpleCms connectionStringName='NotDefined' masterPage='~/MasterPage.master' adminPage='~/admin.cmsx' editPage='~/edit.cmsx' defaultFileExtension='.cmsx' />");
			// With an empty name nothing is removed, so the error comes from 'NotDefined' matching
			// no connection string.
			section.DocumentElement.RemoveAttribute(missing);

			// ThrowsAny also accepts subclasses of ApplicationException.
			Exception error = Assert.ThrowsAny<ApplicationException>(() => new CmsConfigSectionHandler().Create(null, null, section.DocumentElement));

			Assert.Equal(message, error.Message);
		}
	}
}
