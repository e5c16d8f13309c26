using System;
using System.IO;
using Privitix.Configuration;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using System.Text;

namespace WelmeRel.WebUI.Mobile.PagePlugin
{
    //{
    //    "name": "m-development",
    //    "release": "1.0.0",
    //    "content_url": "http://192.168.5.216/m-development",
    //    "min_native_interface": 10, (android)
    //    "android_identifier": "com.example.helloworld",
    //    "ios_identifier": "com.example.HelloWorld"

    //}


    public class ChcpConfigFile
    {
        /// <summary>
        /// The file lives under the installation root at IIS\m-chcp\chcp.json.
        /// </summary>
        public static String m_strRepositoryPath = Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, @"IIS\m-chcp");
        public static String m_strConfigFilePath = Path.Combine(m_strRepositoryPath, @"chcp.json");

        /// <summary>
        /// Name of repository
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Version of repository
        /// </summary>
        public string Release { get; set; }

        /// <summary>
        /// Url of the repository
        /// </summary>
        public string ContentUrl { get; set; }

        /// <summary>
        /// Native interface version this contents was build for
        /// </summary>
        public int MinNativeInterface { get; set; }

        /// <summary>
        /// Android native app build id, if this is not specified this update won’t be applied on Android platform
        /// </summary>
        public string AndroidIdentifier { get; set; }

        /// <summary>
        /// Ios native app build id, if this is not specified this update won’t be applied on iOS platform
        /// </summary>
        public string IosIdentifier { get; set; }

        /// <summary>
        /// Returns null when the file is missing; a malformed file or a top-level value that is not
        /// an object throws.
        /// </summary>
        public static ChcpConfigFile Load()
        {
            ChcpConfigFile configFile = null;

            if (File.Exists(m_strConfigFilePath))
            {
                // read the json text
                // converting the text into an ChcpConfigFile object.
                using (StreamReader streamReader = new StreamReader(m_strConfigFilePath, Encoding.UTF8))
                using (JsonReader jsonReader = new JsonTextReader(streamReader))
                {
                    JsonObject jsonObject = (JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(jsonReader);

                    ChcpConfigFile config = new ChcpConfigFile();

                    // Missing keys become an empty string, or 0 for min_native_interface, so the
                    // returned properties are never null.
                    config.Name = jsonObject["name"] != null ? Convert.ToString(jsonObject["name"]) : string.Empty;
                    config.Release = jsonObject["release"] != null ? Convert.ToString(jsonObject["release"]) : string.Empty;
                    config.ContentUrl = jsonObject["content_url"] != null ? Convert.ToString(jsonObject["content_url"]) : string.Empty;
                    // A non-numeric min_native_interface value makes Convert.ToInt32 throw.
                    config.MinNativeInterface = jsonObject["min_native_interface"] != null ? Convert.ToInt32(jsonObject["min_native_interface"]) : 0;
                    config.AndroidIdentifier = jsonObject["android_identifier"] != null ? Convert.ToString(jsonObject["android_identifier"]) : string.Empty;
                    config.IosIdentifier = jsonObject["ios_identifier"] != null ? Convert.ToString(jsonObject["ios_identifier"]) : string.Empty;

                    configFile = config;
                }
            }

            return configFile;
        }

        /// <summary>
        /// The whole file is rewritten with just these six keys, so any other keys in the existing
        /// file are dropped.
        /// </summary>
        public static void Save(ChcpConfigFile configFile)
        {
            //save json file using jayrock
            var jsonObject = new JsonObject();
            jsonObject["name"] = configFile.Name;
            jsonObject["release"] = configFile.Release;
            jsonObject["content_url"] = configFile.ContentUrl;
            jsonObject["min_native_interface"] = configFile.MinNativeInterface;
            jsonObject["android_identifier"] = configFile.AndroidIdentifier;
            jsonObject["ios_identifier"] = configFile.IosIdentifier;

            //need to save as ut8 without BOM, jayrock adds a BOM which appmobi doesn't like.
            var utf8EncodingNoBOM = new UTF8Encoding(false);
            // Opened with append set to false, so the file is overwritten or created, and the
            // encoding writes no byte order mark.
            using (StreamWriter streamWriter = new StreamWriter(m_strConfigFilePath, false, utf8EncodingNoBOM))
            {
                streamWriter.Write(JsonConvert.ExportToString(jsonObject));
            }
        }

    }
}
