// Stand-in for the platform's local store behind IRepository: one JSON file per entity type.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence
{
    public class JsonFileRepository<T> : IRepository<T>
    {
        private readonly object fileLock = new object();
        private readonly string file;

        public JsonFileRepository(StubSettings settings)
        {
            file = Path.Combine(settings.RepositoryFolder, typeof(T).Name + ".json");
        }

        /// <summary>
        /// The stored entities; a missing file is an empty store.
        /// </summary>
        public IEnumerable<T> GetAll()
        {
            lock (fileLock)
                return File.Exists(file) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(file)) ?? new List<T>() : new List<T>();
        }

        /// <summary>
        /// Removes the stored entity equal to the one given and rewrites the file.
        /// </summary>
        public bool Delete(T entity)
        {
            lock (fileLock)
            {
                string json = JsonConvert.SerializeObject(entity);
                var entities = GetAll().ToList();
                int index = entities.FindIndex(e => JsonConvert.SerializeObject(e) == json);
                if (index < 0)
                    return false;
                entities.RemoveAt(index);
                File.WriteAllText(file, JsonConvert.SerializeObject(entities, Formatting.Indented));
                return true;
            }
        }
    }
}
