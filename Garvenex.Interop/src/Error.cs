/*
 * Turns the native library's last-error state into .NET exceptions. GetLast reads the error type
 * and message, maps known file error types to standard IO exceptions, and maps anything else to
 * Error carrying the native type name.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvenex
{
	public class Error : Exception
    {
        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall,
						ExactSpelling = true)]
		protected extern static IntPtr GARVENEX_GetLastErrorMessage();

        [DllImport("garvenex.dll", CallingConvention = CallingConvention.StdCall,
						ExactSpelling = true)]
		protected extern static IntPtr GARVENEX_GetLastErrorType();

        /// <summary>
        /// Returns an empty string when the library reports no message pointer; LastErrorType below
        /// does the same.
        /// </summary>
        internal static string LastErrorMessage
        {
            get
            {
				IntPtr pLastError = GARVENEX_GetLastErrorMessage();
                if (pLastError == IntPtr.Zero) return "";
				return Utils.getStringFromIntPtr(pLastError);
            }
        }

        internal static string LastErrorType
        {
            get
            {
				IntPtr pLastError = GARVENEX_GetLastErrorType();
				if (pLastError == IntPtr.Zero) return "";
				return Utils.getStringFromIntPtr(pLastError);
			}
        }

        public string DllExceptionType { get; protected set; }

		public static Exception GetLast()
		{
			string sError = LastErrorType;
			// An empty or missing type means no error is pending, so null is returned and the
			// message is never read.
			if (!string.IsNullOrEmpty(sError))
			{
				string sMsg = LastErrorMessage;
				if (string.IsNullOrEmpty(sMsg)) sMsg = "Unknown exception";

				// Example: type "FileNotFoundError" with an empty message yields
				// FileNotFoundException("Unknown exception"); both "FileCorruptedError" and
				// "FileError" map to FileLoadException.
				switch (sError)
				{
					case "FileAccessDeniedError":
						return new UnauthorizedAccessException(sMsg);

					case "FileFormatNotSupportedError":
						return new global::System.IO.FileFormatException(sMsg);

					case "FileCorruptedError":
						return new global::System.IO.FileLoadException(sMsg);

					case "FileNotFoundError":
						return new global::System.IO.FileNotFoundException(sMsg);

					case "FileError":
						return new global::System.IO.FileLoadException(sMsg);

					default:
						return new Error(sError, sMsg);
				}
			}

			return null;
		}

		/// <summary>
		/// Throws only when GetLast found a pending error type; otherwise it returns quietly.
		/// </summary>
		public static void ThrowLastIfAvailable()
		{
			Exception e = GetLast();
			if (e != null) throw e;
		}

		internal Error(string sType, string message) : base(message)
		{
            Source = "Garvenex.Interop";
            DllExceptionType = sType;
		}

		public override string ToString()
        {
            return "Garvenex.Interop.Error(" + DllExceptionType + "): " + base.ToString();
        }
	}
}
