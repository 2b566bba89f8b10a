/*
 * Serializable pair of row and column counts, set together by the constructor.
 */
using System;

namespace DRARITEC.Lantern.Scripts.Utils
{
	[Serializable]
	public struct TableSize
	{
		public int Rows;

		public int Columns;

		public TableSize(int rows, int columns)
		{
			Rows = rows;
			Columns = columns;
		}
	}
}
