/*
 * Exposes the current SoftwareUpdate and an event that carries one, plus an UpdateAlreadyShown
 * flag that callers can both read and write.
 */
using CalmeRel.Libraries.Models.API;
using CalmeRel.Repositories;
using System;

namespace CalmeRel.Libraries.Services
{
    public interface ISoftwareUpdateService
    {
        event Action<SoftwareUpdate> OnSoftwareUpdateAvailable;
        SoftwareUpdate SoftwareUpdate { get; }
        bool UpdateAlreadyShown { get; set; }
    }
}
