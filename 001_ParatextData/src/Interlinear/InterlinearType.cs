namespace Paratext.Data.Interlinear
{
	/// <summary>
	/// Kinds of interlinear setup.
	/// </summary>
	public enum InterlinearType
	{
		/// <summary>Glossing a model text.</summary>
		Glossing,
		/// <summary>Glossing a model text, exporting the glosses to a back translation.</summary>
		BackTranslation,
		/// <summary>Glossing a model text, exporting the glosses to an adaptation of it.</summary>
		Adaptation,
		/// <summary>Glossing the project's own text, with no model.</summary>
		GlossingWithoutModel,
	}
}
