/*
 * Reads the OutlookConfiguration section of the application configuration into two lookup tables,
 * one of contact fields and one of task fields, each keyed by the entry's id. The runtime calls
 * the handler's Create for the section, which builds the object and fills it from the section's
 * XML. The static Instance holds the result, or null when the section is missing or is not of this
 * type.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace PELDEBEX.Client.Import.Main
{
  public class OutlookConfiguration
  {
    public static OutlookConfiguration Instance = ConfigurationManager.GetSection("OutlookConfiguration") as OutlookConfiguration;

    private Dictionary<string, string> contactFields;
    private Dictionary<string, string> taskFields;

    public OutlookConfiguration()
    {
      this.contactFields = new Dictionary<string, string>();
      this.taskFields = new Dictionary<string, string>();
    }

    public Dictionary<string, string> ContactFields
    {
      get { return contactFields; }
    }

    public Dictionary<string, string> TaskFields
    {
      get { return taskFields; }
    }

    public virtual void LoadValuesFromConfigurationXml(XmlNode node)
    {
      XmlAttributeCollection attr = node.Attributes;

      contactFields = new Dictionary<string, string>();

      foreach (XmlNode child in node.ChildNodes)
      {
        // Only children named Contact are read; both ContactField and TaskField entries are taken
        // from inside them.
        if (child.Name == "Contact")
        {
          loadContactTask(child);
        }
      }
    }

    private void loadContactTask(XmlNode node)
    {
      foreach (XmlNode child in node.ChildNodes)
      {
        switch (child.Name)
        {
          case "ContactField":
            // Dictionary.Add throws on a repeated id, so each id must appear only once per list.
            contactFields.Add(child.Attributes["id"].Value, child.Attributes["value"].Value);
            break;
          case "TaskField":
            taskFields.Add(child.Attributes["id"].Value, child.Attributes["value"].Value);
            break;
          default:
            break;
        }
      }
    }
  }

  public class OutlookConfigurationHandler : IConfigurationSectionHandler
  {
    public virtual object Create(object parent, object context, XmlNode node)
    {
      OutlookConfiguration c = new OutlookConfiguration();
      c.LoadValuesFromConfigurationXml(node);
      return c;
    }
  }
}
