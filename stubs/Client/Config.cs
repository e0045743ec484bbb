// Stand-in for the client's configuration classes (PELDEBEX.Client.Config, absent): entity names from the
// language file, field-identifier constants and the company settings.
using System;
using PELDEBEX.Client.Language;

namespace PELDEBEX.Client.Config
{
    public static class EntityName
    {
        public static string Category => LanguageService.GetString("ENTITY_CATEGORY");
        public static string CategoryPlural => LanguageService.GetString("ENTITY_CATEGORY_PLURAL");
        public static string Company => LanguageService.GetString("ENTITY_COMPANY");
        public static string CompanyPlural => LanguageService.GetString("ENTITY_COMPANY_PLURAL");
        public static string Contact => LanguageService.GetString("ENTITY_CONTACT");
        public static string ContactPlural => LanguageService.GetString("ENTITY_CONTACT_PLURAL");
        public static string Project => LanguageService.GetString("ENTITY_PROJECT");
        public static string ProjectPlural => LanguageService.GetString("ENTITY_PROJECT_PLURAL");
    }

    public static class ItemName
    {
        public static string Task => LanguageService.GetString("ITEM_TASK");
        public static string TaskPlural => LanguageService.GetString("ITEM_TASK_PLURAL");
    }

    // Column keys of the Outlook field list and the prefixes of their language keys.
    public static class FieldIdentifier
    {
        public const string CustomFieldPrefix = "CF_";
        public const string SyncFilterPrefix = "SYNCFILTER_";
        public const string CategoryValue = "Categories";
        public const string CompanyValue = "CompanyName";
        public const string ContactValue = "FullName";
        public const string ProjectValue = "Project";
    }

    public class CompanySettingConfig
    {
        private static readonly CompanySettingConfig s_instance = new CompanySettingConfig();

        public static CompanySettingConfig InstanceOf()
        {
            return s_instance;
        }

        // The category new companies are put in; Guid.Empty for none.
        public Guid DefaultCategoryId { get; set; }
    }
}
