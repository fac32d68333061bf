// Stand-in for the product's PathSignsHelper (ZVITPUBLISHEDOBJECTS.DLL), which checks and strips
// the signatures of downloaded packages. No signing service exists here, so the data is handed
// on unchanged.
using System.Text;

namespace ZvitPublishedObjects.Server.PrgUpdates
{
    public static class PathSignsHelper
    {
        public static void RemovePathSigns(byte[] data, out byte[] outBuf, out StringBuilder signsDesc)
        {
            outBuf = data;
            signsDesc = new StringBuilder();
        }
    }
}
