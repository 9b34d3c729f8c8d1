// Stand-in for the configurator's firmware services (Configurer.CommonObjects.Services.FirmwareServices):
// a further command an update service offers beside the update itself, under a title.
using System;
using System.Threading.Tasks;

namespace Configurer.CommonObjects.Services.FirmwareServices
{
    public class AdditionalUpdateServiceCommand
    {
        private readonly Func<Task> _execute;

        public AdditionalUpdateServiceCommand(string title, Func<Task> execute)
        {
            Title = title ?? string.Empty;
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public string Title { get; }

        public Task ExecuteAsync() => _execute();
    }
}
