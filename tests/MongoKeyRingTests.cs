/*
 * Tests the MongoDB key ring of PersistKeysToMongo on a local MongoDB server. Each data test takes
 * a fresh database name and app id, so its keys are not mixed with another run's. Provider builds
 * a new service provider on each call, standing for a separate app instance.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Mitatec.SessionStore.Mongo;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace BRADEMEX.Tests
{
    public class MongoKeyRingTests
    {
        const string ConnectionString = "mongodb://127.0.0.1:27017";

        static System.IServiceProvider Provider(string database, System.Guid appId)
        {
            var services = new ServiceCollection();
            // KeyValues reads Constants.KeyValuesCollectionName, so the single-document check
            // passes only if this blank collection name stores keys there; every instance id is
            // new.
            services.AddDataProtection().PersistKeysToMongo(ConnectionString, database, " ", appId, System.Guid.NewGuid());
            return services.BuildServiceProvider();
        }

        static IMongoCollection<BsonDocument> KeyValues(string database)
        {
            return new MongoClient(ConnectionString).GetDatabase(database).GetCollection<BsonDocument>(Constants.KeyValuesCollectionName);
        }

        [Fact]
        public void InstancesWithOneAppIdShareOneKeyRing()
        {
            string database = "shared" + System.Guid.NewGuid().ToString("N");
            var appId = System.Guid.NewGuid();
            string secret = Provider(database, appId).GetDataProtector("test").Protect("secret");

            Assert.Equal("secret", Provider(database, appId).GetDataProtector("test").Unprotect(secret));
            // A fresh app id must not see the stored key, so Unprotect cannot find it and throws.
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(
                () => Provider(database, System.Guid.NewGuid()).GetDataProtector("test").Unprotect(secret));
            // The app id has to be matched in legacy C# binary form; Single shows that the second
            // provider reused the first key instead of adding one.
            var filter = new BsonDocument("AppId", new BsonBinaryData(appId, GuidRepresentation.CSharpLegacy));
            Assert.Single(KeyValues(database).Find(filter).ToList());
        }

        [Fact]
        public void PersistKeysToMongoRefusesMissingSettings()
        {
            var builder = new ServiceCollection().AddDataProtection();
            var appId = System.Guid.NewGuid();
            // Each call holds one bad value: a null builder, a blank connection string, a blank
            // database or an empty app id. Assert.Throws demands the exact type, so the three
            // calls below must throw a plain ArgumentException, not ArgumentNullException.
            Assert.Throws<System.ArgumentNullException>(() => ((IDataProtectionBuilder)null).PersistKeysToMongo(ConnectionString, "db", null, appId, appId));
            Assert.Throws<System.ArgumentException>(() => builder.PersistKeysToMongo(" ", "db", null, appId, appId));
            Assert.Throws<System.ArgumentException>(() => builder.PersistKeysToMongo(ConnectionString, " ", null, appId, appId));
            Assert.Throws<System.ArgumentException>(() => builder.PersistKeysToMongo(ConnectionString, "db", null, System.Guid.Empty, appId));
        }

        [Fact]
        public void MalformedStoredKeyMakesReadingTheKeyRingThrow()
        {
            string database = "malformed" + System.Guid.NewGuid().ToString("N");
            var appId = System.Guid.NewGuid();
            KeyValues(database).InsertOne(new BsonDocument { { "AppId", new BsonBinaryData(appId, GuidRepresentation.CSharpLegacy) }, { "Value", "<key" } });
            var keyManager = Provider(database, appId).GetRequiredService<Microsoft.AspNetCore.DataProtection.KeyManagement.IKeyManager>();
            // The key manager parses the stored Value as XML, and the unclosed element makes
            // GetAllKeys throw instead of skipping that key.
            Assert.Throws<System.Xml.XmlException>(() => keyManager.GetAllKeys());
        }
    }
}
