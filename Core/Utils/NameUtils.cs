using System.Text;

namespace Utils
{
    public static class NameUtils
    {
        // FNV-1a over the UTF-8 bytes: the same name always gives the same id, in every process.
        public static uint HashName(string name)
        {
            uint hash = 2166136261;
            foreach (var b in Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                hash = (hash ^ b) * 16777619;
            }
            return hash;
        }
    }
}
