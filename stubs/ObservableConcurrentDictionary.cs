// Stand-in for the ObservableConcurrentDictionary of Microsoft's ParallelExtensionsExtras samples,
// which no package serves: a thread-safe dictionary that tells bound lists when it changes. Only
// the members the program calls are here.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace System.Collections.Concurrent
{
	public class ObservableConcurrentDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged, INotifyPropertyChanged
	{
		// The stations' timer threads, the sockets and the window all reach the same entries.
		private readonly ConcurrentDictionary<TKey, TValue> dictionary = new ConcurrentDictionary<TKey, TValue>();
		
		public event NotifyCollectionChangedEventHandler CollectionChanged;
		public event PropertyChangedEventHandler PropertyChanged;
		
		// A key that is already there is left as it is, without an exception.
		public void Add(TKey key, TValue value)
		{
			if (dictionary.TryAdd(key, value))
				NotifyObserversOfChange();
		}
		
		public bool Remove(TKey key)
		{
			TValue value;
			
			if (!dictionary.TryRemove(key, out value))
				return false;
			
			NotifyObserversOfChange();
			return true;
		}
		
		public bool TryGetValue(TKey key, out TValue value)
		{
			return dictionary.TryGetValue(key, out value);
		}
		
		public ICollection<TKey> Keys {
			get { return dictionary.Keys; }
		}
		
		public ICollection<TValue> Values {
			get { return dictionary.Values; }
		}
		
		public int Count {
			get { return dictionary.Count; }
		}
		
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return dictionary.GetEnumerator();
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		
		private void NotifyObserversOfChange()
		{
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Keys"));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Values"));
		}
	}
}
