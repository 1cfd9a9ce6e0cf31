namespace OpenClawInstaller.OpenClaws
{
    /// <summary>
    /// 绿色版OpenClaw：下载并解压部署包即可使用，不需要另外安装NodeJS
    /// </summary>
    internal interface IGreen : IOpenClawInstaller, IOpenClawStarter
    {
    }
}
