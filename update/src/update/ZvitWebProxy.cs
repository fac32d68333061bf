/*
 * Chooses the proxy for web requests from a user's stored settings and tests internet access
 * through it. Connection checks fetch a test URL, taken from the CONNECTTESTURL config parameter
 * or else a built-in address, with a 3 second timeout, and report success only if a response
 * arrives. ResolveProxy loads the per-user proxy mode and passes it to ResolveUserProxy, which
 * builds either the system proxy or an explicit WebProxy. For the explicit proxy, a set user name
 * leads to GetCC, which registers that login for both the target address and the proxy address.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Text;

using Microsoft.Win32;

namespace update
{
  public static class ZvitWebProxy
  {
    readonly static string CHK_URL="https://check.vendor.example/check.txt";
    /// <summary>
    /// Read once at type initialization, so UpdGlobals.ZvitDir must be set before this class is
    /// first used.
    /// </summary>
    static string GBL_CHK_URL= Utils.GetConfigParam(UpdGlobals.ZvitDir, "CONNECTTESTURL");
    const int CHK_TIMEOUT= 3000;

    #region Resolve Proxy
    public static void SetProxy(WebClient wc, long userId, string url)
    {
      wc.Proxy=ResolveProxy(userId, url);
    }

    public static void SetProxy(WebRequest request, long userId, string url)
    {
      request.Proxy=ResolveProxy(userId, url);
    }
    #endregion

    #region Is Proxy Enabled ( check Connection to Internet )
    public static bool CheckUserProxy(int proxyUsage, string proxyUrl, string userName, string userPswd, string proxyDomain)
    {
      try
      {
        WebRequest wr = WebRequest.Create(String.IsNullOrEmpty( GBL_CHK_URL) ? CHK_URL : GBL_CHK_URL);
        wr.Timeout = CHK_TIMEOUT;

        wr.Proxy = ResolveUserProxy(proxyUsage, (String.IsNullOrEmpty( GBL_CHK_URL) ? CHK_URL : GBL_CHK_URL), proxyUrl, userName, userPswd, proxyDomain);
        // The response is only disposed; any failure, including a timeout or a proxy rejection,
        // ends in the catch and returns false.
        using (wr.GetResponse() )
        { }
        return true;
      }
      catch{}
      return false;
    }

    public static bool IsConnectEnabled(long userId)
    {
      string strError;
      return IsConnectEnabled(userId, out strError );
    }

    public static bool IsConnectEnabled(long userId, out string error)
    {
      WebRequest request= WebRequest.Create(String.IsNullOrEmpty( GBL_CHK_URL) ? CHK_URL : GBL_CHK_URL);
      try
      {
        SetProxy(request, userId, (String.IsNullOrEmpty( GBL_CHK_URL) ? CHK_URL : GBL_CHK_URL));
        request.Timeout = CHK_TIMEOUT;
        using( request.GetResponse() )
        { }
        error= null;
        return true;
      }catch(Exception ex)
      {
        StringBuilder sb= new StringBuilder();
        // Messages are prepended, so the innermost comes first, e.g. outer "A" with inner "B"
        // gives B, then A, on separate lines.
        while( ex != null )
        {
          if( !String.IsNullOrEmpty(ex.Message) )
            sb.Insert(0, ex.Message + Environment.NewLine );
          ex= ex.InnerException;
        }
        error= sb.ToString();
      }
      return false;
    }
    #endregion

    #region Private funcs

    public static IWebProxy ResolveProxy(long userId)
    {
      return ResolveProxy(userId, ( String.IsNullOrEmpty( GBL_CHK_URL) ? CHK_URL : GBL_CHK_URL) );
    }

    public static IWebProxy ResolveProxy(long userId, string url)
    {
      string proxyUrl, userName, userPswd;
      bool useProxy;
      string proxyDomain;
      int proxyUsage;
      UserProxyConfigStore.GetConfig(userId, out proxyUsage, out proxyUrl, out userName, out userPswd, out proxyDomain, out useProxy);

      // Mode 0 returns null here, and on a request a null Proxy means no proxy is used.
      if (proxyUsage == (int)SystemProxyState.None)
        return null;

      return ResolveUserProxy( proxyUsage, url, proxyUrl, userName, userPswd, proxyDomain );
    }

    /// <summary>
    /// Values 0, 1 and 2 are matched against the stored integer mode.
    /// </summary>
    enum SystemProxyState
    {
      None,
      Direct,
      Default
    }

    /// <summary>
    /// 2 uses proxyUrl with the given or default network credentials, 1 uses the
    /// system proxy with the current user's credentials, and anything else means no proxy.
    /// </summary>
    private static IWebProxy ResolveUserProxy(int proxyUsage, string url, string proxyUrl, string userName, string userPswd, string domainP)
    {
      IWebProxy proxy;
      if (proxyUsage == ((int)SystemProxyState.Default))
      {
        proxy = new WebProxy(proxyUrl);
      }
      else if (proxyUsage == ((int)SystemProxyState.Direct))
      {
        proxy = WebRequest.GetSystemWebProxy();

        proxy.Credentials = CredentialCache.DefaultCredentials;
        // Returns early so that the credential choice below applies only to the explicit proxy.
        return proxy;
      }
      else
      {
        return null;
      }

      if (!String.IsNullOrEmpty(userName))
      {
        proxy.Credentials = GetCC(url, proxyUrl, userName, userPswd, domainP );
      }
      else
      {
        // Without a user name, the current Windows session's credentials are sent to the proxy.
        proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
      }

      return proxy;
    }

    /// <summary>
    /// Функция разбирает строку вида: login@domain или domain\login
    /// Возвращает true - если удалось разделить на 2 токена
    ///            false - если формат не задан или разделить не удалось
    /// В случае успеха в proxyLogin - записывается логин
    /// В случае успеха в proxyDomain - записывается домен
    /// </summary>
    public static bool GetDomainUserLoginPair(string rawLogin, out string proxyLogin,
      out string proxyDomain)
    {
      proxyDomain= null;
      proxyLogin = rawLogin;
      // RemoveEmptyEntries makes "user@" a single token, and "a@b@c" gives three, so both fall
      // through to the backslash split.
      string[] tokens = rawLogin.Split(new char[] { '@' }, System.StringSplitOptions.RemoveEmptyEntries);
      if (tokens.Length == 2)
      {
        proxyLogin = tokens[0];
        proxyDomain = tokens[1];
      }
      else
      {
        tokens = rawLogin.Split(new char[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length == 2)
        {
          proxyLogin = tokens[1];
          proxyDomain = tokens[0];
        }
      }
      return tokens.Length == 2;
    }

    private static CredentialCache GetCC(string url, string pxurl, string user, string pass, string domainName)
    {
      CredentialCache cc = new CredentialCache();
      ICredentials cred= CredentialCache.DefaultNetworkCredentials;
      // попробуем определить имя текущего домена по умолчанию
      if (string.IsNullOrEmpty(domainName))
      {
        // When the machine is not joined to a domain, GetCurrentDomain throws and the login is
        // sent without a domain.
        try
        {
          System.DirectoryServices.ActiveDirectory.Domain domain =
            System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain();
          if (string.IsNullOrEmpty(domain.Name))
            domainName = null;
          else
            domainName = domain.Name;
        }
        catch
        {
          domainName = null;
        }
      }

      if (cred != null)
      {
        // Both URLs must be absolute, or the Uri constructor throws.
        Uri uri = new Uri(url);
        Uri pxUri= new Uri(pxurl);
        // Each of the four schemes gets the same login for both the target URI and the proxy URI,
        // eight entries in all.
        string[] schemas = new string[] { "Basic", "Negotiate", "Kerberos", "NTLM" };
        for (int ct = 0; ct < schemas.Length; ct++)
        {
          if (string.IsNullOrEmpty(domainName))
          {
            cc.Add(uri, schemas[ct], new NetworkCredential(user, pass));
            cc.Add(pxUri, schemas[ct], new NetworkCredential(user, pass) );
          }
          else
          {
            cc.Add(uri, schemas[ct], new NetworkCredential(user, pass, domainName));
            cc.Add(pxUri, schemas[ct], new NetworkCredential(user, pass,domainName) );
          }
        }
      }
      return cc;
    }
    #endregion
  }
}
