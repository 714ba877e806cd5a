/*
 * Lets a phone browse a POP3 inbox, read messages, and compose, reply to, send and delete mail.
 * HandlePostBack picks its action from the ID of the activated control. No control shows the main
 * menu, ID_INBOX connects and reports download progress, IDs above ID_MESSAGE_BASE open a message,
 * and the other IDs drive compose, send, reply and delete. One Pop3 client is kept across
 * requests, so connection and inbox state carry over between postbacks, and Dispose disconnects
 * it. The open message's number travels in a hidden control, so Reply and Delete know which
 * message to act on.
 */
using System;
using System.Collections.Generic;
using Plugin;
using System.Net.Mail;

namespace Plugin {
	public class WAPControlPlugin : IPlugin, IDisposable {

		private ISettings _settings;

		const int ID_NO_ACTION		= 0;
		const int ID_CREATE_MESSAGE	= 2;
		const int ID_INBOX			= 3;
		const int ID_TO				= 4;
		const int ID_SUBJECT		= 5;
		const int ID_BODY			= 6;
		const int ID_SEND_MESSAGE	= 7;
		const int ID_DELETE			= 8;
		const int ID_REPLY			= 9;
		const int ID_MESSAGEID		= 10;
		/// <summary>
		/// Each message link gets ID_MESSAGE_BASE plus the message number, so message 3 becomes
		/// control 103; every fixed ID stays below this base.
		/// </summary>
		const int ID_MESSAGE_BASE		= 100;

		//Email 
		private Pop3 _pop3Client;


		public WAPControlPlugin() {
			_pop3Client = new Pop3();
		}

		public string GetPluginName() {
			return "Email Client";
		}

		public string GetPluginAuthor() {
			return "Sam Porter";
		}

		public string GetPluginDescription() {
			return "Send and Recieve emails from your mobile.";
		}

		public ISettings Settings {
			get {
				return _settings;
			}
			set {
				_settings = value;
			}
		}

		/// <summary>
		/// These are the keys that HandlePostBack reads through Settings, and all of them default
		/// to empty.
		/// </summary>
		public List<Setting> GetAvailableSettings() {
			List<Setting> settings = new List<Setting>();
			settings.Add(new Setting("Pop3Server", ""));
			settings.Add(new Setting("SmtpServer", ""));
			settings.Add(new Setting("UserName", ""));
			settings.Add(new Setting("Password", ""));
			settings.Add(new Setting("ReplyEmailAddress", ""));

			return settings;
		}

		public Plugin.PluginPage HandlePostBack(PluginPage page) {
			PluginPage newPage = new PluginPage();

			// With no activated control the plugin is being opened fresh, so any connected session
			// is closed before the menu is shown.
			if (page.ActivatedControl == null) {
				if (_pop3Client.State == Pop3State.CONNECTED) {
					_pop3Client.Disconnect();
				}

				RenderMainMenu(ref newPage);
				return newPage;
			}

			if (page.ActivatedControl.ID == ID_INBOX) {
				//Inbox
				if (_pop3Client.State == Pop3State.NOT_CONNECTED) {
					System.Diagnostics.Trace.WriteLine(
						"Svr: " + Settings.GetSetting("Pop3Server"));
					_pop3Client.Connect(_settings.GetSetting("Pop3Server"),
						_settings.GetSetting("UserName"), _settings.GetSetting("Password"));
					_pop3Client.RefreshInbox();
					System.Threading.Thread.Sleep(1000);
				}
				if (_pop3Client.State == Pop3State.DOWNLOADING) {
					newPage.AddControl(ID_NO_ACTION, ControlType.TEXT, _pop3Client.StatusString);
					// While downloading, the page shows the status text and sets a two-second
					// refresh interval instead of listing messages.
					newPage.RefreshInterval = 2f;
				}
				else if (_pop3Client.State == Pop3State.CONNECTED) {
					RenderInbox(ref newPage);
				}
				else {
					newPage.AddControl(ID_NO_ACTION, ControlType.TEXT, _pop3Client.StatusString);
				}

			}
			else if (page.ActivatedControl.ID > ID_MESSAGE_BASE) {
				//Message
				int messageID = page.ActivatedControl.ID - ID_MESSAGE_BASE;

				// Subtracting the base recovers the message number, e.g. control 105 gives message
				// 5.
				System.Diagnostics.Trace.WriteLine("Opening message: " + messageID.ToString());

				Pop3Message msg = _pop3Client.GetFullMessage(messageID);

				newPage.AddControl(ID_NO_ACTION, ControlType.TEXT, "From: " + msg.From );
				// A body longer than 2048 characters is shown as its first 2048 only.
				if (msg.Body.Length > 2048) {
					newPage.AddControl(ID_NO_ACTION, ControlType.TEXT,
						msg.Body.Substring(0, 2048));
				}
				else {
					newPage.AddControl(ID_NO_ACTION, ControlType.TEXT, msg.Body);
				}
				
				//Save message ID in hiden field
				newPage.AddControl(ID_MESSAGEID, ControlType.HIDDEN, messageID.ToString());

				//Reply button
				newPage.AddControl(ID_REPLY, ControlType.DO_POSTBACK, "Reply");

				//Delete button
				newPage.AddControl(ID_DELETE, ControlType.DO_POSTBACK, "Delete");

				//Inbox button
				newPage.AddControl(ID_INBOX, ControlType.LINK, "To Inbox");

			}
			else if (page.ActivatedControl.ID == ID_CREATE_MESSAGE) {
				RenderNewMessageScreen(ref newPage, "", "");
			}
			else if (page.ActivatedControl.ID == ID_SEND_MESSAGE) {

				try {
					// Sends from ReplyEmailAddress using the To, Subject and Body inputs posted
					// back from the new-message screen; any failure is shown as text above the
					// main menu.
					SmtpClient smtp = new SmtpClient(
						Settings.GetSetting("SmtpServer"));
					
					smtp.Send(Settings.GetSetting("ReplyEmailAddress"),
						page.GetControl(ID_TO).Data,
						page.GetControl(ID_SUBJECT).Data,
						page.GetControl(ID_BODY).Data);
				}
				catch(Exception e) {
					newPage.AddControl(ID_NO_ACTION, ControlType.TEXT,
						"Error: " + e.Message);
				}
				RenderMainMenu(ref newPage);

			}
			else if (page.ActivatedControl.ID == ID_DELETE) {

				// The number comes from the hidden ID_MESSAGEID control of the message page and is
				// looked up in the Inbox list already downloaded.
				int messageID = int.Parse(page.GetControl(ID_MESSAGEID).Data);
				Pop3Message msg = _pop3Client.Inbox.Find(m => m.Number == messageID);

				_pop3Client.Delete(msg);

				RenderMainMenu(ref newPage);
			}
			else if (page.ActivatedControl.ID == ID_REPLY) {

				int messageID = int.Parse(page.GetControl(ID_MESSAGEID).Data);
				Pop3Message msg = _pop3Client.Inbox.Find(m => m.Number == messageID);

				// A reply prefills To with the sender and Subject with "RE: " plus the original
				// subject, and leaves the body empty.
				RenderNewMessageScreen(ref newPage, msg.From, "RE: " + msg.Subject);
			}


			return newPage;
		}

		private void RenderMainMenu(ref PluginPage page) {
			page.AddControl(ID_INBOX, ControlType.LINK, "Inbox");
			page.AddControl(ID_CREATE_MESSAGE, ControlType.LINK, "New Message");
		}

		private void RenderNewMessageScreen(ref PluginPage page, string to, string subject) {

			page.AddControl(ID_NO_ACTION, ControlType.TEXT, "New Message");
			page.AddControl(ID_NO_ACTION, ControlType.TEXT, "To:");
			page.AddControl(ID_TO, ControlType.INPUTBOX, to);
			page.AddControl(ID_NO_ACTION, ControlType.TEXT, "Subject:");
			page.AddControl(ID_SUBJECT, ControlType.INPUTBOX, subject);
			page.AddControl(ID_NO_ACTION, ControlType.TEXT, "Message:");
			page.AddControl(ID_BODY, ControlType.INPUTBOX, "");
			page.AddControl(ID_SEND_MESSAGE, ControlType.DO_POSTBACK, "Send");

		}

		private void RenderInbox(ref PluginPage page) {
			List<Pop3Message> inbox = _pop3Client.Inbox;

			foreach(Pop3Message msg in inbox) {
				// The link ID encodes the message number, which the open-message branch decodes.
				page.AddControl(ID_MESSAGE_BASE + msg.Number,
					ControlType.LINK, msg.Subject);
			}
		}
	
		#region IDisposable Members

		public void Dispose() {
			// Only a connected client is disconnected on disposal.
			if (_pop3Client.State == Pop3State.CONNECTED) {
				_pop3Client.Disconnect();
			}
		}

		#endregion
	}
}
