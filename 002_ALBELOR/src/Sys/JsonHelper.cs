using System.IO;
using Newtonsoft.Json;

namespace ALBELOR.Sys
{
    public static class JsonHelper
    {
        /// <summary>
        /// Writes the object as indented JSON. Without overwrite an existing file is an error.
        /// </summary>
        public static void Save<T>(this T obj, string path, bool overwrite = false)
        {
            using var writer = new StreamWriter(new FileStream(path, overwrite ? FileMode.Create : FileMode.CreateNew));
            JsonSerializer.Create(new JsonSerializerSettings { Formatting = Formatting.Indented }).Serialize(writer, obj);
        }
    }
}
