// Stand-in for the Firestore database: collections of documents with sub-collections, kept in
// memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Firebase.Backend
{
    internal static class FirestoreStore
    {
        private sealed class CollectionNode
        {
            public readonly Dictionary<string, DocumentNode> Documents = new Dictionary<string, DocumentNode>();
        }

        private sealed class DocumentNode
        {
            /// <summary>
            /// Null while the document does not exist (it may still hold sub-collections).
            /// </summary>
            public Dictionary<string, object> Data;
            public readonly Dictionary<string, CollectionNode> Collections = new Dictionary<string, CollectionNode>();
        }

        private static readonly Dictionary<string, CollectionNode> Root = new Dictionary<string, CollectionNode>();

        internal static string[] SplitPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("A path must not be empty.");
            var segments = path.Trim('/').Split('/');
            // Segments are checked only for being non-empty, unlike Firestore, which also refuses
            // the ids . and .. and ids that begin and end with two underscores.
            if (segments.Any(string.IsNullOrEmpty))
                throw new ArgumentException($"Invalid path (empty segment): {path}");
            return segments;
        }

        internal static string CollectionPath(string path)
        {
            var segments = SplitPath(path);
            if (segments.Length % 2 == 0)
                throw new ArgumentException($"Invalid collection path (even number of segments): {path}");
            return string.Join("/", segments);
        }

        internal static string DocumentPath(string path)
        {
            var segments = SplitPath(path);
            if (segments.Length % 2 == 1)
                throw new ArgumentException($"Invalid document path (odd number of segments): {path}");
            return string.Join("/", segments);
        }

        private static CollectionNode FindCollection(string collectionPath, bool create)
        {
            var segments = SplitPath(collectionPath);
            var collections = Root;
            CollectionNode collection = null;
            for (var i = 0; i < segments.Length; i++)
            {
                if (i % 2 == 0)
                {
                    if (!collections.TryGetValue(segments[i], out collection))
                    {
                        if (!create) return null;
                        collection = new CollectionNode();
                        collections[segments[i]] = collection;
                    }
                }
                else
                {
                    if (!collection.Documents.TryGetValue(segments[i], out var document))
                    {
                        if (!create) return null;
                        document = new DocumentNode();
                        collection.Documents[segments[i]] = document;
                    }
                    collections = document.Collections;
                }
            }
            return collection;
        }

        private static DocumentNode FindDocument(string documentPath, bool create)
        {
            var separator = documentPath.LastIndexOf('/');
            var collection = FindCollection(documentPath.Substring(0, separator), create);
            if (collection == null)
                return null;
            var id = documentPath.Substring(separator + 1);
            if (!collection.Documents.TryGetValue(id, out var document) && create)
            {
                document = new DocumentNode();
                collection.Documents[id] = document;
            }
            return document;
        }

        /// <summary>
        /// A copy of the document's fields, or null when it does not exist.
        /// </summary>
        internal static Dictionary<string, object> Get(string documentPath)
        {
            lock (Shared.Sync)
                return Values.CopyMap(FindDocument(DocumentPath(documentPath), false)?.Data);
        }

        internal static void Set(string documentPath, IDictionary<string, object> data)
        {
            var normalized = Values.NormalizeMap(data);
            lock (Shared.Sync)
                FindDocument(DocumentPath(documentPath), true).Data = normalized;
        }

        /// <summary>
        /// Replaces the given top-level fields, creating the document when it is missing.
        /// </summary>
        internal static void Merge(string documentPath, IDictionary<string, object> fields)
        {
            var normalized = Values.NormalizeMap(fields);
            lock (Shared.Sync)
            {
                var document = FindDocument(DocumentPath(documentPath), true);
                if (document.Data == null)
                    document.Data = new Dictionary<string, object>();
                // Each given field replaces the stored one whole, so a nested map overwrites the
                // old map, unlike Firestore's merge, which merges nested maps field by field.
                foreach (var field in normalized)
                    document.Data[field.Key] = field.Value;
            }
        }

        /// <summary>
        /// Replaces the given top-level fields; throws when the document does not exist.
        /// </summary>
        internal static void Update(string documentPath, IDictionary<string, object> fields)
        {
            var normalized = Values.NormalizeMap(fields);
            lock (Shared.Sync)
            {
                var document = FindDocument(DocumentPath(documentPath), false);
                if (document?.Data == null)
                    throw new InvalidOperationException($"NOT_FOUND: No document to update: {documentPath}");
                // Keys are stored as literal top-level names, unlike Firestore's update, which
                // reads a dotted key such as a.b as a path into a nested map.
                foreach (var field in normalized)
                    document.Data[field.Key] = field.Value;
            }
        }

        internal static void Delete(string documentPath)
        {
            lock (Shared.Sync)
            {
                var document = FindDocument(DocumentPath(documentPath), false);
                if (document != null)
                    document.Data = null;
            }
        }

        /// <summary>
        /// Copies of the existing documents of a collection, as (id, fields), ordered by id.
        /// </summary>
        internal static List<KeyValuePair<string, Dictionary<string, object>>> List(string collectionPath)
        {
            lock (Shared.Sync)
            {
                var collection = FindCollection(CollectionPath(collectionPath), false);
                if (collection == null)
                    return new List<KeyValuePair<string, Dictionary<string, object>>>();
                return collection.Documents
                    .Where(d => d.Value.Data != null)
                    .OrderBy(d => d.Key, StringComparer.Ordinal)
                    .Select(d => new KeyValuePair<string, Dictionary<string, object>>(d.Key, Values.CopyMap(d.Value.Data)))
                    .ToList();
            }
        }
    }
}
