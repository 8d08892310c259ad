/*
 * Holds the fields shared by each protocol's server record and implements IServer. The nested
 * Server classes of OpenVPN, ShadowSocks and Trojan derive from it and add their connection
 * details. ServerViewModel reads the tags, the favorite and premium flags, the city names by
 * language, and DisplayIp as the ping target.
 */
using CalmeRel.Models.API;
using System;
using System.Collections.Generic;

namespace CalmeRel.Models
{
    public class ServerBase : IServer
    {
        public Nullable<System.Int64> Id { get; set; }

        public string Address { get; set; }
        
        public string CountryCode { get; set; }

        public string DisplayName { get; set; }
        
        public string DisplayIp { get; set; }

        public string CityEnglishName { get; set; }
        
        public string CityPersianName { get; set; }
        
        public long ServiceId { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsHidden { get; set; }

        public Int32 OrderIndex { get; set; }

        public bool UseMasterAccount { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// Tag ids only; Tags holds the tag objects, which filtering compares by id.
        /// </summary>
        public List<long> TagIds { get; set; }


        public List<long> Groups { get; set; }

        public bool IsFavorited { get; set; }

        public List<Tag> Tags { get; set; }
        
            
        public bool IsPremiumServer { get; set; }

    }
}
