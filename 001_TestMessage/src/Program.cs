using System;
using System.Windows.Forms;

namespace TestMessage
{
	/// <summary>
	/// The sample messaging program.
	/// </summary>
	public class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}
	}
}
