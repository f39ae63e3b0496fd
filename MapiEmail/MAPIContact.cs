/*
 * Holds one item's data as public strings plus four ArrayLists of recipient data. The constructor
 * creates all four lists empty, so callers can add to them without null checks.
 */
using System;
using System.Collections;

namespace MapiEmail
{
    public class MAPIContact
	{
		public String ID;	
		public String DisplayName;
		public String Email1;
		public String Email2;
		public String Email3;
		public String SenderName;
		public String SenderEmail;
		public String SenderEntryID;
		public String ReceivedByName;
		public String ReceivedByEmail;
		public String Body;
		public ArrayList RecipientIDs;
		public ArrayList RecipientEmails;
		public ArrayList TOEmails;
		public ArrayList CCEmails;
		public MAPIContact()
		{
			RecipientIDs = new ArrayList();
			RecipientEmails = new ArrayList();
			TOEmails = new ArrayList();
			CCEmails = new ArrayList();
		} 
	}
}
