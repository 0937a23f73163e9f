// Stand-in for the UnityEngine game engine: log, prefs, application, input and the tap raycast.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    // Debug.Log goes to the file that CHECKERS_LOG names (default game.log).
    public static class Debug
    {
        static readonly object sync = new object();
        public static string path = Environment.GetEnvironmentVariable("CHECKERS_LOG") ?? "game.log";
        public static void Log(object message)
        {
            lock (sync) File.AppendAllText(path, DateTime.Now.ToString("HH:mm:ss.fff ") + message + "\n");
        }
        public static void LogWarning(object message) { Log("WARNING " + message); }
        public static void LogError(object message) { Log("ERROR " + message); }
        public static void LogException(Exception e) { Log("EXCEPTION " + e); }
    }

    // Kept in the JSON file that CHECKERS_PREFS names (default playerprefs.json), written on every change.
    public static class PlayerPrefs
    {
        static readonly object sync = new object();
        static Dictionary<string, JsonElement> data;
        public static string path = Environment.GetEnvironmentVariable("CHECKERS_PREFS") ?? "playerprefs.json";

        static Dictionary<string, JsonElement> Data()
        {
            if (data == null)
                data = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) : new Dictionary<string, JsonElement>();
            return data;
        }
        static void Set(string key, object value)
        {
            lock (sync) { Data()[key] = JsonSerializer.SerializeToElement(value); Save(); }
        }
        // Reads the file again (another process, or a test, may have written it).
        public static void Reload() { lock (sync) data = null; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int def = 0)
        {
            lock (sync) return Data().TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : def;
        }
        public static float GetFloat(string key, float def = 0f)
        {
            lock (sync) return Data().TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : def;
        }
        public static string GetString(string key, string def = "")
        {
            lock (sync) return Data().TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : def;
        }
        public static bool HasKey(string key) { lock (sync) return Data().ContainsKey(key); }
        public static void DeleteKey(string key) { lock (sync) { Data().Remove(key); Save(); } }
        public static void DeleteAll() { lock (sync) { Data().Clear(); Save(); } }
        public static void Save()
        {
            lock (sync) File.WriteAllText(path, JsonSerializer.Serialize(Data()));
        }
    }

    public enum RuntimePlatform { Android, IPhonePlayer, LinuxPlayer }

    public static class Application
    {
        public static int loadedLevel;
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static SystemLanguage systemLanguage = Enum.TryParse(Environment.GetEnvironmentVariable("CHECKERS_SYSTEM_LANGUAGE"), out SystemLanguage l) ? l : SystemLanguage.English;
        public static int targetFrameRate = 60;
        // The host prints what is written here (the engine would open the address).
        public static event Action<string> opened;
        public static void LoadLevel(int level) { Runtime.levelRequested = level; }
        public static void Quit() { Runtime.quitRequested = true; }
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL " + url);
            opened?.Invoke(url);
        }
    }

    // A tap is handed in by the host: the button is down for one frame at the tapped object.
    public static class Input
    {
        internal static GameObject tapped;
        internal static int tapFrame = -1;
        public static Vector3 mousePosition;
        public static void Tap(GameObject target) { tapped = target; tapFrame = Time.frameCount + 1; }
        /// <summary>
        /// Only button 0 can be down, and only in the frame after Tap; mousePosition plays no part.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && tapFrame == Time.frameCount; }
        /// <summary>
        /// True only in the tap's frame, while Unity keeps GetMouseButton true in each frame the
        /// button is held.
        /// </summary>
        public static bool GetMouseButton(int button) { return GetMouseButtonDown(button); }
        /// <summary>
        /// Always false here; Unity gives true in the frame the button is released.
        /// </summary>
        public static bool GetMouseButtonUp(int button) { return false; }
        /// <summary>
        /// Always zero, unlike Unity on a touch screen.
        /// </summary>
        public static int touchCount { get { return 0; } }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Transform transform;
        public Collider collider;
        public Vector3 point;
    }

    public static class Physics
    {
        // Hits the object that the host says was tapped, when it is active and has an enabled collider.
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            // The ray and maxDistance are ignored, unlike Unity, which tests colliders along the
            // ray, so only Input.tapped can be hit.
            hit = new RaycastHit();
            GameObject g = Input.tapped;
            if (g == null || !g.activeInHierarchy) return false;
            Collider c = g.GetComponent<Collider>();
            if (c == null || !c.enabled) return false;
            hit.transform = g.transform;
            hit.collider = c;
            hit.point = g.transform.position;
            return true;
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f, fieldOfView = 60f;
        public bool orthographic;
        public static Camera main
        {
            get
            {
                foreach (GameObject g in Runtime.Objects)
                    if (!g.destroyed && g.tag == "MainCamera" && g.activeInHierarchy && g.GetComponent<Camera>() != null) return g.GetComponent<Camera>();
                return null;
            }
        }
        /// <summary>
        /// The camera is ignored: the ray starts at the screen position and points along +z, unlike
        /// Unity's ray from the camera through that pixel.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(position, Vector3.forward); }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int level) { Application.LoadLevel(level); }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }
}

namespace UnityEngine.Advertisements
{
    // Stand-in for the engine's ad service: it shows nothing (no ad network here) and says so.
    public static class Advertisement
    {
        public static bool isInitialized { get { return true; } }
        public static bool IsReady() { return false; }
        public static void Show() { Debug.Log("Advertisement.Show: no ad service here, nothing shown"); }
    }
}
