/*
 * Sorts an ObservableCollection in place by moving each item to its sorted position, so observers
 * see moves rather than a reset of the whole collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace BaseTools.Core.Utility
{
	public static class ObservableCollectionExtensions
	{
		public static void Sort<T>(this ObservableCollection<T> collection) where T : IComparable
		{
			var sorted = collection.OrderBy(i => i).ToList();
			for (int i = 0; i < sorted.Count(); i++) 
				collection.Move(collection.IndexOf(sorted[i]), i);
		}
	}
}
