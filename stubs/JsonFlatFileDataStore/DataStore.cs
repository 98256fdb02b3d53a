// Stand-in for JsonFlatFileDataStore: a JSON file holding one object whose keys are collection names
// (the type name, lower-cased, with an "s") and whose values are arrays of documents. Every change is
// written to the file at once. The file is read with JObject.Parse, so a broken file raises Newtonsoft's
// "Error reading JObject from JsonReader" (or another JsonReaderException) from the constructor,
// GetCollection or Reload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFlatFileDataStore;

public class DataStore
{
    private readonly string _path;
    private readonly bool _reloadBeforeGetCollection;
    private readonly object _lock = new();
    private JObject _data;

    public DataStore(string path, bool reloadBeforeGetCollection = false)
    {
        _path = path;
        _reloadBeforeGetCollection = reloadBeforeGetCollection;
        Reload();
    }

    public void Reload()
    {
        lock (_lock)
        {
            if (!File.Exists(_path))
                File.WriteAllText(_path, "{}");
            _data = JObject.Parse(File.ReadAllText(_path));
        }
    }

    public IDocumentCollection<T> GetCollection<T>()
    {
        if (_reloadBeforeGetCollection)
            Reload();
        return new DocumentCollection<T>(this, typeof(T).Name.ToLowerInvariant() + "s");
    }

    internal List<T> Read<T>(string name)
    {
        lock (_lock)
            return _data[name]?.ToObject<List<T>>() ?? new List<T>();
    }

    internal bool Change<T>(string name, Func<List<T>, bool> change)
    {
        lock (_lock)
        {
            var items = Read<T>(name);
            if (!change(items))
                return false;
            // Items are written with their declared property names, while JsonFlatFileDataStore
            // writes lower camel case names by default.
            _data[name] = JArray.FromObject(items);
            File.WriteAllText(_path, _data.ToString(Formatting.Indented));
            return true;
        }
    }
}

public interface IDocumentCollection<T>
{
    IEnumerable<T> AsQueryable();

    IEnumerable<T> Find(Predicate<T> query);

    Task<bool> InsertOneAsync(T item);

    Task<bool> UpdateOneAsync(Predicate<T> filter, T item);

    Task<bool> DeleteOneAsync(Predicate<T> filter);

    Task<bool> DeleteManyAsync(Predicate<T> filter);
}

internal class DocumentCollection<T> : IDocumentCollection<T>
{
    private readonly DataStore _store;
    private readonly string _name;

    public DocumentCollection(DataStore store, string name)
    {
        _store = store;
        _name = name;
    }

    public IEnumerable<T> AsQueryable() => _store.Read<T>(_name);

    public IEnumerable<T> Find(Predicate<T> query) => _store.Read<T>(_name).FindAll(query);

    public Task<bool> InsertOneAsync(T item) =>
        Task.FromResult(_store.Change<T>(_name, items =>
        {
            items.Add(item);
            return true;
        }));

    public Task<bool> UpdateOneAsync(Predicate<T> filter, T item) =>
        Task.FromResult(_store.Change<T>(_name, items =>
        {
            var index = items.FindIndex(filter);
            if (index < 0)
                return false;
            items[index] = item;
            return true;
        }));

    public Task<bool> DeleteOneAsync(Predicate<T> filter) =>
        Task.FromResult(_store.Change<T>(_name, items =>
        {
            var index = items.FindIndex(filter);
            if (index < 0)
                return false;
            items.RemoveAt(index);
            return true;
        }));

    public Task<bool> DeleteManyAsync(Predicate<T> filter) =>
        Task.FromResult(_store.Change<T>(_name, items => items.RemoveAll(filter) > 0));
}
