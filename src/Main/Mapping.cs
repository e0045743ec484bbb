/*
 * Saves and restores how contact properties map to Outlook columns by turning each Property tree
 * into Mapping records and writing them as XML. Save builds one Mapping per property that carries
 * a column or a fixed value, either itself or through its inner properties. Load reads the list
 * back and copies the columns and values onto the Property array passed in, matching by full name.
 * Mapping also gives value equality over its fields and its nested mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;

using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Client.Import.Main
{
  /// <summary>
  /// Used to define what to do with Outlook Columns
  /// </summary>
  public class Mapping : IEquatable<Mapping>
  {
    public string MappedProperty;
    public string ColumnName;
    public string MappedValue;
    /// <summary>
    /// Public field so that XmlSerializer writes and reads the nested mappings; Load reads it
    /// directly rather than through InnerMappings.
    /// </summary>
    public List<Mapping> m_innerMappings;

    public Mapping()
    {
      MappedProperty = string.Empty;
      ColumnName = string.Empty;
      MappedValue = string.Empty;
      m_innerMappings = new List<Mapping>();
    }

    /// <summary>
    /// Copies the property's name, column and value and recurses into inner properties, so the
    /// result mirrors the whole property tree.
    /// </summary>
    public Mapping(Property property)
    {
      MappedProperty = string.Empty;
      ColumnName = string.Empty;
      MappedValue = string.Empty;
      m_innerMappings = new List<Mapping>();

      MappedProperty = property.FullName;
      ColumnName = property.MappedColumn;
      MappedValue = property.MappedValue;

      if (property.HasInnerProperties)
      {
        foreach (Property p in property.InnerProperties)
        {
          m_innerMappings.Add(new Mapping(p));
        }
      }
    }

    /// <summary>
    /// Returns a new array on each call, so changing it leaves the underlying list unchanged; a
    /// null list is replaced by an empty one first.
    /// </summary>
    public Mapping[] InnerMappings
    {
      get
      {
        if (m_innerMappings == null)
        {
          m_innerMappings = new List<Mapping>();
        }
        return m_innerMappings.ToArray();
      }
    }

    public bool Equals(Mapping other)
    {
      if (ReferenceEquals(other, this))
        return true;

      if (other is null)
        return false;

      // SequenceEqual calls Equals on each pair of inner mappings, so the comparison runs down the
      // whole tree in order.
      return MappedProperty.Equals(other.MappedProperty) &&
              this.ColumnName == other.ColumnName &&
              this.MappedValue == other.MappedValue &&
              this.InnerMappings.SequenceEqual(other.InnerMappings);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(obj, this))
        return true;

      if (obj is null)
        return false;

      if (obj.GetType() != GetType())
        return false;

      Mapping other = (Mapping)obj;

      return Equals(other);
    }

    public override string ToString()
    {
      if (MappedProperty == null)
      {
        return string.Empty;
      }

      return string.Format("Contact field: {0} to Outlook field: {1}", MappedProperty.ToString(), ColumnName);
    }

    /// <summary>
    /// Hashes the same three strings that Equals compares, so equal mappings hash alike; mappings
    /// that differ only in inner mappings share a hash, which is allowed.
    /// </summary>
    public override int GetHashCode()
    {
      return string.Format("Contact field: {0} to Outlook field: {1} = {2}", MappedProperty.ToString(), ColumnName, MappedValue).GetHashCode();
    }
  }

  public static class MappingHelper
  {
    private static readonly Microsoft.Extensions.Logging.ILogger logger = PELDEBEX.Utils.Common.AppLogger.CreateLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

    public static void Save(string name, Property[] properties)
    {
      try
      {
        if (string.IsNullOrEmpty(name) || properties == null || properties.Length == 0)
        {
          return;
        }

        List<Mapping> saveList = new List<Mapping>();

        foreach (Property p in properties)
        {
          if (!string.IsNullOrEmpty(p.MappedColumn))
          {
            saveList.Add(new Mapping(p));
          }
          else if (p.HasInnerProperties)
          {
            // A property with no column of its own is kept only if some inner property has a
            // column or a non-blank fixed value; for example, a property whose only mapped piece
            // is one inner column is still saved.
            bool ok = false;
            foreach (Property pi in p.InnerProperties)
            {
              if (!string.IsNullOrEmpty(pi.MappedColumn))
              {
                ok = true;
                break;
              }
              else if (!string.IsNullOrWhiteSpace(pi.MappedValue))
              {
                ok = true;
                break;
              }
            }
            if (ok)
            {
              saveList.Add(new Mapping(p));
            }
          }
        }

        XmlSerializer serializer = new XmlSerializer(typeof(List<Mapping>));
        // Overwrites any existing file; errors here or during serializing are logged and
        // swallowed, so callers get no sign of failure.
        TextWriter writer = new StreamWriter(name, false);
        serializer.Serialize(writer, saveList);
        writer.Close();
      }
      catch (Exception e)
      {
        logger.LogError(e, "Save");
      }
    }

    /// <summary>
    /// Returns null when the file is missing, holds no list or cannot be read; otherwise it returns
    /// the same array it was given, changed in place.
    /// </summary>
    public static Property[] Load(string name, Property[] properties)
    {
      if (!File.Exists(name))
      {
        return null;
      }

      try
      {
        XmlSerializer serializer = new XmlSerializer(typeof(List<Mapping>));
        using TextReader reader = new StreamReader(name);
        List<Mapping> loadList = (List<Mapping>)serializer.Deserialize(reader);
        reader.Close();
        if (loadList == null)
        {
          return null;
        }

        foreach (Mapping m in loadList)
        {
          foreach (Property p in properties)
          {
            if (m.MappedProperty == p.FullName)
            {
              // Only non-empty saved values overwrite, so a saved mapping with a blank column
              // keeps whatever column the property already had.
              if (!string.IsNullOrEmpty(m.ColumnName))
              {
                p.MappedColumn = m.ColumnName;
              }
              if (!string.IsNullOrWhiteSpace(m.MappedValue))
              {
                p.MappedValue = m.MappedValue;
              }

              // Stops at the first property with a matching name; later properties with the same
              // full name are left unchanged.
              if (m.m_innerMappings == null || !p.HasInnerProperties)
              {
                break;
              }

              // inner mappings
              foreach (Mapping mi in m.m_innerMappings)
              {
                foreach (Property pi in p.InnerProperties)
                {
                  if (mi.MappedProperty == pi.FullName)
                  {
                    if (!string.IsNullOrEmpty(mi.ColumnName))
                    {
                      pi.MappedColumn = mi.ColumnName;
                    }
                    if (!string.IsNullOrWhiteSpace(mi.MappedValue))
                    {
                      pi.MappedValue = mi.MappedValue;
                    }
                  }
                }
              }

              break;
            }
          }
        }
      }
      catch (Exception e)
      {
        logger.LogError(e, "Load");
        return null;
      }

      return properties;
    }
  }
}
