/*
 * Maps string identifiers to small sequential integers and stores the map as JSON in a file under
 * the common application data folder. The constructor loads the file synchronously, so a read or
 * parse failure comes out of construction. Add and both Get overloads work only in memory, and
 * nothing is written until Save is called. One static lock guards the map, and GetNewSeqId takes
 * it again while Add already holds it, which the reentrant Monitor lock allows. Numbers issued by
 * Add start at 1.
 */
using NLog;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using SylaNix.Extensions;

namespace SylaNix.Services.IdManager
{
	internal class IdManagerSvc : IIdManagerSvc
    {
        /// <summary>
        /// Get(string) returns this for unknown ids; GetNewSeqId never produces it, because its
        /// result is always at least 1.
        /// </summary>
        public const int
            NotFound = 0;

        private static readonly Logger
            Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The lock is static, so it serializes access across every instance even though each
        /// instance has its own map.
        /// </summary>
        private static readonly object
            Lock = new object();

        private Dictionary<string, int>
            _ids;

        public IdManagerSvc()
        {
            SylaNix.Extensions.TaskExtensions.RunSync(Load);
        }

        /// <summary>
        /// Creating the directory on every access keeps later file operations from failing when it
        /// is missing; CreateDirectory does nothing if the directory already exists.
        /// </summary>
        private string AppDir
        {
            get
            {
                string allData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string dranetia = Path.Combine(allData, @"Dranetia\ZalriRen");
                Directory.CreateDirectory(dranetia);
                return dranetia;
            }
        }

        private string IdFile
        {
            get
            {
                string ret = Path.Combine(AppDir, "id-manager.json");
                // A newly created file is empty, and Load turns the resulting null map into an
                // empty one.
                if (!File.Exists(ret))
                {
                    File.WriteAllText(ret, string.Empty);
                }

                return ret;
            }
        }

        public Task<int> Add(string id)
        {
            int ret = NotFound;
            lock (Lock)
            {
                // Add is idempotent: a known id returns its existing number and no new number is
                // allocated.
                if (_ids.ContainsKey(id))
                {
                    ret = _ids[id];
                }
                else
                {
                    ret = GetNewSeqId();
                    _ids.Add(id, ret);
                }
            }

            return Task.FromResult(ret);
        }

        public Task<int> Get(string id)
        {
            int ret = NotFound;
            lock (Lock)
            {
                if (_ids.ContainsKey(id))
                {
                    ret = _ids[id];
                }
            }

            return Task.FromResult(ret);
        }

        public Task Load()
        {
            Log.Info("IdManagerSvc::Load");
            lock (Lock)
            {
                try
                {
                    string json = File.ReadAllText(IdFile);
                    _ids = JsonConvert.DeserializeObject<Dictionary<string, int>>(json);
                }
                catch (Exception ex)
                {
                    // A read or parse failure is logged and thrown, so issued numbers are neither
                    // reissued nor overwritten by the next Save.
                    Log.Error(ex, "Threw while loading id json file");
                    throw;
                }
                // Covers an empty file or a JSON null, for which the deserializer returns null.
                _ids = _ids ?? new Dictionary<string, int>();
                Log.Info("IdManagerSvc::Loaded");
                return Task.CompletedTask;
            }
        }

        public Task Save()
        {
            lock (Lock)
            {
                try
                {
                    string content = JsonConvert.SerializeObject(_ids);
                    // The whole map is written each time and replaces the file's previous
                    // contents.
                    File.WriteAllText(IdFile, content);
                }
                catch (Exception ex)
                {
                    // Errors are logged and thrown, so callers can tell that the write failed.
                    Log.Error(ex, "Threw while saving id json file");
                    throw;
                }
            }

            return Task.CompletedTask;
        }

        private int GetNewSeqId()
        {
            lock (Lock)
            {
                int ret = 0;
                // Scans every value for the maximum, so the cost grows with the map; with values
                // {1, 4} the next number is 5, and gaps such as 2 and 3 are not reused.
                foreach (int id in _ids.Values)
                {
                    ret = Math.Max(ret, id);
                }

                ret += 1;
                return ret;
            }
        }

        public Task<string> Get(int seqId)
        {
            string ret = string.Empty;
            lock (Lock)
            {
                // A linear search where the first matching pair wins; if nothing matches,
                // FirstOrDefault returns a pair whose key is null, and the key check below leaves
                // the result as the empty string.
                KeyValuePair<string, int> cam = _ids.FirstOrDefault(kv => kv.Value == seqId);
                if (cam.Key.IsValid())
                {
                    ret = cam.Key;
                }
            }

            return Task.FromResult(ret);
        }
    }
}
