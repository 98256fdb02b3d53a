/*
 * Opens a LiteDB file in the plugin's data storage directory and exposes two typed collections
 * from it. On every construction it migrates stored plugin orders by stripping the "_type" field
 * from each phone subdocument under Client.Phones. The migration runs before the constructor
 * returns, so the collections are only handed out after it. Dispose closes the database that both
 * collections belong to.
 */
using System;
using System.IO;
using System.Linq;
using LiteDB;
using FensaRix.Infrastructure.Models.PluginOrder;
using CashChequeCacheRepository = FensaRix.Infrastructure.Repositories.CashChequeCacheRepository;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;

namespace FensaRix.Infrastructure.Base
{
    [Singletone(typeof(IDatabaseContext))]
    public class DatabaseContext : IDatabaseContext, IDisposable
    {
        private const string CashChequesTableName = "cash_cheques";
        private const string PluginOrdersTableName = "plugin_orders";
        
        /// <summary>
        /// Owned by this instance and closed in Dispose.
        /// </summary>
        private readonly LiteDatabase _database;
        
        public ILiteCollection<CashChequeCacheRepository.CashChequeStorage> CashCheques { get; }
        public ILiteCollection<PluginOrderModel> PluginOrders { get; }

        public DatabaseContext(IPluginIntegrationService pluginIntegrationService)
        {
            _database = new LiteDatabase(GetDatabaseFilePath(pluginIntegrationService));
            CashCheques = _database.GetCollection<CashChequeCacheRepository.CashChequeStorage>(CashChequesTableName);
            PluginOrders = _database.GetCollection<PluginOrderModel>(PluginOrdersTableName);
            
            // Runs each time the context is built. Records without a matching Client.Phones shape
            // are skipped.
            MigrateToNewPhoneType();
        }

        private static string GetDatabaseFilePath(IPluginIntegrationService pluginIntegrationService)
        {
            return Path.Combine(pluginIntegrationService.GetDataStorageDirectoryPath(), "FensaRix.db");
        }

        private void MigrateToNewPhoneType()
        {
            // Untyped access reads the stored BSON shape directly, without mapping it through
            // PluginOrderModel.
            var documents = _database.GetCollection(PluginOrdersTableName);

            foreach (var document in documents.FindAll())
            {
                // An order is left untouched if it lacks Client, if Client is not a document, if
                // it lacks Phones, or if Phones is not an array.
                if (!document.TryGetValue("Client", out var client))
                {
                    continue;
                }
                
                if (client is not BsonDocument clientDocument)
                {
                    continue;
                }
                
                if (!clientDocument.TryGetValue("Phones", out var phones))
                {
                    continue;
                }
                
                if (phones is not BsonArray phonesArray)
                {
                    continue;
                }
                
                // OfType skips array elements that are not documents, such as plain strings.
                foreach (var phoneDocument in phonesArray.OfType<BsonDocument>())
                {
                    phoneDocument.Remove("_type");
                    // The whole order is written once per phone element. An order with three
                    // phones is saved three times, and one with an empty Phones array is not saved
                    // at all.
                    documents.Update(document);
                }
            }
        }

        public void Dispose()
        {
            _database.Dispose();
        }
    }
}
