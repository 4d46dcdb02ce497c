/*
 * Holds one results list as a raw, untyped JSON array.
 */
using Newtonsoft.Json.Linq;

namespace PelviRio.JSON
{
    class GoogleMaps
    {
        public JArray results { get; set; }
    }
}
