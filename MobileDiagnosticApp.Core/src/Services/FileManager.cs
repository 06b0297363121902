/*
 * Reads data files embedded in this assembly. Text resources come back as strings, and the GATT
 * and universal-data-item XML resources are deserialized into objects on a background thread. Each
 * public method only fixes a manifest resource name and hands it to a private reader. A
 * deserialization error is logged and yields null rather than an exception, while a missing
 * resource fails earlier, when StreamReader receives a null stream.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Engine;
using PCLStorage;
using Xamarin.Forms;
using FileAccess = PCLStorage.FileAccess;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.FileManager))]
namespace MobileDiagnosticApp.Core.Services
{
    public class FileManager : IFileManager
    {
        #region Fields
        private IFileSystem _fileSystem;
        #endregion Fields

        #region Methods
        public FileManager()
        {
            // The PCLStorage file system for the current platform; only GetFileJsonAsync reads
            // through it.
            _fileSystem = FileSystem.Current;
        }

        public Task<string> GetEngineServiceConfig()
        {
            // Embedded resource names are, by default, the default namespace plus the folder path
            // joined with dots, so moving or renaming the file changes the name this string must
            // match.
            return GetEmbeddedJsonAsync("MobileDiagnosticApp.Core.Resources.EngineServiceConfigs.txt");
        }

        public Task<string> GetBLEServiceInfoJsonAsync(string serviceType)
        {
            // serviceType becomes part of the resource name; for example, "Fault" reads
            // MobileDiagnosticApp.Core.Resources.BLEServiceInfo.Fault.txt.
            return GetEmbeddedJsonAsync($"MobileDiagnosticApp.Core.Resources.BLEServiceInfo.{serviceType}.txt");
        }

        public Task<string> GetSmartcraftProfileJsonAsync()
        {
            return GetEmbeddedJsonAsync("MobileDiagnosticApp.Core.Resources.SmartcraftProfile.Profile.txt");
        }

        /// <summary>
        /// Gets the embedded gatt profile xml file and deserializes
        /// it into a GATTProfile object.
        /// </summary>
        /// <returns></returns>
        public Task<GATT> GetGattProfile()
        {
            return GetEmbeddedGattXMLAsync("MobileDiagnosticApp.Core.Resources.MercuryGatt.xml");
        }

        /// <summary>
        /// Gets the embedded universal data items xml file and deserializes
        /// it into a UDI object.
        /// </summary>
        /// <returns></returns>
        public Task<UDI> GetUniversalDataItems()
        {
            return GetEmbeddedUDIXMLAsync("MobileDiagnosticApp.Core.Resources.UniversalDataItems.xml");
        }

        private async Task<string> GetFileJsonAsync(string path)
        {
            // Reads a file from the device file system by path rather than from the assembly.
            var file = await _fileSystem.GetFileFromPathAsync(path);
            using (var reader = new StreamReader(await file.OpenAsync(FileAccess.Read)))
            {
                return await reader.ReadToEndAsync();
            }
        }

        private async Task<string> GetEmbeddedJsonAsync(string path)
        {
            // Resources are looked up in the assembly that contains FileManager.
            var assembly = typeof(FileManager).GetTypeInfo().Assembly;
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(path)))
            {
                // Only the read is asynchronous; the resource lookup runs on the caller's thread.
                return await reader.ReadToEndAsync();
            }
        }

        /// <summary>
        /// Gets an embedded xml file and deserializes it into an object.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private Task<GATT> GetEmbeddedGattXMLAsync(string path)
        {
            // Task.Run moves the synchronous resource read and XmlSerializer work off the caller's
            // thread.
            return Task.Run(()=>
            {
                var assembly = typeof(FileManager).GetTypeInfo().Assembly;
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(path)))
                {
                    GATT gProfile = null;
                    try
                    {
                        var serializer = new XmlSerializer(typeof(GATT));
                        gProfile = (GATT)serializer.Deserialize(reader);
                    }
                    catch (System.Exception ex)
                    {
                        var log = DependencyService.Get<ISystemLog>();
                        log.Error($"FileManager.GetEmbeddedGattXMLAsync Error Msg: {ex.Message}");
                    }
                    // Null after a failed deserialization, so callers get null instead of an
                    // exception.
                    return gProfile;
                }
            });
        }

        /// <summary>
        /// Gets an embedded xml file and deserializes it into an object.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private Task<UDI> GetEmbeddedUDIXMLAsync(string path)
        {
            // Same pattern as GetEmbeddedGattXMLAsync, for the UDI type.
            return Task.Run(()=>
            {
                var assembly = typeof(FileManager).GetTypeInfo().Assembly;
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(path)))
                {
                    UDI udi = null;
                    try
                    {
                        var serializer = new XmlSerializer(typeof(UDI));
                        udi = (UDI)serializer.Deserialize(reader);
                    }
                    catch (System.Exception ex)
                    {
                        var log = DependencyService.Get<ISystemLog>();
                        log.Error($"FileManager.GetEmbeddedUDIXMLAsync Error Msg: {ex.Message}");
                    }
                    return udi;
                }
            });
        }

        #endregion Methods
    }
}
