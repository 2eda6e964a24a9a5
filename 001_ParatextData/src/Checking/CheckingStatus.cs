using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Checking
{
    public class CheckingStatus
    {
        public string BookName;
        public string Check;
        public string MD5;
        /// <summary>
        /// Date is local time, not UTC.
        /// </summary>
        public DateTime Date;
        public int Errors;
        public int DeniedErrors;

        private CheckingStatus()
        {
        }

        public CheckingStatus(string bookName, string check, string md5, int errors, int deniedErrors)
        {
            BookName = bookName;
            Check = check;
            MD5 = md5;
            Date = DateTime.Now;
            Errors = errors;
            DeniedErrors = deniedErrors;
        }

        /// <summary>
        /// Only Errors counts here, so DeniedErrors alone never makes a check fail.
        /// </summary>
        public bool Successful
        {
            get { return Errors == 0; }
        }
    }

    public class CheckingStatuses : PersistedProjectFile
    {
        public const string fileName = "CheckingStatus.xml";

        private CheckingStatuses(ScrText scrText, string relPath) : base(scrText, relPath)
        {
            Reload();
        }

        private CheckingStatusData data;

        protected override void ReadFromDisk()
        {
            // A missing or unreadable file starts as an empty set of statuses.
            data = ReadFile<CheckingStatusData>() ?? new CheckingStatusData();
        }
        
        protected override void WriteToDisk()
        {
            SaveFile(data);
        }

        /// <summary>
        /// Returns the cached instance for this project, so all callers share one data object.
        /// </summary>
        public static CheckingStatuses Get(ScrText scrText)
        {
            return FromCache(scrText, fileName, relPath => new CheckingStatuses(scrText, relPath));
        }
        
        public CheckingStatus GetCheckingStatus(string bookName, string check)
        {
            return data.GetCheckingStatus(bookName, check);
        }

        public void PutCheckingStatus(CheckingStatus checkingStatus)
        {
            // Changes are made under the update lock. Reads through GetCheckingStatus and
            // AllCheckingStatuses take no lock.
            using (UpdateLock (true))
                data.PutCheckingStatus(checkingStatus);
        }

        public IEnumerable<CheckingStatus> AllCheckingStatuses
        {
            get { return data.AllCheckingStatuses; }
        }

        /// <summary>
        /// Return list of summary messages for checks that found problems in various books.
        /// </summary>
        /// <param name="scrText">The context project for markup retrieval</param>
        /// <param name="books">The books to assess for found problems</param>
        /// <param name="messages">A mapping of check type to description of that check type (e.g. "Partially match Unknowns and Note Free Terms in 5 books")</param>
        /// <returns></returns>
        public static string[] FormatErrors(ScrText scrText, BookSet books, Dictionary<Enum<CheckType>, string> messages)
        {
            var errorStrings = new List<string>();
            var cStatuses = CheckingStatuses.Get(scrText);
            // NOTE: md5 depends on line endings sent from UI...
            var hash = new Dictionary<int, string>();
            foreach (var ckType in messages.Keys)
            {
                var badBooks = "";
                var badBookIds = "";
                foreach (int b in books.SelectedBookNumbers)
                {
                    // Books that are not canonical are never reported.
                    if (Canon.IsCanonical(b))
                    {
                        var status = cStatuses.GetCheckingStatus(Canon.BookNumberToId(b), ckType.ToString());
                        // A book needs checking again if it has no stored status, if the stored
                        // run found errors, or if its text has changed since that run.
                        if (status == null || !status.Successful)
                        {
                            badBooks += ", " + CanonX.BookNumberToName(b);
                            badBookIds += ", " + Canon.BookNumberToId(b);
                        }
                        else
                        {
                            if(!hash.ContainsKey(b))
                                hash.Add(b, StringUtils.FindHashHex(scrText.GetText(b), 0));

                            // Compared against the current text, so any edit after a successful
                            // check, line endings included, flags the book again.
                            if (status.MD5 != hash[b])
                            {
                                badBooks += ", " + CanonX.BookNumberToName(b);
                                badBookIds += ", " + Canon.BookNumberToId(b);
                            }
                        }
                    }
                }
                if (badBooks.Length > 0)
                {
                    // we don't want separate messages for each different type of problem in each book, but one message per checktype, given potentially many books
                    errorStrings.Add(messages[ckType] + badBooks.Substring(1));
                    System.Diagnostics.Trace.TraceInformation("{0} errors in: {1}", ckType.ToString(), badBookIds.Substring(1));
                }
            }
            return errorStrings.ToArray();
        }
    }
}
