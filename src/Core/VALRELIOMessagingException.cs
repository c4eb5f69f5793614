/*
 * Messaging exception whose error codes carry the "MSG" prefix. Each constructor forwards the
 * error code, optional format parameters and an optional inner exception to VALRELIOException.
 */
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Messaging.Core
{
	public class VALRELIOMessagingException : VALRELIOException
	{
		protected override string ErrorCodePrefix
		{
			get
			{
				return "MSG";
			}
		}

		/// <summary>
		/// The null binds to the params array itself, so the base receives a null parameters array
		/// rather than one that holds null.
		/// </summary>
		public VALRELIOMessagingException(string errorCode) : this(errorCode, null)
		{
		}

		public VALRELIOMessagingException(string errorCode, params object[] parameters) : base(errorCode, parameters)
		{
		}

		public VALRELIOMessagingException(System.Exception innerException, string errorCode) : this(innerException, errorCode, null)
		{
		}

		public VALRELIOMessagingException(System.Exception innerException, string errorCode, params object[] parameters) : base(innerException, errorCode, parameters)
		{
		}
	}
}
