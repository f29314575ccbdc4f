// Stand-in for the product's hidden string table, which is not part of this project.
// It decodes nothing: each id comes back as its own digits, so ResolveString(9891) is "9891".
using System.Globalization;

namespace Utility
{
    public static class ResourceStrings
    {
        public static string ResolveString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
