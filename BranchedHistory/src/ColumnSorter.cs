/*
 * Orders ListViewItem rows by the text in column SortColumn, parsing changeset ids as integers and
 * dates as DateTime and comparing the other listed columns as strings. Equal rows fall back to
 * changeset id order.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace BranchedHistory
{
	/// <summary>
	/// Summary description for ColumnSorter.
	/// </summary>
	internal class ColumnSorter: IComparer
	{
		int		column_ = 0;
		SortOrder order_ = SortOrder.None;

		public int SortColumn
		{
			get{ return column_; }
			set{ column_ = value; }
		}

		public SortOrder  Order
		{
			get{ return order_; }
			set{ order_ = value; }
		}

		public int Compare(object x,object y)
		{
			string text1 = (x as ListViewItem).SubItems[column_].Text;
			string text2 = (y as ListViewItem).SubItems[column_].Text;

			int compareResult = 0;

			// A column that matches no case leaves the result at 0, so the rows sort by changeset
			// id alone.
			switch(column_)
			{
				case HistoryControl.ChangesetIdColumn:
					int i1 = Int32.Parse(text1);
					compareResult = i1.CompareTo(Int32.Parse(text2));
					break;
				case HistoryControl.DateColumn:
					compareResult = DateTime.Parse(text1).CompareTo(DateTime.Parse(text2));
					break;
				case HistoryControl.ChangeColumn:
				case HistoryControl.UserColumn:
				case HistoryControl.CommentColumn:
				case HistoryControl.ServerItemColumn:
					compareResult = text1.CompareTo(text2);
					break;
			}

			if(compareResult == 0)
			{
				string index1 = (x as ListViewItem).SubItems[HistoryControl.ChangesetIdColumn].Text;
				string index2 = (y as ListViewItem).SubItems[HistoryControl.ChangesetIdColumn].Text;
				compareResult = Int32.Parse(index1).CompareTo(Int32.Parse(index2));
			}

			// Any order other than Ascending, None included, negates the result; for example, ids
			// 5 and 9 compare as -1 and are returned as 1.
			if(order_ != SortOrder.Ascending)
			{
				return -compareResult;
			}
			else
			{
				return compareResult;
			}

		}

	}
}
