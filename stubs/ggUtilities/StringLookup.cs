// Stand-in for ggUtilities' StringLookup. The product keeps its strings encoded in a table that is
// not among these sources; this stand-in decodes nothing and answers each key with the key's own
// number as text.
namespace ggUtilities
{
    public static class StringLookup
    {
        public static string LookupString(int key)
        {
            return key.ToString();
        }
    }
}
