using System.Data;

namespace TorneVex.SimpleCms
{
	/// <summary>
	/// Base class for the data providers; each one supplies the ADO.NET objects of its own kind.
	/// </summary>
	public abstract class AdoHelper
	{
		public abstract IDbConnection GetConnection(string connectionString);

		protected abstract IDbDataAdapter GetDataAdapter();

		protected abstract void DeriveParameters(IDbCommand cmd);

		public abstract IDataParameter GetParameter();
	}
}
