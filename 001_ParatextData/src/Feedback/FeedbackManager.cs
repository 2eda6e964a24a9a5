using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NetLoc;
using PtxUtils;
using PtxUtils.Progress;
using SIL.IO;

namespace Paratext.Data.Feedback
{
	/// <summary>
	/// Central location for managing how feedback is submitted.
	/// </summary>
	public static class FeedbackManager
	{
		/// <summary>
		/// A path of queued feedback for sending when we have an internet connection
		/// </summary>
		static readonly string queuedReportsFolder = Path.Combine(ParatextInfo.AppDataFolder, "QueuedProblemReports");
		public static TrackerDetailsManager TrackerManager { get; private set; }

		const string reportInfoFile = "ReportInfo.xml";
		const string reportZipFile = "ProblemReport.zip";

		// handles sending to issue tracker
		static IOnlineFeedbackTracker tracker;

		/// <summary>
		/// Raised whenever a tracked feedback report returns a case number we can use to communicate with
		/// the feedback submitter
		/// </summary>
		public static event Action<string> ProvideCaseNumber;

		public static void Initialize(TrackerDetailsManager newFeedbackManager)
		{
			TrackerManager = newFeedbackManager;
			InitializeTracker();
		}

		/// <summary>
		/// Send a report of feedback to the relevant tracker.
		/// Will throw an InvalidOperationException if internet communications are disabled.
		/// </summary>
		public static FeedbackTrackerResponse SendReportToTracker(FeedbackData reportData, bool ignoreAttachmentErrors)
		{
			if (InternetAccess.Status == InternetUse.Disabled)
				throw new InvalidOperationException("Internet disabled");

			InitializeTracker();
			FeedbackTrackerResponse response = null;
			try
			{
				ProgressUtils.Execute(Localizer.Str("FeedbackManager_1", "Sending error report (may take 2 minutes)"),
					CancelModes.None, () =>
					{
						response = tracker.SendReport(reportData, ignoreAttachmentErrors);
					}, false);
			}
			catch (ProgressCancelledException)
			{
			}

			if (response != null)
			{
				ProvideCaseNumber?.Invoke(response.CaseId);

				// don't claim to be an exception (even if it is) since our code makes a bunch of trace entries all the time
				Trace.TraceInformation("Feedback sent as " + response.CaseId);
			}
			return response;
		}

		/// <summary>
		/// Request the upload manually for a given problem report.
		/// Instead of sending it, we'll try to ask the user whether we should queue it to send later
		/// or to save it for manual sending. 
		/// </summary>
		/// <param name="owner">Component that owns the UI created</param>
		/// <param name="zipPath">Path of the zip file to be sent</param>
		/// <param name="reportData">Data for the problem report</param>
		public static void RequestManualSend(IComponent owner, string zipPath, FeedbackData reportData,
			string applicationCode)
		{
			bool writeToDisk;

			if (reportData.Type != FeedbackType.Exception && InternetAccess.Status != InternetUse.Disabled)
			{
				var message = Localizer.Str("FeedbackManager_2",
					"Paratext could not send in the feedback report.\n\nWould you like Paratext to retry later?");

				writeToDisk = Alert.Show(owner, message, Localizer.Str("FeedbackManager_3", "Paratext"),
					AlertButtons.YesNo, AlertLevel.Warning) == AlertResult.No;
			}
			else
			{
				writeToDisk = InternetAccess.Status == InternetUse.Disabled;
			}

			if (writeToDisk)
			{
				// If we don't even have Internet access, we cannot queue the report for later sending.
				SaveToDeskTop(zipPath, reportData, applicationCode);
			}
			else
			{
				AddToQueuedReports(zipPath, reportData);
			}
		}

		/// <summary>
		/// Fires off a background thread to send queued problem reports.
		/// </summary>
		public static void SendQueuedProblemReports()
		{
			if (!Directory.Exists(queuedReportsFolder))
				return;

			// Fire off a background thread to send them
			var sendThread = new Thread(SendQueuedProblemReportsInternal) { Name = "ProblemReportSender", Priority = ThreadPriority.Lowest };
			sendThread.Start();
		}

		/// <summary>
		/// Used by SendQueuedProblemReportsInternal and its unit tests
		/// </summary>
		internal static FeedbackData GetDataFromMemento(FeedbackMemento memento)
		{
			FeedbackData data = null;
			if (!string.IsNullOrEmpty(memento?.SerializedFeedback))
			{
				var parts = memento.SerializedFeedback.Split(new char[] { '|' }, 2);
				if (parts.Length == 2)
				{
					data = (FeedbackData) Memento.FromXmlString(Type.GetType(parts[0], true), parts[1]);
				}
			}
			else
			{
				data = TrackerManager.CreateFeedbackDataFromLegacyMemento(memento);
			}

			return data;
		}

		static void SendQueuedProblemReportsInternal()
		{
			try
			{
				foreach (var reportPath in Directory.GetDirectories(queuedReportsFolder))
				{
					var memPath = Path.Combine(reportPath, reportInfoFile);
					if (File.Exists(memPath))
					{
						var memento = Memento.GetXml<FeedbackMemento>(memPath);
						var attachment = new FeedbackAttachment(reportZipFile, reportPath);
						FeedbackData data = null;

						if (!string.IsNullOrEmpty(memento?.SerializedFeedback))
						{
							var parts = memento.SerializedFeedback.Split(new char[] { '|' }, 2);
							if (parts.Length == 2)
							{
								data = (FeedbackData) Memento.FromXmlString(Type.GetType(parts[0]), parts[1]);
							}

							if (data != null)
								data.Attachments = new[] { attachment };
						}
						else
						{
							data = TrackerManager.CreateFeedbackDataFromLegacyMemento(memento);
						}

						if (data != null)
						{
							data.Attachments = new[] { attachment };
							SendReportToTracker(data, true);
						}

						Directory.Delete(reportPath, true);
					}
				}

				Directory.Delete(queuedReportsFolder, true);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Adds the report to queued reports so we can send it when the machine reconnects to the Internet
		/// </summary>
		/// <param name="zipPath"></param> - Path of the zip file to be sent
		/// <param name="reportData"></param> - Data for the problem report
		static void AddToQueuedReports(string zipPath, FeedbackData reportData)
		{
			if (!Directory.Exists(queuedReportsFolder))
				Directory.CreateDirectory(queuedReportsFolder);

			var i = 0;
			string savePath;
			do
			{
				savePath = Path.Combine(queuedReportsFolder, $"ProblemReport{i++}");
			} while (Directory.Exists(savePath));

			Directory.CreateDirectory(savePath);

			RobustFile.Move(zipPath, Path.Combine(savePath, reportZipFile));
			Memento.SetXml(new FeedbackMemento(reportData), Path.Combine(savePath, reportInfoFile));
		}

		/// <summary>
		/// Saves problem report to the Desktop so the user can send it via e-mail later
		/// </summary>
		/// <param name="zipPath"></param> - Path of the zip file to be sent
		/// <param name="reportData"></param> - Data for the problem report
		static void SaveToDeskTop(string zipPath, FeedbackData reportData, string applicationCode)
		{
			var i = 0;
			string savePath;
			var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			var saveToDir = Environment.GetEnvironmentVariable("MANUAL_PROBLEM_REPORT_DIR");
			if (string.IsNullOrEmpty(saveToDir))
				saveToDir = desktop;
			do
			{
				savePath = Path.Combine(saveToDir, $"{applicationCode} Problem Report{i++}.p8pr");
			} while (File.Exists(savePath));

			try
			{
				EncodeZipFile(zipPath, savePath);
			}
			catch (Exception ex)
			{
				Alert.Show(string.Format(
						Localizer.Str("FeedbackManager_4", "Unable to write the feedback report to {0} : {1}"),
						savePath, ex),
					"");
				return;
			}

			var footer = reportData.Subject;
			if (footer.Length > 0)
				footer = "\r\n\r\n(" + footer + ")";

			Alert.Show(string.Format(
					Localizer.Str("FeedbackManager_5", "Please email \"{0}\" {1} to \"{2}\""),
					Path.GetFileName(savePath),
					(saveToDir == desktop ? Localizer.Str("FeedbackManager_6", "(on your Desktop)") : string.Empty),
					TrackerManager.SupportEmailAddress) + footer,
				Localizer.Str("FeedbackManager_7", "Paratext"));
		}

		public static void EncodeZipFile(string zipPath, string newZipPath)
		{
			var zipStr = Convert.ToBase64String(RobustFile.ReadAllBytes(zipPath));
			var newWriter = new StreamWriter(newZipPath);
			var zipName = $"{Path.GetFileNameWithoutExtension(newZipPath).Replace(" ", "")}.zip";
			newWriter.WriteLine($"begin-base64 666 {zipName}");

			var position = 0;
			for (; position + 60 < zipStr.Length; position += 60)
			{
				newWriter.WriteLine(zipStr.Substring(position, 60));
			}

			if (position < zipStr.Length)
			{
				newWriter.WriteLine(zipStr.Substring(position));
			}

			newWriter.WriteLine("====");
			newWriter.Close();
		}

		static void InitializeTracker()
		{
			if (InternetAccess.Status != InternetUse.Disabled)
			{
				tracker = TrackerManager.CreateTracker();
			}
		}

		internal static void Reset()
		{
			TrackerManager = null;
			tracker = null;
		}
	}
}
