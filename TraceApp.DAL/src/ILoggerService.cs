/*
 * SQLiteService uses this logger to trace each SQL statement at INFO level and each caught
 * exception; LoggerLevel sets the severities.
 */
using System;
using TraceApp.Model.Attributes;

namespace TraceApp.DAL
{
	public interface ILoggerService
	{
		void Trace(LoggerLevel level, string info);
		void TraceException(Exception ex);
	}

	public enum LoggerLevel
	{
		[Description("Info")]
		INFO = 0,
		[Description("Debug")]
		DEBUG = 1,
		[Description("Warning")]
		WARNING = 2,
		[Description("Error")]
		ERROR = 3,
		/// <summary>
		/// An alias of ERROR with the same value 3, so the two compare equal and read back as
		/// ERROR.
		/// </summary>
		[Description("Error")]
		Error = ERROR,
		[Description("Fatal")]
		FATAL = 4,
		[Description("Fatal")]
		Critical = FATAL,
		[Description("Exception")]
		EXCEPTION = 5,
		[Description("Exception")]
		Exception = EXCEPTION
	}
}
