/*
 * Wraps MessageBox.Show with a fixed caption and icon for information, warning, error and question
 * dialogs, and returns the DialogResult the user chose. Each kind has an overload taking an owner
 * window and one without, which passes null as the owner.
 */
using System.Windows.Forms;
namespace MyLib
{
	public static class AltMessageBox
	{
		public static DialogResult ShowInformation(IWin32Window owner, string text)
		{
			return MessageBox.Show(owner, text, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		public static DialogResult ShowInformation(string text)
		{
			return ShowInformation(null, text);
		}
		public static DialogResult ShowWarning(IWin32Window owner, string text)
		{
			return MessageBox.Show(owner, text, "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		public static DialogResult ShowWarning(string text)
		{
			return ShowWarning(null, text);
		}
		public static DialogResult ShowError(IWin32Window owner, string text)
		{
			return MessageBox.Show(owner, text, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		public static DialogResult ShowError(string text)
		{
			return ShowError(null, text);
		}

		/// <summary>
		/// Question dialogs are the only kind where the caller picks the buttons; the other three
		/// always show OK alone.
		/// </summary>
		public static DialogResult ShowQuestion(IWin32Window owner, string text, MessageBoxButtons buttons)
		{
			return MessageBox.Show(owner, text, "Вопрос", buttons, MessageBoxIcon.Question);
		}
		public static DialogResult ShowQuestion(string text, MessageBoxButtons buttons)
		{
			return ShowQuestion(null, text, buttons);
		}
	}
}
