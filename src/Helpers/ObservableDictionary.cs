using System.Collections.Generic;
using System.Collections.Specialized;

namespace DuoSerialKeyboardEmulator.Helpers
{
	/// <summary>
	/// A dictionary that tells a bound view when entries are added or cleared, so the view can
	/// stay bound to the same instance.
	/// </summary>
	public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, INotifyCollectionChanged
	{
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		protected virtual void OnCollectionChanged()
		{
			// Reset makes the view read the whole dictionary again, whatever its enumeration order.
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public new void	Add(TKey aKey, TValue aValue)
		{
			base.Add(aKey, aValue);
			OnCollectionChanged();
		}

		public new void	Clear()
		{
			base.Clear();
			OnCollectionChanged();
		}
	}
}
