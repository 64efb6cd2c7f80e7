/*
 * Global-namespace hook that saves and views a MemoryStream under a filename and content type.
 */
using System.IO;
using System.Threading.Tasks;

public interface ISave
{
    Task SaveAndView(string filename, string contentType, MemoryStream stream);
}
