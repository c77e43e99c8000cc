using System.Linq;

namespace Daltedor.Utils
{
    public static class StaticHelper
    {
        /// <summary>
        /// The Version= part of an assembly's full name, e.g. "1.0.0.0".
        /// </summary>
        public static string GetAssemblyVersion(string fullName)
        {
            return fullName.Split(',').Select(p => p.Trim()).First(p => p.StartsWith("Version=")).Substring("Version=".Length);
        }
    }
}
