/*
 * Keeps a process-wide registry of messaging providers keyed by provider name. LoadFromConfig
 * resets the registry and the cached host name, then builds and registers one provider per
 * configured entry. Start and Stop then start or stop the engine of every registered provider. The
 * host name must be loaded before any Message is constructed, because a new message stamps it into
 * its headers.
 */
namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    using Config;
    using Config.Runtime;
    using System;
    using System.Collections;
    using System.Net;
    using System.Collections.Concurrent;

    /// <summary>
    /// 消息供应者管理器
    /// </summary>
    public static class MessagingProviderManager
    {
        /// <summary>
        /// provider集合
        /// </summary>
        private static readonly Hashtable _providers = new Hashtable();


        /// <summary>
        /// 当前主机的名字
        /// </summary>
        private static String _hostName;

        /// <summary>
        /// 从配置文件中读取配置信息
        /// </summary>
        /// <param name="config">配置信息</param>
        internal static void LoadFromConfig(VALRELIOConfiguration config)
        {
            // Clearing first means a reload replaces, rather than adds to, the providers
            // registered earlier.
            _providers.Clear();
            _hostName = Dns.GetHostName();

            var section = config.GetSection<MessagingConfigSection>();

            foreach (MessagingProviderConfig messageProcess in section.Providers)
            {
                var provider = new DefaultMessagingProvider();
                provider.LoadFromConfig(messageProcess);

                RegisterProvider(provider);
            }
        }

        /// <summary>
        /// 获取提供者名
        /// </summary>
        /// <param name="providerName">名</param>
        /// <returns>消息提供者</returns>
        public static IMessagingProvider GetProvider(String providerName)
        {
            // Returns null when no provider has that name, because the Hashtable indexer yields
            // null for a missing key.
            return _providers[providerName] as IMessagingProvider;
        }

        /// <summary>
        /// 注册消息提供者
        /// </summary>
        /// <param name="provider">消息提供者</param>
        public static void RegisterProvider(IMessagingProvider provider)
        {
            String name = provider.ProviderName;

            // The first provider registered under a name wins; later ones with the same name are
            // dropped without error.
            if (!_providers.ContainsKey(name))
            {
                _providers.Add(name, provider);
            }
        }

        internal static String HostName
        {
            get
            {
                return _hostName;
            }
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        internal static void Start()
        {
            // Hashtable order is unspecified, so engines do not start in registration order. Every
            // provider here must derive from AbstractMessagingProvider, or the cast throws
            // InvalidCastException.
            foreach (DictionaryEntry pair in _providers)
            {
                var provider = (AbstractMessagingProvider)pair.Value;
                provider.Engine.Start();
            }
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        internal static void Stop()
        {
            foreach (DictionaryEntry pair in _providers)
            {
                var provider = (AbstractMessagingProvider)pair.Value;
                provider.Engine.Stop();
            }
        }
    }
}
