using System.ComponentModel;
using System.Reflection;
using Forguncy.Properties;
using Newtonsoft.Json;

namespace CommonUtilities
{
    /// <summary>
    /// Mail settings that raise change notifications, with defaults set by Reset on construction.
    /// </summary>
    public class EmailSetting : INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmailSetting"/> class.
        /// </summary>
        public EmailSetting()
        {
            Reset();
        }

        private string _subjectPrefix;

        /// <summary>
        /// Gets or sets the subject prefix.
        /// </summary>
        /// <value>The subject prefix.</value>
        public string SubjectPrefix
        {
            get { return _subjectPrefix; }
            set
            {
                if (_subjectPrefix != value)
                {
                    OnPropertyChanging(new PropertyChangingEventArgs(nameof(SubjectPrefix)));
                    _subjectPrefix = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubjectPrefix)));
                }
            }
        }

        [Obfuscation(Exclude = true)]
        public bool ShouldSerializeSubjectPrefix()
        {
            return SubjectPrefix != Resources.EmailDefaultSetting_SubjectPrefix;
        }

        private string _fromName;

        /// <summary>
        /// Gets or sets the name of the from.
        /// </summary>
        /// <value>The name of the from.</value>
        public string FromName
        {
            get { return _fromName; }
            set
            {
                if (_fromName != value)
                {
                    OnPropertyChanging(new PropertyChangingEventArgs(nameof(FromName)));
                    _fromName = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(FromName)));
                }
            }
        }

        [Obfuscation(Exclude = true)]
        public bool ShouldSerializeFromName()
        {
            return FromName != Resources.EmailDefaultSetting_FromName;
        }

        private string _hostName;
        /// <summary>
        /// Gets or sets the name of the host.
        /// </summary>
        /// <value>The name of the host.</value>
        [DefaultValue(null)]
        public string HostName
        {
            get { return _hostName; }
            set
            {
                if (_hostName != value)
                {
                    OnPropertyChanging(new PropertyChangingEventArgs(nameof(HostName)));
                    _hostName = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(HostName)));
                }
            }
        }
        private string _fromAddress;
        /// <summary>
        /// Gets or sets the name of the from address.
        /// </summary>
        /// <value>The name of the from address.</value>
        [DefaultValue("example@example.com")]
        public string FromAddress
        {
            get { return _fromAddress; }
            set
            {
                if (_fromAddress != value)
                {
                    OnPropertyChanging(new PropertyChangingEventArgs(nameof(FromAddress)));
                    _fromAddress = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(FromAddress)));
                }
            }
        }

        private int? _hostPort;
        /// <summary>
        /// Gets or sets the host port.
        /// </summary>
        /// <value>The host port.</value>
        [DefaultValue(25)]
        public int? HostPort
        {
            get { return _hostPort; }
            set
            {
                if (_hostPort != value)
                {
                    OnPropertyChanging(new PropertyChangingEventArgs(nameof(HostPort)));
                    _hostPort = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(HostPort)));
                }
            }
        }

        private string _userName;
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [DefaultValue(null)]
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    OnPropertyChanging(new PropertyChangingEventArgs(nameof(UserName)));
                    _userName = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(UserName)));
                }
            }
        }

        private string _password;
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [DefaultValue(null)]
        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    OnPropertyChanging(new PropertyChangingEventArgs(nameof(Password)));
                    _password = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Password)));
                }
            }
        }

        /// <summary>
        /// Gets or sets the test email.
        /// </summary>
        private string _testEmail;
        [DefaultValue(null)]
        public string TestEmail
        {
            get { return _testEmail; }
            set
            {
                if (_testEmail != value)
                {
                    OnPropertyChanging(new PropertyChangingEventArgs(nameof(TestEmail)));
                    _testEmail = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TestEmail)));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable SSL].
        /// </summary>
        /// <value><c>true</c> if [enable SSL]; otherwise, <c>false</c>.</value>
        private bool _enableSSL;
        [DefaultValue(false)]
        public bool EnableSSL
        {
            get { return _enableSSL; }
            set
            {
                if (_enableSSL != value)
                {
                    OnPropertyChanging(new PropertyChangingEventArgs(nameof(EnableSSL)));
                    _enableSSL = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(EnableSSL)));
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanging" /> event.
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangingEventArgs" /> instance containing the event data.</param>
        protected virtual void OnPropertyChanging(PropertyChangingEventArgs e)
        {
            PropertyChanging?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when [property changed].
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when [property changing].
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        #endregion

        public void Reset()
        {
            // Also the DefaultValue, so Json.NET omits an unchanged address when
            // DefaultValueHandling ignores defaults.
            FromAddress = "example@example.com";
            FromName = Resources.EmailDefaultSetting_FromName;
            SubjectPrefix = Resources.EmailDefaultSetting_SubjectPrefix;
            HostName = null;
            HostPort = null;
            UserName = null;
            Password = null;
            TestEmail = null;
            // The port ends up as 25. Setting it to null first raises change events for both steps
            // when the previous port was not 25.
            HostPort = 25;
            EnableSSL = false;
        }
    }
}
