/*
 * Holds one recorded error: the exception's source, message and stack trace, with the request URL,
 * the user name and the time of capture, each as a read-write property. The exception constructor
 * fills everything but ErrorId, which stays 0 until set.
 */
using System;

namespace Rentara.Domain
{
	public class ErrorLog
	{
		/// <summary>
		/// Leaves every field at its default so a record can be filled through the setters.
		/// </summary>
		public ErrorLog()
		{
		}

		public ErrorLog(Exception exception, string url, string userName)
		{
			m_url = url;
			m_source = exception.Source;
			m_message = exception.Message;
			m_stackTrace = exception.StackTrace;
			m_userName = userName;
			// Local time of the machine, not UTC.
			m_errorDate = DateTime.Now;
		}

		#region Fields

		

		int m_errorId;
		public int ErrorId
		{
			get { return m_errorId; }
			set { m_errorId = value; }
		}

		string m_url;
		public string Url
		{
			get { return m_url; }
			set { m_url = value; }
		}

		string m_source;
		public string Source
		{
			get { return m_source; }
			set { m_source = value; }
		}

		string m_message;
		public string Message
		{
			get { return m_message; }
			set { m_message = value; }
		}

		string m_stackTrace;
		public string StackTrace
		{
			get { return m_stackTrace; }
			set { m_stackTrace = value; }
		}

		string m_userName;
		public string UserName
		{
			get { return m_userName; }
			set { m_userName = value; }
		}

		DateTime m_errorDate;
		public DateTime ErrorDate
		{
			get { return m_errorDate; }
			set { m_errorDate = value; }
		}

		#endregion 
	}
}
