using System.Windows.Forms;

namespace SetVolume
{
	public class Navigation
	{
		/// <summary>
		/// Searches the nested controls below parent for the one that has the focus, or null. A
		/// combo box that holds the focus in an inner edit box is returned itself, because the
		/// caller matches the control's Name.
		/// </summary>
		public static Control FindFocusedControl(Control parent) {
			foreach (Control ctrl in parent.Controls) {
				if (ctrl.Focused || (ctrl is ComboBox && ctrl.ContainsFocus)) {
					return ctrl;
				}
				Control focused = FindFocusedControl(ctrl);
				if (focused != null) {
					return focused;
				}
			}
			return null;
		}
	}
}
