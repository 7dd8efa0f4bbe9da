// Stand-in for the licensing library (Microsoft.Licensing): it parses activation keys and builds
// activation requests locally, but holds no licence and accepts none.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Licensing
{
	/// <summary>
	/// Keys must be five groups of five letters or digits joined by dashes, and they are
	/// upper-cased. A request is XML sent as UTF-8, holding the key, product, version, machine name
	/// and UTC creation time. Opening or installing a licence throws, lookups find none, and the
	/// runtime ignores its permutation id.
	/// </summary>
	public class NotLicensedException : Exception
	{
		public NotLicensedException(string message) : base(message) { }
	}

	public enum LicenseLevel { ProductionLicense, NonProductionLicense }

	public interface IActivationKey
	{
		string Key { get; }
	}

	public interface IFeature
	{
		string Name { get; }
	}

	public class FeatureCollection : List<IFeature>
	{
		public bool Contains(string name) { return this.Any(f => f.Name == name); }
	}

	public interface ILicense
	{
		string ActivationKey { get; }
		LicenseLevel LicenseLevel { get; }
		FeatureCollection Features { get; }
		bool IsValid { get; }
		string ProductVersion { get; }
		void Uninstall();
	}

	public interface ILicenseRequest
	{
		byte[] GetAsByteArray();
	}

	public interface ILicenseRequestBuilder
	{
		void AddAvailableLicenseStores();
		ILicenseRequest CreateRequest();
	}

	class ActivationKey : IActivationKey
	{
		public string Key { get; set; }
	}

	class LicenseRequest : ILicenseRequest, ILicenseRequestBuilder
	{
		readonly XElement _request;

		public LicenseRequest(string key, string product, string version)
		{
			_request = new XElement("LicenseRequest",
				new XAttribute("key", key), new XAttribute("product", product), new XAttribute("version", version),
				new XAttribute("machine", System.Environment.MachineName), new XAttribute("created", DateTime.UtcNow.ToString("o")));
		}

		public void AddAvailableLicenseStores()
		{
			_request.Add(new XElement("Store", new XAttribute("name", "User")));
		}

		public ILicenseRequest CreateRequest() { return this; }

		public byte[] GetAsByteArray() { return Encoding.UTF8.GetBytes(_request.ToString()); }
	}

	public class LicenseStore
	{
		/// <summary>Parses a key of five groups of five letters or digits, e.g. ABCDE-12345-...</summary>
		public IActivationKey OpenActivationKey(string key)
		{
			if (key == null || !Regex.IsMatch(key, "^[A-Za-z0-9]{5}(-[A-Za-z0-9]{5}){4}$"))
				throw new ArgumentException("Not a well-formed activation key.");
			return new ActivationKey { Key = key.ToUpperInvariant() };
		}

		public ILicense OpenLicense(byte[] data)
		{
			throw new NotLicensedException("The licence data is not valid.");
		}

		public IEnumerable<ILicense> GetLicenses(string product, string version) { return new ILicense[0]; }

		public ILicense GetLicense(string activationKey) { return null; }

		public void InstallLicense(ILicense license)
		{
			throw new NotLicensedException("The licence cannot be installed.");
		}
	}

	public class LicenseActivation
	{
		public ILicenseRequestBuilder CreateLicenseRequestBuilder(string activationKey, string product, string version)
		{
			return new LicenseRequest(activationKey, product, version);
		}
	}

	public class SLMRuntime
	{
		public SLMRuntime(string permutationId)
		{
			Licenses = new LicenseStore();
			Activation = new LicenseActivation();
		}

		public LicenseStore Licenses { get; private set; }
		public LicenseActivation Activation { get; private set; }

		public void OpenSession(string product, string version) { }
	}
}
