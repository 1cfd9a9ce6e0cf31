using System;
using System.IO;
using IxdaLia.Atom.Utils.Configs;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Contracts.Log;
using IxdaLia.Pure.Utils.Encrypts;
using IxdaLia.Pure.Utils.Logs;

// A JSON config value written and read back, a line logged to a file, a string round-tripped through AES.
using (IConfigManager config = new ExampleConfig())
{
    config.WriteConfigNode(DateTime.Now.ToString("s"), "LastRun");
    Console.WriteLine($"config LastRun = {config.ReadConfigNode<string>(new[] { "LastRun" })}");
}

var logger = new FileImmediateLogger("example");
logger.Info("example ran");
Console.WriteLine($"log {logger.GetFilePath(EnumLogLevel.Info)}: {File.ReadAllText(logger.GetFilePath(EnumLogLevel.Info)).Trim()}");
logger.Dispose();

var aes = new AESEncrypt();
var cipher = aes.Encrypt("hello, IxdaLia");
Console.WriteLine($"AES {cipher} -> {aes.Decrypt(cipher)}");

/// <summary>
/// example.json beside the executable, saved when disposed.
/// </summary>
class ExampleConfig : JsonConfigManagerBase
{
    public override string ConfigFile => "example.json";

    protected override void DisposeWhenAppExit() => AppDomain.CurrentDomain.ProcessExit += (_, _) => Dispose();
}
