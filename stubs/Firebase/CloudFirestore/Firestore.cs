// Stand-in for Plugin.CloudFirestore's implementation: references, queries and snapshots over the
// in-process store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Backend;

namespace Plugin.CloudFirestore
{
    internal sealed class CloudFirestore : ICloudFirestore
    {
        public IFirestore Instance { get; } = new Firestore();
    }

    internal sealed class Firestore : IFirestore
    {
        public ICollectionReference Collection(string collectionPath) =>
            new CollectionReference(FirestoreStore.CollectionPath(collectionPath));
    }

    internal sealed class DocumentReference : IDocumentReference
    {
        private readonly string _path;

        public DocumentReference(string path)
        {
            _path = path;
        }

        public string Id => _path.Substring(_path.LastIndexOf('/') + 1);

        public ICollectionReference Collection(string collectionPath) =>
            new CollectionReference(FirestoreStore.CollectionPath(_path + "/" + collectionPath));

        public Task<IDocumentSnapshot> GetAsync() =>
            Run<IDocumentSnapshot>(() => new DocumentSnapshot(Id, FirestoreStore.Get(_path)));

        public Task SetAsync(Dictionary<string, object> documentData) =>
            Run(() => { FirestoreStore.Set(_path, documentData); return true; });

        public Task DeleteAsync() =>
            Run(() => { FirestoreStore.Delete(_path); return true; });

        /// <summary>
        /// Each operation runs synchronously on the calling thread and hands back an
        /// already-completed or faulted task, whereas the Plugin.CloudFirestore implementation
        /// completes its tasks later, once the backend has answered.
        /// </summary>
        internal static Task<T> Run<T>(Func<T> work)
        {
            try
            {
                return Task.FromResult(work());
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }
    }

    internal class Query : IQuery
    {
        private sealed class Order
        {
            public string Field;
            public bool Descending;
        }

        private readonly string _collectionPath;
        private List<KeyValuePair<string, object>> _filters = new List<KeyValuePair<string, object>>();
        private List<Order> _orders = new List<Order>();
        private long? _limit;
        private bool _limitToLast;
        private IDocumentSnapshot _startAfter;
        private IDocumentSnapshot _endBefore;

        protected Query(string collectionPath)
        {
            _collectionPath = collectionPath;
        }

        protected string CollectionPath => _collectionPath;

        private Query With(Action<Query> change)
        {
            var copy = (Query)MemberwiseClone();
            copy._filters = new List<KeyValuePair<string, object>>(_filters);
            copy._orders = new List<Order>(_orders);
            change(copy);
            return copy;
        }

        public IQuery WhereEqualsTo(string field, object value)
        {
            var normalized = Values.Normalize(value);
            return With(q => q._filters.Add(new KeyValuePair<string, object>(field, normalized)));
        }

        public IQuery OrderBy(string field) => OrderBy(field, false);

        public IQuery OrderBy(string field, bool descending) =>
            With(q => q._orders.Add(new Order { Field = field, Descending = descending }));

        public IQuery LimitTo(long limit) => With(q => { q._limit = limit; q._limitToLast = false; });

        /// <summary>
        /// LimitToLast with no OrderBy runs here as if the query were ordered by document id alone,
        /// whereas Firestore rejects a limitToLast query that has no orderBy clause.
        /// </summary>
        public IQuery LimitToLast(long limit) => With(q => { q._limit = limit; q._limitToLast = true; });

        public IQuery StartAfter(IDocumentSnapshot document) =>
            With(q => q._startAfter = document);

        public IQuery EndBefore(IDocumentSnapshot document) =>
            With(q => q._endBefore = document);

        public Task<IQuerySnapshot> GetAsync() => DocumentReference.Run<IQuerySnapshot>(Execute);

        private IQuerySnapshot Execute()
        {
            IEnumerable<KeyValuePair<string, Dictionary<string, object>>> documents = FirestoreStore.List(_collectionPath);

            // Equality filters combined with OrderBy on other fields run here without any index,
            // whereas Firestore fails such a query until a matching composite index exists.
            foreach (var filter in _filters)
            {
                documents = documents.Where(d =>
                    Values.TryGetField(d.Value, filter.Key, out var value) && Values.Compare(value, filter.Value) == 0);
            }

            // A document without an ordered field is left out, as in Firestore.
            foreach (var order in _orders)
                documents = documents.Where(d => Values.TryGetField(d.Value, order.Field, out _));

            var sorted = documents
                .Select(d => new { d.Key, d.Value, SortKey = SortKey(d.Key, d.Value) })
                .ToList();
            sorted.Sort((a, b) => CompareKeys(a.SortKey, b.SortKey));

            if (_startAfter != null)
            {
                var cursor = CursorKey(_startAfter);
                sorted = sorted.Where(d => CompareKeys(d.SortKey, cursor) > 0).ToList();
            }
            if (_endBefore != null)
            {
                var cursor = CursorKey(_endBefore);
                sorted = sorted.Where(d => CompareKeys(d.SortKey, cursor) < 0).ToList();
            }

            if (_limit.HasValue && sorted.Count > _limit.Value)
            {
                var limit = (int)Math.Min(_limit.Value, int.MaxValue);
                sorted = _limitToLast ? sorted.Skip(sorted.Count - limit).ToList() : sorted.Take(limit).ToList();
            }

            return new QuerySnapshot(sorted.Select(d => (IDocumentSnapshot)new DocumentSnapshot(d.Key, d.Value)).ToList());
        }

        /// <summary>
        /// The ordered fields' values, then the document id (ordered as the last field is).
        /// </summary>
        private object[] SortKey(string id, IDictionary<string, object> data)
        {
            var key = new object[_orders.Count + 1];
            for (var i = 0; i < _orders.Count; i++)
            {
                Values.TryGetField(data, _orders[i].Field, out key[i]);
            }
            key[_orders.Count] = id;
            return key;
        }

        private object[] CursorKey(IDocumentSnapshot snapshot)
        {
            return SortKey(snapshot.Id, snapshot.Data.ToDictionary(kv => kv.Key, kv => Values.Normalize(kv.Value)));
        }

        private int CompareKeys(object[] left, object[] right)
        {
            for (var i = 0; i < left.Length; i++)
            {
                var descending = i < _orders.Count ? _orders[i].Descending : _orders.Count > 0 && _orders[_orders.Count - 1].Descending;
                var result = i < _orders.Count
                    ? Values.Compare(left[i], right[i])
                    : string.CompareOrdinal((string)left[i], (string)right[i]);
                if (result != 0)
                    return descending ? -result : result;
            }
            return 0;
        }
    }

    internal sealed class CollectionReference : Query, ICollectionReference
    {
        public CollectionReference(string path) : base(path)
        {
        }

        public IDocumentReference Document(string documentPath) =>
            new DocumentReference(FirestoreStore.DocumentPath(CollectionPath + "/" + documentPath));
    }

    internal sealed class QuerySnapshot : IQuerySnapshot
    {
        private readonly List<IDocumentSnapshot> _documents;

        public QuerySnapshot(List<IDocumentSnapshot> documents)
        {
            _documents = documents;
        }

        public bool IsEmpty => _documents.Count == 0;

        public int Count => _documents.Count;

        public IEnumerable<IDocumentSnapshot> Documents => _documents;
    }

    internal sealed class DocumentSnapshot : IDocumentSnapshot
    {
        public DocumentSnapshot(string id, Dictionary<string, object> data)
        {
            Id = id;
            Data = data;
        }

        public string Id { get; }

        public bool Exists => Data != null;

        public IDictionary<string, object> Data { get; }
    }
}
