/*
 * Tags HTTP requests with a user agent built from the installed program version and prefixed by
 * the program kind.
 */
using System;
using System.Net;

namespace update
{
  public static class WebUtl
  {

    // Выставляем особенную строку-индикатор совместимости формата обмена для каждой версии кодера
    public static void SetUserAgent(WebRequest req)
    {
      HttpWebRequest hreq = req as HttpWebRequest;
      int ver, rel, bld;
      if (hreq != null
        && !String.IsNullOrEmpty(UpdGlobals.ZvitDir)
        && Utils.GetDirVersion(UpdGlobals.ZvitDir, out ver, out rel, out bld)
      )
      {
        // ver 11, rel 2 and bld 5 give "11002005 ", with a trailing space.
        string sVer = string.Format("{0:D}{1:D2}{2:D3} ", ver, rel, bld);
        if (Utils.Is1C(UpdGlobals.ZvitDir))
          hreq.UserAgent = "1czvit" + sVer;
        else
          hreq.UserAgent = "medoc" + sVer;
      }
    }
  }
}
