/*
 * Reads the provider, workspace, model name and API key from the config manager once, at
 * construction, and exposes them as read-only values.
 */
using OpenClawInstaller.Contracts;
using IxdaLia.Pure.Utils;

using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Models;

namespace OpenClawInstaller.Models
{
    internal class AppConfigInfoModel
    {
        public AppConfigInfoModel(IConfigManager configManager)
        {
            // Each node is read with a null default and asserted non-null, so a missing key fails
            // construction instead of leaving an empty property. The provider text is then
            // converted to EnumModelProvider.
            Provider = configManager.ReadConfigNode<string>(CollectionExtensions.FillToArray("Provider"), null).AssertArgumentNotNull("Provider").To<EnumModelProvider>();
            WorkSpace = configManager.ReadConfigNode<string>(CollectionExtensions.FillToArray("WorkSpace"), null).AssertArgumentNotNull("WorkSpace");
            ModelName = configManager.ReadConfigNode<string>(CollectionExtensions.FillToArray("ModelName"), null).AssertArgumentNotNull("ModelName");
            ApiKey = configManager.ReadConfigNode<string>(CollectionExtensions.FillToArray("ApiKey"), null).AssertArgumentNotNull("ApiKey");
        }

        public EnumModelProvider Provider { get; }

        public string WorkSpace { get; }

        public string ModelName { get; }

        public string ApiKey { get; }
    }
}
