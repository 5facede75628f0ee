// Stand-in for the maker's update service, which can't be had here. It answers as that service
// does: with the newest version it has on record for a product, from the release records below.
using System;
using System.Collections.Generic;

namespace Stubs.UpdateService
{
    /// <summary>
    /// Stand-in for the maker's update service: the newest released version of each product.
    /// </summary>
    public static class UpdateServer
    {
        /// <summary>
        /// The releases on record: product name and version.
        /// </summary>
        private static readonly List<Tuple<string, Version>> Releases = new List<Tuple<string, Version>>
        {
            Tuple.Create("HIPAARealTimeServer", new Version(1, 0, 0, 0))
        };

        /// <summary>
        /// The newest version on record for the product (names compared ignoring case), or null
        /// when the product has none.
        /// </summary>
        public static Version NewestVersion(string product)
        {
            Version newest = null;
            foreach (Tuple<string, Version> release in Releases)
            {
                if (string.Equals(release.Item1, product, StringComparison.OrdinalIgnoreCase)
                    && (newest == null || release.Item2 > newest))
                {
                    newest = release.Item2;
                }
            }
            return newest;
        }
    }
}
