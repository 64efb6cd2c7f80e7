/*
 * Async platform alert taking an audio file name, a title, a message and a type code that defaults
 * to 1.
 */
using System.Threading.Tasks;

namespace MobileAppExercise
{
    public interface IDisplayAlert
    {
        Task<bool> DisplayErrorPlayAudioFile(string fileName, string sTitle, string sMessage, int iType = 1);
    }
}
