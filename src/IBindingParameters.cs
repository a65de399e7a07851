using System.ServiceModel.Channels;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// A channel that is handed the binding parameters of the context that built it.
    /// </summary>
    public interface IBindingParameters
    {
        BindingParameterCollection BindingParameters { get; set; }
    }
}
