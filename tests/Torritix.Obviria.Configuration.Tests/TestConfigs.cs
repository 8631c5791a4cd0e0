/*
 * Declares the configuration containers used by the configuration tests: four static classes, each
 * with a nested Net group, whose properties read and write keys through a ConfigHandler that
 * ConfigManager hands out per type. Each getter passes its default to Get, so a key that was never
 * set yields that default, and each setter passes the new value to Set. XmlCfg and XmlCfgReloaded
 * declare the same keys with the same defaults, the second without setters, so values written
 * through one can be checked through the other. RegCfg and MemCfg add keys of further types to the
 * shared int, enum and Net keys.
 */
using System;

namespace Torritix.Obviria.Configuration.Tests
{
    public enum Mode { Off, Auto, Manual }

    // Config containers as the product writes them: a static class with a static ConfigHandler
    // field; each ConfigValue<T> property's name is its key, each nested class a group.
    public static class XmlCfg
    {
        /// <summary>
        /// Initialised once, when the type is first used, so every property of this class shares
        /// one handler; the nested Net class takes its own handler for typeof(Net).
        /// </summary>
        static readonly ConfigHandler _H = ConfigManager.GetHandler(typeof(XmlCfg));
        public static ConfigValue<int> Count { get { return _H.Get(5); } set { _H.Set(value); } }
        public static class Net
        {
            static readonly ConfigHandler _H = ConfigManager.GetHandler(typeof(Net));
            /// <summary>
            /// Tests.Mode is qualified because, inside this class, the bare name Mode refers to the
            /// property rather than the enum.
            /// </summary>
            public static ConfigValue<Mode> Mode { get { return _H.Get(Tests.Mode.Off); } set { _H.Set(value); } }
            /// <summary>
            /// The cast gives Get a typed null, so T is inferred as string[] and the key defaults
            /// to null.
            /// </summary>
            public static ConfigValue<string[]> Hosts { get { return _H.Get((string[])null); } set { _H.Set(value); } }
            public static ConfigValue<TimeSpan> Timeout { get { return _H.Get(TimeSpan.FromSeconds(30)); } set { _H.Set(value); } }
        }
    }

    // The same keys, read by a second process that loads the file XmlCfg wrote.
    public static class XmlCfgReloaded
    {
        static readonly ConfigHandler _H = ConfigManager.GetHandler(typeof(XmlCfgReloaded));
        /// <summary>
        /// Read-only, with the same defaults as XmlCfg, so a key that was never written reads the
        /// same through both classes.
        /// </summary>
        public static ConfigValue<int> Count { get { return _H.Get(5); } }
        public static class Net
        {
            static readonly ConfigHandler _H = ConfigManager.GetHandler(typeof(Net));
            public static ConfigValue<Mode> Mode { get { return _H.Get(Tests.Mode.Off); } }
            public static ConfigValue<string[]> Hosts { get { return _H.Get((string[])null); } }
            public static ConfigValue<TimeSpan> Timeout { get { return _H.Get(TimeSpan.FromSeconds(30)); } }
        }
    }

    public static class RegCfg
    {
        static readonly ConfigHandler _H = ConfigManager.GetHandler(typeof(RegCfg));
        public static ConfigValue<int> Count { get { return _H.Get(5); } set { _H.Set(value); } }
        /// <summary>
        /// Ratio, with Enabled and Ports below, gives RegCfg double, bool and int array keys that
        /// the XML containers do not declare.
        /// </summary>
        public static ConfigValue<double> Ratio { get { return _H.Get(1.5); } set { _H.Set(value); } }
        public static class Net
        {
            static readonly ConfigHandler _H = ConfigManager.GetHandler(typeof(Net));
            public static ConfigValue<Mode> Mode { get { return _H.Get(Tests.Mode.Off); } set { _H.Set(value); } }
            public static ConfigValue<bool> Enabled { get { return _H.Get(false); } set { _H.Set(value); } }
            /// <summary>
            /// The default is an array, so an unset key reads back as a one-element array holding
            /// 80.
            /// </summary>
            public static ConfigValue<int[]> Ports { get { return _H.Get(new[] { 80 }); } set { _H.Set(value); } }
        }
    }

    public static class MemCfg
    {
        static readonly ConfigHandler _H = ConfigManager.GetHandler(typeof(MemCfg));
        public static ConfigValue<int> Count { get { return _H.Get(5); } set { _H.Set(value); } }
        public static ConfigValue<int> Limit { get { return _H.Get(10); } set { _H.Set(value); } }
        /// <summary>
        /// Secret is the only key in these containers that carries ExportIgnore.
        /// </summary>
        [ExportIgnore]
        public static ConfigValue<string> Secret { get { return _H.Get("none"); } set { _H.Set(value); } }
        public static class Net
        {
            static readonly ConfigHandler _H = ConfigManager.GetHandler(typeof(Net));
            public static ConfigValue<Mode> Mode { get { return _H.Get(Tests.Mode.Off); } set { _H.Set(value); } }
            public static ConfigValue<string[]> Hosts { get { return _H.Get((string[])null); } set { _H.Set(value); } }
            public static ConfigValue<TimeSpan> Timeout { get { return _H.Get(TimeSpan.FromSeconds(30)); } set { _H.Set(value); } }
        }
    }
}
