/*
 * Tests DiscoverConfigurationsService against a temporary folder tree that FirmwareTestFolders
 * points the application settings at. Each test writes files under its Root, then calls
 * DiscoverConfigurations or ReadMetaData and checks the configurations and metadata it gets back.
 * The class belongs to the firmware collection, so it never runs alongside other tests that change
 * the same process-wide settings.
 */
using System;
using System.IO;
using System.Linq;
using CommonMxCommunication.InfrastructureLayer.Details.Services;
using Configurer.CommonObjects.ConfigurationClasses;
using Xunit;

namespace CommonMxCommunication.Tests
{
    // Configurations found in the local configuration and firmware folders.
    [Collection(FirmwareCollection.Name)]
    public sealed class FirmwareDiscoveryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own Root, and Dispose
        /// restores the settings and deletes the tree.
        /// </summary>
        private readonly FirmwareTestFolders _folders = new FirmwareTestFolders();

        public void Dispose() => _folders.Dispose();

        /// <summary>
        /// Only the declaration and an unclosed Configuration element are written, so discovery is
        /// expected to take the attributes from these opening lines alone.
        /// </summary>
        private static string ConfigText(Guid id, string version) =>
            $"<?xml version=\"1.0\"?>\n<Configuration UniqueId=\"{id}\" Name=\"Pump\" Version=\"{version}\" Path=\"pump.prg\" Hash=\"AB12\">\n";

        [Fact]
        public void ConfigFilesOfEveryVersionAndFirmwareOfTheNewestVersionAreFound()
        {
            var id10 = Guid.NewGuid();
            var id11 = Guid.NewGuid();
            _folders.File("DevicesConfigurations/Mx/MX210/1.0/pump.owencfg", ConfigText(id10, "1.0"));
            _folders.File("DevicesConfigurations/Mx/MX210/1.1/pump.owencfg", ConfigText(id11, "1.1"));
            // A file with no Configuration line is expected to be skipped: only the 1.0 and 1.1
            // entries come back from this tree.
            _folders.File("DevicesConfigurations/Mx/MX210/1.1/broken.owencfg", "one line only");
            _folders.File("Firmware/Mx/MX110/MX110.1.0/old.fw");
            var newest = _folders.File("Firmware/Mx/MX110/MX110.2.0/new.fw");
            _folders.File("Firmware/Mx/MX110/MX110.2.0/readme.txt");

            // Ordering by Version puts the firmware entry first, because its version is the empty
            // string.
            var found = new DiscoverConfigurationsService().DiscoverConfigurations()
                .Cast<FileDeviceConfiguration>().OrderBy(c => c.Version).ToList();

            // The firmware entry has no version, an empty id and the device folder's name MX110,
            // while both config entries take Name "Pump" from their attribute.
            Assert.Equal(new[] { "", "1.0", "1.1" }, found.Select(c => c.Version));
            Assert.Equal(new[] { Guid.Empty, id10, id11 }, found.Select(c => c.UniqueId));
            Assert.Equal(new[] { "MX110", "Pump", "Pump" }, found.Select(c => c.Name));
            Assert.All(found, c => Assert.Equal("Mx", c.Group));
            Assert.Equal(newest, found[0].FilePath);
            // A configuration's FilePath is its Path attribute resolved against the folder of the
            // .owencfg file, not the .owencfg file itself.
            Assert.Equal(Path.Combine(_folders.Root, "DevicesConfigurations/Mx/MX210/1.1/pump.prg"), found[2].FilePath);
            Assert.Equal("AB12", found[2].Hash);
        }

        [Fact]
        public void FirmwareOfVersion10IsNewerThanOfVersion9()
        {
            _folders.File("Firmware/Mx/MX110/MX110.9.0/old.fw");
            // Version folders compare as numbers: as strings "10.0" would sort before "9.0".
            var newest = _folders.File("Firmware/Mx/MX110/MX110.10.0/new.fw");

            Assert.Equal(new[] { newest }, new DiscoverConfigurationsService().DiscoverConfigurations().Cast<FileDeviceConfiguration>().Select(c => c.FilePath));
        }

        [Fact]
        public void MissingFoldersGiveNoConfigurations()
        {
            // Root is never created here, so the missing folders must give an empty result rather
            // than an exception.
            Assert.Empty(new DiscoverConfigurationsService().DiscoverConfigurations());
        }

        [Fact]
        public void MetaDataMissingFromTheFileKeepsItsDefaults()
        {
            var path = _folders.File("pump.owencfg", "<?xml version=\"1.0\"?>\n<Configuration Version=\"2.1\">\n");

            DiscoverConfigurationsService.ReadMetaData(path, out var id, out var name, out var version, out var target, out var hash);

            // Each missing attribute keeps its default: an empty id, the file name as the name,
            // and empty target and hash.
            Assert.Equal((Guid.Empty, "pump.owencfg", "2.1", "", ""), (id, name, version, target, hash));
        }
    }
}
