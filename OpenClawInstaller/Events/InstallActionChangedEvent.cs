/*
 * Prism event whose string payload describes the current install action. Progress text for package
 * download and extraction is published on it.
 */
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Models;
using Prism.Events;

namespace OpenClawInstaller.Events
{
    class InstallActionChangedEvent : PubSubEvent<string>
    {
    }
}
