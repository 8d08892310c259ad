/*
 * Describes a stored server entry: address and display names, the owning ServiceId, enabled,
 * hidden and favorite flags, an ordering index, creation, update and deletion timestamps, and tag
 * and group id lists. Tags and IsPremiumServer carry BsonIgnore, so LiteDB neither writes nor
 * reads them, and they hold values only for the lifetime of an object.
 */
using LiteDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using CalmeRel.Models.API;

namespace CalmeRel.Models
{
    public interface IServer : IEntity
    {
        public string Address { get; set; }

        public string CountryCode { get; set; }
        public string DisplayName { get; set; }
        public string CityEnglishName { get; set; }
        public string CityPersianName { get; set; }
        string DisplayIp { get; set; }

        long ServiceId { get; set; }
        bool IsEnabled { get; set; }
        bool IsHidden { get; set; }
        int OrderIndex { get; set; }
        bool UseMasterAccount { get; set; }

        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// TagIds is persisted with the server, whereas the Tag objects in Tags are not.
        /// </summary>
        public List<long> TagIds { get; set; }
        public List<long> Groups { get; set; }
        public bool IsFavorited { get; set; }

        [BsonIgnore]
        List<Tag> Tags { get; set; }

        [BsonIgnore]
        bool IsPremiumServer { get; set; }
    }
}
