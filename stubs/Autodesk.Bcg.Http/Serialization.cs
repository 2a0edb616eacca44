// Stand-in for Autodesk.Bcg.Http (Autodesk's HTTP library, not served here): only the members this client calls.
using System.Net.Http.Formatting;
using Newtonsoft.Json;

namespace Autodesk.Bcg.Http
{
    /// <summary>
    /// The JSON settings of the services' wire format.
    /// </summary>
    public static class Serialization
    {
        /// <summary>
        /// Sets the serializer settings that the services' JSON needs: its times are UTC.
        /// </summary>
        public static void SetDefaultJsonSerializerSettings(JsonMediaTypeFormatter formatter)
        {
            formatter.SerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
        }
    }
}
