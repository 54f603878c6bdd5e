using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Configuration;
using System.Net.Mail;
using System.Diagnostics;

namespace Rentara.Domain
{
    [Serializable()]
    public class NBMailMessage
    {
        private MailAddressCollection m_toList = null;
        private String m_extraAddresses = "";
        private MailAddress m_from = null;
        private String m_subject = null;
        private String m_body = null;
        private SmtpClient m_smtpProvider = null;

        public MailAddressCollection ToList
        {
            get
            {
                return m_toList;
            }
            set
            {
                m_toList = value;
            }
        }

        public String ExtraAddresses
        {
            get
            {
                return m_extraAddresses;
            }
            set
            {
                m_extraAddresses = value;
            }
        }

        public MailAddress From
        {
            get
            {
                return m_from;
            }
            set
            {
                m_from = value;
            }
        }
        public String Subject
        {
            get
            {
                return m_subject;
            }
            set
            {
                m_subject = value;
            }
        }
        public String Body
        {
            get
            {
                return m_body;
            }
            set
            {
                m_body = value;
            }
        }
        public SmtpClient SmtpProvider
        {
            get
            {
                return m_smtpProvider;
            }
            set
            {
                m_smtpProvider = value;
            }
        }
		public NBMailMessage () : base()
		{

		}
        public NBMailMessage(NBUserList toList, string fromAddress, string subject, string body, string smtpServer)
        {
            ToList = new MailAddressCollection();
            foreach (NBUser item in toList)
            {
                if(String.IsNullOrEmpty(item.Email))
                {
#if DEBUG
                    Debug.WriteLine("Empty Address:" + item.DisplayName + "(" + item.Email + ")");
#endif
                }
                else 
                ToList.Add(new MailAddress(item.Email,item.DisplayName));
            }
            From = new MailAddress(fromAddress);
            Subject = subject;
            Body = body;
            SmtpProvider = new SmtpClient(smtpServer);
       }

        public static void SendMessage(string toAddress, string fromAddress, string subject, string body, string smtpServer)
        {
            using (SmtpClient c = new SmtpClient(smtpServer))
            using (MailMessage m = new MailMessage(fromAddress,toAddress,subject,body))
                c.Send(m);
        }

        public int SendMessages()
        {
            int retval = 0;
            foreach (MailAddress item in ToList)
            {
                MailMessage m = new MailMessage(From.Address, item.Address, Subject, Body);
                SmtpProvider.Send(m);
                retval++;
            }
            if (ExtraAddresses.Length > 0)
            {
                MailMessage m = new MailMessage(From.Address, ExtraAddresses, Subject, Body);
                SmtpProvider.Send(m);
                retval++;
            }
            return retval;
        }
    }

    [Serializable()]
    public class NBMailMessageList : List<NBMailMessage>
    {

    }
}
