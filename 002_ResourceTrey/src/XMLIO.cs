using System;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using UnityEngine;
/// <summary>
/// Static helpers that turn objects into XML strings and back, and store them under
/// Application.persistentDataPath or through Easy Save 2.
/// </summary>
public class XMLIO
{

    public static string UTF8ByteArrayToString(byte[] characters)
    {

        UTF8Encoding encoding = new UTF8Encoding();
        return encoding.GetString(characters);
    }

    public static Byte[] StringToUTF8ByteArray(string pXmlString)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        return encoding.GetBytes(pXmlString);
    }

    public static string serializeXml(System.Object objData, string typeName)
    {
        // typeName must be a name Type.GetType can resolve; if it does not, type is null and the
        // XmlSerializer constructor throws.
        Type type = Type.GetType(typeName);
        MemoryStream memoryStream = new MemoryStream();
        XmlSerializer xs = new XmlSerializer(type);
        //XmlTextWriter를 이용해서 memoryStream에 객체를 UTF8인코딩 방식으로 xml형태로 만든다(serialize)
        XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
        xs.Serialize(xmlTextWriter, objData);

        //문자열을 만들기 위해 먼저 바이트 형태로 변환
        memoryStream = (MemoryStream)xmlTextWriter.BaseStream;

        // 메모리 스트림의 내용을 바이트 배열로 변환한 뒤 바이트 배열에 있는 문자열 데이터를 
        // UTF8 바이트 배열을 문자열로 변환해 주는 함수를 이용해 문자열로 변환
        return UTF8ByteArrayToString(memoryStream.ToArray());
    }

    public static object deserializeObject(string xmlData, string typeName)
    {

        //형식을 알아낸 뒤, XmlSerializer 객체 생성
        Type type = Type.GetType(typeName);
        XmlSerializer xs = new XmlSerializer(type);

        //문자열을 역직렬화 하기위해 xml문자열을 UTF8바이트 배열로 바꾼 뒤 메모리스트림으로 만든다.
        MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(xmlData));
        XmlReaderSettings settings = new XmlReaderSettings();
        // DTDs are refused and no resolver is set, so the parsed XML cannot pull in external
        // entities or files.
        settings.DtdProcessing = DtdProcessing.Prohibit;
        settings.XmlResolver = null;
        XmlReader reader = XmlReader.Create(memoryStream, settings);
        return xs.Deserialize(reader);
    }

    public static void saveXML(System.Object objData, string typeName, string fileName)
    {

        // 해당 객체를 xml 파일데이터로 직렬화 하여 문자열로 저장
        string xmlData = serializeXml(objData, typeName);
        // Nothing is written when serialization yields an empty string, so an existing file is
        // left as it was.
        if (string.IsNullOrEmpty(xmlData))
        {
            return;
        }

        string dir = Application.persistentDataPath;

        StreamWriter writer;
        FileInfo file = new FileInfo(dir + "/" + fileName);
        if (!file.Exists)
        {
            writer = file.CreateText();
        }
        else
        {
            // The old file is deleted before the new text is written, so only the new XML remains.
            file.Delete();
            writer = file.CreateText();
        }

        writer.Write(xmlData);
        writer.Close();
    }

    /// <summary>
    /// Returns null when the file is missing or empty; otherwise the caller casts the result to the
    /// type named by typeName.
    /// </summary>
    public static object loadXML(string fileName,string typeName)
    {
        string dir = Application.persistentDataPath;
        StreamReader reader;
        if (File.Exists(dir + "/" + fileName))
        {
            reader = File.OpenText(dir + "/" + fileName);
        }
        else
        {
            return null;
        }
        string xmlData = reader.ReadToEnd();
        reader.Close();
        if (string.IsNullOrEmpty(xmlData))
        {
            return null;
        }
        return deserializeObject(xmlData, typeName);
    }

    public static void ES2EncryptSaveXML(System.Object objData, string fileName, string typeName, string password)
    {
        //하나의 xml 파일로서만 활용되므로, 한 번에 소스코드로서 처리한다.
        string xmlData = serializeXml(objData, typeName);

        // Easy Save 2 takes encryption and password as query parameters on the file name; the same
        // password must be passed to ES2EncryptloadXML.
        ES2.Save(xmlData, fileName + "?encrypt=true&password=" + password);
    }

    public static object ES2EncryptloadXML(string fileName, string typeName, string password)
    {
        //하나의 xml 파일로서만 활용되므로, 한 번에 소스코드로서 처리한다.
        if (ES2.Exists(fileName))
        {
            string xmlData = ES2.Load<string>(fileName + "?encrypt=true&password=" + password);
            return deserializeObject(xmlData, typeName);
        }

        return null;
    }
}
