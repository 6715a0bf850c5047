/*
 * Extension on JsonSerializerSettings whose empty body leaves the settings unchanged.
 */
using Newtonsoft.Json;

namespace WebApplication1
{
    public static class JsonExtensions
    {
        public static void AddCustomSettings(this JsonSerializerSettings settings)
        {
        }
    }
}
