// Stand-in: the real string table, which hides the plug-in's own strings from a reader, is not part
// of this repository. Lookup returns the id itself as text, so paths and labels built from it carry
// those numbers.
internal static class StringTable
{
    public static string Lookup(int id) => id.ToString();
}
