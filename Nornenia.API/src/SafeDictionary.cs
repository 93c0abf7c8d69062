using System.Collections.Generic;

namespace Nornenia.API
{
	/// <summary>
	/// Потоко-безопасный словарь
	/// </summary>
	public class SafeDictionary<TKey, TValue>
	{
		/// <summary>
		/// Every member locks this object, so each single call is atomic. A check followed by a set
		/// across two calls is not.
		/// </summary>
		private readonly object _syncRoot = new object();
		private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

		/// <summary>
		/// Инициализация
		/// </summary>
		public SafeDictionary()
		{
		}

		/// <summary>
		/// Получить или добавить объект по ключу
		/// </summary>
		public TValue this[TKey key]
		{
			// The indexer throws KeyNotFoundException for a missing key, the same as Dictionary.
			get
			{
				lock (_syncRoot)
				{
					return _dictionary[key];
				}
			}
			// The setter adds or overwrites; it never throws for a duplicate key.
			set
			{
				lock (_syncRoot)
				{
					_dictionary[key] = value;
				}
			}
		}

		/// <summary>
		/// Признак содержания значения по ключу в словаре
		/// </summary>
		public bool TryGetValue(TKey key, out TValue value)
		{
			lock (_syncRoot)
			{
				return _dictionary.TryGetValue(key, out value);
			}
		}

		/// <summary>
		/// Удаление значения по ключу 
		/// </summary>
		public bool Remove(TKey key)
		{
			lock (_syncRoot)
			{
				return _dictionary.Remove(key);
			}
		}
	}
}
