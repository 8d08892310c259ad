/*
 * Tracks the latest software update and says when one should be shown. It loads the stored update
 * at construction and then follows ClientService's update events. OnSoftwareUpdateAvailable is
 * raised when the current update is available and UpdateAlreadyShown is false. Callers set that
 * flag, and it resets whenever an update with a different UpdatedAt arrives.
 */
using CalmeRel.Libraries.Models.API;
using CalmeRel.Repositories;
using System;

namespace CalmeRel.Libraries.Services
{
    public class SoftwareUpdateService : ISoftwareUpdateService
    {
        private readonly IClientService _clientService;
        private readonly ISoftwareUpdateRepository _softwareUpdateRepository;

        public event Action<SoftwareUpdate> OnSoftwareUpdateAvailable;
        public SoftwareUpdate SoftwareUpdate { get; private set; }
        public bool UpdateAlreadyShown { get; set; }

        public SoftwareUpdateService(IClientService clientService, ISoftwareUpdateRepository softwareUpdateRepository)
        {
            _clientService = clientService;
            _softwareUpdateRepository = softwareUpdateRepository;
            _clientService.OnSoftwareUpdateChanged += ClientService_OnSoftwareUpdateChanged;
            SoftwareUpdate = _softwareUpdateRepository.GetSoftwareUpdate();
        }

        private void ClientService_OnSoftwareUpdateChanged(SoftwareUpdate newSoftwareUpdate)
        {
            // Null updates are ignored. With none stored, the first one is adopted, so the
            // UpdatedAt check below finds them equal and leaves UpdateAlreadyShown as it is.
            if (newSoftwareUpdate == null)
                return;

            if (SoftwareUpdate == null)
                SoftwareUpdate = newSoftwareUpdate;

            if (newSoftwareUpdate.UpdatedAt != SoftwareUpdate.UpdatedAt) // new version has been released
            {
                SoftwareUpdate = newSoftwareUpdate;
                UpdateAlreadyShown = false;
            }

            // Until a caller sets UpdateAlreadyShown, every push of an available update raises the
            // event again.
            if (SoftwareUpdate.IsUpdateAvailable && !UpdateAlreadyShown) // there is an update available
                OnSoftwareUpdateAvailable?.Invoke(SoftwareUpdate);
        }
    }
}
