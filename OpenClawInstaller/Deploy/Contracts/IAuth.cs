using System.Threading.Tasks;

namespace OpenClawInstaller.Deploy.Contracts
{
    /// <summary>
    /// 一些命令的授权
    /// </summary>
    internal interface IAuth
    {
        /// <summary>
        /// 登陆授权
        /// </summary>
        Task<bool> Auth();
    }
}
