using System.ServiceModel.Security;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// A channel that is handed the credentials manager among the binding parameters.
    /// </summary>
    public interface ICredentials
    {
        SecurityCredentialsManager Credentials { get; set; }
    }
}
