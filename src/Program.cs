/*
 * Starts the message loop with FormMain as the main window.
 */
using System.Windows.Forms;

namespace SetVolumeConfig
{
	static class Program
	{
		static void Main()
		{
			Application.Run(new FormMain());
		}
	}
}
