namespace Paratext.Data.Repository
{
	public class SendReceiveResult
	{
		/// <summary>
		/// Result of a send / receive operation for one project.
		/// </summary>
		/// <param name="project"></param>
		public SendReceiveResult(SharedProject project)
		{
			Project = project;
		}

		/// <summary>
		/// Result of a send /receive operation where we just want to review the changes.
		/// </summary>
		/// <param name="project"></param>
		/// <param name="reviewChanges"></param>
		public SendReceiveResult(SharedProject project, bool reviewChanges)
			: this(project)
		{
			ReviewChanges = reviewChanges;
			// In review mode both revision lists are set to empty arrays so callers can read them
			// without checking for null.
			if (reviewChanges)
				RevisionsReceived = RevisionsSent = new string[0];
		}

		public readonly SharedProject Project;

		/// <summary>
		/// True if the method called was just SendReceiveProject.
		/// </summary>
		public bool ReviewChanges;

		/// <summary>
		/// True if this is the first time we are receiving data for the project
		/// </summary>
		public bool InitialReceive;

		/// <summary>
		/// True if this is the first time we are sending data for the project
		/// </summary>
		public bool InitialSend;

		public string[] RevisionsSent;

		public string[] RevisionsReceived;

		public SendReceiveResultEnum Result;

		/// <summary>
		/// Sets a particular SendReceiveResult to failure with a message for the user that describes why it failed in more detail.
		/// This is only relevant if the result is set ot Failure
		/// </summary>
		public string FailureMessage;
	}
}
