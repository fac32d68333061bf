/*
 * Reads and writes one user's proxy settings. The main path calls static GetUserProxy and
 * SetUserProxy methods of a type in a DLL loaded from the program directory, copying six named
 * public fields by reflection through the nested ZvitInterfaceProxy. When that path fails and
 * Utils.IsNetVersion is false for the program directory, GetConfig and SetConfig fall back to
 * MessageToMainProc, which carries only the URL, user name, password and an on/off flag. The
 * fallback never supplies the domain or the split-login flag, so GetConfig leaves those at their
 * defaults.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Xml.Serialization;

namespace update
{
    using System.Data;
    using System.Reflection;

    using MELVILIA.Config;

    using update.MessageToMain;

    using ZvitInterface.Utl;

    internal static class UserProxyConfigStore
    {
        public static void GetConfig(long userID, out int useProxyVar, out string proxyUrl, out string userName, out string userPswd, out string domain, out bool isSplitLogin)
        {
            ZvitInterfaceProxy zip = new ZvitInterfaceProxy();
            // Ця проверка нужна для того шоб мать поддержку которая повинна реализовуватись в Ezvit.exe процесі
            // При не реалізації пробросів через WCF інтерфейс обновлятора
            bool useWorkspaceVersion = Utils.IsNetVersion( UpdGlobals.ZvitDir );
            // Defaults returned when neither path supplies values: the config-based proxy option,
            // empty strings and split login on.
            useProxyVar = (int)UseProxyVarEnum.e_use_config;
            proxyUrl = string.Empty;
            userName = string.Empty;
            userPswd = string.Empty;
            domain = string.Empty;
            isSplitLogin = true;
            // Get returns true on failure, not on success, so readFailed means the new interface
            // could not be read.
            bool readFailed = zip.Get(userID);
            // A successful read overwrites every output with the values from the loaded type.
            if (!readFailed)
            {
                useProxyVar = zip.UseProxyVar;
                proxyUrl = zip.Url;
                userName = zip.Login;
                userPswd = zip.Pass;
                domain = zip.Domain;
                isSplitLogin = zip.SplitLoginDomainPair;
            }
            // Получение настроек прокси ч/з интерфейс старого  EZvit процесса
            if (readFailed && !useWorkspaceVersion)
            {
                UserProxy userProxy;
                // The old path maps its boolean to two of the three options, true to e_use_cust
                // and false to e_not_use, so e_use_config comes back only from the first path or
                // the defaults; domain stays empty and split login stays true.
                MessageToMainProc.LoadUserProxy(out userProxy);                
                proxyUrl = userProxy.Url;
                userName = userProxy.UserName;
                userPswd = userProxy.UserPswd;
                useProxyVar = userProxy.UseProxy ? (int)UseProxyVarEnum.e_use_cust : (int)UseProxyVarEnum.e_not_use;
            }
        }
        //---------------------------------------------------------------------------
        public static void SetConfig(long userID, int useProxyVar, string proxyUrlStr, string userName, string userPswd, string domain, bool isSplitLogin)
        {
            bool needOldVersion = false;
            // Ця проверка нужна для того шоб мать поддержку которая повинна реализовуватись в Ezvit.exe процесі
            // При не реалізації пробросів через WCF інтерфейс обновлятора
            bool useWorkspaceVersion = Utils.IsNetVersion( UpdGlobals.ZvitDir );
            // Any exception while loading, looking up or invoking the reflective path switches to
            // the old path; a null result from GetUserProxy makes Set return without throwing, and
            // then no fallback happens.
            try
            {
                ZvitInterfaceProxy proxy ;
                proxy = new ZvitInterfaceProxy();
                proxy.UseProxyVar = useProxyVar;
                proxy.Url = proxyUrlStr;
                proxy.Login = userName;
                proxy.Pass = userPswd;
                proxy.Domain = domain;
                proxy.SplitLoginDomainPair = isSplitLogin;
                // Установка настроек прокси ч/з интерфейс нового (.NET Core) EZvit процесса
                proxy.Set(userID);
            }
            catch
            {
                needOldVersion = true;
            }
            
            // With the directory check true, a failed write is dropped without reaching the main
            // process.
            if (needOldVersion && !useWorkspaceVersion)
            {
                // Установка настроек прокси ч/з интерфейс старого  EZvit процесса
                UserProxy uProxy = new UserProxy();
                uProxy.Url = proxyUrlStr;
                uProxy.UserName = userName;
                uProxy.UserPswd = userPswd;
                // Any option other than e_not_use turns the proxy on, so both e_use_cust and
                // e_use_config are sent as true.
                uProxy.UseProxy = useProxyVar != (int)UseProxyVarEnum.e_not_use;
                MessageToMainProc.SaveUserProxy(uProxy);
            }
        }

        /// <summary>
        /// Замена вызова Ezvit процесса для настройки прокси
        /// </summary>
        private class ZvitInterfaceProxy
        {
            //---------------------------------------------------------------------------
            public int UseProxyVar;
            /// <summary>
            /// These names match the fields read and written by name on the loaded object; renaming
            /// either side breaks the lookups, because GetField then returns null.
            /// </summary>
            public string Url;
            public string Login;
            public string Pass;
            public string Domain;
            public bool SplitLoginDomainPair;

            //---------------------------------------------------------------------------
            /// <summary>
            /// Чтение настроек ПРОКСИ /прокся/ выбранного пользователя
            /// </summary>
            /// <param name="userID"> - идентификатор выбранного пользователя</param>
            /// <returns>
            /// true - если при чтении возникла ошибка или настроек нет, иначе false
            /// </returns>
            public bool Get(long userID)
            {
                bool result = false;
                try
                {
                    // A null object from GetUserProxy and any exception both count as failure;
                    // fields may be partly filled when a later read throws, but GetConfig ignores
                    // them on failure.
                    object iProxy = CallGetUserProxy(userID);
                    if (iProxy != null)
                    {
                        // A missing field name makes the helper throw, so the method reports
                        // failure; a field holding null reads as 0, null or false.
                        UseProxyVar = GetInt32Val(iProxy, "UseProxyVar");
                        Url = GetStrVal(iProxy, "Url");
                        Login = GetStrVal(iProxy, "Login");
                        Pass = GetStrVal(iProxy, "Pass");
                        Domain = GetStrVal(iProxy, "Domain");
                        SplitLoginDomainPair = GetBoolVal(iProxy, "SplitLoginDomainPair");
                    }
                    else
                        result = true;
                }
                catch
                {
                    result = true;
                }
                return result;
            }

            //---------------------------------------------------------------------------
            /// <summary>
            /// Запись настроек ПРОКСИ /прокся/ выбранного пользователя
            /// </summary>
            /// <param name="userID"></param>
            public void Set(long userID)
            {
                // Read-modify-write: the current settings object is fetched, its six fields
                // overwritten and the same object passed back, so any other fields it carries keep
                // their values.
                object iProxy = CallGetUserProxy(userID);
                if (iProxy != null)
                {
                    Type instanceType = iProxy.GetType();

                    // Exceptions, including one from a field name that does not exist, propagate
                    // to SetConfig, which then tries the old path.
                    instanceType.GetField("UseProxyVar").SetValue(iProxy, UseProxyVar);
                    instanceType.GetField("Url").SetValue(iProxy, Url);
                    instanceType.GetField("Login").SetValue(iProxy, Login);
                    instanceType.GetField("Pass").SetValue(iProxy, Pass);
                    instanceType.GetField("Domain").SetValue(iProxy, Domain);
                    instanceType.GetField("SplitLoginDomainPair").SetValue(iProxy, SplitLoginDomainPair);

                    CallSetUserProxy(userID, iProxy);
                }
            }

            //---------------------------------------------------------------------------
            /// <summary>
            /// Загружает сборку ZVITPUBLISHEDOBJECTS.DLL из каталога программы
            /// и получает из неё тип UpdaterUtils
            /// </summary>
            /// <returns></returns>
            private static Type GetClassType()
            {
                // LoadFile only supplies the assembly's name; Assembly.Load then loads by that
                // name, so the type comes from the regular load context and not the file-only one.
                // Runs on every call, with the runtime reusing an assembly already loaded under
                // that identity.
                Assembly classAssemble = Assembly.Load(Assembly.LoadFile(Path.Combine(UpdGlobals.ZvitDir, "ZVITPUBLISHEDOBJECTS.DLL")).GetName());
                // Returns null when the type is absent, which both callers treat as nothing to do.
                return classAssemble.GetType("ZvitPublishedObjects.Server.UpdaterUtils");
            }

            //---------------------------------------------------------------------------
            private static object CallGetUserProxy(long userID)
            {
                Type classType = GetClassType();
                if (classType == null)
                    return null;
                // GetMethod by name alone throws when the type has several overloads with that
                // name.
                MethodInfo getUserProxyMethod = classType.GetMethod("GetUserProxy");
                if (getUserProxyMethod != null)
                    return getUserProxyMethod.Invoke(null, new object[] { userID });
                return null;
            }

            //---------------------------------------------------------------------------
            private static void CallSetUserProxy( long userID, object proxy )
            {
                Type classType = GetClassType();
                if( classType == null )
                    return;

                // Same lookup rules as CallGetUserProxy; a missing type or method ends without
                // error, which SetConfig treats like success.
                MethodInfo setUserProxyMethod = classType.GetMethod( "SetUserProxy" );
                if (setUserProxyMethod != null)
                    setUserProxyMethod.Invoke(null, new object[] { userID, proxy });
            }

            //---------------------------------------------------------------------------
            private static string GetStrVal(object instance, string fieldName)
            {
                Type instanceType = instance.GetType();
                var val = instanceType.GetField(fieldName).GetValue(instance);
                // A null field stays null; other values go through ToString, so a non-string field
                // still yields text.
                return (val == null) ? null : val.ToString();
            }

            //---------------------------------------------------------------------------
            private static int GetInt32Val(object instance, string fieldName)
            {
                Type instanceType = instance.GetType();
                // Convert maps null to 0 and throws for text that is not a number; an enum value
                // converts to its underlying number.
                return Convert.ToInt32(instanceType.GetField(fieldName).GetValue(instance));
            }

            //---------------------------------------------------------------------------
            private static bool GetBoolVal(object instance, string fieldName)
            {
                Type instanceType = instance.GetType();
                // Convert maps null to false; text must read True or False, in any letter case.
                return Convert.ToBoolean(instanceType.GetField(fieldName).GetValue(instance));
            }
        }
    }
}
