using System;
using System.Text.RegularExpressions;

namespace SharpRaven
{
    public class Dsn
    {
        public string SentryURI { get; private set; }

        public string PublicKey { get; private set; }

        public string PrivateKey { get; private set; }

        public string ProjectID { get; private set; }

        public string Protocol { get; private set; }

        public string Path { get; private set; }

        /// <summary>
        /// The groups are greedy, so with several '/' after '@' only the text after the last one
        /// becomes the project id.
        /// </summary>
        private static readonly Regex DSN_RE = new Regex(@"(.*)://(.*):(.*)@(.*)/(.*)");

        public Dsn(string dsn)
        {
            var match = DSN_RE.Match(dsn);

            if (match.Success)
            {
                Protocol = match.Groups[1].Value;
                PublicKey = match.Groups[2].Value;
                PrivateKey = match.Groups[3].Value;
                Path = match.Groups[4].Value;
                ProjectID = match.Groups[5].Value;

                SentryURI = string.Format("{0}://{1}/api/{2}/store/", Protocol, Path, ProjectID);
            }
            else
                throw new ArgumentException("invalid DNS");
        }
    }
}
