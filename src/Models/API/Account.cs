/*
 * Holds account data read from JSON, with JsonProperty mapping camel-case keys to the group, auth
 * status, expiry, login details and session token.
 */
using System;
using Newtonsoft.Json;

namespace CalmeRel.Models.API;

public class Account : IEntity
{
    /// <summary>
    /// Id has no JsonProperty, so it binds through Newtonsoft's default name matching.
    /// </summary>
    public long? Id { get; set; }

    [JsonProperty("serverTime")]
    public DateTime ServerTime { get; set; }

    [JsonProperty("userID")]
    public int UserID { get; set; }

    [JsonProperty("userGroupCategoryId")]
    public int UserGroupCategoryId { get; set; }

    [JsonProperty("groupName")]
    public string GroupName { get; set; }

    [JsonProperty("groupCategory")]
    public GroupCategory GroupCategory { get; set; }

    [JsonProperty("status")]
    public IbsngAuthStatus Status { get; set; }

    /// <summary>
    /// The type is nullable, so a missing or null expiryDate leaves it null.
    /// </summary>
    [JsonProperty("expiryDate")]
    public DateTime? ExpiryDate { get; set; }

    [JsonProperty("firstLogin")]
    public DateTime FirstLogin { get; set; }

    [JsonProperty("multiLogin")]
    public int MultiLogin { get; set; }

    [JsonProperty("token")]
    public string Token { get; set; }
}
