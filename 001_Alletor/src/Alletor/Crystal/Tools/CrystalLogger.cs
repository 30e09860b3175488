using System;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;

namespace Alletor.Crystal.Tools
{
	/// <summary>
	/// Static wrapper around log4net calls.  The static constructor initializes log4net with a basic configuration;
	/// InitConfigurator may be called to use the app.config's log4net section instead.
	/// </summary>
	public static class CrystalLogger 
    {

		/// <summary>
		/// Set once by the static constructor, so every wrapper method can use it without a null
		/// check.
		/// </summary>
		static private log4net.ILog _logger = null;

		static CrystalLogger()
		{
			_logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			// use basic as the default
			InitConfigurator(true);
		}

		static public void InitConfigurator(bool useBasic)
		{
			if (useBasic)
			{
				// Basic configuration logs every level to the console, so the xml configurator
				// below is skipped.
				log4net.Config.BasicConfigurator.Configure();
				return;
			}
			// will default search for app.config's log4net section
			log4net.Config.XmlConfigurator.Configure();
		}


		static public void LogException(string message, Exception ex)
		{
			_logger.Error(message, ex);
		}

		static public void LogEvent(string message)
		{
			_logger.Debug(message);
		}

		static public void LogWarning(string message)
		{
			_logger.Warn(message);
		}

		static public void LogDebug(string message)
		{
			_logger.Debug(message);
		}
	}
}
