using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrinoZa.MasterManagers {
    /// <summary>
    /// (singleton) Debug output of the query and activation steps. Callers only gather and send
    /// their information while IsAvailable holds; nothing in the program turns it on, so it stays
    /// false. Each piece goes out as one JSON line.
    /// </summary>
    public sealed class MasterDebugManager {
        private static readonly MasterDebugManager instance = new MasterDebugManager();

        private MasterDebugManager() { }

        public static MasterDebugManager SharedDebug {
            get {
                return instance;
            }
        }

        public bool IsAvailable { get; }

        public void PipeInformation(string name, JToken information) {
            Console.WriteLine(new JObject(new JProperty(name, information)).ToString(Formatting.None));
        }
    }
}
