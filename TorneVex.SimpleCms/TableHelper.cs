/*
 * Static helpers for building Web Forms tables. CreateTable makes a full-width table with a
 * one-pixel solid border and no padding or spacing. The Add methods append a new cell to the given
 * row and return it, so callers can style it further.
 */
using System.Web.UI.WebControls;
using System.Web.UI;

namespace TorneVex.SimpleCms
{
	class TableHelper
	{
		public TableHelper()
		{ }

		public static TableCell AddCell(TableRow rowToAddCellTo, string cellText)
		{
			TableCell newCell = new TableCell();
			newCell.Text = cellText;
			rowToAddCellTo.Cells.Add(newCell);
			return newCell;
		}

        public static TableCell AddCell(TableRow rowToAddCellTo, string cellText, string hyperLink)
        {
            TableCell newCell = new TableCell();
            // Link text goes through InnerText, so it is HTML-encoded, unlike the plain overload
            // which assigns Text directly.
            System.Web.UI.HtmlControls.HtmlAnchor link = new System.Web.UI.HtmlControls.HtmlAnchor();
            link.HRef = hyperLink;
            link.InnerText = cellText;
            newCell.Controls.Add(link);
            rowToAddCellTo.Cells.Add(newCell);
            return newCell;
        }
		
		public static TableCell AddHeaderCell(TableRow rowToAddCellTo, string cellText)
		{
			TableHeaderCell newCell = new TableHeaderCell();
			newCell.Text = cellText;
			rowToAddCellTo.Cells.Add(newCell);
			newCell.HorizontalAlign = HorizontalAlign.Left;
			return newCell;
		}

		public static Table CreateTable()
		{
			Table table = new Table();
			table.BorderStyle = BorderStyle.Solid ;
			table.BorderWidth = Unit.Pixel(1);
			table.Width = Unit.Percentage(100.0);
			table.CellPadding = 0;
			table.CellSpacing = 0;
			return table;
		}
	}
}
