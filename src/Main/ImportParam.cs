/*
 * Holds the options for an import, with a constructor that sets the defaults: merge contacts, link
 * both ways, reject duplicate contacts and companies, share categories, allow all edits and turn
 * on the item panels.
 */
using System;
using PELDEBEX.Extension.Outlook.Import;
using PELDEBEX.ServerCluster.Entity;

namespace PELDEBEX.Client.Import.Main
{
  public class ImportParam
  {
    public ContactImportOption ImportOption;
    public ContactLinkOption LinkOption;
    public bool AllowDuplicateContact;
    public bool AllowDuplicateCompany;
    public bool ShareCategories;

    public bool AllowEditStatus;
    public bool AllowEditPercentComplete;
    public bool AllowEditAll;

    public ItemPanel AllowItemPanels;

    public bool IsGM;

    public ImportParam()
    {
      this.IsGM = true;

      ImportOption = ContactImportOption.Merge;
      LinkOption = ContactLinkOption.Both;
      AllowDuplicateContact = false;
      AllowDuplicateCompany = false;
      ShareCategories = true;

      AllowEditStatus = true;
      AllowEditPercentComplete = true;
      AllowEditAll = true;

      // Combines every ItemPanel value except None into the mask, so each panel is allowed unless
      // a caller clears its flag.
      foreach (ItemPanel f in Enum.GetValues(typeof(ItemPanel)))
      {
        if (f != ItemPanel.None)
        {
          AllowItemPanels |= f;
        }
      }
    }
  }
}
