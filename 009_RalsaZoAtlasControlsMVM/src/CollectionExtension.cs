/*
 * Extension helpers for lists, sequences, two-dimensional arrays, data tables and booleans, each
 * independent of the others. The list helpers change the given collection in place, while Zip2,
 * Append and AsEnumerable yield their results lazily.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM
{
	public static class CollectionExtension
	{
		/// <summary>
		/// Scans from the start and returns the index of the first item the predicate accepts, or
		/// -1 when none does or the list is empty.
		/// </summary>
		public static int IndexOf<T>(this IList<T> list, Predicate<T> match)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (match(list[i]))
				{
					return i;
				}
			}

			return -1;
		}

		public static void AddRange<T>(this ICollection<T> list, IEnumerable<T> items)
		{
			foreach (var element in items)
			{
				list.Add(element);
			}
		}

		/// <summary>
		/// This overload is chosen over the ICollection one for ObservableCollection arguments, and
		/// each Add raises its own change notification.
		/// </summary>
		public static void AddRange<T>(this ObservableCollection<T> list, IEnumerable<T> items)
		{
			foreach (var element in items)
			{
				list.Add(element);
			}
		}

		/// <summary>
		/// The item is removed before it is inserted, so "to" indexes the shortened list: moving
		/// index 0 to 2 in [a,b,c] gives [b,c,a].
		/// </summary>
		public static void Move<T>(this IList<T> list, int from, int to)
		{
			var item = list[from];
			list.RemoveAt(from);
			list.Insert(to, item);
		}

		/// <summary>
		/// Unlike Enumerable.Zip, the shorter input is padded with defaults instead of ending the
		/// result: [1,2,3] with ["a"] yields (1,"a"), (2,null), (3,null). Both inputs are
		/// materialised first.
		/// </summary>
		public static IEnumerable<TResult> Zip2<TFirst, TSecond, TResult>(this IEnumerable<TFirst> list1, IEnumerable<TSecond> list2, Func<TFirst, TSecond, TResult> resultSelector)
		{
			var l1 = list1.ToArray();
			var l2 = list2.ToArray();

			for (var i = 0; i < Math.Max(l1.Length, l2.Length); i++)
			{
				var x = i < l1.Length ? l1[i] : default(TFirst);
				var y = i < l2.Length ? l2[i] : default(TSecond);
				yield return resultSelector(x, y);
			}
		}

		public static IEnumerable<T> Append<T>(this IEnumerable<T> items, T item)
		{
			foreach (var i in items)
			{
				yield return i;
			}

			yield return item;
		}

		/// <summary>
		/// Iterates a snapshot of items, so the list itself may be passed. Remove drops only the
		/// first match of each item and ignores items that are absent.
		/// </summary>
		public static IList<T> RemoveRange<T>(this IList<T> list, IEnumerable<T> items)
		{
			foreach (var item in items.ToArray())
			{
				list.Remove(item);
			}

			return list;
		}

		/// <summary>
		/// Honours non-zero lower bounds and walks row by row: a 2x2 array yields [0,0], [0,1],
		/// [1,0], [1,1].
		/// </summary>
		public static IEnumerable<T> AsEnumerable<T>(this T[,] list)
		{
			var rowStartIndex = list.GetLowerBound(0);
			for (var row = rowStartIndex; row < (list.GetLength(0) + rowStartIndex); row++)
			{
				var colstartIndex = list.GetLowerBound(1);
				for (var col = colstartIndex; col < (list.GetLength(1) + colstartIndex); col++)
				{
					yield return list[row, col];
				}
			}
		}

		/// <summary>
		/// ItemArray fills the columns in order. The table is returned so that calls can chain.
		/// </summary>
		public static DataTable InsertRow(this DataTable table, object[] row)
		{
			var dataRow = table.NewRow();
			dataRow.ItemArray = row;
			table.Rows.Add(dataRow);
			return table;
		}

		public static Visibility ToVisibility(this bool value, Visibility falseVisibility = Visibility.Collapsed)
		{
			return value ? Visibility.Visible : falseVisibility;
		}
	}
}
