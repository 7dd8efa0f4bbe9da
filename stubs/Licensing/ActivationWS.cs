// Stand-in for the licensing vendor's activation web service client
// (Microsoft.Licensing.ActivationWS): a plain SOAP client of the address it is given.
using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Microsoft.Licensing.ActivationWS
{
	/// <summary>
	/// ActivateLicense sends the request bytes and options to the service and waits for the reply.
	/// ActivateLicenseAsync raises ActivateLicenseCompleted instead, and reading Result there
	/// rethrows any error or cancellation before it returns the licence bytes.
	/// </summary>
	public delegate void ActivateLicenseCompletedEventHandler(object sender, ActivateLicenseCompletedEventArgs e);

	public class ActivateLicenseCompletedEventArgs : AsyncCompletedEventArgs
	{
		readonly object[] _results;

		internal ActivateLicenseCompletedEventArgs(object[] results, Exception error, bool cancelled, object state)
			: base(error, cancelled, state)
		{
			_results = results;
		}

		/// <summary>The licence file the service issued.</summary>
		public byte[] Result
		{
			get
			{
				RaiseExceptionIfNecessary();
				return (byte[])_results[0];
			}
		}
	}

	[WebServiceBinding(Name = "ActivationWSSoap", Namespace = "urn:licensing:activation")]
	public class ActivationWS : SoapHttpClientProtocol
	{
		public event ActivateLicenseCompletedEventHandler ActivateLicenseCompleted;

		[SoapDocumentMethod("urn:licensing:activation/ActivateLicense", RequestNamespace = "urn:licensing:activation", ResponseNamespace = "urn:licensing:activation")]
		public byte[] ActivateLicense(byte[] request, string options)
		{
			return (byte[])Invoke("ActivateLicense", new object[] { request, options })[0];
		}

		public void ActivateLicenseAsync(byte[] request, string options)
		{
			InvokeAsync("ActivateLicense", new object[] { request, options }, r =>
			{
				var args = (InvokeCompletedEventArgs)r;
				ActivateLicenseCompleted?.Invoke(this, new ActivateLicenseCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
			}, null);
		}
	}
}
