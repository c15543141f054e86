/*
 * Loads and saves settings objects as JSON files that are AES-encrypted and Base64-encoded on
 * disk, and reads parameter, result and translation data. Each Import*Settings method goes through
 * ImportSerializable, which tries the main file, then its .tmp and .old copies, and stores the
 * object in that settings type's Singleton. ExportSerializable writes through a .tmp file and an
 * .old backup, so an interrupted save leaves a copy the importer can recover. On export every
 * object is tagged with a __TYPE__ property, and ImportFromFile strips that tag before strict
 * deserialization. The data folder path is read from the loaded local settings, so importing local
 * settings first lets a configured folder take effect for common settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using LorreNix.GPv3Integration.Settings;
using System.Collections.Generic;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace LorreNix.GPv3Integration
{
    /// <summary>
    /// Turns text into UTF-8 bytes, runs them through AES with a fixed key and IV, and stores the
    /// result as Base64; Decrypt reverses these steps.
    /// </summary>
    public static class Encryption
    {
        private static byte[] EncryptionKey { get { return Encoding.UTF8.GetBytes("YOUR-32-BYTE-ENCRYPTION-KEY-HERE"); } }
        private static byte[] EncryptionIV { get { return Encoding.UTF8.GetBytes("YOUR-16-BYTE-IV!"); } }
        private static System.Text.Encoding FileEncoding { get { return System.Text.Encoding.UTF8; } }

        internal static string Encrypt(string message)
        {
            string cipher = string.Empty;

            var plainText = FileEncoding.GetBytes(message);
            // The Key setter throws unless the key is 16, 24 or 32 bytes long, and the IV must be
            // 16 bytes.
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = EncryptionKey;
                aesAlg.IV = EncryptionIV;
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(plainText, 0, plainText.Length);
                        // Closing the CryptoStream flushes the final padded block, so it must
                        // happen before ToArray or the cipher text comes out truncated.
                        csEncrypt.Close();
                    }
                    cipher = Convert.ToBase64String(msEncrypt.ToArray());
                }
            }

            return cipher;
        }
        internal static string Decrypt(string message)
        {
            message = message.Trim();
            // Text that already looks like a JSON object is returned unchanged, so plain files
            // pass through every reader that calls Decrypt; any other text must be valid Base64 or
            // FromBase64String throws.
            if (message.StartsWith("{") && message.EndsWith("}"))
                return message;

            string plaintext = string.Empty;
            var cipherText = Convert.FromBase64String(message);

            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = EncryptionKey;
                aesAlg.IV = EncryptionIV;
                using (MemoryStream msDecrypt = new MemoryStream())
                {
                    // Decryption also runs in write mode: cipher bytes are written in and the
                    // plain bytes collect in msDecrypt, while Close checks and strips the padding
                    // and throws on a wrong key or corrupt data.
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        csDecrypt.Write(cipherText, 0, cipherText.Length);
                        csDecrypt.Close();
                    }
                    plaintext = FileEncoding.GetString(msDecrypt.ToArray());
                }
            }

            return plaintext;
        }
    }

    public class FileLoader
    {
        /// <summary>
        /// Each folder property creates its directory on every read, so callers can write into the
        /// returned path straight away.
        /// </summary>
        public static string SolviraLocalFolder { get { return CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Solvira/SolviraGPv3"); } }
        /// <summary>
        /// Low is appended to the local application data path itself, so on Windows this resolves
        /// under the sibling LocalLow folder rather than under Local.
        /// </summary>
        private static string DefaultSolviraDataFolder { get { return CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low/Solvira/SolviraData"); } }

        /// <summary>
        /// Uses the path from the loaded local settings when it is non-empty, and falls back to the
        /// default folder while local settings are unloaded or hold no path.
        /// </summary>
        public static string SolviraDataFolder { get { return CreateDirectory(!string.IsNullOrEmpty(LocalSettings.Singleton?.paths?.solviraData) ? LocalSettings.Singleton?.paths?.solviraData : DefaultSolviraDataFolder); } }

        /// <summary>
        /// True when a gp.lock file exists in the folder above Application.dataPath.
        /// </summary>
        public static bool IsStartedFromGPv2 { get { return File.Exists(Application.dataPath + "/../gp.lock"); } }

        /// <summary>
        /// SUCESS means the file matched the type exactly, INCOMPLETE means only the fields
        /// JsonUtility could read were loaded, and ERROR means no usable copy was found.
        /// </summary>
        public enum ImportationResult
        {
            SUCESS,
            ERROR,
            INCOMPLETE
        }

        /// <summary>
        /// Returns true once the singleton is set, either from disk or, with createDefault, from a
        /// fresh default object that is also written out. An INCOMPLETE load is saved back at once,
        /// so the file gains the fields it lacked. When nothing loads and createDefault is false,
        /// the singleton keeps its previous value.
        /// </summary>
        public static bool ImportLocalSettings(bool createDefault = false)
        {
            FileLoader.ImportationResult result;

            LocalSettings settings = ImportSerializable<LocalSettings>(SolviraLocalFolder + "/local.settings", out result);
            if (settings != null)
            {
                LocalSettings.Singleton = settings;

                if (result == ImportationResult.INCOMPLETE)
                    ExportSerializable(LocalSettings.Singleton, SolviraLocalFolder + "/local.settings");

                return true;
            }
            else if (createDefault)
            {
                LocalSettings.Singleton = new LocalSettings();
                ExportSerializable(LocalSettings.Singleton, SolviraLocalFolder + "/local.settings");

                return true;
            }

            return false;
        }
        /// <summary>
        /// Follows the same flow as ImportLocalSettings, for the devices file in the local folder.
        /// </summary>
        public static bool ImportDeviceSettings(bool createDefault = false)
        {
            FileLoader.ImportationResult result;

            DeviceSettings settings = ImportSerializable<DeviceSettings>(SolviraLocalFolder + "/devices.settings", out result);
            if (settings != null)
            {
                DeviceSettings.Singleton = settings;

                if (result == ImportationResult.INCOMPLETE)
                    ExportSerializable(DeviceSettings.Singleton, SolviraLocalFolder + "/devices.settings");

                return true;
            }
            else if (createDefault)
            {
                DeviceSettings.Singleton = new DeviceSettings();
                ExportSerializable(DeviceSettings.Singleton, SolviraLocalFolder + "/devices.settings");

                return true;
            }

            return false;
        }
        /// <summary>
        /// Saves only after device settings have been loaded or created; otherwise it does nothing
        /// and logs nothing.
        /// </summary>
        public static void SaveDeviceSettings()
        {
            if (DeviceSettings.Singleton != null)
                ExportSerializable(DeviceSettings.Singleton, SolviraLocalFolder + "/devices.settings");
        }

        /// <summary>
        /// Follows the same flow again, but the file lives in the data folder, whose location can
        /// come from the local settings.
        /// </summary>
        public static bool ImportCommonSettings(bool createDefault = false)
        {
            FileLoader.ImportationResult result;

            CommonSettings settings = ImportSerializable<CommonSettings>(SolviraDataFolder + "/common.settings", out result);
            if (settings != null)
            {
                CommonSettings.Singleton = settings;

                if (result == ImportationResult.INCOMPLETE)
                    ExportSerializable(CommonSettings.Singleton, SolviraDataFolder + "/common.settings");

                return true;
            }
            else if (createDefault)
            {
                CommonSettings.Singleton = new CommonSettings();
                ExportSerializable(CommonSettings.Singleton, SolviraDataFolder + "/common.settings");

                return true;
            }

            return false;
        }

        /// <summary>
        /// English returns an empty dictionary without touching disk, and a missing file returns an
        /// empty dictionary after an error is logged.
        /// </summary>
        public static Dictionary<string, string> ImportTranslationFile(string languageKey, bool encryption = true)
        {
            string path = Application.dataPath + "/../SolviraData/translations/" + languageKey + ".js";

            if (languageKey == "en")
                return new Dictionary<string, string>();

            if (!File.Exists(path))
            {
                Debug.LogError("Unable to load translation file : " + path);
                return new Dictionary<string, string>();
            }

            string json = File.ReadAllText(path);

            // A plain file is a JavaScript module starting with export default; any other content
            // is treated as encrypted and decrypted first.
            if (!json.StartsWith("export default"))
                json = Encryption.Decrypt(json);

            // Everything before the first brace, such as the export default prefix, is cut away so
            // only the object literal reaches the JSON parser.
            int index = json.IndexOf('{');
            string bareJson = json.Substring(index, json.Length - index);

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(bareJson);
        }

        /// <summary>
        /// Both data files sit in a folder beside the application data path and come back as null
        /// when missing, through ImportDictionnary.
        /// </summary>
        public static Dictionary<string, Parameter> ImportParametersFile()
        {
            return ImportDictionnary<string, Parameter>(Application.dataPath + "/../SolviraData/params.json");
        }
        public static Dictionary<string, Result> ImportResultsFile()
        {
            return ImportDictionnary<string, Result>(Application.dataPath + "/../SolviraData/results.json");
        }

        /// <summary>
        /// Tries the main file, then path.tmp, then path.old, and returns the first result that is
        /// not ERROR. A recovered copy is renamed over the main path so the next load reads it
        /// directly; rename failures are ignored and the loaded object is still returned. If every
        /// copy fails or anything throws, the result is ERROR with default(T).
        /// </summary>
        private static T ImportSerializable<T>(string path, out FileLoader.ImportationResult resultCode, bool encryption = true)
        {

            if (!encryption)
                Debug.LogError("Encryption must be set to true before release !");

            try
            {
                T result;

                // Import from .settings file or jumps to .tmp one
                if ((resultCode = ImportFromFile<T>(path, out result, encryption)) != FileLoader.ImportationResult.ERROR)
                    return result;

                // Import from .tmp file and then move .tmp to as .settings in order to avoid data loss
                if ((resultCode = ImportFromFile(path + ".tmp", out result, encryption)) != FileLoader.ImportationResult.ERROR)
                {
                    try
                    {
                        if (File.Exists(path))
                            File.Delete(path);

                        File.Move(path + ".tmp", path);
                    }
                    catch (Exception) { }
                    Debug.LogWarning("[FileLoader] File " + path + " imported from tmp file");

                    return result;
                }

                // Import from .old file and then move .old to as .settings in order to avoid data loss
                if ((resultCode = ImportFromFile(path + ".old", out result, encryption)) != FileLoader.ImportationResult.ERROR)
                {
                    try
                    {
                        if (File.Exists(path))
                            File.Delete(path);

                        File.Move(path + ".old", path);
                    }
                    catch (Exception) { }
                    Debug.LogWarning("[FileLoader] File " + path + " imported from old file");

                    return result;
                }
            }
            catch (Exception) { }

            Debug.LogWarning("Unabled to import file form " + path);
            resultCode = ImportationResult.ERROR;
            return default(T);
        }
        /// <summary>
        /// In the strict pass the contract resolver makes every property required and
        /// MissingMemberHandling rejects unknown ones, so a file with any member missing or extra
        /// fails with JsonSerializationException.
        /// </summary>
        private static FileLoader.ImportationResult ImportFromFile<T>(string path, out T result, bool encryption = true)
        {
            if (!encryption)
                Debug.LogError("Encryption must be set to true before release !");

            string json = string.Empty;

            result = default(T);

            if (!File.Exists(path))
                return FileLoader.ImportationResult.ERROR;

            try
            {
                string fileData = File.ReadAllText(path);

                // The __TYPE__ tags written at export are removed at every object level, because
                // the strict settings would otherwise reject them as unknown members. Malformed
                // JSON or a failed decryption throws here and ends in the general catch with
                // ERROR.
                json = IgnoreJSONProperties(encryption ? Encryption.Decrypt(fileData) : fileData, new string[] { "__TYPE__" });

                var settings = new JsonSerializerSettings();
                settings.MissingMemberHandling = MissingMemberHandling.Error;
                settings.ContractResolver = new RequireObjectPropertiesContractResolver();

                result = JsonConvert.DeserializeObject<T>(json, settings);

                return FileLoader.ImportationResult.SUCESS;
            }
            catch (JsonSerializationException e)
            {
                Debug.LogError("Malformed JSON found : " + e.Message);

                // Content loss in file, importing loadable fields
                try
                {
                    // Only a structural mismatch reaches this point. JsonUtility fills the fields
                    // it recognises and leaves the rest at their defaults, and the caller treats
                    // that as INCOMPLETE and writes the file back.
                    result = JsonUtility.FromJson<T>(json);
                    return FileLoader.ImportationResult.INCOMPLETE;
                }
                catch (Exception) { Debug.LogError("Unable to load a partial JSON file."); }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            result = default(T);

            return FileLoader.ImportationResult.ERROR;
        }

        /// <summary>
        /// Object contracts that did not set ItemRequired themselves get Required.Always, so every
        /// member must appear in the JSON and a null value is rejected as well.
        /// </summary>
        private class RequireObjectPropertiesContractResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (contract.ItemRequired == Required.Default)
                    contract.ItemRequired = Required.Always;
                return contract;
            }
        }

        /// <summary>
        /// The write order keeps a readable copy at every step: new content goes to .tmp, the
        /// current file becomes .old, .tmp is renamed to the main path, and .old is deleted last.
        /// If the process stops between steps, ImportSerializable finds the .tmp or .old file.
        /// Leftover files from an earlier run are deleted first so that File.Move does not fail on
        /// an existing destination. Errors are logged and not rethrown.
        /// </summary>
        private static void ExportSerializable(object serializable, string path, bool encryption = true)
        {
            if (!encryption)
                Debug.LogError("Encryption must be set to true before release !");

            if (serializable == null)
            {
                Debug.LogError("Can't export null as " + path);
                return;
            }

            try
            {
                // Cleaning .old/.tmp files
                if (File.Exists(path + ".old"))
                    File.Delete(path + ".old");

                if (File.Exists(path + ".tmp"))
                    File.Delete(path + ".tmp");

                // The export-only converter adds the __TYPE__ tags, and the Indented layout is
                // what gets encrypted.
                string json = JsonConvert.SerializeObject(serializable, Newtonsoft.Json.Formatting.Indented, new CustomGPv3Converter_ExportOnly());

                File.WriteAllText(path + ".tmp", encryption ? Encryption.Encrypt(json) : json);

                if (File.Exists(path))
                    File.Move(path, path + ".old");

                if (File.Exists(path + ".tmp"))
                    File.Move(path + ".tmp", path);

                if (File.Exists(path + ".old"))
                    File.Delete(path + ".old");
            }
            catch (Exception e)
            {
                Debug.LogError("Can't export file as " + path + " : " + e.Message);
            }
        }

        /// <summary>
        /// Claims every type for writing and refuses reading, so it works only with SerializeObject
        /// and never with a deserializer.
        /// </summary>
        public class CustomGPv3Converter_ExportOnly : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return true;
            }

            public override System.Object ReadJson(JsonReader reader, Type objectType, System.Object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override void WriteJson(JsonWriter writer, System.Object value, JsonSerializer serializer)
            {
                // JToken.FromObject uses a default serializer instead of the one holding this
                // converter, which stops a CanConvert that always returns true from recursing back
                // into WriteJson.
                JToken t = JToken.FromObject(value);

                if (t.Type == JTokenType.Object)
                {
                    JObject o = (JObject)t;
                    o = AddTypeRecursively(o, value.GetType());
                    o.WriteTo(writer);
                }
                else
                {
                    t.WriteTo(writer);
                }
            }

            /// <summary>
            /// For each nested object it finds the C# field of the same name by reflection to learn
            /// its type and recurses, then prepends __TYPE__ with the short type name. For example,
            /// a LocalSettings whose paths field holds an object becomes
            /// {"__TYPE__":"LocalSettings","paths":{"__TYPE__":...},...}.
            /// </summary>
            private JObject AddTypeRecursively(JObject jObject, Type type)
            {
                foreach (var field in jObject)
                {
                    string fieldName = field.Key;
                    var fieldValueObject = field.Value as JObject;

                    // The nested JObject is changed in place, so its tag lands in the parent tree
                    // even though the returned value is only kept in a local variable.
                    if (fieldValueObject != null)     // Recursion !
                        fieldValueObject = AddTypeRecursively(fieldValueObject, type.GetField(fieldName).FieldType);

                }

                jObject.AddFirst(new JProperty("__TYPE__", type.Name));
                return jObject;
            }
        }

        /// <summary>
        /// Reads a whole file as one dictionary. A missing file logs an error and yields null,
        /// while parse and decryption errors are not caught and reach the caller.
        /// </summary>
        private static Dictionary<TKey, TValue> ImportDictionnary<TKey, TValue>(string path, bool encryption = true)
        {
            if (!encryption)
                Debug.LogError("Encryption must be set to true before release !");

            if (!File.Exists(path))
            {
                Debug.LogError("Unable to load JSON file : " + path);
                return null;
            }

            string fileData = File.ReadAllText(path);
            string json = encryption ? Encryption.Decrypt(fileData) : fileData;
            return JsonConvert.DeserializeObject<Dictionary<TKey, TValue>>(json);
        }
        private static string CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// JObject.Parse accepts only a top-level object, and the filtered tree is returned as
        /// indented JSON text.
        /// </summary>
        private static string IgnoreJSONProperties(string json, string[] ignoredNames)
        {
            JObject filtered = IgnoreJObjectProperties(JObject.Parse(json), ignoredNames);

            return filtered?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Removes the listed names at this level, then recurses into properties whose values are
        /// objects; objects inside arrays are not visited.
        /// </summary>
        private static JObject IgnoreJObjectProperties(JObject jObject, string[] ignoredNames)
        {
            foreach (var property in ignoredNames)
                jObject.Remove(property);

            foreach (var field in jObject)
            {
                var fieldValueObject = field.Value as JObject;

                if (fieldValueObject != null) // Recursion !
                    fieldValueObject = IgnoreJObjectProperties(fieldValueObject, ignoredNames);
            }

            return jObject;
        }
    }
}
