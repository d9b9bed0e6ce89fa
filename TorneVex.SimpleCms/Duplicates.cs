using System;
using System.Collections;
using System.Data;
using System.Text;

namespace TorneVex.SimpleCms
{
    public class Duplicates
    {
        private Duplicates()
        {
            // this is a static class so we don't want to allow instantiation
        }
        /// <summary>
        /// Removes rows that define duplicate keys, deleting duplicate rows
        /// with the higher row number. E.g., if rows 1, 5, 10, 15 and 24 define
        /// duplicate keys, rows 5, 10, 15 and 24 would be deleted from the table.
        /// </summary>
        /// <param name="tbl">The DataTable containing the keys to check for
        ///		duplication.</param>
        /// <param name="keyColumns">The columns that together make up the key.</param>
        public static void RemoveDuplicates(DataTable tbl, DataColumn[] keyColumns)
        {
            // Stops at Count-1 because the last row has nothing after it. i stays put after
            // removals; the next FindDups for that row finds none, so i then advances. Keys
            // A,B,A,A: at i=0 rows 2 and 3 are removed, leaving A,B.
            for (int i=0;i<tbl.Rows.Count-1;)
            {
                DataRow[] duplicates = FindDups(tbl, i, keyColumns);
                if (duplicates.Length>0)
                {
                    // Remove takes the row out entirely rather than marking it Deleted, so a data
                    // adapter update will not see it.
                    foreach (DataRow dr in duplicates)
                        tbl.Rows.Remove(dr);
                }
                else
                    i++;
            }
        }
        private static DataRow[] FindDups(DataTable tbl, int sourceNdx, DataColumn[] keyColumns)
        {
            ArrayList dups = new ArrayList();
            DataRow sourceRow = tbl.Rows[sourceNdx];
            for(int i=sourceNdx+1;i<tbl.Rows.Count;i++)
            {
                DataRow targetRow = tbl.Rows[i];
                if (IsDup(sourceRow, targetRow, keyColumns))
                    dups.Add(targetRow);
            }
            return (DataRow[])dups.ToArray(typeof(DataRow));
        }
        private static bool IsDup(DataRow sourceRow, DataRow targetRow, DataColumn[] keyColumns)
        {
            bool allEqual = true;
            foreach (DataColumn dc in keyColumns)
            {
                // Compares with object.Equals: two DBNull values count as equal, but values of
                // different types do not, for example an int 1 against a long 1.
                allEqual &= sourceRow[dc].Equals(targetRow[dc]);
                if (!allEqual)
                    break;
            }
            return allEqual;
        }
        public static void ConsolePrintRows(DataTable tbl)
        {
            for (int i=0; i<tbl.Rows.Count;i++)
            {
                // Expects columns named ColumnA and ColumnB.
                Console.WriteLine("row: {0}, ColumnA: {1}, ColumnB: {2}",
                    i, tbl.Rows[i]["ColumnA"], tbl.Rows[i]["ColumnB"]);
            }
        }

        public static string WebPrintRows(DataTable tbl)
        {
            StringBuilder sb = new StringBuilder(500);

            sb.Append("<table><caption>");
            sb.Append(tbl.TableName);
            sb.Append("</caption>");
            
            for (int i=0; i<tbl.Rows.Count;i++)
            {
                sb.Append("<tr>");
                for(int j=0; j < tbl.Columns.Count; j++)
                {
                    sb.Append("<td>");
                    // Values are written without encoding; DBNull writes an empty string.
                    sb.Append(tbl.Rows[i][j].ToString());
                    sb.Append("</td>");
                }
                sb.Append("</tr>");
            }
            sb.Append("</table>");
            
            return sb.ToString();
        }
    }
}
