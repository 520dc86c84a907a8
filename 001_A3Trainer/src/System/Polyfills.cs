// The target framework is .NET 2.0 (mscorlib 2.0.0.0), where these types aren't
// in the framework. The parts of System.Collections.Concurrent we use are backed
// by a lock.

namespace System
{
    /// <summary>
    /// These mirror the framework delegate shapes so that Action and Func code compiles. The in and
    /// out markers give variance, so a Func&lt;string&gt; can be assigned to a Func&lt;object&gt;.
    /// </summary>
    public delegate void Action();
    public delegate void Action<in T1, in T2>(T1 arg1, T2 arg2);
    public delegate void Action<in T1, in T2, in T3>(T1 arg1, T2 arg2, T3 arg3);
    public delegate void Action<in T1, in T2, in T3, in T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
    public delegate TResult Func<out TResult>();
    public delegate TResult Func<in T, out TResult>(T arg);
    public delegate TResult Func<in T1, in T2, out TResult>(T1 arg1, T2 arg2);
    public delegate TResult Func<in T1, in T2, in T3, out TResult>(T1 arg1, T2 arg2, T3 arg3);
    public delegate TResult Func<in T1, in T2, in T3, in T4, out TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// A table whose values are released with their keys: each key is held via
    /// WeakReference and its entry is dropped once the key is collected. Backed by a
    /// list plus a lock.
    /// </summary>
    public sealed class ConditionalWeakTable<TKey, TValue>
        where TKey : class
        where TValue : class
    {
        /// <summary>
        /// Values are held strongly until TryFind prunes their entry after the key is collected.
        /// Lookups scan the whole list, so each call costs time linear in the number of entries.
        /// </summary>
        private readonly System.Collections.Generic.List<
            System.Collections.Generic.KeyValuePair<WeakReference, TValue>> entries =
            new System.Collections.Generic.List<
                System.Collections.Generic.KeyValuePair<WeakReference, TValue>>();

        public delegate TValue CreateValueCallback(TKey key);

        /// <summary>
        /// The callback runs while the lock is held. Concurrent callers for the same key therefore
        /// get one shared value, and other threads wait until the callback returns.
        /// </summary>
        public TValue GetValue(TKey key, CreateValueCallback createValueCallback)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));

            lock (entries)
            {
                if (TryFind(key, out TValue existing))
                    return existing;

                TValue value = createValueCallback(key);
                entries.Add(new System.Collections.Generic.KeyValuePair<WeakReference, TValue>(
                    new WeakReference(key), value));
                return value;
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (entries)
            {
                return TryFind(key, out value);
            }
        }

        /// <summary>
        /// Must be called with the lock held. It first drops entries whose keys were collected;
        /// with three entries and one dead key, only two are scanned. Keys match by reference, not
        /// Equals, so two distinct but equal strings are separate keys.
        /// </summary>
        private bool TryFind(TKey key, out TValue value)
        {
            entries.RemoveAll(entry => !entry.Key.IsAlive);
            foreach (var entry in entries)
            {
                if (ReferenceEquals(entry.Key.Target, key))
                {
                    value = entry.Value;
                    return true;
                }
            }
            value = default(TValue);
            return false;
        }
    }

    /// <summary>
    /// The compiler attaches this attribute to extension methods, their classes and their assembly.
    /// Declaring it lets methods with a this parameter compile.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class ExtensionAttribute : Attribute
    {
    }

    /// <summary>
    /// Lets the compiler pass the calling member's name to an optional parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class CallerMemberNameAttribute : Attribute
    {
    }
}

namespace System.Collections.Concurrent
{
    /// <summary>
    /// Thread-safe dictionary stand-in — lock + Dictionary.
    /// </summary>
    public class ConcurrentDictionary<TKey, TValue>
    {
        /// <summary>
        /// Every member locks on this dictionary, so each operation sees a consistent state.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<TKey, TValue> items =
            new System.Collections.Generic.Dictionary<TKey, TValue>();

        /// <summary>
        /// Under contention the factory may run more than once for one key, but only one result is
        /// stored. Threads A and B both miss, and both create. A adds first. B's second check finds
        /// A's value and returns it, discarding its own.
        /// </summary>
        public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory)
        {
            lock (items)
            {
                if (items.TryGetValue(key, out TValue existing))
                    return existing;
            }

            // Run the factory outside the lock; a value added meanwhile wins.
            TValue created = valueFactory(key);

            lock (items)
            {
                if (items.TryGetValue(key, out TValue racedExisting))
                    return racedExisting;
                items.Add(key, created);
                return created;
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (items)
            {
                return items.TryGetValue(key, out value);
            }
        }

        /// <summary>
        /// The count is read under the lock but may already be stale when the caller uses it.
        /// </summary>
        public int Count { get { lock (items) return items.Count; } }

        public void Clear()
        {
            lock (items) items.Clear();
        }
    }
}

namespace System.Collections.Generic
{
    [Serializable]
    public class HashSet<T> : ISet<T>
    {
        /// <summary>
        /// Only the keys matter; every stored value is true.
        /// </summary>
        private readonly Dictionary<T, bool> items;

        /// <summary>
        /// The cast chooses the comparer constructor. A null comparer falls back to
        /// EqualityComparer&lt;T&gt;.Default.
        /// </summary>
        public HashSet() : this((IEqualityComparer<T>)null) { }
        public HashSet(IEqualityComparer<T> comparer)
        {
            items = new Dictionary<T, bool>(comparer ?? EqualityComparer<T>.Default);
        }
        public HashSet(IEnumerable<T> collection) : this(collection, null) { }
        public HashSet(IEnumerable<T> collection, IEqualityComparer<T> comparer) : this(comparer)
        {
            if (collection == null) throw new ArgumentNullException(nameof(collection));
            UnionWith(collection);
        }

        public IEqualityComparer<T> Comparer => items.Comparer;
        public int Count => items.Count;
        public bool IsReadOnly => false;

        /// <summary>
        /// A duplicate returns false and leaves the set unchanged.
        /// </summary>
        public bool Add(T item)
        {
            if (items.ContainsKey(item)) return false;
            items.Add(item, true);
            return true;
        }

        void ICollection<T>.Add(T item) { Add(item); }
        public bool Remove(T item) { return items.Remove(item); }
        public bool Contains(T item) { return items.ContainsKey(item); }
        public void Clear() { items.Clear(); }

        public void CopyTo(T[] array, int arrayIndex) { items.Keys.CopyTo(array, arrayIndex); }
        public void CopyTo(T[] array) { CopyTo(array, 0); }

        /// <summary>
        /// Matches are collected first because removing keys while enumerating them would
        /// invalidate the enumerator.
        /// </summary>
        public int RemoveWhere(Predicate<T> match)
        {
            var doomed = new List<T>();
            foreach (T item in items.Keys)
                if (match(item)) doomed.Add(item);
            foreach (T item in doomed) items.Remove(item);
            return doomed.Count;
        }

        public void UnionWith(IEnumerable<T> other)
        {
            foreach (T item in other) Add(item);
        }

        public void IntersectWith(IEnumerable<T> other)
        {
            // The conversion makes membership checks use this set's comparer rather than the other
            // collection's.
            HashSet<T> keep = ToSet(other);
            RemoveWhere(item => !keep.Contains(item));
        }

        public void ExceptWith(IEnumerable<T> other)
        {
            foreach (T item in other) items.Remove(item);
        }

        /// <summary>
        /// Iterating a deduplicated copy keeps a repeated item from being toggled twice. For {1,2}
        /// with [2,3,3], the copy is {2,3}. The 2 is removed and the 3 is added, giving {1,3}.
        /// </summary>
        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            foreach (T item in ToSet(other).items.Keys)
            {
                if (!items.Remove(item)) items.Add(item, true);
            }
        }

        /// <summary>
        /// An empty set is a subset of any sequence, including an empty one.
        /// </summary>
        public bool IsSubsetOf(IEnumerable<T> other)
        {
            HashSet<T> set = ToSet(other);
            foreach (T item in items.Keys) if (!set.Contains(item)) return false;
            return true;
        }

        public bool IsSupersetOf(IEnumerable<T> other)
        {
            foreach (T item in other) if (!Contains(item)) return false;
            return true;
        }

        /// <summary>
        /// Counts compare the deduplicated copy. {1} against [1,1] gives a copy of {1}, and 1 &gt;
        /// 1 fails, so the result is false.
        /// </summary>
        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            HashSet<T> set = ToSet(other);
            return set.Count > Count && IsSubsetOf(set);
        }

        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            HashSet<T> set = ToSet(other);
            return Count > set.Count && IsSupersetOf(set);
        }

        public bool Overlaps(IEnumerable<T> other)
        {
            foreach (T item in other) if (Contains(item)) return true;
            return false;
        }

        /// <summary>
        /// Equal counts plus subset means both hold exactly the same members.
        /// </summary>
        public bool SetEquals(IEnumerable<T> other)
        {
            HashSet<T> set = ToSet(other);
            return set.Count == Count && IsSubsetOf(set);
        }

        /// <summary>
        /// Returning the struct enumerator lets foreach avoid boxing. The order follows the
        /// dictionary's keys.
        /// </summary>
        public Dictionary<T, bool>.KeyCollection.Enumerator GetEnumerator() { return items.Keys.GetEnumerator(); }
        IEnumerator<T> IEnumerable<T>.GetEnumerator() { return GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>
        /// Reuses other when it is a HashSet whose comparer Equals this one; otherwise copies it
        /// using this set's comparer.
        /// </summary>
        private HashSet<T> ToSet(IEnumerable<T> other)
        {
            HashSet<T> set = other as HashSet<T>;
            if (set == null || !Equals(set.Comparer, Comparer))
                return new HashSet<T>(other, Comparer);
            return set;
        }
    }

    public interface ISet<T> : ICollection<T>
    {
        /// <summary>
        /// new hides ICollection&lt;T&gt;.Add, which returns void, so callers through ISet learn
        /// whether the item was added.
        /// </summary>
        new bool Add(T item);
        void UnionWith(IEnumerable<T> other);
        void IntersectWith(IEnumerable<T> other);
        void ExceptWith(IEnumerable<T> other);
        void SymmetricExceptWith(IEnumerable<T> other);
        bool IsSubsetOf(IEnumerable<T> other);
        bool IsSupersetOf(IEnumerable<T> other);
        bool IsProperSubsetOf(IEnumerable<T> other);
        bool IsProperSupersetOf(IEnumerable<T> other);
        bool Overlaps(IEnumerable<T> other);
        bool SetEquals(IEnumerable<T> other);
    }
}

namespace System.Linq
{
    /// <summary>A sequence of elements sharing a key.</summary>
    public interface IGrouping<out TKey, TElement> : System.Collections.Generic.IEnumerable<TElement>
    {
        TKey Key { get; }
    }

    /// <summary>
    /// Declares only the shape of an ordered sequence. CreateOrderedEnumerable adds a further key
    /// with its comparer and direction.
    /// </summary>
    public interface IOrderedEnumerable<TElement> : System.Collections.Generic.IEnumerable<TElement>
    {
        IOrderedEnumerable<TElement> CreateOrderedEnumerable<TKey>(
            Func<TElement, TKey> keySelector, System.Collections.Generic.IComparer<TKey> comparer, bool descending);
    }
}
