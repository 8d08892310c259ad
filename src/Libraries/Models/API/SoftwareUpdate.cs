using LiteDB;
using CalmeRel.Models;
using System;
using System.Reflection;

namespace CalmeRel.Libraries.Models.API
{
    public class SoftwareUpdate : IEntity
    {
        public long? Id { get; set; }

        public string Url { get; set; }

        public long Size { get; set; }

        public Version Version { get; set; }

        public Version MinSupportedVersion { get; set; }

        public string Changelog { get; set; }

        public DateTime? CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// True when the installed version, that of the assembly that holds this type, is below the
        /// minimum supported version. For example, minimum 2.1.0 with 2.0.0 installed makes the
        /// update forced. Not stored in LiteDB.
        /// </summary>
        [BsonIgnore]
        public bool IsForceUpdate => MinSupportedVersion > Assembly.GetExecutingAssembly().GetName().Version;

        [BsonIgnore]
        public string NewVersion => $"{Version.Major}.{Version.Minor}.{Version.Build}";

        /// <summary>
        /// Compares against the version of the assembly that holds this type.
        /// </summary>
        [BsonIgnore]
        public bool IsUpdateAvailable => Version > Assembly.GetExecutingAssembly().GetName().Version;
    }
}
