/*
 * Builds update packages from small firmware files, saves them as tar.gz archives, then unpacks
 * and verifies them through the same temp folder the update code uses. One test round-trips a
 * package twice, two others tamper with unpacked files to trip the seal and MD5 checks, and one
 * unpacks a missing archive. The tests share TarGzWorker's process-wide temp folder, so they run
 * in one collection and Dispose clears that folder, the per-test folder and the log.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using UpdateManager.Core;
using Xunit;

namespace Grid.Tests.Update
{
    // TarGzWorker.TempPath is one folder for the whole process.
    [Collection("UpdateManager TempPath")]
    public class PackageTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own uniquely named
        /// folder.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pkgtest-" + Guid.NewGuid())).FullName;

        public void Dispose()
        {
            TarGzWorker.CleanTemp();
            Directory.Delete(dir, true);
            File.Delete(Path.Combine(Path.GetTempPath(), "UpdateManager.log"));
        }

        // What PackageSave does, with the archive copied here instead of through the save dialog.
        string Save(Package package, string name)
        {
            // The XML has to be written before the archive is built from the devices.
            XMLdeviceParser.WriteXML(package);
            TarGzWorker.PackageCreateFromCollection(package.Devices, package.PackageVersion);
            var path = Path.Combine(dir, name);
            // TempPath is joined without a separator, so it is expected to end with one. The
            // archive is copied out before CleanTemp wipes it.
            File.Copy(TarGzWorker.TempPath + package.PackageVersion + ".tar.gz", path);
            TarGzWorker.CleanTemp();
            return path;
        }

        // PackageVerefy's steps without its catch, whose message box would wait for a click.
        Package Verify(string path)
        {
            var package = new Package();
            // Unpacking fills TempPath, which ReadXML then reads, so this order is required.
            Assert.True(TarGzWorker.PackageGetToTemp(path));
            var doc = XMLdeviceParser.ReadXML();
            Assert.True(XMLdeviceParser.DevicesMd5Check(doc) && XMLdeviceParser.GetPackageFromXml(doc, package));
            return package;
        }

        DeviceObject Firmware(DeviceTypes type, string file, string text)
        {
            var path = Path.Combine(dir, file);
            File.WriteAllText(path, text);
            // The hash is Base64 MD5 of the file bytes, the value DevicesMd5Check compares
            // against.
            using (var md5 = MD5.Create())
                return new DeviceObject(Package.GetEnumDescription(type), type, path, "01.02.03",
                    Convert.ToBase64String(md5.ComputeHash(File.ReadAllBytes(path)))) { FirmWareFileName = file, Enabled = true };
        }

        string SavedPackage()
        {
            var devices = new ObservableCollection<DeviceObject> { Firmware(DeviceTypes.DtValneviaC07, "c07.bin", "c07 firmware"), Firmware(DeviceTypes.DtModuleRF, "rf.bin", "rf firmware") };
            // This device has no firmware file and is expected to be missing after verification.
            devices.Add(new DeviceObject("МИР С-05", DeviceTypes.DtValneviaC05, "", "00.00.00"));
            return Save(new Package("1.2.3", devices), "a.tar.gz");
        }

        [Fact]
        public void SavedPackageVerifiesAndSavesAgain()
        {
            var package = Verify(SavedPackage());
            Assert.Equal("1.2.3", package.PackageVersion);
            Assert.Equal(Environment.MachineName, package.Host);
            Assert.Equal(new[] { DeviceTypes.DtValneviaC07, DeviceTypes.DtModuleRF }, package.Devices.Select(d => d.DeviceType).ToArray());

            // Saving the verified package again shows it carries enough data to rebuild an
            // archive.
            var again = Verify(Save(package, "b.tar.gz"));
            Assert.Equal(new[] { "c07.bin", "rf.bin" }, again.Devices.Select(d => d.FirmWareFileName));
        }

        [Fact]
        public void ChangedDataXmlFailsSealCheck()
        {
            TarGzWorker.PackageGetToTemp(SavedPackage());
            var xml = TarGzWorker.TempPath + "data.xml";
            // Editing the version inside data.xml is expected to make ReadXML itself throw.
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("1.2.3", "1.2.4"));
            Assert.Throws<VerifyException>(() => XMLdeviceParser.ReadXML());
        }

        [Fact]
        public void ChangedFirmwareFailsMd5Check()
        {
            TarGzWorker.PackageGetToTemp(SavedPackage());
            // One extra byte leaves the XML readable but should fail the firmware hash check.
            File.AppendAllText(TarGzWorker.TempPath + "rf.bin", "!");
            var doc = XMLdeviceParser.ReadXML();
            Assert.Throws<VerifyException>(() => XMLdeviceParser.DevicesMd5Check(doc));
        }

        [Fact]
        public void MissingPackageFailsToUnpack()
        {
            // A missing archive is expected to throw rather than return false.
            Assert.Throws<PackageArchGetException>(() => TarGzWorker.PackageGetToTemp(Path.Combine(dir, "none.tar.gz")));
        }
    }
}
