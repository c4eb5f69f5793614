using System;
using System.ServiceModel.Activation;
using System.Web.Routing;

namespace VALRELIO.Runtime.Common.ServiceModel
{
    public static class VALRELIOWebServiceRouteTable
    {
        /// <summary>
        /// Serves a WCF service at a path of the web application (web host only).
        /// </summary>
        public static void RegisterRoute(string relativeAddress, ServiceHostFactory serviceHostFactory, Type serviceType)
        {
            RouteTable.Routes.Add(new ServiceRoute(relativeAddress, serviceHostFactory, serviceType));
        }
    }
}
