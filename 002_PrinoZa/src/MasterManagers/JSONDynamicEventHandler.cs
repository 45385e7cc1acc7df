/*
 * Callback type that takes one untyped object and returns nothing.
 */
using Newtonsoft.Json.Linq;

namespace PrinoZa.MasterManagers {
    public delegate void JSONDynamicEventHandler (object jsonVar);
}
