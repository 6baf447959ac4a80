/*
 * Returns the text after the last dot in url, for example "a/b.pdf" gives "pdf"; a url without a
 * dot comes back whole.
 */
using Microsoft.Win32;
using System;

namespace ZenleRa.Utilitys
{
    public static class GetExtensionInUrl
    {
        public static string GetExtension(string url)
        {
            var arrayExtensions = url.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            return arrayExtensions[arrayExtensions.Length - 1];
        }
    }
}
