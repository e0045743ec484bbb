// Stand-in for the Outlook agent's client services (PELDEBEX.Client.Outlook.Manager; the agent is absent): the
// agent address is the path of a mailbox JSON file (appSettings key "OutlookAgentAddress", relative paths from the
// application folder), and the profile, contact and task services read that file on every call.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PELDEBEX.Client.Outlook.Model;

namespace PELDEBEX.Client.Outlook.Manager
{
    public interface IOutlookAgentAddressService
    {
        string GetOutlookAgentUrlAddress();
    }

    public interface IOutlookProfileService
    {
        Task<OutlookProfiles> LoadAllOutlookProfiles(string url);

        Task<IEnumerable<OutlookFolder>> LoadAllFolders(string url, string profile);
    }

    public interface IOutlookContactService
    {
        Task<IEnumerable<OutlookEntryHeader>> LoadAll(string url, string profile, string storeId, string folderId, DateTime modifiedSince);

        Task<OutlookContact> Get(string url, string profile, string storeId, string entryId);
    }

    public interface IOutlookTaskService
    {
        Task<IEnumerable<OutlookEntryHeader>> LoadAll(string url, string profile, string storeId, string folderId, DateTime modifiedSince);

        Task<OutlookTask> Get(string url, string profile, string storeId, string entryId);
    }

    public class OutlookAgentAddressService : IOutlookAgentAddressService
    {
        public const string SettingKey = "OutlookAgentAddress";

        public string GetOutlookAgentUrlAddress()
        {
            var address = ConfigurationManager.AppSettings[SettingKey];
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }

            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, address);
        }
    }

    public class OutlookProfileService : IOutlookProfileService
    {
        public Task<OutlookProfiles> LoadAllOutlookProfiles(string url)
        {
            return Task.Run(() => new OutlookProfiles { DefaultProfile = OutlookMailbox.Load(url).Profile });
        }

        public Task<IEnumerable<OutlookFolder>> LoadAllFolders(string url, string profile)
        {
            return Task.Run(() =>
            {
                var mailbox = OutlookMailbox.Load(url, profile);
                var folders = new List<OutlookFolder>();
                AddFolders(folders, mailbox.StoreId, mailbox.Folders, "");
                return (IEnumerable<OutlookFolder>)folders;
            });
        }

        private static void AddFolders(List<OutlookFolder> list, string storeId, List<OutlookMailboxFolder> folders, string parentId)
        {
            foreach (var folder in folders)
            {
                list.Add(new OutlookFolder
                {
                    Id = new OutlookFolderId { StoreId = storeId, FolderId = folder.Id },
                    ParentId = new OutlookFolderId { StoreId = storeId, FolderId = parentId },
                    Name = folder.Name,
                    OutlookType = folder.Type
                });
                AddFolders(list, storeId, folder.Folders, folder.Id);
            }
        }
    }

    public abstract class OutlookEntryService<T> where T : OutlookEntry
    {
        private readonly Func<OutlookMailboxFolder, List<T>> _entriesOf;

        internal OutlookEntryService(Func<OutlookMailboxFolder, List<T>> entriesOf)
        {
            _entriesOf = entriesOf;
        }

        public Task<IEnumerable<OutlookEntryHeader>> LoadAll(string url, string profile, string storeId, string folderId, DateTime modifiedSince)
        {
            return Task.Run(() =>
            {
                var mailbox = OutlookMailbox.Load(url, profile);
                var folder = mailbox.StoreId == storeId ? mailbox.AllFolders().FirstOrDefault(f => f.Id == folderId) : null;
                if (folder == null)
                {
                    throw new ArgumentException("The mailbox has no folder " + storeId + "/" + folderId + ".");
                }

                return _entriesOf(folder)
                    .Where(e => (e.LastModificationTime ?? DateTime.MaxValue) >= modifiedSince)
                    .Select(e => new OutlookEntryHeader { Id = new OutlookEntryId { StoreId = storeId, EntryId = e.EntryId } })
                    .ToList()
                    .AsEnumerable();
            });
        }

        public Task<T> Get(string url, string profile, string storeId, string entryId)
        {
            return Task.Run(() =>
            {
                var mailbox = OutlookMailbox.Load(url, profile);
                return mailbox.StoreId != storeId ? null : mailbox.AllFolders().SelectMany(_entriesOf).FirstOrDefault(e => e.EntryId == entryId);
            });
        }
    }

    public class OutlookContactService : OutlookEntryService<OutlookContact>, IOutlookContactService
    {
        public OutlookContactService()
            : base(folder => folder.Contacts)
        {
        }
    }

    public class OutlookTaskService : OutlookEntryService<OutlookTask>, IOutlookTaskService
    {
        public OutlookTaskService()
            : base(folder => folder.Tasks)
        {
        }
    }

    // The mailbox file: one profile with one store of folders; a folder holds sub-folders, contacts and tasks.
    internal class OutlookMailbox
    {
        public string Profile { get; set; }

        public string StoreId { get; set; }

        public int BitVersion { get; set; }

        public List<OutlookMailboxFolder> Folders { get; set; } = new List<OutlookMailboxFolder>();

        public static OutlookMailbox Load(string url, string profile = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new InvalidOperationException("No Outlook agent address is set (appSettings \"" + OutlookAgentAddressService.SettingKey + "\").");
            }

            var mailbox = JsonConvert.DeserializeObject<OutlookMailbox>(File.ReadAllText(url));
            if (profile != null && profile != mailbox.Profile)
            {
                throw new ArgumentException("The Outlook agent has no profile \"" + profile + "\".");
            }

            return mailbox;
        }

        public IEnumerable<OutlookMailboxFolder> AllFolders()
        {
            var pending = new Stack<OutlookMailboxFolder>(Folders);
            while (pending.Count > 0)
            {
                var folder = pending.Pop();
                yield return folder;
                folder.Folders.ForEach(pending.Push);
            }
        }
    }

    internal class OutlookMailboxFolder
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public OutlookType Type { get; set; }

        public List<OutlookMailboxFolder> Folders { get; set; } = new List<OutlookMailboxFolder>();

        public List<OutlookContact> Contacts { get; set; } = new List<OutlookContact>();

        public List<OutlookTask> Tasks { get; set; } = new List<OutlookTask>();
    }
}
