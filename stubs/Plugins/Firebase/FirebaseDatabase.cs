// Stand-in for the Firebase Realtime Database (Firebase.Database), not the real SDK: a small working
// replacement that keeps one JSON tree in <persistentDataPath>/firebase-database.json.
// SetRawJsonValueAsync stores the JSON at the reference's path; GetValueAsync gives a snapshot whose
// GetRawJsonValue is the JSON there (null where nothing is). Tasks complete on the frame loop
// (Engine.Post), so the game's ContinueWith runs there.
using System;
using System.IO;
using System.Threading.Tasks;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        public DatabaseReference RootReference { get { return new DatabaseReference(""); } }

        public DatabaseReference GetReference(string path) { return new DatabaseReference(DatabaseReference.Join("", path)); }

        internal static string FilePath { get { return Path.Combine(Application.persistentDataPath, "firebase-database.json"); } }

        internal static JsonNode ReadRoot()
        {
            return File.Exists(FilePath) ? JsonNode.Parse(File.ReadAllText(FilePath)) : null;
        }

        internal static void WriteRoot(JsonNode root)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, root == null ? "null" : root.ToJsonString());
        }
    }

    public class DatabaseReference
    {
        readonly string path; // "a/b/c", "" for the root

        internal DatabaseReference(string path) { this.path = path; }

        public DatabaseReference Child(string pathString) { return new DatabaseReference(Join(path, pathString)); }

        internal static string Join(string a, string b)
        {
            string joined = (a + "/" + b).Trim('/');
            while (joined.Contains("//")) joined = joined.Replace("//", "/");
            return joined;
        }

        string[] Keys { get { return path.Length == 0 ? new string[0] : path.Split('/'); } }

        public Task SetRawJsonValueAsync(string jsonValue)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            Engine.Post(() =>
            {
                try
                {
                    // No key is checked here, unlike Firebase, which rejects paths containing . $
                    // # [ ].
                    JsonNode value = jsonValue == null ? null : JsonNode.Parse(jsonValue);
                    string[] keys = Keys;
                    if (keys.Length == 0)
                    {
                        FirebaseDatabase.WriteRoot(value);
                    }
                    else
                    {
                        JsonObject node = FirebaseDatabase.ReadRoot() as JsonObject ?? new JsonObject();
                        JsonObject root = node;
                        for (int i = 0; i < keys.Length - 1; i++)
                        {
                            JsonObject next = node[keys[i]] as JsonObject;
                            if (next == null) { next = new JsonObject(); node[keys[i]] = next; }
                            node = next;
                        }
                        // Empty objects are kept: removing the last child leaves {} behind, which
                        // GetValueAsync then returns as "{}", while Firebase holds no empty nodes
                        // and would give null.
                        if (value == null) node.Remove(keys[keys.Length - 1]);
                        else node[keys[keys.Length - 1]] = value;
                        FirebaseDatabase.WriteRoot(root);
                    }
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            TaskCompletionSource<DataSnapshot> done = new TaskCompletionSource<DataSnapshot>();
            Engine.Post(() =>
            {
                try
                {
                    JsonNode node = FirebaseDatabase.ReadRoot();
                    foreach (string key in Keys)
                        node = node is JsonObject ? node[key] : null;
                    done.SetResult(new DataSnapshot(node == null ? null : node.ToJsonString()));
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>The location's URL, as the real SDK prints it.</summary>
        public override string ToString()
        {
            string url = Firebase.FirebaseApp.DefaultInstance.DatabaseUrl ?? "";
            return url.TrimEnd('/') + "/" + path;
        }
    }

    public class DataSnapshot
    {
        readonly string json;

        internal DataSnapshot(string json) { this.json = json; }

        public string GetRawJsonValue() { return json; }
    }
}
