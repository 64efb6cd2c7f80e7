// Stand-in for the services Xamarin.Forms.Platform.Android registers in DependencyService:
// system resources for every new Application, and the file that keeps Application.Properties
// between runs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Application's constructor asks for the system resources, so this is also where the screen
    /// learns of each new Application and attaches to it.
    /// </summary>
    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            DeviceScreen.Attach(Application.Current);
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// Application.Properties as a DataContract XML dictionary in PropertyStore.forms in the app's
    /// data folder; a missing or unreadable file reads as no properties.
    /// </summary>
    sealed class PropertyStore : IDeserializer
    {
        const string FileName = "PropertyStore.forms";

        static string FilePath
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                return Path.Combine(folder, FileName);
            }
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return Task.FromResult<IDictionary<string, object>>(null);
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                    return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
                }
            }
            catch (Exception e) when (e is SerializationException || e is XmlException)
            {
                Debug.WriteLine("Could not deserialize properties: " + e.Message);
                return Task.FromResult<IDictionary<string, object>>(null);
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var path = FilePath;
            var temporary = path + ".tmp";
            try
            {
                using (var stream = File.Create(temporary))
                {
                    var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                    serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                }
                if (File.Exists(path))
                    File.Delete(path);
                File.Move(temporary, path);
            }
            catch (SerializationException e)
            {
                Debug.WriteLine("Could not serialize properties: " + e.Message);
            }
            return Task.CompletedTask;
        }
    }
}
