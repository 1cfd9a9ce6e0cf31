/*
 * Takes the workspace path before NetPowerFee writes its config.
 */
namespace OpenClawInstaller.Deploy.Starters.Fees.NetPower
{
    /// <summary>
    /// 提供网络强国的Fee服务设计的服务
    /// </summary>
    internal interface INetPowerFee
    {
        void Config(string workspacePath);
    }
}
