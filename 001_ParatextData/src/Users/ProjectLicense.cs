using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SIL.Scripture;

using PtxUtils;
using Paratext.Data.RegistryServerAccess;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Text;
using Paratext.Data.ProjectFileAccess;

namespace Paratext.Data.Users
{
	/// <summary>Class to decode and validate a Project License.</summary>
	public sealed class ProjectLicense
	{
		/// <summary>License file name</summary>
		public const string licenseFileName = "license.json";
		const string publisherStr = "publisher";
		const string translatorStr = "translator";

		#region RSA signature handling
		// signature items needed for validation (must match backend generation)
		static readonly byte[] sharedM = { // RSA public key modulus
				0x00,
			};
		static readonly RSACryptoServiceProvider cryptoServiceProvider;
		#endregion

		/// <summary>
		/// The key is imported once and shared by every instance for VerifyData.
		/// </summary>
		static ProjectLicense()
		{
			// setup cryptoServiceProvider with modulus and exponent
			RSAParameters param;
			param = new RSAParameters {
				Modulus = sharedM,
				Exponent = new byte[] { 0x01, 0x00, 0x01 }
			};
			cryptoServiceProvider = new RSACryptoServiceProvider();
			cryptoServiceProvider.ImportParameters(param);
		}

		private readonly List<string> licensedOrgs;
		private readonly bool isLimited = true;
		private readonly DateTime issuedDate;
		private readonly DateTime? expirationDate;
		private readonly HexId projectId;
		private readonly bool isInvalid;
		private readonly bool isPublishable;
		private readonly string licenseJsonText;
		private readonly string registryId;

		/// <summary>Construct a License for this project. Set a flag to mark any invalid license</summary>
		public ProjectLicense(ScrText scrText)
		{
			// Determine whether a valid license is found
			string jsonText = scrText.FileManager.Exists(licenseFileName) ?
				scrText.FileManager.ReadAllText(licenseFileName) : null;
			licenseJsonText = jsonText;
			// A missing file is not treated as invalid, but isLimited keeps its initializer value
			// true, so IsLimitedLicense is still true.
			if (jsonText == null)
			{
				isInvalid = false;      // no license == no need to mark license invalid
				return;
			}

			// Parse our license and validate
			// Announce errors when parts of the license are not valid
			JObject projectLicense = ErrorUtils.IgnoreErrors(
				"Failure to parse JSON license will treat license as invalid",
				() => JObject.Parse(jsonText));
			// Invalid when the signature check fails or the licensed id matches neither this
			// project nor, for sharing types, its base project.
			isInvalid = !ValidateLicense(projectLicense, out projectId, out registryId, out issuedDate, out isPublishable,
												out licensedOrgs, out expirationDate)
									|| !LicenseValidForProject(projectId, scrText);

			// If license is marked invalid in any way assume it is limited
			isLimited = isInvalid;
		}

		/// <summary>constructor for licenses where no paratext user account validation is needed</summary>
		public ProjectLicense(JObject projectLicense)
		{
			projectLicense = projectLicense ?? throw new ArgumentNullException("projectLicense");
			// The clone leaves the caller's object untouched. "role" is removed only from the
			// copy, and it is not part of the signed fields.
			projectLicense = (JObject)projectLicense.DeepClone();
			projectLicense.Remove("role");
			// JsonText holds DOS line endings here, while the file-based constructor keeps the
			// text as read.
			licenseJsonText = projectLicense.ToString().Unix2Dos();

			isInvalid = !ValidateLicense(projectLicense, out projectId, out registryId, out issuedDate, out isPublishable,
				out licensedOrgs, out expirationDate);
			isLimited = isInvalid;
		}

		/// <summary>True when current license does not cover any edit allowances</summary>
		public bool IsLimited => isLimited;

		/// <summary>Test if the license is expired.</summary>
		/// <returns>True if the license has an expired date and it is in the past</returns>
		public bool IsExpired => expirationDate.HasValue && DateTime.Now > (DateTime?)expirationDate;

		/// <summary>Test if license is readably invalid. (e.g. when json is inaccessible)</summary>
		/// <returns>True if the license is not readable for any reason</returns>
		public bool IsInvalid => isInvalid;

		/// <summary>True when the license is invalid, limited or expired</summary>
		public bool IsLimitedLicense => IsInvalid || IsLimited || IsExpired;

		/// <summary>Determine if we should get a publishing license</summary>
		/// <returns>True if publishing terms are valid</returns>
		public bool IsPublishable => isPublishable;

		///<summary> Get all organizations added to the license file </summary>
		/// <returns>NULL if data not present</returns>
		public IEnumerable<string> LicensedOrgs => licensedOrgs;

		/// <summary>Get the project ID the license is for</summary>
		/// <returns>NULL if project data not present</returns>
		public HexId ProjectId => projectId;

		/// <summary>Get the registry id (name) of the license in the online registry</summary>
		public string RegistryId => registryId;

		/// <summary>Get the date for when the license was issued</summary>
		/// <returns>DateTime for when the license was issued</returns>
		public DateTime IssuedDate => issuedDate;

		/// <summary>Get the Memory image of the JSON license text</summary>
		/// <returns>NULL license text is not read yet</returns>
		public string JsonText => licenseJsonText;

		/// <summary>Check if this license is applicable to the indicated project</summary>
		public bool IsValidForProject(ScrText scrText)
		{
			return LicenseValidForProject(projectId, scrText);
		}

		#region Private license helper methods

		/// <summary>Read and validate the license.</summary>
		/// <returns>True when license signature and project metadata can be verified as valid</returns>
		static bool ValidateLicense(JObject projectLicense, out HexId projectId, out string registryId, out DateTime issuedDate,
												out bool isPublishable, out List<string> licensedOrgs, out DateTime? expirationDate)
		{
			// set return values to safe init values
			projectId = null;
			// These defaults are what callers see whenever validation returns early.
			registryId = "";
			issuedDate = default(DateTime);
			isPublishable = false;
			licensedOrgs = new List<string>();
			expirationDate = null;

			if (projectLicense == null)
				return false;

			// Pull apart the license into its metadata and needed fields
			// set what license types are present on the license

			// no sense to try to check license signatures if the license is mocked.
			if (!projectLicense.TryGetValue("signature", out JToken value) || string.IsNullOrEmpty(value.Value<string>()))
				return false;

			string signature = value.Value<string>();
			if (!projectLicense.TryGetValue("licensedToParatextId", out value))
				return false;
			// projectId is assigned before the later early returns, so it can be set even when
			// validation fails.
			projectId = HexId.FromStr((string)value);

			// make sure license has a type but don't necessarily reject if type does not make sense.
			if (!projectLicense.TryGetValue("type", out value))
				return false;

			// Any type other than "publisher" is signed as "translator".
			isPublishable = (string)value == publisherStr;

			if (projectLicense.TryGetValue("issuedAt", out value))
				issuedDate = (DateTime)value;

			if (projectLicense.TryGetValue("_id", out value))
				registryId = (string)value;

			if (projectLicense.TryGetValue("expiresAt", out value))
				expirationDate = string.IsNullOrEmpty(value.Value<string>()) ? default(DateTime?) : (DateTime?)value;

			// A revoked license fails validation even with a correct signature.
			bool revoked = false;
			if (projectLicense.TryGetValue("revoked", out value))
				revoked = (bool)value;

			// Get the organizations that this license covers
			if (projectLicense.TryGetValue("licensedToOrgs", out value) && value is JContainer)
				licensedOrgs = ((JContainer)value).Select(t => (string)t).ToList();

			// write all the metadata in a field by field order
			using (MemoryStream stream = new MemoryStream())
			{
				// The signed message must be rebuilt byte for byte in the signer's order: type,
				// NUL, project id, NUL, expiration (empty when absent), NUL, then each org
				// followed by NUL. For a translator license with no expiry and orgs "a" and "b",
				// this is "translator\0<id>\0\0a\0b\0". With ASCII encoding, non-ASCII characters
				// are written as '?'.
				using (StreamWriter sw = new StreamWriter(stream, Encoding.ASCII))
				{
					// write these fields here: Type, Id, Expiration, orgs
					sw.Write(isPublishable ? publisherStr : translatorStr);
					sw.Write('\0');
					sw.Write(projectId);
					sw.Write('\0');
					// The expiration must use this exact UTC millisecond format to match the
					// signed bytes.
					if (expirationDate != null)
						sw.Write(expirationDate.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));

					sw.Write('\0');
					foreach (string org in licensedOrgs)
					{
						sw.Write(org);
						sw.Write('\0');
					}
				}

				// The using block around the writer has ended, so its output is flushed before
				// ToArray. ToArray still works on a closed MemoryStream. A signature that is not
				// valid base64 throws FormatException rather than returning false.
				byte[] signatureBytes = Convert.FromBase64String(signature);

				// verify license against packed metadata
				return !revoked &&
					cryptoServiceProvider.VerifyData(stream.ToArray(), "SHA384", signatureBytes);
			}
		}

		/// <summary>Check if this license is applicable to the indicated project</summary>
		/// <param name="projectId">Project Guid that this license covers</param>
		/// <param name="scrText">project the license is for</param>
		/// <returns>True if the license is applicable to the project</returns>
		static bool LicenseValidForProject(HexId projectId,
			ScrText scrText)
		{
			// A direct Guid match is accepted first. Otherwise the license is accepted only
			// through the base project for types that share the parent's license.
			if (scrText.Guid == projectId)
				return true;

			// if this project shares the base project license then we accept when only the base project matches the license
			return scrText.Settings.TranslationInfo.Type.SharesProjectLicenseWithParent() &&
				scrText.Settings.TranslationInfo.BaseProjectGuid == projectId;
		}
		#endregion
	}

	public static class ProjectLicenseTypeExtensions
	{
		/// <summary>
		/// Used to determine if the license is valid for a project so we can err on the side of not allowing
		/// things like online editing, links to external resources and such
		/// </summary>
		public static bool IsValidRegisteredProject(this ProjectLicenseType licenseType)
		{
			// Resources, projects without a license and inaccessible projects never count as
			// registered.
			return licenseType != ProjectLicenseType.Resource &&
			       licenseType != ProjectLicenseType.None &&
			       licenseType != ProjectLicenseType.Inaccessible;
		}
	}
}
