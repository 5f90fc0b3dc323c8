// Stand-in for the platform library Braroro.Elvovia.TC.Libs.StatusMap: replaces the shared asset map with a
// JSON array of assets in a file, read on each call so that edits are seen without a restart.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    public interface IStatusMap
    {
        IAssetMap Asset { get; }
    }

    public interface IAssetMap
    {
        /// <summary>
        /// The asset with that uid, or null.
        /// </summary>
        Asset Get(string uid);

        IEnumerable<Asset> GetAll();
    }

    public class FileStatusMap : IStatusMap, IAssetMap
    {
        private readonly string file;

        public FileStatusMap(StubSettings settings)
        {
            file = settings.StatusMapFile;
        }

        public IAssetMap Asset => this;

        public Asset Get(string uid) => GetAll().FirstOrDefault(a => a.Uid == uid);

        public IEnumerable<Asset> GetAll() => JsonConvert.DeserializeObject<List<Asset>>(File.ReadAllText(file)) ?? new List<Asset>();
    }
}
