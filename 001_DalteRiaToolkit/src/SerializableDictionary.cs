using System.Xml.Serialization;
using System.Xml;
using System.Collections.Generic;
using System;
using System.Windows.Forms;

namespace DalteRia.Toolkit
{
  [XmlRoot("dictionary")]
  public class SerializableDictionary<TKey, TValue>
      : Dictionary<TKey, TValue>, IXmlSerializable
  {
    public System.Xml.Schema.XmlSchema GetSchema()
    {
      return (null);
    }
    protected static System.Type[] ExtraTypes = new System.Type[]{};
    private static readonly Dictionary<Type, XmlSerializer> SerializerCache = new Dictionary<Type, XmlSerializer>();
    private static System.Type[] CachedExtraTypes;
    protected static XmlSerializer CreateSerializer(Type type)
    {
      lock (SerializerCache)
      {
        if (CachedExtraTypes != ExtraTypes)
        {
          SerializerCache.Clear();
          CachedExtraTypes = ExtraTypes;
        }
        XmlSerializer serializer;
        if (!SerializerCache.TryGetValue(type, out serializer))
        {
          serializer = new XmlSerializer(type, ExtraTypes);
          SerializerCache[type] = serializer;
        }
        return serializer;
      }
    }
    /// <summary>
    /// Called after each item has been read back from its serialized form and added.
    /// </summary>
    /// <param name="key">The key read back</param>
    /// <param name="value">The value read back</param>
    protected virtual void OnDeserialized(TKey key, TValue value)
    {
    }
    public void ReadXml(XmlReader reader)
    {
      // An empty <dictionary/> element has no children or end tag, so after Read there is nothing
      // more to consume.
      bool bWasEmpty = reader.IsEmptyElement;
      XmlSerializer serializer;
      string strType;
      TKey key;
      TValue value;
      reader.Read();
      if (bWasEmpty)
      {
        return;
      }

      // Each entry is an item holding key, type and value elements, in the order WriteXml writes
      // them.
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        reader.ReadStartElement("item");
        reader.ReadStartElement("key");
        XmlSerializer keyserializer = new XmlSerializer(typeof(TKey));
        key = (TKey)(keyserializer.Deserialize(reader));
        reader.ReadEndElement();
        reader.ReadStartElement("type");
        strType = reader.ReadString();
        reader.ReadEndElement();
        reader.ReadStartElement("value");
        // The value's own runtime type is recorded in the type element so values of different
        // derived types round-trip; it must resolve through GetType.
        serializer = CreateSerializer(GetType(strType));
        value = (TValue)(serializer.Deserialize(reader));
        reader.ReadEndElement();
        base.Add(key, value);
        reader.ReadEndElement();
        reader.MoveToContent();
        OnDeserialized(key, value);
      }
      reader.ReadEndElement();
    }
    /// <summary>A function to return a Type based on its full name. Overridable in a derived class
    /// because this implementation uses <c>Type.GetType(string)</c> which requires
    /// the type to be defined in the current Assembly. If the type is defined
    /// else where, then this function should be overridden to return the correct type</summary>
    /// <param name="strTypeFullname">The full name of the Type</param>
    protected virtual Type GetType(string strTypeFullname)
    {
      return Type.GetType(strTypeFullname);
    }
    /// <summary>A function to determine if a Type can be serialized. Overridable in a derived class.
    /// Useful in a derived class to filter out non-serializable types from the write.</summary>
    /// <param name="type">The Type to check</param>
    protected virtual bool CanSerializeType(Type type)
    {
      // Returning false writes only value types and [Serializable] types.
      return false;
    }
    public void WriteXml(XmlWriter writer)
    {
      XmlSerializer serializer, keyserializer;
      TValue value;
      Type typeValue;
      foreach (TKey key in this.Keys)
      {
        try
        {
          value = this[key];
          typeValue = (value == null ? null : value.GetType());
          // Null values and types that cannot be serialized are silently skipped, so they are lost
          // on reload.
          if (value != null && (typeValue.IsValueType || typeValue.IsSerializable || CanSerializeType(typeValue)))
          {
            keyserializer = new XmlSerializer(typeof(TKey));
            serializer = CreateSerializer(typeValue);
            writer.WriteStartElement("item");
            writer.WriteStartElement("key");
            keyserializer.Serialize(writer, key);
            writer.WriteEndElement();
            writer.WriteStartElement("type");
            writer.WriteValue(typeValue.FullName);
            writer.WriteEndElement();
            writer.WriteStartElement("value");
            serializer.Serialize(writer, value);
            writer.WriteEndElement();
            writer.WriteEndElement();
          }
        }
        catch (Exception ex)
        {
          // A failing entry shows a message box and the exception is passed on, so the write
          // stops rather than producing incomplete output.
          MessageBox.Show((ex.InnerException != null ? ex.InnerException.Message : ex.Message));
          throw;
        }
      }
    }
  }
}
