using System;
using System.IO;
using System.Xml;

namespace MELVILIA.Config
{
  //MELVILIA: http://msdn.microsoft.com/en-us/library/system.xml.xmlreadersettings.xmlresolver(v=VS.100).aspx
  //MELVILIA: http://stackoverflow.com/questions/9856228/explain-how-to-use-xmlresolver-xmltextreader
  /// <summary>
  /// Вспомогательные методы для разбора Xml
  /// </summary>
  public static class XmlUtils
  {

    #region Загрузка документа с учётом "подводных камней" при работе с Xml

    /// <summary>
    /// Получить начальную инициализацию ридера
    /// </summary>
    /// <returns></returns>
    private static XmlReaderSettings GetReaderSettings()
    {
      // Defaults are used, with the same external-reference restrictions applied.
      return GetReaderSettings(null);
    }

    /// <summary>
    /// Получить начальную инициализацию ридера
    /// </summary>
    /// <param name="settings"></param>
    /// <returns></returns>
    private static XmlReaderSettings GetReaderSettings(XmlReaderSettings settings)
    {
      // The caller's settings are cloned, so the object passed in is never modified.
      XmlReaderSettings set;
      if (settings == null)
        set = new XmlReaderSettings();
      else
        set = settings.Clone();

      // The DTD is skipped instead of rejected. Any external reference is sent to a resolver that
      // always throws.
      set.DtdProcessing = DtdProcessing.Ignore;
      set.XmlResolver = _XmlExternalResolver;

      return set;
    }

    /// <summary>
    /// Create XmlTextReader and exclude external references
    /// </summary>
    /// <param name="stream"></param>
    /// <returns></returns>
    public static XmlTextReader CreateXmlTextReader(Stream stream)
    {
      // This is the XmlTextReader path. It gets the same restrictions, and Normalization is false,
      // so line endings and attribute whitespace are not normalized.
      return new XmlTextReader(stream)
      {
        DtdProcessing = DtdProcessing.Ignore,
        XmlResolver = _XmlExternalResolver,
        Normalization = false
      };
    }

    /// <summary>
    /// Создание читалки
    /// </summary>
    /// <param name="stream">стрим</param>
    /// <returns></returns>
    public static XmlReader CreateReader(Stream stream)
    {
      return CreateReader(stream, GetReaderSettings());
    }

    /// <summary>
    /// Создание читалки
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="settings"></param>
    /// <returns></returns>
    public static XmlReader CreateReader(Stream stream, XmlReaderSettings settings)
    {
      return XmlReader.Create(stream, GetReaderSettings(settings));
    }

    /// <summary>
    /// Создание читалки
    /// </summary>
    /// <param name="reader">стрим</param>
    /// <returns></returns>
    public static XmlReader CreateReader(TextReader reader)
    {
      return CreateReader(reader, GetReaderSettings());
    }

    /// <summary>
    /// Создание читалки
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="settings"></param>
    /// <returns></returns>
    public static XmlReader CreateReader(TextReader reader, XmlReaderSettings settings)
    {
      return XmlReader.Create(reader, GetReaderSettings(settings));
    }

    /// <summary>
    /// Загрузка данных в документ
    /// </summary>
    /// <param name="xml"></param>
    /// <returns></returns>
    public static XmlDocument Load(byte[] xml)
    {
      return Load(new XmlDocument(), xml);
    }

    /// <summary>
    /// Загрузка данных в документ
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="xml"></param>
    /// <returns></returns>
    public static XmlDocument Load(XmlDocument doc, byte[] xml)
    {
      // The MemoryStream and the reader are both disposed once the document has been built.
      using (var stream = new MemoryStream(xml))
        using (var reader = CreateReader(stream))
          Load(doc, reader);

      return doc;
    }

    /// <summary>
    /// Загрузка данных в документ
    /// </summary>
    /// <param name="inStream"></param>
    /// <returns></returns>
    public static XmlDocument Load(Stream inStream)
    {
      return Load(new XmlDocument(), inStream);
    }

    /// <summary>
    /// Загрузка данных в документ
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="inStream"></param>
    /// <returns></returns>
    public static XmlDocument Load(XmlDocument doc, Stream inStream)
    {
      // The reader is disposed, and a reader created by XmlReader.Create from settings whose
      // CloseInput is not set leaves inStream open for the caller.
      using (var reader = CreateReader(inStream))
        Load(doc, reader);

      return doc;
    }

    /// <summary>
    /// Загрузка данных в документ
    /// </summary>
    /// <param name="reader"></param>
    /// <returns></returns>
    public static XmlDocument Load(XmlReader reader)
    {
      return Load(new XmlDocument(), reader);
    }

    /// <summary>
    /// Загрузка данных в документ
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="reader"></param>
    /// <returns></returns>
    public static XmlDocument Load(XmlDocument doc, XmlReader reader)
    {
      // Every Load overload ends here. Only the reader's settings decide how external references
      // are handled.
      doc.Load(reader);

      return doc;
    }

    /// <summary>
    /// Загрузка данных в документ
    /// </summary>
    /// <param name="txtReader"></param>
    /// <returns></returns>
    public static XmlDocument Load(TextReader txtReader)
    {
      return Load(new XmlDocument(), txtReader);
    }

    /// <summary>
    /// Загрузка данных в документ
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="txtReader"></param>
    /// <returns>загруженный документ</returns>
    public static XmlDocument Load(XmlDocument doc, TextReader txtReader)
    {
      using (var reader = CreateReader(txtReader))
        Load(doc, reader);

      return doc;
    }

    /// <summary>
    /// Загрузка данных в документ
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static XmlDocument Load(string filename)
    {
      return Load(new XmlDocument(), filename);
    }

    /// <summary>
    /// Загрузка данных в документ
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static XmlDocument Load(XmlDocument doc, string filename)
    {
      // The file is opened read-only and is closed once loading ends, even when loading fails.
      using (var inputStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
        Load(doc, inputStream);

      return doc;
    }

    /// <summary>
    /// Загрузка данных в документ
    /// </summary>
    /// <param name="xml"></param>
    /// <returns></returns>
    public static XmlDocument LoadXml(string xml)
    {
      return LoadXml(new XmlDocument(), xml);
    }

    /// <summary>
    /// Загрузка данных в документ
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="xml"></param>
    /// <returns></returns>
    public static XmlDocument LoadXml(XmlDocument doc, string xml)
    {
      // Read through the restricted reader, as every Load overload is.
      using (var txtReader = new StringReader(xml))
        Load(doc, txtReader);

      return doc;
    }

    /// <summary>
    /// Обработчик внешних ссылок
    /// </summary>
    private static XmlExternalResolver _XmlExternalResolver = new XmlExternalResolver();

    /// <summary>
    /// Класс-заглушка для резолвинга внешних ссылок в документе
    /// </summary>
    private class XmlExternalResolver : XmlResolver
    {
      public override System.Net.ICredentials Credentials
      {
        // Credentials are accepted and discarded, because nothing is ever fetched.
        set{ }
      }

      public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
      {
        throw new Exception("External references not allowed");
      }

      public override Uri ResolveUri(Uri baseUri, string relativeUri)
      {
        throw new Exception("External references not allowed");
      }
    }
    #endregion

  }
}
