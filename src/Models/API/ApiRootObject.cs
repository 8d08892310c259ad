/*
 * Top-level API payload that bundles the account, server lists, services, links, plans, settings,
 * messages, tags, software update and server time.
 */
using System;
using System.Collections.Generic;
using CalmeRel.Libraries.Models.API;

namespace CalmeRel.Models.API;

public class ApiRootObject
{
    public Account Account { get; set; }

    public ServerListRootObject Servers { get; set; }

    /// <summary>
    /// Keys are longs and values are ints, and nothing in this class ties them to Servers.
    /// </summary>
    public Dictionary<long, int> ServersSorts { get; set; }

    public List<ServiceInfo> Services { get; set; }

    public List<Link> Links { get; set; }

    public List<Plan> Plans { get; set; }

    public List<Setting> Settings { get; set; }

    public List<Message> Messages { get; set; }

    public List<Tag> Tags { get; set; }

    public SoftwareUpdate SoftwareUpdate { get; set; }

    public DateTime ServerTime { get; set; }
}
