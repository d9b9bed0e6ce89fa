using System;
using System.Data;
using System.Data.OleDb;

namespace TorneVex.SimpleCms
{
    /// <summary>
    /// The OLE DB implementation of the AdoHelper provider hooks; each one returns a
    /// System.Data.OleDb type.
    /// </summary>
    public class OleDb : AdoHelper
    {
        public OleDb()
        {
        }

        /// <summary>
        /// This method provides any logic that is specific to using SQL OLE.
        /// </summary>
        public override IDbConnection GetConnection(string connectionString)
        {
            return new OleDbConnection(connectionString);
        }

        /// <summary>
        /// This method provides any logic that is specific to using SQL OLE.
        /// </summary>
        protected override System.Data.IDbDataAdapter GetDataAdapter()
        {
            return new OleDbDataAdapter();
        }

        /// <summary>
        /// Overriden by derived providers to discover parameters that the 
        /// underlying provider can discover on its own.
        /// </summary>
        protected override void DeriveParameters(IDbCommand cmd)
        {
            // A command from another provider fails with ArgumentException here rather than with
            // an invalid cast. DeriveParameters queries the data source, so the command needs an
            // open connection.
            if (!(cmd is OleDbCommand)) throw new ArgumentException("The command provided is not a OleDbCommand instance.", "cmd");
            OleDbCommandBuilder.DeriveParameters((OleDbCommand) cmd);
        }

        /// <summary>
        /// This method provides any logic that is specific to using SQL OLE.
        /// </summary>
        public override IDataParameter GetParameter()
        {
            return new System.Data.OleDb.OleDbParameter();
        }
    }
}
