/*
 * Message-only exception, thrown when a native upload returns no response.
 */
using System;

namespace Portal.Classes
{
	class PortalException : System.Exception
	{
		public PortalException(string sMessage) : base(sMessage)
		{
		}
	}
}
