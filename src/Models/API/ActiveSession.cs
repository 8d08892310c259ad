/*
 * Describes one active login session: platform, language, operating system, app version, client IP
 * address and start time.
 */
using System;

namespace CalmeRel.Models.API;

public class ActiveSession
{
    public long Id { get; set; }

    public Platform Platform { get; set; }

    public Language Language { get; set; }

    public string OperatingSystem { get; set; }

    public string ApplicationVersion { get; set; }

    public string IpAddress { get; set; }

    public DateTime StartDate { get; set; }
}
