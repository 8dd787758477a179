using System.IO;

/// <summary>
/// Hands a resource stream on to its reader; the data needs no transformation.
/// </summary>
internal static class StreamHelper
{
    public static Stream ax(Stream a) => a;
}
