/*
 * WebClient that sets the version user agent and a timeout, 10000 ms unless one is given, on every
 * request it creates.
 */
using System;
using System.Net;

namespace update
{
  public class ZvitWebClient: WebClient
  {
    protected int _TimeOut = 10000;

    public ZvitWebClient(): base()
    {
    }

    public ZvitWebClient(int timeout): this()
    {
      _TimeOut = timeout;
    }

    public void SetExpect100ContinueBehavior(String url)
    {
      ServicePoint sp;
      Uri u = null;
      // A malformed URL returns silently and changes nothing.
      try{ u = new Uri(url); }catch{ return; };

      if (Proxy != null)
        sp = ServicePointManager.FindServicePoint(u, Proxy);
      else
        sp = ServicePointManager.FindServicePoint(u);

      if (sp != null)
        sp.Expect100Continue= false;

      // This also clears the process-wide default, which affects service points created
      // afterwards.
      ServicePointManager.Expect100Continue= false;
    }

    protected override WebRequest GetWebRequest(Uri address)
    {
      WebRequest wr= base.GetWebRequest(address);
      WebUtl.SetUserAgent( wr );
      wr.Timeout = _TimeOut;
      return wr;
    }

  }
}
