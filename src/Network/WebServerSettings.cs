/*
 * Chooses the server the app talks to. The choice is stored as a name under "ServerType" in
 * Xamarin.Forms application properties and mapped to and from the ServerType enum. GetServerUrl
 * returns an explicit "ServerUrl" property if one is set; otherwise it builds the URL from the
 * current server name.
 */
using System;
using Syrovex.Utils;

namespace Syrovex.Network
{

    public class WebServerSettings
    {
        internal static ServerType GetServerType()
        {
            // Live is the fallback when no "ServerType" property exists or when the stored name is
            // not recognised.
            ServerType serverType = ServerType.Live;
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("ServerType"))
            {
                var serverName = Xamarin.Forms.Application.Current.Properties["ServerType"].ToString();
                serverType = getServerTypeByServerName(serverName);
            }

            // The type is written back and a save is started on every call, so each GetServerUrl
            // call that reaches the name lookup also persists properties.
            SaveServerType(serverType);
            LocalPropertiesStorage.WriteInLocalLog("WebServerSettings -> GetServerType -> Server Type -> " + serverType.ToString());
            return serverType;
        }
        internal static void SaveServerType(ServerType type)
        {
            string serverName = GetServerNameByServerType(type);
            Xamarin.Forms.Application.Current.Properties["ServerType"] = serverName;
          
            // The save is not awaited, so this method returns before the properties are written.
            Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }
        public static string GetCurrentServerName()
        {
            ServerType serverType = GetServerType();
            return GetServerNameByServerType(serverType);
        }

        internal static string GetServerUrl()
        {
            // A ServerUrl setting (the host sets it) points the app at another server.
            if (Xamarin.Forms.Application.Current.Properties.TryGetValue("ServerUrl", out var url) && url != null)
                return url.ToString();
            // With no override, the server name is placed into the template; for example
            // ServerType.Staging gives "staging" in the host name.
            var serverName = GetCurrentServerName();
            var serverUrl = string.Format("https://dwp2-webservices-{0}.service.example/", serverName);
            return serverUrl;
        }
        public static string GetServerNameByServerType(ServerType serverType)
        {
            switch (serverType)
            {

                case ServerType.Dev:
                    return "dev";
                case ServerType.Staging:
                    return "staging";
                // Live and any other enum value map to "live".
                default:
                    return "live";
            }
        }
        public static ServerType getServerTypeByServerName(string name)
        {
            // The match is case-sensitive, so "Dev" or "STAGING" fall through to Live.
            switch (name)
            {

                case "dev":         return ServerType.Dev;
                case "staging":     return ServerType.Staging;
            }
            return ServerType.Live;
        }
    }
}
