/*
 * Translates keyed strings using a per-language CSV file found under the application's resources
 * directory. SetLanguage locates that file and clears the cache. GetTranslation takes the input's
 * prefix up to and including a separator character as the key, scans the file for a line starting
 * with it, and returns what follows the separator on that line, optionally caching it. With no
 * file, no matching line or a read error, the text after the separator in the input is returned
 * instead.
 */
namespace Zalbevan.LightroomPlugin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class LightroomLocalization
    {
        /// <summary>
        /// Null when no language is set, the language directory is missing, no file matches, or the
        /// lookup throws.
        /// </summary>
        private string languageCsvFile;
        /// <summary>
        /// Keys include the trailing separator; entries are discarded on every SetLanguage so they
        /// never carry over between languages.
        /// </summary>
        private readonly Dictionary<string, string> languageCache = new Dictionary<string, String>();

        public void SetLanguage(string language)
        {
            Tracer.Trace(global::StringTable.Lookup(13101) + language + global::StringTable.Lookup(13094));
            // Both are reset before the language is validated, so an empty language leaves
            // GetTranslation returning input defaults.
            languageCache.Clear();
            languageCsvFile = null;
            if (string.IsNullOrEmpty(language))
            {
                return;
            }
            var directoryPath = Path.Combine(LightroomHelpers.GetResourcesDirectory(), language);
            if (Helpers.IsMacintosh())
            {
                // On Macintosh a suffix is appended directly to the directory name, not added as a
                // separate segment.
                directoryPath += global::StringTable.Lookup(13144);
            }
            Tracer.Trace(global::StringTable.Lookup(13137) + directoryPath + global::StringTable.Lookup(13094));
            try
            {
                var directoryInfo = new DirectoryInfo(directoryPath);
                if (directoryInfo.Exists)
                {
                    var csvFile = directoryInfo.GetFiles(global::StringTable.Lookup(13133) + language + global::StringTable.Lookup(13171));
                    // If several files match the pattern, only the first one GetFiles returns is
                    // used.
                    languageCsvFile = csvFile.Length == 0 ? null : csvFile[0].FullName;
                }
            }
            catch (Exception ex)
            {
                Tracer.Trace(global::StringTable.Lookup(13160), ex);
                languageCsvFile = null;
            }
            Tracer.Trace(global::StringTable.Lookup(12947) + languageCsvFile + global::StringTable.Lookup(13094));
        }

        public string GetTranslation(string textToTranslate, bool cacheTranslation)
        {
            var equalPosition = textToTranslate.IndexOf((char)global::EmbeddedData.GetInt(44));
            // A missing separator (-1) or one at the start (0) means no usable key, so the call
            // throws instead of falling back.
            if (equalPosition <= 0) throw new Exception(global::StringTable.Lookup(12936) + textToTranslate + global::StringTable.Lookup(12981));

            if (!string.IsNullOrEmpty(this.languageCsvFile) && File.Exists(this.languageCsvFile))
            {
                try
                {
                    // Including the separator stops a short key from matching a line whose key
                    // merely begins with it; a separator at index 5 gives a 6-character key.
                    var lookupString = textToTranslate.Substring(0, equalPosition + 1);
                    // The cache is consulted only when caching is requested; uncached calls rescan
                    // the whole file each time.
                    if (cacheTranslation && languageCache.ContainsKey(lookupString))
                    {
                        var cachedTranslated = languageCache[lookupString];
                        Tracer.Trace(global::StringTable.Lookup(12983) + cachedTranslated + global::StringTable.Lookup(12981));
                        return cachedTranslated;
                    }
                    using (var file = new StreamReader(this.languageCsvFile, Encoding.UTF8))
                    {
                        while (file.Peek() >= 0)
                        {
                            // A configured character is trimmed from both ends of each line before
                            // matching.
                            var line = file.ReadLine().Trim((char)global::EmbeddedData.GetInt(45));
                            if (line.StartsWith(lookupString))
                            {
                                var translated = line.Substring(line.IndexOf((char)global::EmbeddedData.GetInt(44)) + 1);
                                if (cacheTranslation)
                                {
                                    this.languageCache[lookupString] = translated;
                                }
                                Tracer.Trace(global::StringTable.Lookup(12964) + translated + global::StringTable.Lookup(12981));
                                return translated;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Trace(global::StringTable.Lookup(13010) + this.languageCsvFile + global::StringTable.Lookup(12981), ex);
                }
            }
            // Default result: with the separator at index 5, everything from index 6 onward is
            // returned.
            var returnValue = textToTranslate.Substring(equalPosition + 1);
            Tracer.Trace(global::StringTable.Lookup(12999) + returnValue + global::StringTable.Lookup(12981));
            return returnValue;
        }
    }
}
