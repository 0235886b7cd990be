/*
 * Extends UriBuilder to assemble addresses piece by piece, keeping the path as a list of segments
 * and the query as a name-value collection alongside the base properties. Every change rebuilds
 * the base Path or Query string from these collections, so the two views stay in step. The new
 * Path and Query properties hide the base ones, so this only holds when the object is used through
 * the BfUriBuilder type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Collections.Specialized;
using System.Web;

namespace Evvonex.Base.Utils
{
    public class BfUriBuilder : UriBuilder
    {
        const char separator = '/';
        private List<string> pathCollection;
        private NameValueCollection queryCollection;

        public BfUriBuilder():base()
        {
            pathCollection = new List<string>();
            queryCollection = new NameValueCollection();
        }

        public BfUriBuilder(string uri):base(uri)
        {
            queryCollection = HttpUtility.ParseQueryString(Query);
            pathCollection = BuildPathCollectionFromString(Path);
            // Rejoining drops empty segments, so "/a//b/" is kept as the two segments "a" and "b".
            Path = BuildPathStringFromCollection(pathCollection);
        }

        public BfUriBuilder(Uri uri):base(uri)
        {
            queryCollection = HttpUtility.ParseQueryString(Query);
            pathCollection = BuildPathCollectionFromString(Path);
            Path = BuildPathStringFromCollection(pathCollection);
        }

        private string BuildPathStringFromCollection(List<string> collect)
        {
            return string.Join(separator.ToString(), collect);
        }

        private List<string> BuildPathCollectionFromString(string path)
        {
            return path.Split(separator).Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
        }

        public new string Path
        {
            get
            {
                return base.Path;
            }
            set
            {
                pathCollection = value.Split(separator).Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
                base.Path = string.Join(separator.ToString(), pathCollection);
            }
        }

        public new string Query
        {
            get
            {
                return base.Query;
            }
            set
            {
                base.Query = value;
                queryCollection = HttpUtility.ParseQueryString(Query);
            }
        }

        public void AddAbsolutePath(string path)
        {
            foreach (var n in BuildPathCollectionFromString(path))
            {
                pathCollection.Add(n);
            }
            // Appends rather than replaces: with path "a" and input "/b/c/", the result joins to
            // "a/b/c".
            base.Path = BuildPathStringFromCollection(pathCollection);
        }

        public void AddQueryParamter(string name, string value)
        {
            queryCollection.Add(name, value);
            if (queryCollection?.Count <= 0)
            {
                base.Query = string.Empty;
            }
            // Each value of a repeated name becomes its own pair, so adding "t" twice with "1" and
            // "2" gives "t=1&t=2". FormUrlEncodedContent then encodes the pairs, turning "x y"
            // into "x+y".
            var pari = queryCollection.AllKeys.SelectMany(n => queryCollection.GetValues(n), (n, v) => new KeyValuePair<string, string>(n, v)).ToArray();
            base.Query = new FormUrlEncodedContent(pari).ReadAsStringAsync().Result;
        }
    }
}
