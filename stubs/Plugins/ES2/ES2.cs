// Stand-in for Easy Save 2 (ES2): a small working replacement, not the real plug-in.
// A path is "file?tag=X&encrypt=true&password=P" or a part of it. Each file lives under
// Application.persistentDataPath as a JSON object of tags; a value saved with encrypt=true is stored
// AES-encrypted with a key derived from its password. A value saved without a tag is the file's own
// and replaces the whole file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

public static class ES2
{
    const string OwnValue = ""; // the key of a value saved without a tag

    public static void Save<T>(T value, string path)
    {
        Location at = new Location(path);
        JsonObject file = at.tag == null ? new JsonObject() : Read(at.file) ?? new JsonObject();
        string json = JsonSerializer.Serialize(value);
        JsonObject entry = new JsonObject();
        if (at.encrypt)
        {
            entry["encrypted"] = true;
            entry["data"] = Encrypt(json, at.password);
        }
        else
        {
            entry["data"] = json;
        }
        file[at.tag ?? OwnValue] = entry;
        string full = Full(at.file);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllText(full, file.ToJsonString());
    }

    public static T Load<T>(string path)
    {
        Location at = new Location(path);
        JsonObject file = Read(at.file);
        if (file == null) throw new FileNotFoundException("ES2: no file " + at.file);
        JsonNode entry = file[at.tag ?? OwnValue];
        if (entry == null) throw new InvalidOperationException("ES2: no tag '" + at.tag + "' in " + at.file);
        bool encrypted = entry["encrypted"] != null && (bool)entry["encrypted"];
        if (encrypted != at.encrypt)
            throw new InvalidOperationException("ES2: '" + path + "' does not match how the value was saved (encrypt)");
        string json = (string)entry["data"];
        if (encrypted) json = Decrypt(json, at.password);
        return JsonSerializer.Deserialize<T>(json);
    }

    /// <summary>Without a tag, whether the file exists; with a tag, whether the file holds that tag.</summary>
    public static bool Exists(string path)
    {
        Location at = new Location(path);
        if (at.tag == null) return File.Exists(Full(at.file));
        JsonObject file = Read(at.file);
        return file != null && file.ContainsKey(at.tag);
    }

    struct Location
    {
        public string file, tag, password;
        public bool encrypt;

        public Location(string path)
        {
            int q = path.IndexOf('?');
            file = q < 0 ? path : path.Substring(0, q);
            tag = null; password = ""; encrypt = false;
            if (q < 0) return;
            foreach (string part in path.Substring(q + 1).Split('&'))
            {
                int eq = part.IndexOf('=');
                string key = eq < 0 ? part : part.Substring(0, eq);
                string val = eq < 0 ? "" : part.Substring(eq + 1);
                if (key == "tag") tag = val;
                else if (key == "encrypt") encrypt = val == "true";
                else if (key == "password") password = val;
            }
        }
    }

    static string Full(string file) { return Path.Combine(Application.persistentDataPath, file); }

    static JsonObject Read(string file)
    {
        string full = Full(file);
        return File.Exists(full) ? JsonNode.Parse(File.ReadAllText(full)) as JsonObject : null;
    }

    // AES-256-CBC with a fresh IV per value; the key comes from the password through PBKDF2.
    static readonly Dictionary<string, byte[]> keys = new Dictionary<string, byte[]>();

    static string Encrypt(string text, string password)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = Key(password);
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv);
            byte[] all = new byte[16 + cipher.Length];
            iv.CopyTo(all, 0);
            cipher.CopyTo(all, 16);
            return Convert.ToBase64String(all);
        }
    }

    static string Decrypt(string data, string password)
    {
        byte[] all = Convert.FromBase64String(data);
        using (Aes aes = Aes.Create())
        {
            aes.Key = Key(password);
            return Encoding.UTF8.GetString(aes.DecryptCbc(all.AsSpan(16), all.AsSpan(0, 16)));
        }
    }

    static byte[] Key(string password)
    {
        byte[] key;
        if (!keys.TryGetValue(password, out key))
        {
            key = Rfc2898DeriveBytes.Pbkdf2(password, Encoding.UTF8.GetBytes("ES2 stand-in salt"), 10000, HashAlgorithmName.SHA256, 32);
            keys[password] = key;
        }
        return key;
    }
}
