using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;

namespace Mitatec.SessionStore.Mongo
{
    /// <summary>
    /// One MongoDB document per stored data protection key element, holding its XML text in Value
    /// and the app it belongs to in AppId.
    /// </summary>
    internal class KeyValuesCollection
    {
        /// <summary>
        /// Stored as an ObjectId in the database but handled as its string form in code;
        /// StoreElement leaves it unset when inserting.
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }
        /// <summary>
        /// Reads filter on this field alone, so every instance configured with the same app id sees
        /// the same set of keys.
        /// </summary>
        public System.Guid AppId { get; set; }
        /// <summary>
        /// Written with each element but not used when reading elements back.
        /// </summary>
        public System.Guid InstanceId { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Set from the local clock.
        /// </summary>
        public System.DateTime Timestamp { get; set; }
    }

    public static class MongoDataProtectionBuilderExtensions
    {
        /// <summary>
        /// Checks the arguments, then hands off to PersistKeysToMongoInternal. A blank
        /// collectionName is accepted here and later replaced by Constants.KeyValuesCollectionName,
        /// and instanceId may be Guid.Empty.
        /// </summary>
        public static Microsoft.AspNetCore.DataProtection.IDataProtectionBuilder PersistKeysToMongo(
          this Microsoft.AspNetCore.DataProtection.IDataProtectionBuilder builder, string connectionString, string databaseName, string collectionName,
          System.Guid appId, System.Guid instanceId)
        {
            if (builder == null) { throw new System.ArgumentNullException(nameof(builder)); }
            if (string.IsNullOrWhiteSpace(connectionString)) { throw new System.ArgumentException(nameof(connectionString)); }
            if (string.IsNullOrWhiteSpace(databaseName)) { throw new System.ArgumentException(nameof(databaseName)); }
            if (appId == System.Guid.Empty) { throw new System.ArgumentException(nameof(appId)); }
            return PersistKeysToMongoInternal(builder, connectionString, databaseName, collectionName, appId, instanceId);
        }

        static Microsoft.AspNetCore.DataProtection.IDataProtectionBuilder PersistKeysToMongoInternal(
            Microsoft.AspNetCore.DataProtection.IDataProtectionBuilder config, string connectionString, string databaseName, string collectionName, System.Guid appId, System.Guid instanceId)
        {
            // Registers a configuration callback, so the MongoClient and repository are built when
            // KeyManagementOptions are resolved, not when this method runs.
            config.Services.Configure<Microsoft.AspNetCore.DataProtection.KeyManagement.KeyManagementOptions>(options =>
              {
                  options.XmlRepository = new MongoXmlRepository(new MongoDB.Driver.MongoClient(connectionString), databaseName, collectionName, appId, instanceId);
              });
            return config;
        }
    }
    /// <summary>
    /// Data protection calls StoreElement to save a newly created key and GetAllElements to load
    /// the saved keys. Both go through the single collection handle built in the constructor.
    /// </summary>
    internal class MongoXmlRepository : Microsoft.AspNetCore.DataProtection.Repositories.IXmlRepository
    {
        private readonly System.Guid _appIdentifier;
        private readonly System.Guid _instanceIdentifier;
        private readonly string _databaseName;
        private readonly string _collectionName;
        readonly MongoDB.Driver.IMongoCollection<KeyValuesCollection> _keyValues;

        public MongoXmlRepository(MongoDB.Driver.MongoClient mongoClient, string databaseName, string collectionName,
          System.Guid appIdentifier, System.Guid instanceIdentifier)
        {
            if (mongoClient == null)
            {
                throw new System.ArgumentNullException(nameof(mongoClient));
            }
            if (appIdentifier == System.Guid.Empty)
            {
                throw new System.ArgumentException(nameof(appIdentifier));
            }
            if (string.IsNullOrWhiteSpace(databaseName))
            {
                throw new System.ArgumentException(nameof(databaseName));
            }
            _databaseName = databaseName;
            // For example, a collectionName of null or "  " becomes "KeyValues".
            _collectionName = string.IsNullOrWhiteSpace(collectionName) ? Constants.KeyValuesCollectionName : collectionName;
            _appIdentifier = appIdentifier;
            _instanceIdentifier = instanceIdentifier;
            MongoDB.Driver.IMongoDatabase database = mongoClient.GetDatabase(databaseName);
            _keyValues = database.GetCollection<KeyValuesCollection>(_collectionName);
        }

        public System.Collections.Generic.IReadOnlyCollection<System.Xml.Linq.XElement> GetAllElements()
        {
            // ToList runs the lazy iterator to its end now, so every stored string is parsed
            // before returning, and one malformed Value makes the whole call throw.
            return GetAllElementsCore().ToList().AsReadOnly();
        }

        System.Collections.Generic.IEnumerable<System.Xml.Linq.XElement> GetAllElementsCore()
        {
            // Loads every document for this app into memory before any parsing, with no sort order
            // applied.
            System.Collections.Generic.IEnumerable<string> xmlStrings = _keyValues.Find(x => x.AppId == _appIdentifier).ToList().Select(x => x.Value);
            foreach (var s in xmlStrings)
            {
                yield return System.Xml.Linq.XElement.Parse(s);
            }
        }

        /// <summary>
        /// friendlyName is ignored. Each call inserts a new document and never replaces an existing
        /// one.
        /// </summary>
        public void StoreElement(System.Xml.Linq.XElement element, string friendlyName)
        {
            var keyValue = new KeyValuesCollection
            {
                AppId = _appIdentifier,
                Value = element.ToString(System.Xml.Linq.SaveOptions.DisableFormatting),
                Timestamp = System.DateTime.Now,
                InstanceId = _instanceIdentifier
            };
            _keyValues.InsertOne(keyValue);
        }
    }

    public static class Constants
    {
        public const string DatabaseName = "netcoreauthsessionstore";
        /// <summary>
        /// Default collection name, used when the repository is given a blank collectionName.
        /// </summary>
        public const string KeyValuesCollectionName = "KeyValues";
    }
}
