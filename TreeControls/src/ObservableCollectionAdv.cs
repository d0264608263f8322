/*
 * An ObservableCollection whose range methods change the inner Items list directly. They then
 * raise one Count change, one indexer change and one Reset, instead of a notification per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace TreeControls.Tree
{
	/// <summary>
	/// ObservableCollection that inserts and removes ranges with one Reset notification
	/// </summary>
	public class ObservableCollectionAdv<T> : ObservableCollection<T>
	{
		public void InsertRange(int index, IEnumerable<T> collection)
		{
			// Throws if a CollectionChanged handler is already modifying the collection.
			CheckReentrancy();
			foreach (var item in collection)
				Items.Insert(index++, item);
			OnReset();
		}

		public void RemoveRange(int index, int count)
		{
			CheckReentrancy();
			// Removal stops when index reaches the end, so a count past the end removes only what
			// exists. A Reset is raised even when nothing changed.
			for (int i = 0; i < count && index < Items.Count; i++)
				Items.RemoveAt(index);
			OnReset();
		}

		private void OnReset()
		{
			OnPropertyChanged(new PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
