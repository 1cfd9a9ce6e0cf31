/*
 * One step in a configuration sequence. It has a fixed name and title, plain text and link
 * properties, and a tip and a status that notify bindings when they change.
 */
using System.Windows;
using System.Windows.Shell;
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Extensions;
using IxdaLia.Pure.Utils;

namespace OpenClawInstaller.Models
{
    internal class ConfigStepModel : NotifyBase
    {
        public string Name { get; }

        public string Title { get; }

        private string _collTip;

        /// <summary>
        /// A new step starts as Ready.
        /// </summary>
        private EnumConfigStepStatus _status = EnumConfigStepStatus.Ready;

        public ConfigStepModel(string name, string title) : base(false)
        {
            Name = name.AssertArgumentNotNull(nameof(name));
            Title = title.AssertArgumentNotNull(nameof(title));
        }

        /// <summary>
        /// Description, LinkTitle and LinkUrl are plain auto-properties, so bindings do not see
        /// changes made to them after first read. Only CollTip and Status notify.
        /// </summary>
        public string Description { get; set; }

        public string LinkTitle { get; set; }

        public string LinkUrl { get; set; }
        
        public string CollTip
        {
            get => _collTip;
            set => this.SetProperty(ref _collTip, value);
        }

        public EnumConfigStepStatus Status
        {
            get => _status;
            set => this.SetProperty(ref _status, value);
        }
    }
}
