// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
namespace MimeMapping
{
    public static class MimeUtility
    {
        /// <summary>Hands on to the MimeTypesMap package (the MimeMapping package is not served).</summary>
        public static string GetMimeMapping(string filename) => HeyRed.Mime.MimeTypesMap.GetMimeType(filename);
    }
}
