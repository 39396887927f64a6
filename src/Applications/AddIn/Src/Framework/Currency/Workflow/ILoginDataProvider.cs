using Autodesk.DataManagement.Addin.Framework.Currency;

namespace Autodesk.DataManagement.Addin.Workflow
{
    /// <summary>
    /// Interface to be implemented for login data providers.
    /// </summary>
    public interface ILoginDataProvider : IDataProvider
    {
        /// <summary>
        /// Connect parameters.
        /// </summary>
        ConnectParam ConnectParam { get; }
    }
}
