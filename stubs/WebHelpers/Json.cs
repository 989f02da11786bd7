// Stands in for System.Web.Helpers (ASP.NET Web Pages), which no registry serves here.
// Only the call the project makes is given; the decoding itself is handed on to Newtonsoft.Json.
namespace System.Web.Helpers
{
    using Newtonsoft.Json;

    /// <summary>
    /// Decodes JSON text into objects.
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Decodes JSON text into a T. Member names match without regard to case, and an enum may
        /// be given by its name, such as "SUCCESS".
        /// </summary>
        public static T Decode<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }
    }
}
