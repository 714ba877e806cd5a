/*
 * A POP3 client over a plain TCP connection. Connect logs in with USER and PASS, then RefreshInbox
 * runs LIST on a background thread and fetches each message's headers with TOP. GetFullMessage
 * fetches a body with RETR when first asked. Every command goes through Write and every reply line
 * is read by Response on the one shared TcpClient, so commands and replies must stay in strict
 * turn. State and StatusString are set by the background thread and read by the caller to follow
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Net.Sockets;

using System.Threading;

/// <summary>
/// Its text is the server's failing reply line, or a note that the connection closed.
/// </summary>
public class Pop3Exception : ApplicationException {
	public Pop3Exception(string str) 
	: base(str) {}
}


/// <summary>
/// Number is the message's position in the LIST reply, counted from 1. From and Subject are filled
/// from TOP, and Body from RETR.
/// </summary>
public class Pop3Message {
	public int Number;
	public long bytes;
	public bool retrieved;
	public string From;
	public string Subject;
	public string Body;

	public Pop3Message(int messageNbr) {
		Number = messageNbr;
	}
}

 public enum Pop3State {
	NOT_CONNECTED,
	DOWNLOADING,
	CONNECTED
}

public class Pop3 {
	private const string _nl = "\r\n";
	private string _statusString;
	/// <summary>
	/// DownloadInboxListing clears and refills this list on the background thread, and Inbox hands
	/// the same list to callers.
	/// </summary>
	private List<Pop3Message> _inbox;
	public Pop3State State;
	private TcpClient _tcpClient;

	public Pop3() {
		_inbox = new List<Pop3Message>();
		State  = Pop3State.NOT_CONNECTED; 
		_tcpClient = new TcpClient();
	}

	public string StatusString {
		get { return _statusString; }
	}

	public List<Pop3Message> Inbox {
		get { return _inbox; }
	}

	//***********************Connect & Disconnect***************************

	public void Connect(string server, string username, string password) {
		// This replaces the client made in the constructor; 110 is the standard POP3 port.
		_tcpClient = new TcpClient(server, 110);

		string Command;

		#region connect and login

		string str = Response();
		// Substring(0,3) throws on a reply shorter than three characters, such as the empty string
		// Response returns when the stream ends.
		if (str.Substring(0,3) != "+OK") {
			_tcpClient.Close();
			throw new Pop3Exception(str);
		}

		Command = "USER " + username + _nl;
		Write(Command);

		str = Response();
		if (str.Substring(0,3) != "+OK") {
			_tcpClient.Close();
			throw new Pop3Exception(str);
		}

		Command = "PASS " + password + _nl;
		Write(Command);

		str = Response();
		if (str.Substring(0, 3) != "+OK") {
			_tcpClient.Close();
			throw new Pop3Exception(str);
		}

		State = Pop3State.CONNECTED;
		
		#endregion connect and login
	}

	public void Disconnect() {
		string Command = "QUIT" + _nl;
		Write(Command);

		string str = Response();
		// The socket is closed before the reply is checked, so even a failing QUIT leaves State at
		// NOT_CONNECTED.
		_tcpClient.Client.Close();
		_tcpClient.Close();
		State = Pop3State.NOT_CONNECTED;

		if (str.Substring(0,3) != "+OK") {
			throw new Pop3Exception(str);
		}
	}

	public void RefreshInbox() {
		_statusString = "Downloading inbox list...";
		State = Pop3State.DOWNLOADING;
		
		// The caller returns at once. Any exception here closes the connection and shows up only
		// in StatusString, not as a thrown error.
		Thread thrd = new Thread(delegate() {
			try {
				DownloadInboxListing();
			}
			catch (Exception e) {
				_statusString = "Error: " + e.Message;
				_tcpClient.Close();
				State = Pop3State.NOT_CONNECTED;
			}
		});
		thrd.Start();
	}

	private void DownloadInboxListing() {
		int nbr = 0;
		string str;
		string Command;
		
		_inbox.Clear();
		
		#region Download list
		Command = "LIST" + _nl;
		Write(Command);

		str = Response();
		if (str.Substring(0,3) != "+OK") {
			throw new Pop3Exception(str);
		}

		while (true) {
			str = Response();
			// A multi-line reply ends with a line holding only a dot. Each other line counts one
			// message, so messages are numbered 1 to n by count and the line's text is not read.
			if (str == ".\r\n") {
				break;
			}
			if (str == "") {
				throw new Pop3Exception("Connection closed by the server");
			}
			nbr++;
			_inbox.Add(new Pop3Message(nbr));
		}
		#endregion

		for (int index = 0; index < nbr; index++) {
			// For five messages, this shows "done 2/5" while the third one is being fetched.
			_statusString = "Downloading inbox - done " + index.ToString()
				+ "/" 
				+ nbr.ToString();
			Pop3Message msg = _inbox[index];
			DownloadMessageHeader(ref msg);
		}

		State = Pop3State.CONNECTED;
		_statusString = "Done";
	}


	private void DownloadMessageHeader(ref Pop3Message msg) {
		#region Download SUBJECT
		string Command;
		// The 0 asks for the headers with no body lines.
		Command = "TOP " + msg.Number + " 0" + _nl;
		Write(Command);

		string str = Response();
		if (str.Substring(0,3) != "+OK") {
			throw new Pop3Exception(str);
		}

		string data = "";
		while (true) {
			str = Response();
			if (str == ".\r\n") {
				break;
			}
			if (str == "") {
				throw new Pop3Exception("Connection closed by the server");
			}
			data = data + str;
		}

		int beginpos;
		int endpos;
		string dataUpper = data.ToUpper();

		// Adding 8 skips "\r\nFROM:" (7 characters) and one space. With no From header, IndexOf
		// gives -1, so beginpos becomes 7.
		beginpos = dataUpper.IndexOf("\r\nFROM:") + 8;
		// If a "<" comes before the line ends, only the address inside the brackets is kept.
		// Otherwise the rest of the line is kept, ending before "\n" but still holding the "\r".
		if (data.IndexOf("<", beginpos) != -1 && data.IndexOf("<", beginpos) < data.IndexOf("\n", beginpos)) {
			beginpos = data.IndexOf("<", beginpos) + 1;
			endpos    = data.IndexOf(">", beginpos);
		}
		else {
			endpos    = data.IndexOf("\n", beginpos);
		}
		msg.From = data.Substring(beginpos, endpos - beginpos);
		
		msg.Subject = "(no subject)";
		beginpos = dataUpper.IndexOf("\r\nSUBJECT:");
		if (beginpos != -1) {
			// Adding 11 skips "\r\nSUBJECT:" and one space, and the -1 drops the "\r" before the
			// "\n".
			beginpos += 11;
			endpos   = data.IndexOf("\n", beginpos) - 1;
			msg.Subject = data.Substring(beginpos, endpos - beginpos);
		}
		#endregion Download subject
	}

	//*********************Inbox stuff*************************************
	
	public Pop3Message GetFullMessage(int messageNbr) {
		Pop3Message msg = _inbox.Find(m => m.Number == messageNbr);
		// A null Body means RETR has not yet run for this message, so a body is downloaded at most
		// once.
		if (msg.Body == null) {
			DownloadMessageBody(ref msg);
		}
		return msg;
	}

	public void DownloadMessageBody(ref Pop3Message msg) {
		#region Download full message

		string Command;
		Command = "RETR " + msg.Number + _nl;
		Write(Command);

		string str = Response();
		if (str.Substring(0,3) != "+OK") {
			throw new Pop3Exception(str);
		}

		msg.retrieved = true;

		string data = "";
		while (true) {
			str = Response();
			if (str == ".\r\n") {
				break;
			}
			if (str == "") {
				throw new Pop3Exception("Connection closed by the server");
			}
			data = data + str;
		}

		string boundary;
		int beginpos;
		int endpos;
		string dataUpper = data.ToUpper();

		// Without a boundary, the body is everything after the first blank line that ends the
		// headers.
		beginpos = dataUpper.IndexOf("BOUNDARY="); //Probably multiple-section message
		if (beginpos == -1) {		
			beginpos = data.IndexOf("\r\n\r\n") + 4; //Single-section message
			msg.Body = data.Substring(beginpos, data.Length - beginpos);
			return;
		}

		// This skips the 9 characters of "BOUNDARY=" and also an opening quote if one is present.
		beginpos += (data[beginpos + 9] == '"') ? 10 : 9;
		endpos    = data.IndexOfAny(new char[] { '"', ';', '\r' }, beginpos) - 2; //Not first ..., but one before last ...
		boundary  = data.Substring(beginpos, endpos - beginpos);
		
		//Find non-attachment part
		
		beginpos = dataUpper.IndexOf("CONTENT-TYPE: TEXT/PLAIN");
		if (beginpos == -1) {
			msg.Body = "[The selected email doesnt contain a plain-text section]";
			return;
		}
		
		int assocEncodingType = dataUpper.IndexOf("CONTENT-TRANSFER-ENCODING", beginpos);
		if (assocEncodingType == -1) {
			// 24 is the length of "CONTENT-TYPE: TEXT/PLAIN", so this checks the character just
			// after it.
			if (data[beginpos+24] == ';') {
				beginpos += 24;
			}
			while (data[beginpos] == ';') {
				beginpos = data.IndexOf(" ", beginpos);
			}
		}
		else {
			beginpos = assocEncodingType;
		}

		beginpos = data.IndexOf("\n", beginpos) + 3;
		endpos  = data.IndexOf(boundary, beginpos) - 4;
		msg.Body = data.Substring(beginpos, endpos - beginpos);
		#endregion Donwload full message
	}

	public void Delete(Pop3Message msg) {
		string Command;
		
		// Other messages keep their numbers after a DELE, so the Number fields of the remaining
		// Inbox items stay valid.
		Command = "DELE " + msg.Number + _nl;
		Write(Command);

		string str = Response();
		if (str.Substring(0,3) != "+OK") {
			throw new Pop3Exception(str);
		}

		_inbox.Remove(msg);
	}

	//************************Transmit stuff**********************************

	private void Write(string message) {

		// ASCIIEncoding turns any character outside ASCII into '?'.
		ASCIIEncoding encoder = new ASCIIEncoding();
		byte[] buffer = encoder.GetBytes(message);

		NetworkStream stream = _tcpClient.GetStream();
		stream.Write(buffer, 0, buffer.Length);
	}


	/// <summary>
	/// Reads one byte at a time until "\n" or 1024 bytes, keeping the "\r\n" at the end. So a line
	/// longer than 1024 bytes comes back in pieces, and "" means the stream ended before any byte
	/// arrived.
	/// </summary>
	private string Response() {
		ASCIIEncoding encoder = new ASCIIEncoding();
		byte[] buffer = new byte [1024];

		NetworkStream stream = _tcpClient.GetStream();
		int i = 0;
		while (i < 1024) {
			byte[] lastRead = new byte[2];
			int result = stream.Read(lastRead, 0, 1);

			if (result != 1) {
				break;
			}

			buffer[i] = lastRead[0];
			i++;

			if (lastRead[0] == '\n') {
				break;
			}
		}
		string str = encoder.GetString(buffer, 0, i);
		return str;
	}

}
