/*
 * Platform hook that asynchronously launches the given URI and returns a bool result.
 */
using System.Threading.Tasks;

namespace MobileAppExercise
{
    public interface IAppHandler
    {
        Task<bool> LaunchXRSMobile(string uri);
    }
}
