/*
 * Mutable holder of client settings, shared by reference with the options dialog. setDefaults
 * chooses the embedded store and builds both connection strings from the sample folder recorded in
 * the local machine registry. If the key or value is missing, it falls back to the bare file
 * names.
 */
using System;
using System.Security;
using Microsoft.Win32;

namespace TestMessage
{
	/// <summary>
	/// Holds the client options.
	/// </summary>
	public class OptionSet
	{
		public enum MessageStore
		{
			UltraLite,
			SQLAnywhere
		};
// MessageStoreType
		public MessageStore MessageStoreType;
// ULConnectionString
		public String ULConnectionString;
// SAConnectionString
		public String SAConnectionString;
// ReceiveQueueName
		public String ReceiveQueueName;

// setDefaults
		public void setDefaults()
		{
			MessageStoreType = MessageStore.UltraLite;

			// OpenSubKey returns null when the key is absent, which leads to the empty-prefix
			// fallback below.
			RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Sybase\\SQL Anywhere\\12.0");
			String samples;
			if (key != null)
			{
				samples = (String)key.GetValue("Samples Location");
				if (samples != null)
				{
					// Adds a separator before the subfolder, for example C:\Samples becomes
					// C:\Samples\QAnywhere\Client\.
					if (!samples.EndsWith("\\"))
						samples += "\\";
					samples += "QAnywhere\\Client\\";
				}
				else
					samples = "";
				key.Close();
			}
			else
				samples = "";
				
			ULConnectionString = "DBF=" + samples + "qasample.udb;UID=ml_qa_user;PWD=qanywhere";
			SAConnectionString = "DBF=" + samples + "qasample.db;ENG=qanywhere_client;UID=ml_qa_user;PWD=qanywhere";
			ReceiveQueueName = "testmessage";
		}
		
	}

}
