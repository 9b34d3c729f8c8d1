using Configurer.CommonObjects.Interfaces;

namespace CommonMxCommunication.Helpers
{
    public partial class RebootingManager : IRebootingManager
    {
    }
}
