using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace Paratext.Data
{
	/// <summary>
	/// A server answered a request with an HTTP error status.
	/// </summary>
	public class HttpException : Exception
	{
		/// <summary>
		/// The status the server answered with.
		/// </summary>
		public HttpStatusCode StatusCode { get; }

		private HttpException(string message, HttpStatusCode statusCode, Exception innerException)
			: base(message, innerException)
		{
			StatusCode = statusCode;
		}

		/// <summary>
		/// Makes the exception for a protocol error of the request. The status comes from the error's
		/// response, or, when it has none (a SOCKS reply or an error raised by the caller), from the
		/// "(404)" in its message; failing both it is BadRequest.
		/// </summary>
		public static HttpException Create(WebException e, GenericRequest request)
		{
			var status = HttpStatusCode.BadRequest;
			var body = "";
			if (e.Response is HttpWebResponse response)
			{
				status = response.StatusCode;
				using (var reader = new StreamReader(response.GetResponseStream()))
					body = reader.ReadToEnd();
			}
			else
			{
				var match = Regex.Match(e.Message, @"\((\d{3})\)");
				if (match.Success)
					status = (HttpStatusCode)int.Parse(match.Groups[1].Value);
			}

			var message = $"{e.Message} {request.Method} {request.Address}";
			if (!string.IsNullOrWhiteSpace(body))
				message += ": " + body.Trim();
			return new HttpException(message, status, e);
		}
	}
}
