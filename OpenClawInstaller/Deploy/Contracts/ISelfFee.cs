/*
 * Receives the workspace path, model name and API key that a self-configured provider needs before
 * its config is written.
 */
using IxdaLia.Pure.Contracts;
using OpenClawInstaller.OpenClaws;

namespace OpenClawInstaller.Deploy.Contracts
{
    /// <summary>
    /// 自行填写的Fee服务
    /// </summary>
    internal interface ISelfFee
    {
        void Config(string workspacePath,string modelName,string apiKey);
    }
}
