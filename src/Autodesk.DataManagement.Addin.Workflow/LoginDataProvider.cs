/*
 * Holds the connection parameters, set once in the constructor, that Login reads.
 */
using Autodesk.DataManagement.Addin.Framework.Currency;

namespace Autodesk.DataManagement.Addin.Workflow {
	public class LoginDataProvider : DataProviderAdaptor, ILoginDataProvider {

		public LoginDataProvider(ConnectParam param) {
			ConnectParam = param;
		}

		public ConnectParam ConnectParam { get; private set; }

	}
}
