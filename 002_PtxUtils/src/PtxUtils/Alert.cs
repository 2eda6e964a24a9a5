using System.ComponentModel;
using System.Diagnostics;

namespace PtxUtils
{
	/// <summary>
	/// Messages for the user. This library has no UI: a message is written to the trace and the
	/// answer is that of the default button of the buttons asked for.
	/// </summary>
	public static class Alert
	{
		/// <summary>
		/// Reports the message and gives the answer of the default button.
		/// </summary>
		/// <param name="owner">Component that would own the message box (not used).</param>
		/// <param name="text">The message.</param>
		/// <param name="caption">The title.</param>
		/// <param name="buttons">The buttons a user would choose from.</param>
		/// <param name="level">Kind of message; decides the trace level.</param>
		/// <param name="defaultButton">The button whose answer is given.</param>
		/// <param name="showHelp">Whether a help button would be shown (not used).</param>
		public static AlertResult Show(IComponent owner, string text, string caption,
			AlertButtons buttons = AlertButtons.Ok, AlertLevel level = AlertLevel.Information,
			AlertDefaultButton defaultButton = AlertDefaultButton.Button1, bool showHelp = false)
		{
			Report(text, caption, level);
			return DefaultAnswer(buttons, defaultButton);
		}

		/// <summary>
		/// Reports the message and gives the answer of the default button.
		/// </summary>
		public static AlertResult Show(string text, string caption,
			AlertButtons buttons = AlertButtons.Ok, AlertLevel level = AlertLevel.Information,
			AlertDefaultButton defaultButton = AlertDefaultButton.Button1, bool showHelp = false)
		{
			return Show(null, text, caption, buttons, level, defaultButton, showHelp);
		}

		/// <summary>
		/// Reports a message that a UI would show once the current work is done; here it is
		/// reported at once.
		/// </summary>
		public static void ShowLater(string text, string caption, AlertLevel level)
		{
			Report(text, caption, level);
		}

		private static void Report(string text, string caption, AlertLevel level)
		{
			string message = string.IsNullOrEmpty(caption) ? text : caption + ": " + text;
			switch (level)
			{
				case AlertLevel.Error:
					Trace.TraceError(message);
					break;
				case AlertLevel.Warning:
					Trace.TraceWarning(message);
					break;
				default:
					Trace.TraceInformation(message);
					break;
			}
		}

		private static AlertResult DefaultAnswer(AlertButtons buttons, AlertDefaultButton defaultButton)
		{
			switch (buttons)
			{
				case AlertButtons.OkCancel:
				case AlertButtons.RetryCancel:
					return defaultButton == AlertDefaultButton.Button1 ? AlertResult.Yes : AlertResult.Cancel;
				case AlertButtons.YesNo:
					return defaultButton == AlertDefaultButton.Button1 ? AlertResult.Yes : AlertResult.No;
				case AlertButtons.YesNoCancel:
					return defaultButton == AlertDefaultButton.Button1 ? AlertResult.Yes :
						defaultButton == AlertDefaultButton.Button2 ? AlertResult.No : AlertResult.Cancel;
				default:
					return AlertResult.Yes;
			}
		}
	}
}
