/*
 * Parses the query string of the page URL that Unity reports into a key-value map, once, and
 * caches it. If the URL has no '?', the cached value stays null. Values are URL-unescaped, and a
 * key without '=' maps to an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CYNOVIA.Utils
{
public class URLQueryUtil
{
    public static Dictionary<string, string> Params {
        get
        {
            if (initialized) return _params;
            // The flag is set before parsing, so every later read returns the cached result,
            // including null.
            initialized = true;

            var href = Application.absoluteURL;
            if (href.IndexOf("?", StringComparison.Ordinal) >= 0)
            {
                _params = new Dictionary<string, string>();

                var query = href.Split('?')[1];
                // Empty segments are skipped. Duplicate keys keep only their first occurrence.
                _params = query
                    .Split('&').Where(x => !string.IsNullOrEmpty(x))
                    .GroupBy(x => x.Split('=')[0])
                    .ToDictionary(g => g.Key, g =>
                    {
                        var parts = g.First().Split('=');
                        return parts.Length > 1 ? WWW.UnEscapeURL(parts[1]) : string.Empty;
                    });
            }
            return _params;
        }
    }

    private static Dictionary<string, string> _params;
    private static bool initialized;
}
}
