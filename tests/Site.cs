/*
 * Runs separate copies of the example site for the tests. A Site copies three files into a temp
 * folder, points web.config at its own database port, applies the test's change and runs start.sh.
 * Dispose runs stop.sh and then deletes the folder. Get and Post send HTTP requests to the site
 * and return the status, Location and body, without following redirects. Sites builds four such
 * sites once per collection, creates Main's table through its admin url and stops Unreachable's
 * database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace TorneVex.SimpleCms.Tests
{
	/// <summary>
	/// A copy of the example site, with its web.config changed as a test needs, started with start.sh on
	/// its own ports and a fresh database, and stopped with stop.sh.
	/// </summary>
	public class Site : IDisposable
	{
		public static readonly string Root = FindRoot();
		readonly string _folder;
		readonly int _number;
		public readonly int SqlPort;
		public readonly string ConnectionString;

		public Site(int number, Func<string, string> changeConfig)
		{
			_number = number;
			// Ports come from the site number: web 18100+n, FastCGI 18200+n, SQL 18300+n. For
			// example, site 2 uses 18102, 18202 and 18302, so sites don't collide.
			SqlPort = 18300 + number;
			ConnectionString = "Data Source=localhost," + SqlPort + ";Initial Catalog=SimpleCms;uid=CmsUser;pwd=SimpleCms;";
			// The process id keeps folders from separate test runs apart.
			_folder = Path.Combine(Path.GetTempPath(), "simplecms-test-" + Process.GetCurrentProcess().Id + "-" + number);
			Directory.CreateDirectory(_folder);
			foreach (string file in new[] { "web.config", "MasterPage.master", "Global.asax" })
			{
				File.Copy(Path.Combine(Root, "example", file), Path.Combine(_folder, file));
			}
			// This only takes effect if the example web.config names localhost,14330; otherwise
			// the port stays unchanged.
			string config = File.ReadAllText(Path.Combine(_folder, "web.config")).Replace("localhost,14330", "localhost," + SqlPort);
			File.WriteAllText(Path.Combine(_folder, "web.config"), changeConfig(config));
			Run("start.sh");
		}

		/// <summary>Ends the SQL Server stand-in, so that the database can't be reached.</summary>
		public void StopDatabase()
		{
			// The first line of App_Data/pids in the site folder is taken as the id of the process
			// to kill.
			Process.GetProcessById(int.Parse(File.ReadLines(Path.Combine(_folder, "App_Data", "pids")).First())).Kill();
		}

		public void Dispose()
		{
			Run("stop.sh");
			Directory.Delete(_folder, true);
		}

		void Run(string script)
		{
			ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(Root, script));
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			start.EnvironmentVariables["SITE"] = _folder;
			start.EnvironmentVariables["WEB_PORT"] = (18100 + _number).ToString();
			start.EnvironmentVariables["FCGI_PORT"] = (18200 + _number).ToString();
			using (Process process = Process.Start(start))
			{
				// Both streams are read to their end before WaitForExit; the output is shown if
				// the script fails.
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, script + " failed: " + output);
			}
		}

		static string FindRoot()
		{
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up the folder tree until one holds start.sh. TrimEnd is needed because
			// GetDirectoryName of a path ending in '/' returns that same folder.
			while (!File.Exists(Path.Combine(folder, "start.sh")))
			{
				folder = Path.GetDirectoryName(folder.TrimEnd('/'));
			}
			return folder;
		}

		public Response Get(string path)
		{
			return Send(path, null);
		}

		/// <summary>
		/// Gets the page first, then posts its hidden fields with the given "name", "value" pairs.
		/// </summary>
		public Response Post(string path, params string[] namesAndValues)
		{
			StringBuilder form = new StringBuilder();
			// A GET comes first so that current hidden fields, such as view state, are posted
			// back. The pattern expects the attributes in the order type, name, id, value, and
			// each value is HTML-decoded and then URL-escaped.
			foreach (Match hidden in Regex.Matches(Get(path).Body, "type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\""))
			{
				form.Append(hidden.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(hidden.Groups[2].Value)) + "&");
			}
			for (int i = 0; i < namesAndValues.Length; i += 2)
			{
				// Only the values are escaped; the names go in as given.
				form.Append(namesAndValues[i] + "=" + Uri.EscapeDataString(namesAndValues[i + 1]) + "&");
			}
			return Send(path, form.ToString());
		}

		Response Send(string path, string form)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + (18100 + _number) + path);
			// Redirects aren't followed, so a 302 and its Location reach the test.
			request.AllowAutoRedirect = false;
			if (form != null)
			{
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
				{
					writer.Write(form);
				}
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				response = (HttpWebResponse)e.Response;
			}
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return new Response((int)response.StatusCode, response.Headers["Location"], reader.ReadToEnd());
			}
		}
	}

	public class Response
	{
		public readonly int Status;
		public readonly string Location;
		public readonly string Body;

		public Response(int status, string location, string body)
		{
			Status = status;
			Location = location;
			Body = body;
		}
	}

	/// <summary>
	/// The sites the tests use: the example site as it is, one whose table is not set up yet, one whose
	/// database can't be reached, and one without the SimpleCms section.
	/// </summary>
	public class Sites : IDisposable
	{
		public readonly Site Main = new Site(1, config => config);
		public readonly Site Fresh = new Site(2, config => config);
		public readonly Site Unreachable = new Site(3, config => config);
		/// <summary>
		/// The regex removes the self-closing SimpleCms element together with the whitespace before
		/// it.
		/// </summary>
		public readonly Site Unconfigured = new Site(4, config => Regex.Replace(config, @"\s*<SimpleCms[^>]*/>", ""));

		public Sites()
		{
			// setupdb=1 on the admin url creates the table and redirects with a 302. Fresh gets no
			// such call, so its table is never created.
			Assert.Equal(302, Main.Get("/admin.cmsx?setupdb=1").Status);
			// The database is stopped only after start.sh has run, so the site itself is running.
			Unreachable.StopDatabase();
		}

		public void Dispose()
		{
			foreach (Site site in new[] { Main, Fresh, Unreachable, Unconfigured })
			{
				site.Dispose();
			}
		}
	}

	/// <summary>
	/// xUnit builds Sites once for all classes in the "Sites" collection and disposes it after the
	/// last one finishes.
	/// </summary>
	[CollectionDefinition("Sites")]
	public class SitesCollection : ICollectionFixture<Sites>
	{
	}
}
