/*
 * Declares scheme rewriting and domain-to-identifier lookups backed by registrable string maps,
 * plus a maximum local URI length.
 */
using System.Collections.Generic;

namespace TorviTra.Interfaces
{
	public interface IUriFix
	{
		string FixScheme(string url);

		string DomainToPackageId(string appDomain);

		string DomainToAppStoreId(string appDomain);

		void RegisterSchemeFix(Dictionary<string, string> matches);

		void RegisterPackageId(Dictionary<string, string> matches);

		void RegisterAppStoreId(Dictionary<string, string> matches);

		int LocalUriMaxLength { get; }
	}
}
