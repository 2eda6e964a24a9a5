namespace Paratext.Data.Feedback
{
	/// <summary>
	/// The kind of feedback a report carries.
	/// </summary>
	public enum FeedbackType
	{
		/// <summary>An exception the program met.</summary>
		Exception,

		/// <summary>A problem the user reports.</summary>
		BugReport,

		/// <summary>A feature the user asks for.</summary>
		FeatureRequest,

		/// <summary>Something the user likes.</summary>
		PositiveFeedback,

		/// <summary>A problem in the help content.</summary>
		HelpContentProblem,

		/// <summary>Something the user likes in the help content.</summary>
		HelpContentPositive,

		/// <summary>A problem in the data of a resource.</summary>
		ResourceDataProblem,

		/// <summary>Something the user likes in the data of a resource.</summary>
		ResourceDataPositive
	}
}
