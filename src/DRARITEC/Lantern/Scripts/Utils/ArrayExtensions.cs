namespace DRARITEC.Lantern.Scripts.Utils
{
	public static class ArrayExtensions
	{
		/// <summary>
		/// The cells of a table row by row: [0,0], [0,1], ... [1,0], ...
		/// </summary>
		public static T[] ToArray<T>(this T[,] table)
		{
			var result = new T[table.Length];
			int i = 0;
			foreach (var cell in table)
				result[i++] = cell;
			return result;
		}
	}
}
