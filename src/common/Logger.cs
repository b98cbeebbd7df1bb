/*
 * Wraps one log4net logger in a singleton. The private constructor calls XmlConfigurator.Configure
 * when the static instance is created, so the configuration is read once, before the first
 * message. All messages go to the logger named after this class.
 */
using log4net;
using log4net.Config;
using System;

namespace CytoDetectViewer.common
{
    /// <summary>
    /// アプリケーション共通のログ出力（log4net、設定は App.config の log4net セクション）
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// A static readonly initializer creates the single instance once; the runtime guards this
        /// against concurrent first use.
        /// </summary>
        private static readonly Logger instance = new Logger();

        private readonly ILog log;

        private Logger()
        {
            XmlConfigurator.Configure();
            log = LogManager.GetLogger(typeof(Logger));
        }

        public static Logger Instance
        {
            get { return instance; }
        }

        public void Error(string message)
        {
            log.Error(message);
        }

        public void Error(string message, Exception exception)
        {
            // The exception is passed on so log4net writes its stack trace with the message.
            log.Error(message, exception);
        }

        public void Warn(string message)
        {
            log.Warn(message);
        }

        public void Info(string message)
        {
            log.Info(message);
        }
    }
}
