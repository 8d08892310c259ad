/*
 * A task that reads the PrimaryDns and SecondaryDns server settings when constructed. RunAsync and
 * CancelAsync both return an already completed task.
 */
using System;
using System.Threading.Tasks;
using CalmeRel.Repositories;

namespace CalmeRel.Libraries.Tasks
{
    public class DnsTask : ITask
    {
        private readonly IServerSettingRepository _serverSettingRepository;
        private string _primaryDns;
        private string _secondaryDns;
        public DnsTask(IServerSettingRepository serverSettingRepository)
        {
            _serverSettingRepository = serverSettingRepository;

            //  Find the DNS
            _primaryDns = _serverSettingRepository.FindValueByName("PrimaryDns");
            _secondaryDns = _serverSettingRepository.FindValueByName("SecondaryDns");
        }

        /// <summary>
        /// A failure here lets the surrounding sequence continue.
        /// </summary>
        public bool ContinueOnFailure => true;

        /// <summary>
        /// Never set in this class, so it stays false, and Duration stays zero.
        /// </summary>
        public bool IsRunning { get; private set; }

        public TimeSpan Duration { get; private set; }

        public Task CancelAsync() => Task.CompletedTask;

        public Task RunAsync() => Task.CompletedTask;
    }
}
