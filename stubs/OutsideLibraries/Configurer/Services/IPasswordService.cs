// Stand-in for the configurator's device services (Configurer.CommonObjects.Services):
// the device's password protection.
using System.Security;
using System.Threading.Tasks;
using Configurer.CommonObjects.CommunicationClasses;

namespace Configurer.CommonObjects.Services
{
    public interface IPasswordService : IDeviceService
    {
        /// <summary>
        /// The password the device was opened with in this session.
        /// </summary>
        string CurrentSessionPassword { get; set; }

        SecureString CurrentSessionPasswordSecured { get; set; }

        int MaxPasswordLength { get; }

        /// <summary>
        /// Changes the device's password; oldPassword must be the session's password.
        /// </summary>
        Task UpdatePassword(string newPassword, string oldPassword);
    }
}
