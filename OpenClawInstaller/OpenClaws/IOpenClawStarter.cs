/*
 * Disposable contract to check auth expiry, authenticate with Qwen and start the gateway, each
 * yielding a Boolean asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace OpenClawInstaller.OpenClaws
{
    internal interface IOpenClawStarter:IDisposable
    {
        Task<Boolean> IsAuthExpiredAsync();

        Task<Boolean> AuthQwenAsync();

        Task<Boolean> StartGateway();
    }
}
