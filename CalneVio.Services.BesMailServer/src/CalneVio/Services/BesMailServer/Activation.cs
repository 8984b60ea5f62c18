using System;
using System.Runtime.InteropServices;
using CalneVio.Services.Device;
using CalneVio.Services.Interfaces.BesIntegration;

namespace CalneVio.Services.BesMailServer
{
	/// <summary>
	/// Parameters intended for BesIntegration activation,
	/// i.e. as those that would be given by the Messaging device controller.
	/// </summary>
	public class ActivationParameters
	{
        /// <summary>
        /// Inits a new instance of ActivationParameters.
        /// </summary>
        /// <param name="pin">The PIN of the device.</param>
        /// <param name="radioType">Type of the radio.</param>
		public ActivationParameters(uint pin, Enum radioType)
		{
			m_pin = pin;
			m_radioType = radioType;
			// CICAL data is included unless the caller turns it off.
			m_includeCICAL = true;
		}

        /// <summary>
        /// Gets the PIN of the device.
        /// </summary>
        /// <value>The device PIN.</value>
        public uint Pin
        {
            get
            {
                return m_pin;
            }
        }

        /// <summary>
        /// Gets the type of radio.
        /// </summary>
        /// <value>The radio type.</value>
        public Enum Radio
        {
            get
            {
                return m_radioType;
            }
        }

        /// <summary>
        /// Sets the capability data for the device being activated.
        /// </summary>
        public byte[] CapabilityData
        {
            get
            {
                return m_devCapData;
            }
            set
            {
                m_devCapData = value;
            }
        }


        /// <summary>
        /// Gets or sets whether CICAL data is included.
        /// By default, its value is true.
        /// </summary>
        public bool IncludeCICAL
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_includeCICAL;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_includeCICAL = value;
            }
        }

        /// <summary>
        /// Gets or sets the random data provider used if the key needs to
        /// be regenerated.
        /// </summary>
        /// <value>The random data provider.</value>
        public GetRandomDataDelegate RandomDataProvider
        {
            get
            {
                return m_randomDataSource;
            }
            set
            {
                m_randomDataSource = value;
            }
        }

        protected uint m_pin;
		protected Enum m_radioType;
        protected bool m_includeCICAL;
        protected GetRandomDataDelegate m_randomDataSource;
        protected byte[] m_devCapData;
	}

    /// <summary>
    /// Contains login parameters for BESMSM.
    /// </summary>
    public class LoginParameters
    {
        /// <summary>
        /// The hWnd to the window that will parent the
        /// MailServer login UI. 
        /// </summary>
        /// <value>The parent window handle.</value>
        public IntPtr hWnd
        {
            get
            {
                return m_hWnd;
            }
            set
            {
                m_hWnd = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the post login experience should setup a preconfigured client.
        /// 
        /// If <c>true</c>, then <see cref="PreConfigParam"/> must be <see langword="null"/> and the client
        /// must be prepped to accept a preconfigured MAPI profile post login.
        ///
        /// If <c>false</c>, then <see cref="PreConfigParam"/> must not be null.
        /// </summary>
        /// <remarks>This property is distinct from PreConfigParam because the impl strategy may be different
        /// than the consumer of the impl. For e.g., this bool is used to pass the message along. The impl could
        /// look at the value of PreConfigParam and not the PreConfig bool, as PreConfigParam (and its behavior)
        /// was designed later.
        /// </remarks>
        /// <value>If true, preconfigure client.</value>
        public bool PreConfig
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_preConfig;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_preConfig = value;
            }
        }

        /// <summary>
        /// Gets or sets the pre config param.
        /// </summary>
        /// <value>The pre config param.</value>
        public String PreConfigParam
        {
            get
            {
                return m_preConfigParam;
            }
            set
            {
                m_preConfigParam = value;
            }
        }
        
        /// <summary>
        /// Neither argument is checked against the rule pairing PreConfig with PreConfigParam.
        /// </summary>
        public LoginParameters(IntPtr hWnd, [MarshalAs(UnmanagedType.U1)] bool preConfig, String preConfigParam)
        {
            m_hWnd = hWnd;
            m_preConfig = preConfig;
            m_preConfigParam = preConfigParam;
        }
        
        /// <summary>
        /// With no arguments there is no parent window, no preconfiguration and no parameter.
        /// </summary>
        public LoginParameters()
        {
            m_hWnd = IntPtr.Zero;
            m_preConfig = false;
            m_preConfigParam = null;
        }

        protected IntPtr m_hWnd;
        protected bool m_preConfig;
        protected String m_preConfigParam;
    }
}
