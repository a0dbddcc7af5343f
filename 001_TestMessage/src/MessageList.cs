/*
 * Shows the program's messages, looked up by key in its resources.
 */
using System;
using System.Resources;
using System.Windows.Forms;

namespace TestMessage
{
	/// <summary>
	/// The program's messages.
	/// </summary>
	public class MessageList
	{
		private static ResourceManager _messages = new ResourceManager(typeof(MessageList));

// showError
		public static void showError(String key)
		{
			MessageBox.Show(_messages.GetString(key), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
