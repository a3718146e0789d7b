using System;
using System.Collections;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Summary description for ListViewColumnComparer.
	/// </summary>
	class ListViewColumnComparer : IComparer
	{
		private int colIndex;
		private SortOrder sortOrder;
		
		public int ColumnIndex
		{
			get
			{
				return colIndex;
			}
		}

		public SortOrder SortOrder
		{
			get
			{
				return sortOrder;
			}
		}

		public ListViewColumnComparer(int colIndex, SortOrder sortOrder)
		{
			this.colIndex = colIndex;
			this.sortOrder = sortOrder;
		}

		/// <summary>
		/// A row without the sort column compares as an empty string, so such rows sort first when
		/// ascending.
		/// </summary>
		public int Compare(object o1, object o2)
		{

			// Get the row items
			ListViewItem row1 = (ListViewItem)o1;
			ListViewItem row2 = (ListViewItem)o2;

			// We want a case insensitive ordering
			// so we use the ToUpper method
			string cell1 = "";
			string cell2 = "";

			if (row1.SubItems.Count > colIndex)
				cell1 = row1.SubItems[colIndex].Text.ToUpper();
			if (row2.SubItems.Count > colIndex)
				cell2 = row2.SubItems[colIndex].Text.ToUpper();

			// get the result
			int returnVal = cell1.CompareTo(cell2);

			// Descending ?
			if (sortOrder == SortOrder.Descending)
			{
				// Only the sign is flipped, since callers use just the sign; returnVal is not
				// negated directly.
				if(returnVal<0)
				{
					returnVal = 1;
				}
				else if(returnVal>0)
				{
					returnVal= -1;
				}
			}

			return returnVal; // return the comparison int
		}
	}
}
