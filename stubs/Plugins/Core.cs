// Stand-in for the game framework (Core, Database, Valtanix.*, PluginManager, ConsentManager): local save data, config
// files and inventory done for real; ads, billing, sign-in, rating and consent are plain stand-ins that log what they were asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using Valtanix;
using Valtanix.Advertisements;
using Valtanix.Audio;

namespace Database
{
    /// <summary>
    /// Save data is held as a map from key to raw JSON text, loaded once from save.json;
    /// GetProperty keeps one property object per key and parses that key's JSON on first request,
    /// so later reads and writes share the object, and asking for a known key with another type
    /// throws an InvalidCastException. SaveAll and SaveProperty turn values back into JSON and
    /// rewrite the whole file through a temporary file that then replaces it. Item counts and the
    /// mute flag are stored this way, while ads, billing and sign-in log each request and answer
    /// with a fixed result.
    /// </summary>
    public interface IDataProperty
    {
        object Boxed { get; }
    }

    public class DataProperty<T> : IDataProperty
    {
        public T Value { get; set; }
        object IDataProperty.Boxed => Value;
    }
}

namespace Valtanix.Advertisements
{
    public enum VideoPlaybackResult { Finished }
}

namespace Valtanix.Audio
{
    public interface ICoreAudioSource
    {
        void FadeOut(float time);
    }
}

namespace Valtanix
{
    /// <summary>
    /// The framework's start-up object in the loader scene: save data on Awake, plugins (remote config, services) on Start.
    /// </summary>
    public sealed class CoreInitializer : MonoBehaviour
    {
        private void Awake() => Core.Data.Initialize();

        private void Start() => Core.Plugins.Initialize();
    }
}

public static class Core
{
    /// <summary>Key/value properties kept in one JSON file under Application.persistentDataPath.</summary>
    public static class Data
    {
        private static Dictionary<string, string> saved;
        private static readonly Dictionary<string, Database.IDataProperty> properties = new Dictionary<string, Database.IDataProperty>();

        public static bool IsInitialized => saved != null;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "save.json");

        internal static void Initialize()
        {
            if (saved != null) return;
            saved = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return;
            using (var doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
                foreach (var p in doc.RootElement.EnumerateObject())
                    saved[p.Name] = p.Value.GetRawText();
        }

        public static Database.DataProperty<T> GetProperty<T>(string key)
        {
            Initialize();
            if (properties.TryGetValue(key, out var known)) return (Database.DataProperty<T>) known;
            var property = new Database.DataProperty<T>();
            if (saved.TryGetValue(key, out var json)) property.Value = (T) FieldJson.Read(json, typeof(T));
            properties[key] = property;
            return property;
        }

        public static void SaveAll()
        {
            Initialize();
            foreach (var p in properties) saved[p.Key] = FieldJson.Write(p.Value.Boxed);
            WriteFile();
        }

        public static void SaveProperty(string key)
        {
            Initialize();
            if (properties.TryGetValue(key, out var p)) saved[key] = FieldJson.Write(p.Boxed);
            WriteFile();
        }

        private static void WriteFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
            {
                w.WriteStartObject();
                foreach (var p in saved)
                {
                    w.WritePropertyName(p.Key);
                    w.WriteRawValue(p.Value);
                }
                w.WriteEndObject();
            }
            File.WriteAllBytes(FilePath + ".tmp", stream.ToArray());
            File.Move(FilePath + ".tmp", FilePath, true);
        }
    }

    public static class Config
    {
        /// <summary>Reads Resources/&lt;name&gt;.json shipped next to the running program, mapped by fields as the engine writes them.</summary>
        public static T GetDeserializedContainer<T>(string name) =>
            (T) FieldJson.Read(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", name + ".json")), typeof(T));
    }

    /// <summary>Consumable counts are kept in the save data; billing always answers unpaid.</summary>
    public static class Store
    {
        private const string ItemsKey = "CoreStoreItems";
        private static readonly HashSet<string> purchasedForTest = new HashSet<string>();

        private static Dictionary<string, int> Items
        {
            get
            {
                var p = Data.GetProperty<Dictionary<string, int>>(ItemsKey);
                return p.Value ?? (p.Value = new Dictionary<string, int>());
            }
        }

        public static int GetItemCount(string key) => Items.TryGetValue(key, out int n) ? n : 0;

        public static void ConsumeItem(string key, int amount)
        {
            Items[key] = Math.Max(GetItemCount(key) - amount, 0);
            Data.SaveProperty(ItemsKey);
        }

        public static void AddConsumableItems(string key, int amount)
        {
            Items[key] = GetItemCount(key) + amount;
            Data.SaveProperty(ItemsKey);
        }

        public static bool IsItemPurchased(string key) => purchasedForTest.Contains(key);

        public static void TryItemPurchaseForRealMoney(string key, Action<string, bool> callback)
        {
            Debug.Log("Store: purchase of '" + key + "' requested; billing stand-in answers unpaid");
            callback?.Invoke(key, false);
        }

        /// <summary>Test only: marks an item purchased for this process. Nothing in the game, a setting or a file calls it.</summary>
        public static void MarkPurchasedForTest(string key) => purchasedForTest.Add(key);
    }

    public static class Adverts
    {
        public static class Videos
        {
            /// <summary>How long a rewarded video "plays" before its result comes back.</summary>
            public const float PlaySeconds = 1f;

            public static bool IsAvailable(string variant = "default") => true;

            public static void Show(string variant, Action<string, VideoPlaybackResult> callback = null)
            {
                Debug.Log("Adverts: rewarded video '" + variant + "' shown, plays " + PlaySeconds + " s to the end (Finished)");
                LeanTween.delayedCall(PlaySeconds, () => callback?.Invoke(variant, VideoPlaybackResult.Finished));
            }
        }

        public static class Interstitials
        {
            public static void Show(string variant) => Debug.Log("Adverts: interstitial '" + variant + "' shown");
        }
    }

    /// <summary>No sound is played; the mute flag is kept in the save data.</summary>
    public static class Audio
    {
        private const string MutedKey = "CoreAudioMuted";

        private sealed class SilentSource : ICoreAudioSource
        {
            public void FadeOut(float time) { }
        }

        public static void Play(string name) { }

        public static ICoreAudioSource FadeIn(string name, float time) => new SilentSource();

        public static bool IsMuted() => Data.GetProperty<bool>(MutedKey).Value;

        public static void SetMute(bool mute)
        {
            Data.GetProperty<bool>(MutedKey).Value = mute;
            Data.SaveProperty(MutedKey);
        }
    }

    public static class Plugins
    {
        public static bool IsInitialized { get; private set; }
        public static event Action Initialized;

        internal static void Initialize()
        {
            if (IsInitialized) return;
            IsInitialized = true;
            Debug.Log("Core: plugins initialised (remote config from " + Config.FilePath + ")");
            Initialized?.Invoke();
        }

        /// <summary>Remote config stand-in: string/number/bool values of the JSON object in remoteconfig.json beside the save.</summary>
        public static class Config
        {
            private static Dictionary<string, string> values;

            internal static string FilePath => Path.Combine(Application.persistentDataPath, "remoteconfig.json");

            public static string GetParameter(string key, string fallback)
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        using (var doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
                            foreach (var p in doc.RootElement.EnumerateObject())
                                values[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
                }
                return values.TryGetValue(key, out var v) ? v : fallback;
            }
        }

        /// <summary>Sign-in stand-in: log-in always fails.</summary>
        public static class GameServices
        {
            private static bool loggedIn;
            public static event Action LoginSuccess;
            public static event Action LoginFail;
            public static event Action LoggedOut;

            public static bool IsLoggedIn() => loggedIn;

            public static void LogIn()
            {
                Debug.Log("GameServices: log-in requested; failed (no sign-in service)");
                LoginFail?.Invoke();
            }

            public static void LogOut()
            {
                Debug.Log("GameServices: log-out requested");
                loggedIn = false;
                LoggedOut?.Invoke();
            }
        }

        public static class Social
        {
            public static class Rating
            {
                public static void OpenRatePage() => Debug.Log("Rating: rate page opened");
            }
        }
    }
}

public static class PluginManager
{
    public static void CacheAdWithVariant(string variant) => Debug.Log("Adverts: ad '" + variant + "' cached");
}

public class ConsentManager
{
    public static ConsentManager Instance { get; } = new ConsentManager();

    /// <summary>True when the environment variable GAME_IS_UE is "1" or "true".</summary>
    public bool IsUE()
    {
        var v = Environment.GetEnvironmentVariable("GAME_IS_UE");
        return v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);
    }

    public void ShowConsent() => Debug.Log("Consent: consent form shown");
}
