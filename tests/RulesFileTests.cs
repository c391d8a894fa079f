/*
 * Checks the file helpers against the fixture's dataPath. It covers path joining, text and binary
 * files with their null or default results when a file is missing, and JSON reading with typed
 * fallbacks. It also covers XML saved either as plain files or through ES2 encryption, and the
 * two-key dictionary's indexer.
 */
using System;
using System.IO;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>FileIO, JsonIO, XMLIO and MultiKeyDictionary on their documented edge cases.</summary>
public class RulesFileTests : World
{
    /// <summary>
    /// A plain class with public fields, used for the XML round trips.
    /// </summary>
    public class Note { public string text; public int count; }

    [Fact]
    public void PathCombineKeepsOneSlashAndNullGivesEmpty()
    {
        Assert.Equal("a/b", FileIO.PathCombine("a", "b"));
        // Doubled slashes at the join collapse to one; an empty left side drops the separator,
        // while an empty right side keeps the trailing slash.
        Assert.Equal("a/b", FileIO.PathCombine("a/", "/b"));
        Assert.Equal("b", FileIO.PathCombine("", "/b"));
        Assert.Equal("a/", FileIO.PathCombine("a", ""));
        // Either argument null gives an empty string instead of an exception.
        Assert.Equal("", FileIO.PathCombine(null, "b"));
        Assert.Equal("", FileIO.PathCombine("a", null));
    }

    [Fact]
    public void TextFilesLiveUnderPersistentDataPath()
    {
        // Text loads come back with a line ending appended, as every expected value below shows.
        string nl = Environment.NewLine;
        Directory.CreateDirectory(Path.Combine(dataPath, "stages"));
        // SaveFileStream takes a folder and a file name, and the stages folder is created
        // beforehand.
        Assert.True(FileIO.SaveFileStream("{\"n\":1}", dataPath + "/stages/", "stage.json"));

        // The extension is added only when absent.
        Assert.Equal("{\"n\":1}" + nl, FileIO.LoadTextFile("stages", "stage"));
        Assert.Equal("{\"n\":1}" + nl, FileIO.LoadTextFile("stages", "stage.json"));
        // A missing file gives null.
        Assert.Null(FileIO.LoadTextFile("stages", "missing"));
        Assert.Null(FileIO.loadFileStream(Path.Combine(dataPath, "nothing.txt")));
        // Saving into a missing folder returns false instead of creating the folder.
        Assert.False(FileIO.SaveFileStream("x", Path.Combine(dataPath, "no-folder", "x.txt")));

        // An empty folder writes the name plus .json at dataPath's root.
        Assert.True(JsonIO.SaveJsonString("", "note", "[1]"));
        Assert.Equal("[1]" + nl, File.ReadAllText(Path.Combine(dataPath, "note.json")));
        // A null folder reads from the root, just as an empty one does.
        Assert.Equal("[1]" + nl, FileIO.LoadTextFile(null, "note"));
        FileIO.SaveTextFile("", "memo.txt", "m", ".txt");
        // The extension argument replaces the default .json.
        Assert.Equal("m" + nl, FileIO.LoadTextFile("", "memo", ".txt"));
    }

    [Fact]
    public void BinarySaveCreatesFolderAndLoadOfMissingGivesDefault()
    {
        string full = dataPath + "/deep/er/scores.bin";
        // SaveBinary creates the missing folders on the way to the file.
        FileIO.SaveBinary(new[] { 3, 1, 4 }, full);
        Assert.Equal(new[] { 3, 1, 4 }, FileIO.LoadBinary<int[]>(full));

        FileIO.SaveBinary("two", dataPath + "/other", "name.bin");
        // The doubled slash between folder and name still finds the file.
        Assert.Equal("two", FileIO.LoadBinary<string>(dataPath + "/other/", "/name.bin"));

        // The lower-case pair takes only a file name.
        FileIO.saveBinary(7L, "seven.bin");
        Assert.Equal(7L, FileIO.loadBinary<long>("seven.bin"));

        // A missing file gives the type's default: null for reference types, 0 for int.
        Assert.Null(FileIO.LoadBinary<int[]>(dataPath + "/deep/none.bin"));
        Assert.Null(FileIO.LoadBinary<string>(dataPath, "none.bin"));
        Assert.Equal(0, FileIO.loadBinary<int>("none.bin"));
    }

    [Fact]
    public void JsonReadersFallBackOnMissingOrMistypedValues()
    {
        Assert.Null(JsonIO.StringToJson(null));
        JsonData json = JsonIO.StringToJson("{\"s\":\"hi\",\"i\":4,\"l\":5000000000,\"b\":true,\"f\":0.5,\"n\":null,\"arr\":[1,2]}");

        Assert.Equal("hi", JsonIO.getStringValue(json, "s"));
        // A value of another type gives the fallback, just as a missing key does.
        Assert.Equal("d", JsonIO.getStringValue(json, "i", "d"));
        Assert.Equal("d", JsonIO.getStringValue(json, "x", "d"));
        Assert.Equal(4, JsonIO.getIntValue(json, "i"));
        Assert.Equal(9, JsonIO.getIntValue(json, "s", 9));
        Assert.Equal(5000000000L, JsonIO.getLongValue(json, "l"));
        // An int value widens to long and to float, but a string does not convert to int.
        Assert.Equal(4L, JsonIO.getLongValue(json, "i"));
        Assert.Equal(8L, JsonIO.getLongValue(json, "x", 8));
        Assert.True(JsonIO.getBoolValue(json, "b"));
        Assert.True(JsonIO.getBoolValue(json, "i", true));
        Assert.Equal(0.5f, JsonIO.getFloatValue(json, "f"));
        Assert.Equal(4f, JsonIO.getFloatValue(json, "i"));
        Assert.Equal(2f, JsonIO.getFloatValue(json, "x", 2f));
        // A JSON null and a missing key both give null.
        Assert.Null(JsonIO.getJsonData(json, "n"));
        Assert.Null(JsonIO.getJsonData(json, "x"));

        Assert.Equal(new[] { 1, 2 }, JsonIO.MakeJsonToIntArray("{\"arr\":[1,2]}", "arr"));
        Assert.Null(JsonIO.MakeJsonToIntArray("{\"arr\":[1,2]}", "other"));
        // MakeIntArrayToJson wraps the array under the given key, which MakeJsonToIntArray reads
        // back.
        Assert.Equal(new[] { 7, 8 }, JsonIO.MakeJsonToIntArray(JsonIO.MakeIntArrayToJson(new object[] { 7, 8 }, "v"), "v"));
        // Each value is cast to int, so a string throws InvalidCastException.
        Assert.Throws<InvalidCastException>(() => JsonIO.MakeIntArrayToJson(new object[] { "7" }, "v"));
        // The keyed overload pairs each key with its value into an object under v.
        JsonData keyed = JsonIO.StringToJson(JsonIO.MakeIntArrayToJson(new object[] { "a", "b" }, new object[] { 3, 4 }, "v"));
        Assert.Equal((3, 4), ((int)keyed["v"]["a"], (int)keyed["v"]["b"]));
    }

    [Fact]
    public void JsonTablesLoadFromResourcesOrNull()
    {
        // Loads from Resources by path without an extension; the time bonus table has nine rows.
        Assert.Equal(9, JsonIO.getFileToJsonData("Data/time_bonus")["TIME_BONUS"].Count);
        Assert.Null(JsonIO.getFileToJsonData("Data/no_such_table"));
        Assert.Null(JsonIO.getTextAssetToJsonData(null));
    }

    [Fact]
    public void XmlRoundTripsThroughFileAndEasySave()
    {
        string type = typeof(Note).AssemblyQualifiedName;
        // Before any save there is nothing to load, so the result is null.
        Assert.Null(XMLIO.loadXML("notes.xml", type));

        XMLIO.saveXML(new Note { text = "a long first note", count = 1 }, type, "notes.xml");
        // The second, shorter note must fully replace the file; a leftover tail of the longer
        // first note would break the XML.
        XMLIO.saveXML(new Note { text = "b", count = 2 }, type, "notes.xml");
        var loaded = (Note)XMLIO.loadXML("notes.xml", type);
        Assert.Equal(("b", 2), (loaded.text, loaded.count));

        File.WriteAllText(Path.Combine(dataPath, "empty.xml"), "");
        // An empty file gives null instead of throwing.
        Assert.Null(XMLIO.loadXML("empty.xml", type));

        // The ES2 variant takes a password and also gives null for a missing file.
        Assert.Null(XMLIO.ES2EncryptloadXML("notes.es2", type, "pw"));
        XMLIO.ES2EncryptSaveXML(new Note { text = "secret", count = 3 }, "notes.es2", type, "pw");
        var es2 = (Note)XMLIO.ES2EncryptloadXML("notes.es2", type, "pw");
        Assert.Equal(("secret", 3), (es2.text, es2.count));
    }

    [Fact]
    public void MultiKeyIndexerAddsButContainsKeyDoesNot()
    {
        // The outer key is an int, the inner key a string, and the value an int.
        var d = new MultiKeyDictionary<int, string, int>();
        Assert.False(d.ContainsKey(1, "a"));
        Assert.Empty(d);

        // Reading d[1] creates an empty inner dictionary, so key 1 then exists and the count
        // becomes one, whereas ContainsKey adds nothing.
        Assert.Empty(d[1]);
        Assert.True(d.ContainsKey(1));
        d[1]["a"] = 5;
        Assert.True(d.ContainsKey(1, "a"));
        Assert.False(d.ContainsKey(1, "b"));
        Assert.False(d.ContainsKey(2, "a"));
        Assert.Single(d);
        Assert.Equal(5, d[1]["a"]);
    }
}
