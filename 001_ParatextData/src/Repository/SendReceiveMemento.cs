/*
 * Holds send/receive state kept between application runs. This covers the chosen source location,
 * per-source project check states, the last known repository tip ids, projects flagged as needing
 * send/receive, inactive projects and last send/receive times. Tip ids and needing-send/receive
 * flags use keys built from the source id, project name and send/receive id, so the same project
 * is tracked separately for each source. UpdateMementoTipId is the main write path after a
 * send/receive: it records the date and then either stores or removes the tip id, which
 * SendReceiveMementoUtils later compares with the server's tip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PtxUtils;
using Paratext.Data.Repository;

namespace Paratext.Data.Repository
{
    /// <summary>Save things about the last send/receive between app restarts</summary>
    public class SendReceiveMemento
    {
        /// <summary>
        /// A relative folder path, joined with the platform's directory separator.
        /// </summary>
        public static readonly string AndroidFallbackFolder = Path.Combine(
            "Android",
            "data",
            "org.paratext.ptlite",
            "files"
            );    

        public SRSourceTypes SourceType;
        public string Drive;
        public string Folder;
        public const string SharedParatextProjects = "Shared Paratext 8 Projects";
        public SerializableDictionary<HexId, bool> InternetProjects = new SerializableDictionary<HexId, bool>();
        public SerializableDictionary<HexId, bool> DriveProjects = new SerializableDictionary<HexId, bool>();
        public SerializableDictionary<HexId, bool> FolderProjects = new SerializableDictionary<HexId, bool>();
        public SerializableDictionary<HexId, bool> ChorusHubProjects = new SerializableDictionary<HexId, bool>();

        /// <summary>
        /// Keyed by MakeLastTipIdKey. An empty value is never stored, because UpdateLastTipId
        /// removes the key instead.
        /// </summary>
        public SerializableDictionary<string, string> LastTipId = new SerializableDictionary<string, string>();
        /// <summary>
        /// One-time flag: once it is set, the clearing of LastTipId is not repeated.
        /// </summary>
        public bool HasCleanedLastTipIdFixFb32278AndFb32358;
        
        /// <summary>
        /// Holds keys from MakeLastTipIdKey, not plain project names.
        /// </summary>
        public HashSet<string> LocalProjectsNeedingSendReceive = new HashSet<string>();
        /// <summary>
        /// Each entry is the project name followed directly by the send/receive id, with no
        /// separator.
        /// </summary>
        public HashSet<string> InactiveProjects = new HashSet<string>();
        /// <summary>
        /// Keyed by source id and project id only, without the project name, unlike LastTipId.
        /// </summary>
        public SerializableDictionary<string, DateTime> LastSendReceive = new SerializableDictionary<string, DateTime>();

        public SendReceiveMemento()
        { }

        // Clears the stored tip ids once, the first time this is called.
        public void FixMementoLastTipIdsIfNeeded_Fb32278AndFb32358()
        {
            if (!HasCleanedLastTipIdFixFb32278AndFb32358)
            {
                ResetLastTipIdForAllSourcesAllProjectsAllUsers();
                HasCleanedLastTipIdFixFb32278AndFb32358 = true;
            }
        }

        // Clears all stored tip ids for every source and project.
        public void ResetLastTipIdForAllSourcesAllProjectsAllUsers()
        {
            this.LastTipId.Clear();
        }

        // Builds the key for the memento dictionaries from the source, project name and send/receive id.
        public static string MakeLastTipIdKey(SharedRepositorySource source, string projName, HexId sendReceiveId)
        {
            // For a source with Id S, project ABC and send/receive id X, this gives "S/ABC/X".
            return string.Format("{0}/{1}/{2}", source.Id, projName, sendReceiveId);
        }

        // Records the last send/receive date and the tip id of the project for this source.
        public void UpdateMementoTipId(SharedRepositorySource repoSource, SharedProject project)
        {
            UpdateLastSendReceiveDate(repoSource, project.SendReceiveId);
            if (repoSource.SupportsTipIds && project.Repository != null)
            {
                // If ScrText loaded then it's a more "current" view, otherwise use the tip id
                // of the shared project's repository.
                string tipId = null;
                // A project already loaded locally supplies the tip of its own directory. When no
                // such project is found, or its tip id is null, the shared repository's tip id is
                // used.
                ScrText scrText = ScrTextCollection.FindById(project.SendReceiveId, null, false, false, true);

                if (scrText != null)
                    tipId = Hg.Default.GetTipId(scrText.Directory);

                UpdateLastTipId(repoSource, project.ScrTextName, project.SendReceiveId, tipId ?? project.Repository.TipId);
            }
            else
            {
                // For sources without tip ids, or projects with no repository, any stored tip id
                // is dropped.
                RemoveLastTipId(repoSource, project.ScrTextName, project.SendReceiveId);
            }
        }

        public string GetLastTipId(SharedRepositorySource source, string projName, HexId sendReceiveId)
        {
            string key = MakeLastTipIdKey(source, projName, sendReceiveId);
            // A project with no stored tip gives string.Empty. IsProjectModifiedByAnyone then sees
            // a difference from any non-empty server tip.
            if (!LastTipId.ContainsKey(key)) return string.Empty;
            return LastTipId[key];
        }

        public void RemoveLastTipId(SharedRepositorySource source, string projName, HexId sendReceiveId)
        {
            UpdateLastTipId(source, projName, sendReceiveId, "");
        }

        // Stores the tip id, or removes it when the new value is empty.
        public void UpdateLastTipId(SharedRepositorySource source, string projName, HexId sendReceiveId, string newTipIdValue)
        {
            string key = MakeLastTipIdKey(source, projName, sendReceiveId);
            // Null or empty means remove, so a cleared entry and a never-stored entry look the
            // same to GetLastTipId.
            if (string.IsNullOrEmpty(newTipIdValue))
            {
                if (LastTipId.ContainsKey(key))
                    LastTipId.Remove(key);
                return;
            }
            LastTipId[key] = newTipIdValue;
        }

        public bool IsLocalProjectNeedingSendReceive(SharedRepositorySource source, string projName, HexId sendReceiveId)
        {
            string key = MakeLastTipIdKey(source, projName, sendReceiveId);
            return LocalProjectsNeedingSendReceive.Contains(key);
        }

        public void UpdateLocalProjectNeedingSendReceive(SharedRepositorySource source, string projName, HexId sendReceiveId)
        {
            string key = MakeLastTipIdKey(source, projName, sendReceiveId);
            LocalProjectsNeedingSendReceive.Add(key);
        }

        public void RemoveLocalProjectNeedingSendReceive(SharedRepositorySource source, string projName, HexId sendReceiveId)
        {
            string key = MakeLastTipIdKey(source, projName, sendReceiveId);
            LocalProjectsNeedingSendReceive.Remove(key);
        }

        public void ResetLocalProjectsNeedingSendReceive()
        {
            LocalProjectsNeedingSendReceive.Clear();
        }

        public void UpdateLastSendReceiveDate(SharedRepositorySource source, HexId projId)
        {
            // Stores local time from DateTime.Now, overwriting any earlier value for the same
            // source and project.
            LastSendReceive[source.Id + "/" + projId] = DateTime.Now;
        }

        public DateTime GetLastSendReceiveDate(SharedRepositorySource source, HexId projId)
        {
            var key = source.Id + "/" + projId;
            // DateTime.MinValue is returned to mean no send/receive has been recorded.
            if (!LastSendReceive.ContainsKey(key))
                return DateTime.MinValue;
            return LastSendReceive[key];
        }

        public bool IsProjectActive(string projectName, HexId projectId)
        {
            // Projects count as active unless they are listed. The key is the name followed by the
            // id, with no separator.
            return !InactiveProjects.Contains(projectName + projectId);
        }

        public void SaveProjectActiveState(SharedProject project)
        {
            // Activating removes the entry. Deactivating adds it only when there is no repository
            // or the repository type is not Paratext7.
            if (project.IsActive)
                InactiveProjects.Remove(project.ScrTextName + project.SendReceiveId);
            else if (project.Repository == null || project.Repository.Type != RepositoryType.Paratext7)
                InactiveProjects.Add(project.ScrTextName + project.SendReceiveId);
            // Always keep the checked disposition for a PT7 repository.
        }

        /// <summary>
        /// Returns the stored dictionary itself, so changes made by callers persist in the memento.
        /// Any other source type throws ArgumentException.
        /// </summary>
        public SerializableDictionary<HexId, bool> GetProjectDictionary(SRSourceTypes sourceType)
        {
            switch (sourceType)
            {
                case SRSourceTypes.Internet:
                    return this.InternetProjects;
                case SRSourceTypes.Drive:
                    return this.DriveProjects;
                case SRSourceTypes.Folder:
                    return this.FolderProjects;
                case SRSourceTypes.ChorusHub:
                    return this.ChorusHubProjects;
                default:
                    throw new ArgumentException();
            }
        }
    }
}
