/*
 * Pattern layout whose header appends the current local time, to the millisecond, in brackets
 * after the configured header.
 */
using System;
using log4net.Layout;

namespace CalneVio.Services.Logging
{
    internal class LogPatternLayout : PatternLayout
    {
        #region Overrides
		public override string Header
		{
			get { return string.Format("{0} [{1}]\r\n", base.Header, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")); }
			set { base.Header = value; }
		}
        #endregion Overrides
    }
}
