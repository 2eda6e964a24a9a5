namespace Paratext.Data.Repository
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class SendReceiveMementoUtils
    {

        /// <summary>
        /// Populate the Memento dictionary LastTipId from all the local repos for
        /// the Id's of the local projects for this source.
        ///
        /// This method will log HgCommandExceptions if there are invalid/corrupt repositories.
        /// </summary>
        private static void InitializeMementoTipIdsFromLocalRepo(
            SendReceiveMemento memento,
            IList<SharedProject> sharedProjects,
            SharedRepositorySource source)
        {
            // Progress steps once per listed project, including null entries that are skipped, so
            // the bar's total matches the list count.
            if (sharedProjects == null)
                throw new ArgumentNullException("sharedProjects");

            if (memento == null)
                throw new ArgumentNullException("memento");

            if (Hg.Default == null)
            {
                return;
            }

            if (!source.SupportsTipIds)
            {
                return;
            }

            using (new EnableHgPipeMode())
            {

                using (var progress = PtxUtils.Progress.Progress.Mgr.StartTask(0, sharedProjects.Count,
                           NetLoc.Localizer.Str("SendReceiveMementoUtils_1",
                               "Searching local projects for most recent changes")))
                {
                    foreach (SharedProject sharedProj in sharedProjects.Where(x => x != null))
                    {
                        if (progress.Cancelled)
                            break;

                        try
                        {
                            // A project that is not versioned cannot have a local tip, so any
                            // stored one is removed.
                            if (!VersioningManager.IsTextVersioned(sharedProj.SendReceiveId, sharedProj.ScrTextName))
                            {
                                memento.RemoveLastTipId(source, sharedProj.ScrTextName, sharedProj.SendReceiveId);
                                continue;
                            }

                            // Treat projects needing Send/Receive as not cloned and pulled.
                            if (memento.IsLocalProjectNeedingSendReceive(source, sharedProj.ScrTextName,
                                    sharedProj.SendReceiveId))
                                continue;

                            progress.Text =
                                string.Format(
                                    NetLoc.Localizer.Str("SendReceiveMementoUtils_2",
                                        "Searching local '{0}' for most recent change."),
                                    sharedProj.ScrTextName);

                            UpdateLastTipIdFromLocalScrText(memento, source, sharedProj.SendReceiveId,
                                sharedProj.ScrText);
                        }
                        catch (HgCommandException exc)
                        {
                            // A bad repository is logged and skipped so that other projects still
                            // get their tips.
                            System.Diagnostics.Trace.TraceError(
                                string.Format(NetLoc.Localizer.Str("SendReceiveMementoUtils_3",
                                        "Corrupt project repository : {0} {1}"), sharedProj.ScrTextName,
                                    exc.ToString()));
                            continue;
                        }
                        finally
                        {
                            progress.Incr(1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update the memento with the tip id of the local repository of the given project.
        /// </summary>
        private static void UpdateLastTipIdFromLocalScrText(SendReceiveMemento memento,
            SharedRepositorySource source,
            HexId sendReceiveId,
            ScrText scrText)
        {
            VersionedText text = VersioningManager.Get(scrText);
            string tipIdFromLocalRepo = Hg.Default.GetId(text.Repository);
            memento.UpdateLastTipId(source, scrText.Name, sendReceiveId, tipIdFromLocalRepo);
        }

        /// <summary>
        /// Initialize Memento Collection LastTipIds from the local repositories, for sources
        /// that support tip ids.
        /// </summary>
        public static void InitializeMementoTipIds(
            SendReceiveMemento memento,
            IList<SharedProject> sharedProjects,
            SharedRepositorySource source)
        {
            // Also guards against a null source, which the private method would dereference.
            if (source == null || !source.SupportsTipIds)
            {
                return;
            }

            InitializeMementoTipIdsFromLocalRepo(memento, sharedProjects, source);
        }

        /// <summary>
        /// Determine whether a shared project has been modified since the last send/receive
        /// by the user on this computer.
        /// 
        /// 1) Calculate the revision of last SR by finding the revision that has a
        ///    timestamp closest to (and earlier than) the last SR time.
        /// 2) Get a list of files changed since this revision.
        ///
        /// </summary>
        public static bool IsProjectModifiedByMe(SharedProject sharedProj)
        {
            // A project with no local text is reported as unmodified.
            if (sharedProj.ScrText == null)
            {
                return false;
            }

            // Calculate the revision of last SR by finding the revision that has a
            // timestamp closest to (and earlier than) the last SR time.
            HgRevision revOfLastSR = GetRevisionOfLastSendReceive(sharedProj);

            if (revOfLastSR == null)
            {
                // Never SR'd.
                return false;
            }

            Dictionary<string, Hg.FileStatus> statuses = Hg.Default.GetStatuses(
                sharedProj.ScrText.Directory, // Get status in the local repository...
                revOfLastSR.Id, null); // From the revision that was last SR'd.

            // See if there are any changes in any files...
            return statuses.Values.Any(status =>
            {
                switch (status)
                {
                    case Hg.FileStatus.Clean:
                    case Hg.FileStatus.Ignored:
                        return false;
                    case Hg.FileStatus.Untracked:
                        return false;
                    default:
                        return true;
                }
            });
        }

        // Find out if a project has been modified by anyone (including you)
        //  If this project has never been sent or received then:
        //    If the project is active, it is modified.
        //  Else if we have pending data to upload:
        //    Project is modified.
        //  Else:
        //    If memento tip id is different than server tip id then:
        //       Project has been modified.
        public static bool IsProjectModifiedByAnyone(
            SharedProject sharedProj,
            SendReceiveMemento memento,
            SharedRepositorySource source)
        {
            if (sharedProj == null)
            {
                return false;
            }

            // Sources without tip ids fall back to checking only local changes since the last
            // send/receive.
            if (!source.SupportsTipIds)
            {
                return IsProjectModifiedByMe(sharedProj);
            }

            if (sharedProj.IsNew)
            {
                // Not cloned yet;
                return sharedProj.IsActive; // Inactive projects are not outgoing
            }

            string storedTipId = memento.GetLastTipId(source, sharedProj.ScrTextName, sharedProj.SendReceiveId);

            // A project with no repository is always treated as modified; otherwise the check
            // short-circuits before TipId is read.
            bool modified = ProjectPendingUpload(sharedProj)
                            || (sharedProj.Repository.TipId != storedTipId);

            return modified;
        }

        public static HgRevision GetRevisionOfLastSendReceive(SharedProject sharedProj)
        {
            if (sharedProj.LastSendReceiveDate == DateTime.MinValue)
            {
                return null; // Never SR'd.
            }

            // Only the latest 250 revisions are searched, so an older last send/receive gives
            // null, which callers read as never sent.
            List<HgRevision> revisions = Hg.Default.GetLogWithLimit(sharedProj.ScrText.Directory, 250);

            HgRevision matchingRev = null;
            TimeSpan timeDiff = TimeSpan.MaxValue;

            foreach (HgRevision rev in revisions)
            {
                DateTime thisDate = rev.CommitTimeStamp.DateTime;
                DateTime compDate = sharedProj.LastSendReceiveDate;

                TimeSpan thisDiff = thisDate.Subtract(compDate).Duration();
                // Only commits strictly before the send/receive time qualify; of these, the
                // closest one wins.
                if (thisDate < compDate && thisDiff < timeDiff)
                {
                    matchingRev = rev;
                    timeDiff = thisDiff;
                }
            }
            
            return matchingRev;
        }

        // Given a list of shared projects, returns for each whether it has been modified by anyone.
        public static IDictionary<SharedProject, bool> GetModifiedStatusOfSharedProjects(
            IList<SharedProject> sharedProjects,
            SendReceiveMemento memento,
            SharedRepositorySource source,
            bool withProgress = true)
        {
            var dictModifiedStatus = new Dictionary<SharedProject, bool>();
            if (sharedProjects == null)
            {
                return dictModifiedStatus;
            }

            if (withProgress)
            {
                PtxUtils.Progress.Progress.Mgr.ForEach(sharedProjects, (progress, sharedProject) =>
                {
                    progress.Text = string.Format(
                        NetLoc.Localizer.Str("SendReceiveMementoUtils_4", "Updating project modification status: {0}"),
                        sharedProject.ScrTextName);
                    bool modified = IsProjectModifiedByAnyone(sharedProject, memento, source);
                    // Add throws if the same project appears twice in the list.
                    dictModifiedStatus.Add(sharedProject, modified);
                });
            }
            else
            {
                foreach (SharedProject sharedProject in sharedProjects)
                {
                    bool modified = IsProjectModifiedByAnyone(sharedProject, memento, source);
                    dictModifiedStatus.Add(sharedProject, modified);
                }
            }

            return dictModifiedStatus;
        }

        private static bool ProjectPendingUpload(SharedProject sharedProj)
        {
            return sharedProj.Repository == null;
        }

        private static string GetLastTipId(
            SendReceiveMemento memento,
            SharedRepository repo,
            SharedRepositorySource source)
        {
            HexId id = repo.SendReceiveId;
            string name = repo.ScrTextName;
            return memento.GetLastTipId(source, name, id);
        }
    }
}
