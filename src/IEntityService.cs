using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// The contract that EntityServiceClient sends through: each entity operation is a request
    /// whose Action names it, and whose reply carries its result.
    /// </summary>
    [ServiceContract]
    public interface IEntityService
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Request(Message request);
    }
}
