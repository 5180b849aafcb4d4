using System.Windows.Forms;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Interface to handlers of driver completion tasks.
	/// </summary>
	public interface ICompletionTasksHandler
	{
		/// <summary>
		/// Prompt the user for approval of a list of PowerDesk completion tasks.
		/// </summary>
		/// <param name="tasks">Completion task to prompt the user for.</param>
		/// <returns>
		/// True if the user has approved completion, false otherwise.
		/// </returns>
		bool Prompt( CompletionTask[] tasks );

		/// <summary>
		/// Prompt the user for approval of a list of PowerDesk completion tasks
		/// in a modal dialog box with a specified parent window.
		/// </summary>
		/// <param name="tasks">Completion task to prompt the user for.</param>
		/// <param name="parentWindow">Parent window of the dialog box.</param>
		/// <returns>
		/// True if the user has approved completion, false otherwise.
		/// </returns>
		bool Prompt( CompletionTask[] tasks, IWin32Window parentWindow );
		
		/// <summary>
		/// Complete a list of PowerDesk tasks once they've been approved by the user.
		/// </summary>
		/// <param name="tasks">Completion task to execute.</param>
		/// <returns>
		/// True if the tasks were successfully executed, false otherwise.
		/// </returns>
		bool Complete( CompletionTask[] tasks );
	}
}
