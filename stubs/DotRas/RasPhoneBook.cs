// Stand-in for DotRas (Windows remote-access dialing): the phone book and its entries. Open reads the
// entry names from a rasphone.pbk-style file, where each entry is an INI section "[Name]"; the
// settings given to an entry are kept on it, since there is no remote-access service to hand them to.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;

namespace DotRas
{
    public sealed class RasPhoneBook : IDisposable
    {
        private static readonly ReadOnlyCollection<RasEntry> NoEntries = new List<RasEntry>().AsReadOnly();

        /// <summary>Kept as given: the entries are read once, by Open.</summary>
        public bool EnableFileWatcher { get; set; }

        public string Path { get; private set; }

        public ReadOnlyCollection<RasEntry> Entries { get; private set; } = NoEntries;

        public void Open(string phoneBookPath)
        {
            if (phoneBookPath == null)
                throw new ArgumentNullException(nameof(phoneBookPath));

            string path = System.IO.Path.GetFullPath(phoneBookPath);
            var entries = new List<RasEntry>();
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length > 2 && line[0] == '[' && line[line.Length - 1] == ']')
                    entries.Add(new RasEntry(line.Substring(1, line.Length - 2).Trim()));
            }

            Path = path;
            Entries = entries.AsReadOnly();
        }

        public void Dispose()
        {
            Path = null;
            Entries = NoEntries;
        }
    }

    public sealed class RasEntry
    {
        internal RasEntry(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string PhoneNumber { get; set; }

        public RasDevice Device { get; set; }

        public RasVpnStrategy VpnStrategy { get; set; }

        public RasEntryOptions Options { get; } = new RasEntryOptions();

        public RasEncryptionType EncryptionType { get; set; }

        public IPAddress DnsAddress { get; set; }

        public IPAddress DnsAddressAlt { get; set; }

        public IPAddress IPAddress { get; set; }

        public bool Update()
        {
            return true;
        }

        public bool UpdateCredentials(NetworkCredential credentials)
        {
            if (credentials == null)
                throw new ArgumentNullException(nameof(credentials));
            return true;
        }
    }

    public sealed class RasEntryOptions
    {
        public bool ReconnectIfDropped { get; set; }

        public bool UseLogOnCredentials { get; set; }

        public bool Internet { get; set; }

        public bool CacheCredentials { get; set; }

        public bool DoNotUseRasCredentials { get; set; }
    }

    public enum RasVpnStrategy
    {
        IkeV2Only,
    }

    public enum RasEncryptionType
    {
        RequireMax,
    }
}
