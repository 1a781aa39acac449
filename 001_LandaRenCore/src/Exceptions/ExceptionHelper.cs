/*
 * Searches and formats exception chains by following InnerException links recursively from a
 * starting exception. The two IsExceptionFound overloads stop at the first exception that has an
 * exact runtime type or contains a message fragment. ExceptionAsHtml and ExceptionAsText render
 * every exception in the chain, outermost first, as one HTML or plain-text block. A null start
 * yields false or an empty string.
 */
using System;
using System.Text;

namespace LandaRen.Core.Exceptions
{
	public static class ExceptionHelper
	{
		public static bool IsExceptionFound(Exception startPoint, Type exceptionToFind)
		{
			var isFound = false;

			if (startPoint != null)
			{
				// Exact type comparison, so a derived exception type does not match its base type.
				if (startPoint.GetType() == exceptionToFind)
				{
					return true;
				}
				if (startPoint.InnerException != null)
				{
					isFound = IsExceptionFound(startPoint.InnerException, exceptionToFind);
				}
			}
			return isFound;
		}

		public static bool IsExceptionFound(Exception startPoint, string messageToFind)
		{
			var isFound = false;

			if (startPoint != null)
			{
				// Only non-empty messages are searched; a null message becomes empty through the
				// concatenation and is skipped.
				if (string.CompareOrdinal(startPoint.Message + string.Empty, string.Empty) != 0)
				{
					//if the exception message contains the description of the exception we are looking for then return true
					if (startPoint.Message.ToLower().IndexOf(messageToFind?.ToLower(), StringComparison.Ordinal) != -1)
					{
						return true;
					}
				}
				if (startPoint.InnerException != null)
				{
					isFound = IsExceptionFound(startPoint.InnerException, messageToFind);
				}
			}
			return isFound;
		}

		public static string ExceptionAsHtml(Exception startPoint)
		{
			if (startPoint == null)
			{
				return string.Empty;
			}
			try
			{
				var buffer = new StringBuilder();
				buffer.Append("Exception: ");
				buffer.Append(startPoint.GetType());
				buffer.Append("<br />");
				buffer.AppendFormat("Source: {0}<br/>", string.IsNullOrEmpty(startPoint.Source) ? "NOT FOUND" : startPoint.Source);
				buffer.AppendFormat("Message: <span style=\"font-weight:bold; color: red;\">{0}</span><br/>", string.IsNullOrEmpty(startPoint.Message) ? "NOT FOUND" : startPoint.Message);
				// A line break is put before each '     at' frame marker so the frames show on
				// separate lines inside the pre block.
				buffer.AppendFormat("Stack Trace: <pre><code>{0}</code></pre><br/><br/>", string.IsNullOrEmpty(startPoint.StackTrace) ? "NOT FOUND" : startPoint.StackTrace.Replace("     at", Environment.NewLine + "     at"));
				// Recursion ends when InnerException is null, which returns an empty string.
				buffer.Append(ExceptionAsHtml(startPoint.InnerException));
				return buffer.ToString();
			}
			catch
			{
				// If building the block fails, only this exception's own message is returned and
				// the inner chain is dropped.
				return startPoint.Message;
			}
		}

		public static string ExceptionAsText(this Exception startPoint)
		{
			try
			{
				if (startPoint == null)
				{
					return string.Empty;
				}
				var buffer = new StringBuilder();
				buffer.Append($"Exception: {startPoint.GetType()}");
				buffer.Append(Environment.NewLine);
				var source = string.IsNullOrWhiteSpace(startPoint.Source) ? "NOT FOUND" : startPoint.Source;
				buffer.Append("Source: " + source);
				buffer.Append(Environment.NewLine);
				var message = string.IsNullOrWhiteSpace(startPoint.Message) ? "NOT FOUND" : startPoint.Message;
				buffer.Append("Message: " + message);
				buffer.Append(Environment.NewLine);
				var stackTrace = string.IsNullOrWhiteSpace(startPoint.StackTrace) ? "NOT FOUND" : startPoint.StackTrace.Replace("     at", Environment.NewLine + "     at");
				buffer.Append("Stack Trace: " + stackTrace);
				buffer.Append(Environment.NewLine);
				buffer.Append(ExceptionAsText(startPoint.InnerException));
				return buffer.ToString();
			}
			catch
			{
				return startPoint?.Message;
			}
		}
	}
}
