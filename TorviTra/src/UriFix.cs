/*
 * Rewrites URL schemes and maps app domains to package or store identifiers through three
 * dictionaries filled by the Register methods; unmatched input returns unchanged.
 */
using System;
using TorviTra.Interfaces;
using System.Collections.Generic;
using LanriVex.Extensions;

namespace TorviTra
{
	public class UriFix : IUriFix
	{
		protected Dictionary<string, string> FixSchemeMap;
		protected Dictionary<string, string> PackageIdMap;
		protected Dictionary<string, string> AppStoreIdMap;

		/// <summary>
		/// Evaluates to 65535 - 16 = 65519.
		/// </summary>
		public int LocalUriMaxLength { get { return 0XFFFF - 16; } }

		public UriFix()
		{
			FixSchemeMap = new Dictionary<string, string>();
			PackageIdMap = new Dictionary<string, string>();
			AppStoreIdMap = new Dictionary<string, string>();
		}

		public void RegisterSchemeFix(Dictionary<string, string> matches) {
			FixSchemeMap = FixSchemeMap.MergeRight(matches);
		}

		public void RegisterPackageId(Dictionary<string, string> matches){
			PackageIdMap = PackageIdMap.MergeRight(matches);
		}


		public void RegisterAppStoreId(Dictionary<string, string> matches)
		{
			AppStoreIdMap = AppStoreIdMap.MergeRight(matches);
		}

		public string FixScheme(string url) {
			// Uri throws on a null, relative or malformed url, even when no scheme fix is
			// registered.
			var uri = new Uri(url);
			string scheme = uri.Scheme;

			if (FixSchemeMap.ContainsKey(scheme))
			{
				var builder = new UriBuilder(url);
				builder.Scheme = FixSchemeMap[scheme];
				if (uri.IsDefaultPort)
				{
					builder.Port = -1;
				}
				return builder.Uri.ToString();
			}
			return url;
		}

		public string DomainToPackageId(string appDomain) {
			if(PackageIdMap.ContainsKey(appDomain)) {
				return PackageIdMap[appDomain];
			}

			return appDomain;
		}

		public string DomainToAppStoreId(string appDomain)
		{
			if (AppStoreIdMap.ContainsKey(appDomain))
			{
				return AppStoreIdMap[appDomain];
			}

			return appDomain;
		}
	}
}
