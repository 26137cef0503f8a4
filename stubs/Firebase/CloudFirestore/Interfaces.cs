// Stand-in for Plugin.CloudFirestore's API surface: the entry point, references, queries and
// snapshots the app and the stand-in server use.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.CloudFirestore
{
    public static class CrossCloudFirestore
    {
        public static ICloudFirestore Current { get; } = new CloudFirestore();
    }

    public interface ICloudFirestore
    {
        IFirestore Instance { get; }
    }

    public interface IFirestore
    {
        /// <summary>
        /// A top-level collection, or a sub-collection when the path has more segments
        /// ("chatList/uid/chatrooms").
        /// </summary>
        ICollectionReference Collection(string collectionPath);
    }

    public interface IQuery
    {
        IQuery WhereEqualsTo(string field, object value);
        IQuery OrderBy(string field);
        IQuery OrderBy(string field, bool descending);
        IQuery LimitTo(long limit);
        IQuery LimitToLast(long limit);
        IQuery StartAfter(IDocumentSnapshot document);
        IQuery EndBefore(IDocumentSnapshot document);
        Task<IQuerySnapshot> GetAsync();
    }

    public interface ICollectionReference : IQuery
    {
        IDocumentReference Document(string documentPath);
    }

    public interface IDocumentReference
    {
        string Id { get; }
        ICollectionReference Collection(string collectionPath);
        Task<IDocumentSnapshot> GetAsync();
        /// <summary>
        /// Replaces the whole document, creating it when missing.
        /// </summary>
        Task SetAsync(Dictionary<string, object> documentData);
        /// <summary>
        /// Removes the document (its sub-collections stay, as in Firestore).
        /// </summary>
        Task DeleteAsync();
    }

    public interface IQuerySnapshot
    {
        bool IsEmpty { get; }
        int Count { get; }
        IEnumerable<IDocumentSnapshot> Documents { get; }
    }

    public interface IDocumentSnapshot
    {
        string Id { get; }
        bool Exists { get; }
        /// <summary>
        /// A copy of the document's fields (null when the document does not exist); the indexer
        /// throws KeyNotFoundException for a missing field.
        /// </summary>
        IDictionary<string, object> Data { get; }
    }
}
