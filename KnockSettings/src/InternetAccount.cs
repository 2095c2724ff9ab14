/*
 * Holds one mail account's names, servers, address and flags, with a default timeout of 300 and
 * default ports of 110 and 25.
 */
using System;

namespace KnockSettings
{
	public class InternetAccount
	{
		public String accountName = "";
		public String userName = "";
		public String popServer = "";
		public String smtpServer = "";
		public String emailAddress = "";
		public int timeOut = 300;
		private int popPort = 110;
		private int smtpPort = 25;
		public String subKeyName;
		public bool modify = false;
		public bool defaultAddress = false;

		/// <summary>
		/// Only the two ports are reached through properties; the other fields are set directly.
		/// </summary>
		public int PopPort
		{
			get	{return popPort;}
			set {popPort = value;}
		}
		public int SmtpPort
		{
			get {return smtpPort;}
			set {smtpPort = value;}
		}


	}
}
