/*
 * Runs SQL against the CmsPages table, opening and disposing a new connection for each call. Each
 * public method picks one of the statement constants and passes parameter names and values to
 * Select or Execute. Both of those build their command through CreateCommand, which binds every
 * value as a parameter. Reads fill a DataTable, and the single-page lookups return its first row
 * or null. Inserts and updates share WritePage, which chooses the statement by a flag. The other
 * calls need the table that SetupTable creates.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace FenreTia.SimpleCms
{
	/// <summary>
	/// Reads and writes the CmsPages table on one connection string. Every value goes in as a parameter.
	/// TorneVex.SimpleCms.DataHelper hands its static calls to this class, so the SQL stands here once.
	/// </summary>
	class DataHelper
	{
		#region SQL
		/// <summary>
		/// Id is an identity column, so the database assigns it. Url has no unique constraint, so
		/// several rows can share a url; SelectPage(url) then returns whichever row comes first.
		/// </summary>
		private const string CreateTableSql = "CREATE TABLE CmsPages (Id int IDENTITY(1,1) PRIMARY KEY, " +
			"Url nvarchar(200) NOT NULL, Title nvarchar(200) NOT NULL, Description nvarchar(500), Keywords nvarchar(500), " +
			"ContentText nvarchar(max), MasterPage nvarchar(200), Enabled bit NOT NULL)";
		private const string SelectSql = "SELECT * FROM CmsPages";
		private const string InsertSql = "INSERT INTO CmsPages (Url, Title, Description, Keywords, ContentText, MasterPage, Enabled) " +
			"VALUES (@Url, @Title, @Description, @Keywords, @ContentText, @MasterPage, @Enabled)";
		/// <summary>
		/// Rows are matched by Id alone; if no row has that Id, nothing changes and no error is
		/// raised.
		/// </summary>
		private const string UpdateSql = "UPDATE CmsPages SET Url = @Url, Title = @Title, Description = @Description, " +
			"Keywords = @Keywords, ContentText = @ContentText, MasterPage = @MasterPage, Enabled = @Enabled WHERE Id = @Id";
		/// <summary>
		/// The bit is flipped in the database without reading it first: 1 becomes 0 and 0 becomes
		/// 1. Every row with that url is flipped.
		/// </summary>
		private const string ToggleSql = "UPDATE CmsPages SET Enabled = 1 - Enabled WHERE Url = @Url";
		#endregion

		private readonly string _connectionString;

		public DataHelper(string connectionString)
		{
			_connectionString = connectionString;
		}

		#region Methods
		public DataRow SelectPage(string url)
		{
			// The filter goes in as a parameter and is appended as a WHERE clause; the result is
			// null if no row matches.
			return FirstRow(Select(SelectSql + " WHERE Url = @Url", "@Url", url));
		}

		public DataRow SelectPage(int id)
		{
			return FirstRow(Select(SelectSql + " WHERE Id = @Id", "@Id", id));
		}

		public DataTable SelectAllPages()
		{
			return Select(SelectSql);
		}

		public void InsertPage(CmsPage page)
		{
			WritePage(false, page.Id, page.Url, page.Title, page.Description, page.Keywords, page.ContentText, page.MasterPage, page.Enabled);
		}

		public void UpdatePage(CmsPage page)
		{
			WritePage(true, page.Id, page.Url, page.Title, page.Description, page.Keywords, page.ContentText, page.MasterPage, page.Enabled);
		}

		public void TogglePageStatus(string url)
		{
			Execute(ToggleSql, "@Url", url);
		}

		public void SetupTable()
		{
			Execute(CreateTableSql);
		}

		/// <summary>
		/// Updates the row with this id, or inserts a new row, with every field of a page.
		/// </summary>
		internal void WritePage(bool update, int id, string url, string title, string description, string keywords,
			string contentText, string masterPage, bool enabled)
		{
			// Names and values alternate in the order CreateCommand reads them, in pairs.
			Execute(update ? UpdateSql : InsertSql, "@Id", id, "@Url", url, "@Title", title, "@Description", description,
				"@Keywords", keywords, "@ContentText", contentText, "@MasterPage", masterPage, "@Enabled", enabled);
		}

		private DataTable Select(string sql, params object[] namesAndValues)
		{
			DataTable table = new DataTable();
			using (SqlConnection connection = new SqlConnection(_connectionString))
			{
				// SqlDataAdapter.Fill opens the closed connection itself and closes it again, so
				// Select, unlike Execute, doesn't call Open.
				new SqlDataAdapter(CreateCommand(connection, sql, namesAndValues)).Fill(table);
			}
			return table;
		}

		private void Execute(string sql, params object[] namesAndValues)
		{
			using (SqlConnection connection = new SqlConnection(_connectionString))
			{
				connection.Open();
				CreateCommand(connection, sql, namesAndValues).ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Parameter names and values alternate in namesAndValues; a null value is sent as NULL.
		/// </summary>
		private static SqlCommand CreateCommand(SqlConnection connection, string sql, object[] namesAndValues)
		{
			SqlCommand command = new SqlCommand(sql, connection);
			// The array must hold an even count; with an odd count, reading i + 1 throws.
			for (int i = 0; i < namesAndValues.Length; i += 2)
			{
				// A null value would leave the parameter unset, so DBNull.Value is sent to get SQL
				// NULL. AddWithValue infers the SQL type from the value, for example nvarchar for
				// a string and bit for a bool.
				command.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1] ?? DBNull.Value);
			}
			return command;
		}

		private static DataRow FirstRow(DataTable table)
		{
			// An empty result gives null rather than an exception.
			return table.Rows.Count > 0 ? table.Rows[0] : null;
		}
		#endregion
	}
}
