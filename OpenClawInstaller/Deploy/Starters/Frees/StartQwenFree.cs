/*
 * Free-mode start for Qwen. It runs the shared expiry check and default-file refresh, and only
 * when that step fails does it run the Qwen login through the starter and map the outcome to the
 * final result.
 */
using IxdaLia.Pure.Contracts;
using OpenClawInstaller.Deploy.Contracts;
using OpenClawInstaller.OpenClaws;
using System.Threading.Tasks;

namespace OpenClawInstaller.Deploy.Starters.Frees
{
    internal class StartQwenFree : StartFreeBase, IAuth
    {
        public StartQwenFree(ILogger logger, IOpenClawStarter starter) : base(logger, starter, "Qwen")
        {
        }

        public override async Task<CommandResult> StartOpenClawAsyncCore(bool overwriteConfig)
        {
            var result = await base.StartOpenClawAsyncCore(overwriteConfig);
            if (result.Success)
            {
                return result;
            }            
            // Reached only when the login has expired or was never made, right after the default
            // files were rewritten.
            bool isSuccess = await Auth();
            return isSuccess ? CommandResult.GetSuccess() : CommandResult.GetFailed("免费模型认证失败");
        }

        public async Task<bool> Auth()
        {
            TrackLaunch("Qwen Auth");
            return await _starter.AuthQwenAsync();
        }
    }
}
