/*
 * Single-call contract for probing a model endpoint, implemented by BigModelBase.
 */
using System.Threading.Tasks;

namespace OpenClawInstaller.BigModels
{
    internal interface IBigModel
    {
        Task<ApiResponse> ConnectAsync();
    }
}
