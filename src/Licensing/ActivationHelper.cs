/*
 * Wraps one licensing runtime session for RobotStudio at the current version, opened in the static
 * constructor and shared by all three methods. It checks activation keys, builds the byte request
 * sent to activate a key, and installs returned license data while enforcing rules between
 * commercial and Internal licenses.
 */
using System;
using System.Linq;
using Microsoft.Licensing;
using DRAVEVIO.Robotics.RobotStudio;
using RobotStudio.API.Internal;

namespace RobotStudio.Licensing
{
	static class ActivationHelper
	{
		static SLMRuntime m_slm;

		/// <summary>
		/// Runs once before any member is used, so every method below works against this open
		/// session.
		/// </summary>
		static ActivationHelper()
		{
			m_slm = new SLMRuntime("<PERMUTATION_ID>");
			m_slm.OpenSession("RobotStudio", DRAVEVIO.Robotics.RobotStudio.LicenseValidator.CurrentVersion);
		}

		internal static bool CheckKey(string activationKey)
		{
			try
			{
				// Only whether opening throws matters; the opened key object is not used further.
				IActivationKey key = m_slm.Licenses.OpenActivationKey(activationKey);
				return true;
			}
			catch
			{
				// key invalid
				return false;
			}
		}

		internal static byte[] CreateActivationRequest(string activationKey)
		{
			ILicenseRequestBuilder builder = m_slm.Activation.CreateLicenseRequestBuilder(activationKey, "RobotStudio", LicenseValidator.CurrentVersion);
			// The available license stores are added to the request before CreateRequest
			// serializes it.
			builder.AddAvailableLicenseStores();
			ILicenseRequest request = builder.CreateRequest();
			return request.GetAsByteArray();
		}

		internal static void InstallLicense(byte[] licData, out string activationKey)
		{
			ILicense lic = m_slm.Licenses.OpenLicense(licData);
			activationKey = lic.ActivationKey;
			if (lic.LicenseLevel == LicenseLevel.ProductionLicense)
			{
				// A production license is refused while any valid installed license for this
				// version has the Internal feature.
				if (m_slm.Licenses.GetLicenses("RobotStudio", LicenseValidator.CurrentVersion).Any(l => l.IsValid && l.Features.Contains("Internal")))
				{
					throw new ApplicationException("Not allowed to install commercial license over internal license.");
				}
			}
			else
			{
				if (lic.Features.Contains("Internal"))
				{
					// uninstall previous trial key
					ILicense trialLic = m_slm.Licenses.GetLicense("<TRIAL_LICENSE_KEY>");
					if (trialLic != null)
					{
						trialLic.Uninstall();
					}
				}
			}
			// Installation and cache invalidation happen before the version check, so a license
			// with another version is already installed when the exception below is thrown.
			m_slm.Licenses.InstallLicense(lic);
			APIHelper.InvalidateCachedLicenseInformation();
			if (lic.ProductVersion != LicenseValidator.CurrentVersion)
			{
				throw new ApplicationException("Invalid license version '" + lic.ProductVersion + "'");
			}
			UsageLogger.Log(new string[] { "InstalledLicense", activationKey, string.Join(";", lic.Features.Select(f => f.Name)) });
		}
	}
}
