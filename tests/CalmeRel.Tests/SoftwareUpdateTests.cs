/*
 * Tests SoftwareUpdate's version checks, when SoftwareUpdateService raises
 * OnSoftwareUpdateAvailable, and how DataSize is formatted. The service is built on a mocked
 * IClientService, whose OnSoftwareUpdateChanged event the tests raise by hand. It also uses the
 * repository of a fresh TestServices, which is seeded before the service is built so the service
 * starts from a stored update. Dispose releases those services after each test.
 */
using System;
using System.Collections.Generic;
using CalmeRel.Libraries.Models.API;
using CalmeRel.Libraries.Services;
using CalmeRel.Models;
using CalmeRel.Repositories;
using Moq;
using Xunit;

namespace CalmeRel.Tests
{
    public class SoftwareUpdateTests : IDisposable
    {
        private readonly TestServices _services = new TestServices();

        public void Dispose() => _services.Dispose();

        private static SoftwareUpdate Update(string version, string minSupportedVersion, DateTime updatedAt) => new SoftwareUpdate
        {
            Version = new Version(version),
            MinSupportedVersion = new Version(minSupportedVersion),
            UpdatedAt = updatedAt
        };

        [Fact]
        public void UpdateIsAvailableForANewerVersionAndForcedBelowTheMinimum()
        {
            // The program's own version is 1.0.0.
            Assert.True(Update("1.0.1", "0.9.0", DateTime.UtcNow).IsUpdateAvailable);
            // A version equal to the program's 1.0.0 is not an update.
            Assert.False(Update("1.0.0", "0.9.0", DateTime.UtcNow).IsUpdateAvailable);
            Assert.False(Update("1.0.1", "0.9.0", DateTime.UtcNow).IsForceUpdate);
            // A minimum above the program's 1.0.0 forces the update, both when the release is
            // 1.0.1 and when it is 2.0.0.
            Assert.True(Update("1.0.1", "1.0.1", DateTime.UtcNow).IsForceUpdate);
            Assert.True(Update("2.0.0", "1.0.1", DateTime.UtcNow).IsForceUpdate);
        }

        [Fact]
        public void UpdateIsOfferedUntilShownAndAgainForANewRelease()
        {
            var firstRelease = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Seeded before the service exists, so the service's constructor loads 1.0.1 from the
            // repository, as the first assert checks.
            _services.Get<ISoftwareUpdateRepository>().Sync(Update("1.0.1", "0.9.0", firstRelease));
            var client = new Mock<IClientService>();
            var service = new SoftwareUpdateService(client.Object, _services.Get<ISoftwareUpdateRepository>());
            var offers = new List<SoftwareUpdate>();
            service.OnSoftwareUpdateAvailable += offers.Add;

            Assert.Equal(new Version(1, 0, 1), service.SoftwareUpdate.Version);

            // A null update followed by a repeat of the stored release yields exactly one offer
            // between them.
            client.Raise(c => c.OnSoftwareUpdateChanged += null, (SoftwareUpdate)null);
            client.Raise(c => c.OnSoftwareUpdateChanged += null, Update("1.0.1", "0.9.0", firstRelease));
            Assert.Single(offers);

            // Once marked as shown, the same release, with the same version and date, is not
            // offered again.
            service.UpdateAlreadyShown = true;
            client.Raise(c => c.OnSoftwareUpdateChanged += null, Update("1.0.1", "0.9.0", firstRelease));
            Assert.Single(offers);

            // A newer version with a later date is offered, clears UpdateAlreadyShown and becomes
            // the service's current SoftwareUpdate.
            client.Raise(c => c.OnSoftwareUpdateChanged += null, Update("1.0.2", "0.9.0", firstRelease.AddDays(1)));
            Assert.Equal(2, offers.Count);
            Assert.False(service.UpdateAlreadyShown);
            Assert.Equal(new Version(1, 0, 2), service.SoftwareUpdate.Version);

            // A release that is not newer than the program is never offered.
            client.Raise(c => c.OnSoftwareUpdateChanged += null, Update("1.0.0", "0.9.0", firstRelease.AddDays(2)));
            Assert.Equal(2, offers.Count);
        }

        [Theory]
        [InlineData(300, "0 KB")]
        [InlineData(1572864, "1.5 MB")]
        [InlineData(1073741824, "1.00 GB")]
        [InlineData(1649267441664, "1.500 TB")]
        public void DataSizeIsShownInTheLargestWholeUnit(double bytes, string shown)
        {
            // 300 bytes rounds down to "0 KB". 1572864 is 1.5 × 1024² and shows as "1.5 MB".
            // 1073741824 is 1024³ and shows with two decimals, and 1649267441664 is 1.5 × 1024⁴
            // and shows with three.
            Assert.Equal(shown, ((DataSize)bytes).ToString());
        }
    }
}
