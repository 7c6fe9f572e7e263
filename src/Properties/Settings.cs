using System.Configuration;

namespace DalteTec.Configurator.Properties
{
    /// <summary>
    /// The relay's settings, kept per Windows user
    /// </summary>
    sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings sDefault = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Gets the settings of the current user
        /// </summary>
        public static Settings Default
        {
            get { return sDefault; }
        }

        /// <summary>
        /// Gets or sets the SMTP server that mail is relayed to
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ServerName
        {
            get { return (string)this["ServerName"]; }
            set { this["ServerName"] = value; }
        }

        /// <summary>
        /// Gets or sets the port of the SMTP server
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("25")]
        public int ServerPort
        {
            get { return (int)this["ServerPort"]; }
            set { this["ServerPort"] = value; }
        }

        /// <summary>
        /// Gets or sets whether the relay logs in to the SMTP server
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseAuth
        {
            get { return (bool)this["UseAuth"]; }
            set { this["UseAuth"] = value; }
        }

        /// <summary>
        /// Gets or sets the user name of the login
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Username
        {
            get { return (string)this["Username"]; }
            set { this["Username"] = value; }
        }

        /// <summary>
        /// Gets or sets the password of the login
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }

        /// <summary>
        /// Gets or sets whether the login goes over TLS
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseTLS
        {
            get { return (bool)this["UseTLS"]; }
            set { this["UseTLS"] = value; }
        }

        /// <summary>
        /// Gets or sets the local port the relay listens on
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("25")]
        public int ListenPort
        {
            get { return (int)this["ListenPort"]; }
            set { this["ListenPort"] = value; }
        }

        /// <summary>
        /// Gets or sets further options passed to the relay as they are
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string AdditionalParameters
        {
            get { return (string)this["AdditionalParameters"]; }
            set { this["AdditionalParameters"] = value; }
        }
    }
}
